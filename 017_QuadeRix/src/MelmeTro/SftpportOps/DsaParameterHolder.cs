using QuadeRix;

namespace MelmeTro.SftpportOps
{
	public partial class SendFile
	{
		/// <summary>
		/// Holds a DSA key's domain parameters (p, q, g), null when the key has none.
		/// </summary>
		internal sealed class DsaParameterHolder
		{
			internal IEntryGroup H;
		}
	}
}
