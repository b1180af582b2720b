/*
 * Encodes a string into bytes with the named charset and returns them as an array.
 */
#define TRIAL
#define STANDARD

namespace HttpOpsl {
    sealed class CipherHelper {
        public static byte[] LoadBytes(string c, string e) {
            var Functions_et = CertificateCodec.EncodeStringWithCharset(c, e);
            var Functions_dtqf = (byte[])Functions_et;
            return Functions_dtqf;
        }
    }
}
