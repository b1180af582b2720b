using System.Net;

namespace shared30l
{
    /// <summary>
    /// Encodes as an object identifier; the static helper ignores its int arguments.
    /// </summary>
    internal sealed class ContentTypeSetter : Asn1ObjectIdentifier
    {
        public ContentTypeSetter()
        {
        }

        internal static void SetContentType(WebRequest request, string contentType, int guard1, int guard2)
        {
            request.ContentType = contentType;
        }
    }
}
