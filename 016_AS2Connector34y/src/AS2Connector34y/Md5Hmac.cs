/*
 * Keyed MD5 digest: the constructor obtains an MD5 algorithm and shapes the secret into a 64-byte
 * key once, and ComputeHash reuses both for each message.
 */
using System;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class Md5Hmac : HmacBase
	{
		internal byte[] HmacKey;

		internal HashAlgorithm Hasher;

		internal Md5Hmac(byte[] secret)
		{
			try
			{
				this.Hasher = nsoftware.Sys.Internal.Public.SSLSockFilter.CreateHashAlgorithm<string>("MD5", '\u001e', 66);
			}
			catch (Exception innerException)
			{
				// A failure to obtain MD5 is rethrown wrapped in ConnectorException2, before
				// HmacKey is set.
				throw new ConnectorException2(innerException);
			}
			this.HmacKey = HmacBase.NormalizeKey(this.Hasher, secret);
		}

		public byte[] ComputeHash(byte[] message)
		{
			return HmacBase.ComputeHmac(this.Hasher, this.HmacKey, message);
		}
	}
}
