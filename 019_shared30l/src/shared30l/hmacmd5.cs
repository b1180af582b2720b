/*
 * Wraps HmacHelper for MD5: the constructor creates the hasher, wrapping any creation failure in
 * ServiceException, and prepares the key once, and each ComputeMac call reuses both.
 */
namespace shared30l {
	using System;
	using System.Security.Cryptography;

	internal sealed class HmacMd5 : HmacHelper {
		internal byte[] DerivedKey;
		internal HashAlgorithm Hasher;

		internal HmacMd5(byte[] key) {
			try {
				Hasher = HashAlgorithmEncoder.CreateHashAlgorithm("MD5", 944, 1004);
			} catch (Exception ex) {
				throw new ServiceException(ex);
			}
			DerivedKey = PrepareKey(Hasher, key);
		}

		public byte[] ComputeMac(byte[] data) {
			return ComputeHmac(Hasher, DerivedKey, data);
		}
	}

}
