/*
 * Builds an RSA key from an RSAParameters structure, then calls ImportKey. Each component is
 * copied into the matching RsaKeyBase field only when its array is non-null and non-empty. DP and
 * DQ are not read, so ImportKey derives both CRT exponents whenever Exponent, P and Q are present.
 */
using System;
using System.Web;
using MelmeTro;

namespace HttpOpsl {
	using System;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Net.Sockets;
	using System.Web;
	using nsoftware.Sys.Internal.Public;
	using nsoftware.Sys;
	using MelmeTro;

	internal sealed class RsaParametersKey : RsaKeyBase {
		public RsaParametersKey(RSAParameters parameters, string password) : base() {
			try {
				// Empty arrays are treated like null. For example, a Modulus of length 0 leaves
				// Modulus unset, and ImportKey then throws the no-modulus error.
				bool flag = parameters.Exponent != null && parameters.Exponent.Length > 0;
				if (flag) {
					base.PublicExponent = new BigNumber(1, parameters.Exponent);
				}
				flag = (parameters.Modulus != null && parameters.Modulus.Length > 0);
				if (flag) {
					base.Modulus = new BigNumber(1, parameters.Modulus);
				}
				flag = (parameters.D != null && parameters.D.Length > 0);
				if (flag) {
					base.PrivateExponent = new BigNumber(1, parameters.D);
				}
				flag = (parameters.P != null && parameters.P.Length > 0);
				if (flag) {
					base.Prime1 = new BigNumber(1, parameters.P);
				}
				flag = (parameters.Q != null && parameters.Q.Length > 0);
				if (flag) {
					base.Prime2 = new BigNumber(1, parameters.Q);
				}
				flag = (parameters.InverseQ != null && parameters.InverseQ.Length > 0);
				if (flag) {
					base.Coefficient = new BigNumber(1, parameters.InverseQ);
				}
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			base.ImportKey(password);
		}

		internal static DSAParameters ExportDsaParameters<T0>(T0 dsa, bool includePrivate, short seed, int key) where T0 : DSA {
			// Wraps DSA.ExportParameters. Passing includePrivate as true also exports X, which
			// throws a CryptographicException when the key's private part cannot be exported.
			DSAParameters result = dsa.ExportParameters(includePrivate);
			return result;
		}

		internal static int EvaluateClientTrust(byte[][] certificates, int seed, int key) {
			// Returns the result of CFLib.ClientTrustEvaluate over the certificate byte arrays.
			int result = CFLib.ClientTrustEvaluate(certificates);
			return result;
		}
	}
}
