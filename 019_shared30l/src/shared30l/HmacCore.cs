/*
 * Implements HMAC on top of a named hash. The key is fitted to 64 bytes and XORed into inner and
 * outer pads. Message data follows the inner pad into the inner hash in 64-byte blocks. HashFinal
 * then hashes the outer pad followed by the inner digest. The hashing flag marks that the inner
 * hash has started and locks the key until Initialize or SetHashName clears it.
 */
using System;
using System.Security.Cryptography;

namespace shared30l {
	// The HMAC abstract class is an implementation of a keyed-hash message authentication code mechanism.
	internal abstract class HmacCore : KeyedHashAlgorithm {
		private const int BlockSize = 64;
		private const int InnerPadValue = 54;
		private const int OuterPadValue = 92;
		private String hashName;
		private bool hashing = false;
		private HashAlgorithm innerHash = null;
		private HashAlgorithm outerHash = null;
		private byte[] innerKeyPad = new byte[64];
		private byte[] outerKeyPad = new byte[64];
		private byte[] buffer = null;
		private int bufferCount = 0;

		public static HashAlgorithm CreateDefault() {
			return Create("HMACSHA1");
		}

		/// <summary>
		/// Only names that ArraySlicer.rm matches against HMACSHA1 or HMACMD5 produce an instance;
		/// any other name throws.
		/// </summary>
		public static new HashAlgorithm Create(String algorithmName) {
			if (ArraySlicer.rm(algorithmName, "HMACSHA1"))
				return new TypeHandleHelper();

			if (ArraySlicer.rm(algorithmName, "HMACMD5"))
				return new HmacMd52();

			throw new CryptographicException(RandomSource.JoinParts("Keyed hash algorithm ", algorithmName, " is not supported.", 837, 816));
		}

		protected HmacCore(String hashName)
			: this(hashName, null) {}

		/// <summary>
		/// SetHashName must run before SetKey, because SetKey digests keys longer than 64 bytes
		/// with innerHash.
		/// </summary>
		protected HmacCore(String hashName, byte[] key) {
			SetHashName(hashName);
			SetKey(key);
		}

		public String GetHashName() {
			return hashName;
		}

		public void SetHashName(String name) {
			hashName = name;
			// Two instances are kept because the inner hash stays open across HashCore calls,
			// while the outer one is used only in HashFinal.
			innerHash = BufferFiller.q(hashName);
			outerHash = BufferFiller.q(hashName);
			hashing = false;
			HashSizeValue = BufferFiller.w(outerHash);
			// HashValue is sized in bytes from the outer hash, for example 20 bytes for a 160-bit
			// hash.
			HashValue = new byte[HashSizeValue / 0x08];
		}

		public override byte[] Key {
			get { return base.Key; }
			set { SetKey(value); }
		}

		public void SetKey(byte[] key) {
			if (hashing)
				throw new CryptographicException("Cannot set key once hashing has begun.");

			// A null key becomes empty, giving pads made only of 0x36 and 0x5c bytes; a key of up
			// to 64 bytes is copied through CryptoParameters.CloneArray.
			if (key == null)
				KeyValue = new byte[0];
			else if (key.Length > 0x40)
				KeyValue = DotStuffedFileReader.ComputeHash(innerHash, key, 829, 819);
			else
				KeyValue = (byte[])CryptoParameters.CloneArray(key, 288, 319);
			// The pads are cleared first so bytes of a longer earlier key do not survive behind a
			// shorter new one.
			for (int i = 0x00; i < 0x40; i++) {
				innerKeyPad[i] = 0x00;
				outerKeyPad[i] = 0x00;
			}

			BufferCopier.c(KeyValue, 0x00, innerKeyPad, 0x00, KeyValue.Length);
			BufferCopier.c(KeyValue, 0x00, outerKeyPad, 0x00, KeyValue.Length);
			for (int i = 0x00; i < 0x40; i++) {
				// 0x36 and 0x5c equal InnerPadValue and OuterPadValue.
				innerKeyPad[i] ^= 0x36;
				outerKeyPad[i] ^= 0x5c;
			}
		}

		public String HashName {
			get { return GetHashName(); }
			set { SetHashName(value); }
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only the flag and count are reset; the next HashCore restarts the inner hash and
		/// allocates a fresh buffer.
		/// </summary>
		public override void Initialize() {
			hashing = false;
			bufferCount = 0x00;
		}

		// hashing initialization (if not done already) and accumulates data.
		protected override void HashCore(byte[] array, int ibStart, int cbSize) {
			if (!hashing) {
				FeedAuthOperation.InitializeHash(innerHash, 941, 930);
				// The 64-byte inner pad is the first block the inner hash sees for each message.
				DotStuffedFileReader.TransformBlock(innerHash, innerKeyPad, 0x00, 0x40, innerKeyPad, 0x00, 352, 366);
				buffer = new byte[0x40];
				hashing = true;
			}

			for (int i = 0; i < cbSize; ) {
				int copyCount = CryptoParameters.GetMinimum(buffer.Length - bufferCount, cbSize - i, 509, 482);
				BufferCopier.c(array, ibStart + i, buffer, bufferCount, copyCount);
				bufferCount += copyCount;
				i += copyCount;
				// A full buffer is transformed at once and reused, so at most 63 bytes wait
				// between calls.
				if (bufferCount == buffer.Length) {
					DotStuffedFileReader.TransformBlock(innerHash, buffer, 0x00, buffer.Length, buffer, 0x00, 256, 270);
					bufferCount = 0x00;
				}
			}
		}

		// end the hash and return the computed value.
		protected override byte[] HashFinal() {
			byte[] innerDigest;

			// An empty message still starts the inner hash with the inner pad before finishing.
			if (!hashing)
				HashCore(new byte[0], 0, 0);
			AssemblyOperationFinder.Y(innerHash, buffer, 0x00, bufferCount, 736, 657);
			bufferCount = 0x00;
			innerDigest = BufferFiller.o(innerHash);
			FeedAuthOperation.InitializeHash(outerHash, 764, 755);
			DotStuffedFileReader.TransformBlock(outerHash, outerKeyPad, 0x00, 0x40, outerKeyPad, 0x00, 894, 880);
			AssemblyOperationFinder.Y(outerHash, innerDigest, 0x00, innerDigest.Length, 491, 410);
			// Only HashSizeValue / 8 bytes of the outer digest are copied into HashValue.
			BufferCopier.c(BufferFiller.o(outerHash), 0x00, HashValue, 0x00, HashSizeValue / 0x08);
			return HashValue;
		}

		internal static bool SetCertificateContextProperty(IntPtr context, uint propertyId, uint flags, char[] data, int key1, int key2) {
			// The property call is made only when key2 XOR key1 equals 0x60; otherwise false is
			// returned without calling it.
			switch (key2 ^ key1) {
				case 0x60:
					return nsoftware.Sys.Internal.Public.WinSSL.CertSetCertificateContextProperty(context, propertyId, flags, data);
			}

			return false;
		}

		internal static void SetScopeId(System.Net.IPAddress address, long scopeId, int key1, int key2) {
			// ScopeId is set only when key2 XOR key1 equals 0x6b; otherwise the address is left
			// unchanged.
			switch (key2 ^ key1) {
				case 0x6b:
					address.ScopeId = scopeId;
					break;
			}
		}
	}
}
