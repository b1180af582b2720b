using System.Security.Cryptography;

namespace shared30l {
	// The HMACMD5 class is an implementation of a keyed-hash message authentication code mechanism using the MD5 algorithm.
	internal sealed class HmacMd52 : HmacCore {
		/// <summary>
		/// HMAC with MD5. A null key becomes an empty key.
		/// </summary>
		public HmacMd52()
			: this(null) {}

		public HmacMd52(byte[] key)
			: base("MD5", key) {}
	}
}
