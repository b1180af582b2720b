/*
 * Decodes a DER-style DSA private key: a version integer, the domain parameters p, q and g
 * (optionally inside an algorithm identifier whose OID is skipped), then the key integers. Every
 * parse failure, including the format checks, is caught by the outer handler and reported as error
 * 280 with the password message. Only ValidateDsaKey, which runs after parsing, raises its own
 * messages.
 */
namespace shared30l {
	using System;

	internal sealed class DsaPrivateKey : DsaKeyBase {

		internal DsaPrivateKey(byte[] keyBytes, string password) {
			AsnStream bp;
			AsnStream paramParser;
			byte[] innerSeq;
			byte[] intSeq;
			int version;

			try {
				bp = new AsnStream(keyBytes);
				paramParser = bp;

				try {
					bp.TrimToContent();
					version = bp.ReadInt();
				} catch (Exception) {
					string error = "Error decoding key: password was incorrect.";
					throw new ServiceException(280, error);
				}

				intSeq = bp.ReadContentBytes();

				// Header bit 16 marks a nested algorithm identifier, so p, q and g are read from
				// the parameter sequence inside it instead of from the outer stream.
				if ((bp.GetHeader() & 16) == 16) {
					AsnStream ap = new AsnStream(intSeq);
					String oid = ap.ReadOidString();
					paramParser = new AsnStream(ap.ReadContentBytes());
					intSeq = paramParser.ReadContentBytes();
				}

				if ((paramParser.GetHeader() & 2) != 2) {
					string error = "Unknown ASN.1 format for DSA key.";
					throw new ServiceException(280, error);
				}

				Prime = new BigNumber(1, intSeq);
				SubPrime = new BigNumber(1, paramParser.ReadContentBytes());
				this.Generator = new BigNumber(1, paramParser.ReadContentBytes());
				
				innerSeq = bp.ReadContentBytes();
				// Header bit 4 marks a wrapper around the key integers, which is reopened as its
				// own stream before they are read.
				if ((bp.GetHeader() & 4) == 4) {
					bp = new AsnStream(innerSeq);
					innerSeq = bp.ReadContentBytes();
				}

				if ((bp.GetHeader() & 2) != 2) {
					string error = "Unknown ASN.1 format for DSA key.";
					throw new ServiceException(280, error);
				}

				// Two integers left means the first is the public value and the second the private
				// one; a single integer is the private value only, and ValidateDsaKey derives the
				// public value later.
				if (bp.HasMoreData()) {
					PublicValue = new BigNumber(1, innerSeq);
					innerSeq = bp.ReadContentBytes();
					
					if ((bp.GetHeader() & 2) != 2) {
						string error = "Unknown ASN.1 format for DSA key.";
						throw new ServiceException(280, error);
					}
				}

				PrivateValue = new BigNumber(1, innerSeq);
			} catch (Exception) {
				string error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}
			
			ValidateDsaKey(password);
		}
	}

}
