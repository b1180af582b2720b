using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
namespace SmtpOpsu
{
	internal sealed class ContextHelper : BuilderCharReader
	{
		public ContextHelper()
		{
		}
		internal static string ConcatStrings(object[] parts, short seed1, short seed2)
		{
			return string.Concat(parts);
		}
		internal static void FreeBuffer(SecBuffer buffer, int seed1, int seed2)
		{
			SSLSockFilter.FreeContextBuffer(buffer);
		}
		[StructLayout(LayoutKind.Auto)]
		internal struct WordBuffer
		{
			internal uint[] Words;
		}
	}
}
