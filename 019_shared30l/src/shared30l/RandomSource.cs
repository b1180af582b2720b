/*
 * Fills buffers with random bytes from an RNGCryptoServiceProvider, and NextIndex turns four of
 * those bytes into an index below limit.
 */
using System.Security.Cryptography;

namespace shared30l
{
	internal sealed class RandomSource 
	{

		private RNGCryptoServiceProvider provider;


		public RandomSource()
		{
			provider = new RNGCryptoServiceProvider ();
		}

		public void FillRandom ( byte[] buffer )
		{
			MelmeTro.RSBLinkButton.K ( provider, buffer, 503, 403 );

		}

		public int NextIndex(int limit)
		{


			byte[] bytes = new byte[4];

			FillRandom(bytes);

			long max = 0x1000000 * bytes[0] + 0x10000 * bytes[1] + 0x100 * bytes[2] + bytes[3];

			// The mask keeps 28 bits; four 0xFF bytes give 268435455 before the modulo, and a
			// limit of 0 throws DivideByZeroException.
			max &= 0x0FFFFFFF; // always positive

			int result = (int)(max % limit);

			return result;
		}

		internal static string JoinParts ( string first, string second, string third, int key1, int key2 )
		{
			return first + second + third;
		}

	}
}
