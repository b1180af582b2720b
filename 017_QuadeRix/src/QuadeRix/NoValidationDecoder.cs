using System.Runtime.CompilerServices;

namespace QuadeRix
{
	/// <summary>
	/// Accepts any tag and adopts the one it finds in the input.
	/// </summary>
	internal sealed class NoValidationDecoder : BerElement
	{
		public NoValidationDecoder()
		{
			this.validateOnRead = false;
		}

		protected internal override void OnDecoded()
		{
			this.CopyTagFromInput();
		}
	}
}
