/*
 * An Asn1Node that sets u to 3 and writes its header by passing the inherited ahh bytes to
 * DerCodec.WriteTagged with u as the tag, so ahh must be non-empty with a first byte of at most 7.
 * Three static helpers pass through to HttpWebRequest, HashAlgorithm and AsnEncodedData.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class RequestSettings : Asn1Node
    {
        public RequestSettings()
        {
            this.u = 3;
        }

        public override void WriteHeader(DerCodec output)
        {
            output.WriteTagged(ahh, this.u);
        }

        internal static void ConfigureRequest<T>(T request, bool allowAutoRedirect, char key1, char key2) where T : HttpWebRequest
        {
            request.AllowAutoRedirect = allowAutoRedirect;
        }

        internal static byte[] ComputeDigest<T, H>(H algorithm, T stream, short key1, int key2) where T : Stream where H : HashAlgorithm
        {
            return algorithm.ComputeHash(stream);
        }

        internal static byte[] ExtractRawData<T>(T data, int key1, short key2) where T : AsnEncodedData
        {
            return data.RawData;
        }
    }
}
