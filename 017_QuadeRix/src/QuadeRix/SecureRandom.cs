/*
 * Supplies random bytes from RNGCryptoServiceProvider and bounded random integers built on them,
 * plus a thin WebRequest factory.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using MelmeTro.FeedOps;

namespace QuadeRix
{
	internal sealed class SecureRandom
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ReadBuffer
		{
			internal byte[] Data;
			internal int Length;
		}

		private System.Security.Cryptography.RNGCryptoServiceProvider rng;

		public SecureRandom()
		{
			rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
		}

		public void FillRandomBytes(byte[] buffer)
		{
			Union.K<System.Security.Cryptography.RandomNumberGenerator>(rng, buffer, 589, 561);
		}

		public int NextBelow(int maxValue)
		{
			byte[] array = new byte[4];
			FillRandomBytes(array);
			// The four bytes form a big-endian int masked to its low 28 bits, then reduced mod
			// maxValue: FF FF FF FF gives 268435455, mod 10 gives 5, and maxValue 0 throws.
			long num = (array[0] << 24 | array[1] << 16 | array[2] << 8 | array[3]) & 268435455;
			int num2 = (int)(num % maxValue);
			return num2;
		}

		internal static WebRequest CreateWebRequest<T0>(T0 uri, int seedA, char seedB) where T0 : Uri
		{
			return WebRequest.Create(uri);
		}
	}
}
