/*
 * Holds a key's version, algorithm, modulus, exponent and extra bytes, and Serialize packs them
 * into one byte array through a MacPacketBuffer. BuildPublicKeyBlob is a separate path that asks
 * the certificate library for a blob and does not touch these fields.
 */
using System;

namespace SmtpOpsu {
	internal sealed class PublicKeyBlob {
		public byte[] Modulus;

		public byte[] Exponent;

		public byte[] Extra;

		public int Version = 0;

		public int Algorithm = 0;

		internal static byte[] BuildPublicKeyBlob(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO keyInfo, short check1, int check2) {
			return nsoftware.Sys.Internal.Public.CertLib.GetPublicKeyBlob(keyInfo);
		}
		/// <summary>
		/// Writes Version, then modulus length and bytes, Algorithm, exponent length and bytes,
		/// then extra length and bytes, each length as a 32-bit integer. A null or empty array
		/// writes only a zero length. For example, a 3-byte exponent gives length 3 followed by
		/// those 3 bytes.
		/// </summary>
		public byte[] Serialize() {
			PacketBuffer buffer = new MacPacketBuffer();
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt32(Version);
			int modulusLength = Modulus == null ? 0 : Modulus.Length;
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt32(modulusLength);
			if (modulusLength > 0) {
				((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteBytes(Modulus);
			}
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt32(Algorithm);
			int exponentLength = Exponent == null ? 0 : Exponent.Length;
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt32(exponentLength);
			if (exponentLength > 0) {
				((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteBytes(Exponent);
			}
			int extraLength = Extra == null ? 0 : Extra.Length;
			((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteInt32(extraLength);
			if (extraLength > 0) {
				((MacPacketBuffer)(buffer as MacPacketBuffer)).WriteBytes(Extra);
			}
			return ((MacPacketBuffer)(buffer as MacPacketBuffer)).ToArray() as byte[];
		}
		public PublicKeyBlob() {
		}
	}
}
