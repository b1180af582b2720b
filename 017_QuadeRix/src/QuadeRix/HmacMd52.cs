/*
 * Binds the HMAC routine in HmacBase3 to MD5. The constructor obtains the hash algorithm and
 * normalizes the key once, and ComputeHash reuses both for every message. GetDateTimeFormat
 * returns the culture's DateTimeFormat only when selector XOR key equals 53, and null otherwise.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class HmacMd52 : HmacBase3
	{
		internal byte[] KeyBlock;

		internal HashAlgorithm Hash;

		internal HmacMd52(byte[] key)
		{
			try
			{
				this.Hash = SocketConnectionBase.CreateHashAlgorithm<string>("MD5", 848, '\u0378');
			}
			catch (Exception ex)
			{
				ProtocolException ex2 = new ProtocolException(ex);
				throw ex2;
			}
			this.KeyBlock = HmacBase3.NormalizeKey(this.Hash, key);
		}

		public byte[] ComputeHash(byte[] message)
		{
			return HmacBase3.ComputeHmac(this.Hash, this.KeyBlock, message);
		}

		internal static DateTimeFormatInfo GetDateTimeFormat<T>(T culture, short selector, short key) where T : CultureInfo
		{
			DateTimeFormatInfo result = null;
			if (((selector ^ key) - 53) == 0)
			{
				result = culture.DateTimeFormat;
			}
			return result;
		}
	}
}
