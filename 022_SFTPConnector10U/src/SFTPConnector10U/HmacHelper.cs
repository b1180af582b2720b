/*
 * Computes RFC 2104 HMAC over a 64-byte block: the two-argument ComputeHmac turns a raw key into
 * that block, which the three-argument one then reads byte by byte to hash the data twice.
 */
using System.Security.Cryptography;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
	internal class HmacHelper
	{
		public HmacHelper()
		{
		}

		// Interpretation of the RFC2104 HMAC algorithm.
		// The key must be at least 64 bytes long.
		internal static byte[] ComputeHmac(HashAlgorithm hash, byte[] key, byte[] data)
		{
			// Reads key[0..63], so a key shorter than 64 bytes throws here.
			byte[] innerPad = new byte[ (int)64 ];

			for (int index = 0; index < 64; index++) {
				innerPad[index] = ( byte ) ( key[index] ^ ( byte ) 0x36 );
			}

			byte[] outerPad = new byte[ (int)64 ];
			for (int index = 0; index < 64; index++) {
				outerPad[index] = ( byte ) ( key[index] ^ ( byte ) 0x5C );
			}

			// Inner input is pad then data; 10 data bytes give 74 bytes.
			byte[] innerInput = new byte[ (int)(64 + data.Length) ];
			NetworkHelpers.CopyArray(innerPad, 0, innerInput, 0, 64);
			NetworkHelpers.CopyArray(data, 0, innerInput, 64, data.Length);
			byte[] innerHash = HostConfig.ComputeHash(hash, innerInput, 191, 226);

			// Outer input is pad then inner digest; a 16-byte digest gives 80 bytes.
			byte[] outerInput = new byte[ (int)(64 + innerHash.Length) ];
			NetworkHelpers.CopyArray(outerPad, 0, outerInput, 0, 64);
			NetworkHelpers.CopyArray(innerHash, 0, outerInput, 64, innerHash.Length);
			byte[] result = HostConfig.ComputeHash(hash, outerInput, 591, 530);

			return result;
		}

		// Hashes keys longer than 64 bytes and pads the key to 64 bytes.
		internal static byte[] ComputeHmac(HashAlgorithm hash, byte[] key)
		{
			if (key.Length > 64) 
				key = HostConfig.ComputeHash(hash, key, 56, 101);

			// New arrays are zero-filled, so any bytes past those copied stay zero.
			byte[] paddedKey = new byte[ (int)64 ];
			NetworkHelpers.CopyArray(key, 0, paddedKey, 0, Util.GetMinimum(64, key.Length, 622, '\u022E'));
			return paddedKey;
		}

		internal sealed class KeyParts
		{
			internal KeyParts()
			{
			}

			internal BigNumber Modulus;

			internal BigNumber PublicExponent;

			internal BigNumber PrivateExponent;

			internal BigNumber Prime;

			internal BigNumber Remainder;
		}
	}
}
