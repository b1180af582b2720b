/*
 * Decodes a DSA public key held in a DER-style public-key structure. It reads the domain
 * parameters p, q and g, optionally from inside an algorithm identifier whose OID is skipped. It
 * then reads the public value, which may sit inside a nested encoding that is reopened and
 * trimmed. Format and read errors inside the outer try all surface as error 280 with the password
 * message, and ValidateDsaKey then builds only the public handle.
 */
namespace shared30l {
	using System;

	internal sealed class DsaX509Key : DsaKeyBase {

		internal DsaX509Key(byte[] keyBytes, string password) {
			AsnStream bp;
			AsnStream paramParser;
			byte[] buf;

			try {
				bp = new AsnStream(keyBytes);
				paramParser = bp;
				buf = null;

				try {
					bp.TrimToContent();
					buf = bp.ReadContentBytes();
				} catch (Exception) {
					string error = "Error decoding key: password was incorrect.";
					throw new ServiceException(280, error);
				}

				if ((bp.GetHeader() & 16) == 16) {
					AsnStream algorithmParser = new AsnStream(buf);
					algorithmParser.ReadOidString();
					paramParser = new AsnStream(algorithmParser.ReadContentBytes());
					buf = paramParser.ReadContentBytes();
				}

				if ((paramParser.GetHeader() & 2) != 2) {
					string error = "Unknown ASN.1 format for DSA key.";
					throw new ServiceException(280, error);
				}

				Prime = new BigNumber(1, buf);
				SubPrime = new BigNumber(1, paramParser.ReadContentBytes());
				Generator = new BigNumber(1, paramParser.ReadContentBytes());

				buf = bp.ReadContentBytes();
				// Header bits 3 mark a wrapped public value, which is parsed as its own stream
				// before the integer is taken.
				if ((bp.GetHeader() & 3) == 3) {
					bp = new AsnStream(ArraySlicer.m(buf, 1, buf.Length - 1));
					bp.TrimToContent();
					buf = bp.ReadContentBytes();
				}

				if ((bp.GetHeader() & 2) != 2) {
					string error = "Unknown ASN.1 format for DSA key.";
					throw new ServiceException(280, error);
				}

				PublicValue = new BigNumber(1, buf);
			} catch (Exception) {
				string error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}

			ValidateDsaKey(password);
		}
	}

}
