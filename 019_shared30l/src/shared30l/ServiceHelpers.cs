/*
 * Resolver whose ResolveItem always returns null, plus static wrappers that pass through to a
 * WebRequest's PreAuthenticate setting, a certificate-chain lookup and string.Format. The two
 * trailing int parameters of each wrapper are not read.
 */
namespace shared30l
{
    internal sealed class ServiceHelpers : IResolver
    {
        public ItemAttributes ResolveItem(QuerySession session, IAttributeSet attributes)
        {
            return null;
        }
        public ServiceHelpers()
        {
        }
        internal static void SetPreAuthenticate(System.Net.WebRequest request, bool preAuthenticate, int key1, int key2)
        {
            request.PreAuthenticate = preAuthenticate;
        }
        internal static nint GetNextChainElement(nint chain, int key1, int key2)
        {
            return nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChainElem(chain);
        }
        internal static string FormatString(string format, object argument, int key1, int key2)
        {
            return string.Format(format, argument);
        }
    }
}
