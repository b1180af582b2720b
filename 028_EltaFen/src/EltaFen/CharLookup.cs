/*
 * Wraps a cryptographic random generator to fill byte arrays and to pick integers below a bound.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed class CharLookup
	{
		public CharLookup()
		{
			this.rng = new RNGCryptoServiceProvider();
		}

		public void FillRandom(byte[] data)
		{
			InfoExecutor.FillRandomBytes<RandomNumberGenerator>(this.rng, data, 236, 'Ù');
		}

		/// <summary>
		/// Keeps the low 28 bits of a big-endian value built from four random bytes, so the value
		/// is non-negative, then reduces it modulo bound; a bound of 10 gives 0 to 9.
		/// </summary>
		public int NextBelow(int bound)
		{
			byte[] bytes = new byte[4];
			this.FillRandom(bytes);
			long val = ((int)bytes[0] << 24 | (int)bytes[1] << 16 | (int)bytes[2] << 8 | (int)bytes[3]) & 268435455L;
			return (int)(val % (long)bound);
		}

		private RNGCryptoServiceProvider rng;

		internal static char[] charset;
	}
}
