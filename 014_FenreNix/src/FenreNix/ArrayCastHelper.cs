using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// Base of the keyed hashes of TLS, yEnc and WinZip AES (HMAC, RFC 2104); a subclass names
	/// the HMAC of its hash, which does the work.
	/// </summary>
	internal abstract class ArrayCastHelper : KeyedHashAlgorithm
	{
		private HMAC hmac;

		protected ArrayCastHelper(HMAC hmac) {
			this.hmac = hmac;
			KeyValue = hmac.Key;
			HashSizeValue = hmac.HashSize;
		}

		public override byte[] Key {
			get { return hmac.Key; }
			set { hmac.Key = value; KeyValue = value; }
		}

		public override void Initialize() {
			hmac.Initialize();
		}

		protected override void HashCore(byte[] array, int offset, int count) {
			hmac.TransformBlock(array, offset, count, null, 0);
		}

		protected override byte[] HashFinal() {
			hmac.TransformFinalBlock(new byte[0], 0, 0);
			return hmac.Hash;
		}

		internal static byte[] ComputeStreamHash<T0, T1>(T1 algorithm, T0 input, char key1, int key2) where T0 : Stream where T1 : HashAlgorithm {
			return algorithm.ComputeHash(input);
		}

		internal static byte[] F<T0, T1>(T1 algorithm, T0 input, char key1, int key2) where T0 : Stream where T1 : HashAlgorithm {
			return algorithm.ComputeHash(input);
		}

		internal static T0 O<T0>(T0 array, char key1, int key2) {
			return array;
		}
	}

	/// <summary>
	/// HMAC-MD5.
	/// </summary>
	internal sealed class HmacMd5 : ArrayCastHelper
	{
		public HmacMd5(byte[] key) : base(new HMACMD5(key)) {
		}

		/// <summary>
		/// The fields of a ByteBuffer: ReadOnly whether it is read-only, Capacity the capacity asked for (-1: none).
		/// </summary>
		internal struct BufferState
		{
			internal bool ReadOnly;
			internal int Capacity;
		}
	}

	/// <summary>
	/// HMAC-SHA1; ZipAesHmac is another name of this class.
	/// </summary>
	internal sealed class HmacSha1 : ArrayCastHelper
	{
		public HmacSha1(byte[] key) : base(new HMACSHA1(key)) {
		}

		internal static void U<T0, T1>(T0 list, int index, T1 element, int key1, int key2) where T0 : ArrayList {
			list.Insert(index, element);
		}
	}
}
