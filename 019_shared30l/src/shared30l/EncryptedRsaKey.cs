/*
 * Decodes an RSA public key from a DER-style structure into Modulus and PublicExponent, then hands
 * the password to InitializeKey. Before the two integers it can skip an algorithm identifier (an
 * OID plus NULL) and unwrap a nested encoding. Only the first read and the integer reads are
 * turned into error 280; exceptions thrown in the skip and unwrap steps propagate as they are.
 */
namespace shared30l {
	using System;

	internal sealed class EncryptedRsaKey : RsaKeyBase {

		public EncryptedRsaKey(byte[] keyBytes, string password) {
			AsnStream bp;
			byte[] buf = null;
			string error;

			bp = new AsnStream(keyBytes);

			try {
				bp.TrimToContent();
				buf = bp.ReadContentBytes();
			} catch (Exception) {
				error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}

			if ((bp.GetHeader() & 16) == 16) {
				AsnStream np;
				String oid;
				np = new AsnStream(buf);
				oid = np.ReadOidString();
				np.ReadNull();

				buf = bp.ReadContentBytes();
			}

			// Header bits 3 mark a wrapped key, which is parsed again as its own stream so that
			// the modulus and exponent are read from inside it.
			if ((bp.GetHeader() & 3) == 3) {
				int filler = (int)buf[0];
				bp = new AsnStream(ArraySlicer.m(buf, 1, buf.Length - 1));
				bp.TrimToContent();
				buf = bp.ReadContentBytes();
			}

			if ((bp.GetHeader() & 2) != 2) {
				error = "Unknown ASN.1 format for RSA key.";
				throw new ServiceException(280, error);
			}

			try {
				Modulus = new BigNumber(1, buf);
				PublicExponent = new BigNumber(1, bp.ReadContentBytes());
			} catch (Exception ) {
				error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}

			InitializeKey(password);
		}
	}

}
