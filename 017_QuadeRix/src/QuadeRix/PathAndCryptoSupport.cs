using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QuadeRix {
    internal sealed class PathAndCryptoSupport : MultipartFormRequest {
        public PathAndCryptoSupport(object first, object second) : base(first, second) {
        }

        /// <summary>
        /// salt XOR key picks the operation: 39 plain concatenation, 40 Path.Combine, 41 the MAC
        /// address lookup, anything else null.
        /// </summary>
        internal static string JoinPaths<T0, T1>(T0 first, T1 second, int key, short salt) where T0 : class where T1 : class {
            switch ((salt ^ key) - 39) {
            case 0:
                return string.Concat((string)(object)first, (string)(object)second);
            case 1:
                return Path.Combine((string)(object)first, (string)(object)second);
            case 2:
                return nsoftware.Sys.Internal.Public.SystemIPHlpAPI.GetMacAddress((string)(object)first, (string)(object)second);
            default:
                return null;
            }
        }

        /// <summary>
        /// Returns null unless key XOR salt equals 91.
        /// </summary>
        internal static X509ChainElementCollection GetChainElements<T0>(T0 chain, int key, short salt) where T0 : X509Chain {
            if ((key ^ salt) - 91 == 0) {
                return chain.ChainElements;
            }
            return null;
        }

        /// <summary>
        /// A mismatched key yields an all-default parameter struct, not an exception.
        /// </summary>
        internal static DSAParameters ExportDsaParameters<T0>(T0 dsa, bool includePrivateParameters, int key, int salt) where T0 : DSA {
            if ((key ^ salt) - 12 == 0) {
                return dsa.ExportParameters(includePrivateParameters);
            }
            return default(DSAParameters);
        }

        internal static string Concat2<T0, T1>(T0 first, T1 second, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Concat((string)(object)first, (string)(object)second);
        }
    }
}
