/*
 * An exception that carries a numeric code alongside its message and adds it to serialized data
 * under "code". It is built from a Command or from a message and an inner exception. Two static
 * helpers forward certificate and security-buffer calls to CertLib and SSLSockFilter.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
namespace nsoftware.BribeNex {
    [Serializable]
    internal class BribeNexException : SystemException {
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            XmlOpsu.DsaPrivateKey.AddSerializedValue(info, "code", this.code, 965, 1013);
        }

        /// <summary>
        /// Skips through any chain of Command wrappers using DigestedData.GetInnerException, so the
        /// stored inner exception is the first one that is not a Command, or null.
        /// </summary>
        private static Exception UnwrapException(Exception exception) {
            while (exception != null && exception is XmlOpsu.Command) {
                exception = XmlOpsu.DigestedData.GetInnerException(exception, 978, 958);
            }

            Exception result = exception;
            return result;
        }

        /// <summary>
        /// Stays -1 unless the inner exception is a Command, in which case it holds that Command's
        /// hQ() value.
        /// </summary>
        private int code = -1;
        public BribeNexException() {
        }
        internal BribeNexException(XmlOpsu.Command error) : this(error.hV(), error) {
        }
        public BribeNexException(string message, Exception inner) : base(message, UnwrapException(inner)) {
            if (inner != null && inner is XmlOpsu.Command) this.code = ((XmlOpsu.Command)inner).hQ();
        }
        internal static string GetCertificateProperty(nint certificate, int key1, int key2) {
            // key1 XOR key2 picks the property: 40 gives the expiration date, 42 the signature
            // algorithm, and 41 or anything else the issuer. For example, key1 1 with key2 41
            // gives 40.
            switch (key2 ^ key1) {
            case 40:
                return nsoftware.Sys.Internal.Public.CertLib.GetExpirationDate(certificate);
            case 42:
                return nsoftware.Sys.Internal.Public.CertLib.GetSignatureAlgorithm(certificate);
            case 41:
            default:
                return nsoftware.Sys.Internal.Public.CertLib.GetIssuer(certificate);
            }
        }
        internal static void ReleaseBuffer(nsoftware.Sys.Internal.Public.SecBuffer buffer, int key1, int key2) {
            nsoftware.Sys.Internal.Public.SSLSockFilter.FreeContextBuffer(buffer);
        }
    }
}
