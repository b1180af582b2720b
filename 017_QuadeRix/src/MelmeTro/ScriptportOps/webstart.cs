/*
 * Operation whose Exec does nothing and produces no output; it also nests an internal struct
 * holding two BigNumber fields.
 */
using QuadeRix;
using MelmeTro;

namespace MelmeTro.ScriptportOps
{
	public class WebStart : RSBOperation
	{
		public string Info() => "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		public void Exec(RSBContext context) {}
		
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct DsaParamFields
		{
			internal BigNumber g;

			internal BigNumber Y;
		}

	}

}
