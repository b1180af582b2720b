/*
 * Builds an RSA private key from two PacketBuffers, one holding the public exponent and modulus,
 * the other the private exponent, both primes and the coefficient, then calls ImportKey.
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

	internal sealed class RsaPrivateKey : RsaKeyBase {
		internal sealed class Workspace
		{
			internal uint[] Words;
			internal int Length;
			internal uint Carry;
			internal bool Negative;
			internal uint[] Buffer;
		}

		public RsaPrivateKey(PacketBuffer publicPart, PacketBuffer privatePart, string password) : base() {
			try {
				base.PublicExponent = new BigNumber(1, publicPart.ReadBlock());
				base.Modulus = new BigNumber(1, publicPart.ReadBlock());
				// Each ReadBlock consumes the next block, so the order matters. Exponent1 and
				// Exponent2 are absent here, and ImportKey derives them from the private exponent
				// and primes.
				base.PrivateExponent = new BigNumber(1, privatePart.ReadBlock());
				base.Prime1 = new BigNumber(1, privatePart.ReadBlock());
				base.Prime2 = new BigNumber(1, privatePart.ReadBlock());
				base.Coefficient = new BigNumber(1, privatePart.ReadBlock());
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			base.ImportKey(password);
		}
	}
}
