/*
 * Parses a BER-encoded RSA private key into the RsaKeyBase fields, then calls ImportKey. The key
 * is either the bare eight-integer sequence or one wrapped in a version, an algorithm identifier
 * and an octet string. The integers are read strictly in the order modulus, public exponent,
 * private exponent, two primes, two prime exponents and coefficient, so the data must follow that
 * order exactly.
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

	internal sealed class EncryptedRsaKey : RsaKeyBase {
		public EncryptedRsaKey(byte[] data, string password) : base() {
			BerReader reader = new BerReader(data);
			try {
				reader.TrimBuffer();
				// The leading integer is a version and is discarded; a failure reading it is
				// reported as a wrong password.
				reader.ReadInteger();
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			byte[] array = (byte[])reader.ReadContent();
			bool flag = (reader.GetTag() & 16) == 16;
			// In the wrapped layout the algorithm sequence must hold an OID followed by NULL. The
			// octet string is reopened as its own reader and its version is skipped, so array ends
			// on the modulus. These reads are outside any try, so their exceptions reach the
			// caller without being rewrapped.
			if (flag) {
				BerReader algorithmReader = new BerReader(array);
				algorithmReader.ReadOid();
				algorithmReader.ReadNull();
				array = (byte[])reader.ReadContent();
				flag = (reader.GetTag() & 4) == 4;
				if (flag) {
					reader = new BerReader(array);
					reader.TrimBuffer();
					reader.ReadInteger();
					array = (byte[])reader.ReadContent();
				}
			}
			// Tag tests are bit masks: 16 is the SEQUENCE tag number, 4 OCTET STRING and 2
			// INTEGER.
			flag = (reader.GetTag() & 2) == 2;
			if (!flag) {
				throw new HttpOpsException(280, "Unknown ASN.1 format for RSA key.");
			}
			try {
				base.Modulus = new BigNumber(1, array);
				base.PublicExponent = new BigNumber(1, (byte[])reader.ReadContent());
				base.PrivateExponent = new BigNumber(1, (byte[])reader.ReadContent());
				base.Prime1 = new BigNumber(1, (byte[])reader.ReadContent());
				base.Prime2 = new BigNumber(1, (byte[])reader.ReadContent());
				base.Exponent1 = new BigNumber(1, (byte[])reader.ReadContent());
				base.Exponent2 = new BigNumber(1, (byte[])reader.ReadContent());
				base.Coefficient = new BigNumber(1, (byte[])reader.ReadContent());
			}
			catch (Exception inner2) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			base.ImportKey(password);
		}
	}
}
