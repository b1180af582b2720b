/*
 * Builds a DSA key, since it derives from DsaKeyBase, from a Packet. Two leading 32-bit values are
 * discarded, then p, g, q, the public value and the private value are read in that order, with g
 * before q. Read failures become error 280 before validation runs.
 */
namespace shared30l {
	using System;

	internal sealed class RsaPrivateKey : DsaKeyBase {

		public RsaPrivateKey(byte[] keyBytes, string password) {
			Packet packet = new Packet(keyBytes);

			try {
				packet.ReadInt32();
				packet.ReadInt32();
				Prime = new BigNumber(1, packet.ReadBits());
				Generator = new BigNumber(1, packet.ReadBits());
				SubPrime = new BigNumber(1, packet.ReadBits());
				PublicValue = new BigNumber(1, packet.ReadBits());
				PrivateValue = new BigNumber(1, packet.ReadBits());
			} catch (Exception) {
				string error = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, error);
			}

			ValidateDsaKey(password);
		}
	}

}
