/*
 * Reads DSA public material from a caller-supplied Packet as four blocks in the order p, q, g,
 * public value; because no private value is set, ValidateDsaKey creates only the key-exchange
 * handle.
 */
namespace shared30l {
	using System;

	internal sealed class CertificateKeyBlob : DsaKeyBase {

		public CertificateKeyBlob(Packet packet, string password) {
			try {
				Prime = new BigNumber(1, packet.ReadBlock());
				SubPrime = new BigNumber(1, packet.ReadBlock());
				Generator = new BigNumber(1, packet.ReadBlock());
				PublicValue = new BigNumber(1, packet.ReadBlock());
			} catch (Exception) {
				string error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}

			ValidateDsaKey(password);
		}
	}

}
