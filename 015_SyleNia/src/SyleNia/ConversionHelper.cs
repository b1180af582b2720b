/*
 * Static helpers that each make one framework or library call and hand back its result, casting it
 * where the callee returns an untyped value. The instance constructor passes both arguments
 * straight to the base class. The static constructor calls AsnResolverElement.RegisterResolver
 * once, before the type is first used.
 */
#pragma warning disable 1591

namespace SyleNia {
	using System;
	using System.Windows.Forms;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using System.ServiceProcess;

	internal sealed class ConversionHelper : ToStringValue {
		public ConversionHelper( object first, object second ) : base( first, second ) { }
		static ConversionHelper() {
			AsnResolverElement.RegisterResolver();
		}
        internal static bool IsDigitChar(char value, int keyA, short keyB) {
            bool isDigit = char.IsDigit(value);
            return isDigit;
        }
        internal static int GetMaxByteLength<T0>(T0 encoding, int charCount, int keyA, short keyB) where T0 : System.Text.Encoding {
            // This is the worst case for the encoding, not the exact size of any string; for UTF-8
            // and 10 chars it is (10 + 1) * 3 = 33.
            int count = encoding.GetMaxByteCount(charCount);
            return count;
        }
        internal static nint GetCertContextHandle(nint certificate, int keyA, short keyB)
        {
            nint context = nsoftware.Sys.Internal.Public.CertMgrLib.GetCertContext(certificate);
            return context;
        }
        internal static byte[] GetPublicKeyParams(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO keyInfo, int keyA, char keyB) {
            object parameters = nsoftware.Sys.Internal.Public.CertLib.GetParamBuff(keyInfo);
            // With as, a buffer that is not a byte array gives null instead of throwing.
            return parameters as byte[];
        }
        internal static System.Net.SocketAddress SerializeEndPoint<T0>(T0 endPoint, short keyA, short keyB) where T0:System.Net.EndPoint {
            object address = endPoint.Serialize();
            return (SocketAddress)address;
        }
        internal static int ConvertToInt<T0>(T0 value, int keyA, char keyB) where T0 : class {
            // The cast throws InvalidCastException unless value is a string; Convert.ToInt32 then
            // returns 0 for null and throws FormatException or OverflowException for text that is
            // not an int.
            int result = Convert.ToInt32((string)(object)value);
            return result;
        }
	}
}
