/*
 * Supplies cryptographic random data from an RNGCryptoServiceProvider kept in a nested
 * SftpUpload.RandomSource holder, which is created with each instance. NextBoundedInt draws four
 * fresh bytes through FillRandomBytes on every call.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace SFTPConnector10U
{
	internal sealed class RandomSource
	{
		public RandomSource()
		{
			this.source.Rng = new RNGCryptoServiceProvider();
		}

		public void FillRandomBytes(byte[] A)
		{
			BufferFiller.e<RandomNumberGenerator>(this.source.Rng, A, 96, 38);
		}

		public int NextBoundedInt(int bound)
		{
			byte[] array = new byte[4];
			this.FillRandomBytes(array);
			// The bytes form a big-endian value with its top four bits masked off, so it lies
			// between 0 and 268435455 and the remainder falls in [0, bound) for a positive bound.
			// A bound of 0 throws DivideByZeroException. For example, bytes FF 00 00 05 give
			// 251658245, and modulo 10 that is 5.
			long num = (array[0] << 24 | array[1] << 16 | array[2] << 8 | array[3]) & 268435455L;
			return (int)(num % bound);
		}

		internal static string JoinValues<T0, T1>(T0 A, T1 T, char X, short z)
		{
			if (((z ^ X) - 89) != 0)
			{
				return null;
			}
			return string.Concat((object)A, (object)T);
		}

		internal static long GetAddressValue<T0>(T0 A, int y, int x) where T0 : IPAddress
		{
			if (((y ^ x) - 31) != 0)
			{
				return 12L;
			}
			return A.Address;
		}

		private MelmeTro.SftpconnectorOps.SftpUpload.RandomSource source = new MelmeTro.SftpconnectorOps.SftpUpload.RandomSource();

		internal sealed class UploadSession
		{
			internal UploadSession()
			{
			}

			internal int Position;

			internal int Offset;

			internal bool IsFinal;

			internal ChainedStream Handler;

			internal bool IsEnabled;

			internal int Retries;

			internal long TotalBytes;

			internal int Flags;

			internal bool IsLocked;
		}
	}
}
