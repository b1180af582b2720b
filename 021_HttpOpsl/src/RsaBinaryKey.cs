/*
 * Reads an RSA private key from a PacketBuffer that holds a leading 32-bit value followed by six
 * bit-padded numbers, then calls ImportKey. The reads are sequential, so the order public
 * exponent, private exponent, modulus, coefficient, Prime2, Prime1 must match the data.
 */
using System;
using System.Text;
using System.Web;
using MelmeTro;

namespace HttpOpsl {
	using System;
	using System.Text;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Net.Sockets;
	using System.Web;
	using nsoftware.Sys.Internal.Public;
	using nsoftware.Sys;
	using MelmeTro;

	internal sealed class RsaBinaryKey : RsaKeyBase {
		public RsaBinaryKey(byte[] data, string password) : base() {
			try {
				PacketBuffer buffer = new PacketBuffer(data);
				// The leading value is read and discarded.
				buffer.ReadInt32();
				base.PublicExponent = new BigNumber(1, buffer.ReadBitPadded());
				base.PrivateExponent = new BigNumber(1, buffer.ReadBitPadded());
				base.Modulus = new BigNumber(1, buffer.ReadBitPadded());
				// Exponent1 and Exponent2 are not in this layout; ImportKey derives them because
				// the public exponent and both primes are set.
				base.Coefficient = new BigNumber(1, buffer.ReadBitPadded());
				base.Prime2 = new BigNumber(1, buffer.ReadBitPadded());
				base.Prime1 = new BigNumber(1, buffer.ReadBitPadded());
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			base.ImportKey(password);
		}

		internal static int GetCodePage<T0>(T0 encoding, char seed, char key) where T0 : Encoding {
			return encoding.CodePage;
		}

		internal static Encoding GetDefaultEncoding(int seed, short key) {
			// Encoding.Default is the system ANSI code page on .NET Framework but UTF-8 on .NET
			// Core and later.
			return Encoding.Default;
		}

		internal static Guid CreateGuid(int seed, char key) {
			return Guid.NewGuid();
		}
	}
}
