/*
 * Reads an RSA public key from a caller-supplied Packet as two blocks, the public exponent and
 * then the modulus, and passes the password to InitializeKey.
 */
namespace shared30l {
	using System;

	internal sealed class RsaPublicKey : RsaKeyBase {

		public RsaPublicKey(Packet packet, string password) {
			try {
				PublicExponent = new BigNumber(1, packet.ReadBlock());
				Modulus = new BigNumber(1, packet.ReadBlock());
			} catch (Exception) {
				string error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}
			InitializeKey(password);
		}

	}

}
