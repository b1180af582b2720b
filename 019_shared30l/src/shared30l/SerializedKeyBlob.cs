/*
 * Reads an RSA private key from a Packet: a leading 32-bit value that is discarded, then six
 * numbers read with ReadBits in the fixed order public exponent, private exponent, modulus,
 * coefficient, first prime, second prime. Any read failure becomes error 280 before InitializeKey
 * runs.
 */
namespace shared30l {
	using System;

	internal sealed class SerializedKeyBlob : RsaKeyBase {

		public SerializedKeyBlob(byte[] keyBytes, string password) {
			shared30l.Packet bp;

			try {
					bp = new shared30l.Packet(keyBytes);
					bp.ReadInt32();

					PublicExponent = new BigNumber(1, bp.ReadBits());
					PrivateExponent = new BigNumber(1, bp.ReadBits());
					Modulus = new BigNumber(1, bp.ReadBits());
					Coefficient = new BigNumber(1, bp.ReadBits());
					Prime1 = new BigNumber(1, bp.ReadBits());
					Prime2 = new BigNumber(1, bp.ReadBits());
			} catch (Exception) {
				string error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}
			InitializeKey(password);
		}

	}

}
