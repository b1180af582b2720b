/*
 * Supplies System.Random-style values from a cryptographic RandomNumberGenerator rather than a
 * seeded sequence, so each call draws fresh random bytes.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	//Implements a System.Random equivalent which uses the Random Number Generator
	//to genrate the random values
	internal sealed class KeySizeGetter : System.Random
	{
		private RandomNumberGenerator rng;
		private byte[] scratch;

		public KeySizeGetter()
		{
			this.rng = ArrayZeroer.CreateRandomNumberGenerator("RNG");
			this.scratch = new byte[4];
		}

		/// <summary>
		/// Four random bytes are read as an int and the sign bit is cleared, giving 0 to
		/// int.MaxValue.
		/// </summary>
		public override int Next()
		{
			SecureMailSession.FillRandomBytes<System.Random>(this, this.scratch, 'Ȑ', 'ȇ');

			return RsaCrtKeySpec.ReadInt32(this.scratch, 0, 607, 'ɐ') & 0x7FFFFFFF;
		}

		public override int Next(int maxValue)
		{
			if (maxValue < 0)
			{
				throw new ArgumentOutOfRangeException("maxValue");
			}

			return this.Next(0, maxValue);
		}

		/// <summary>
		/// Scales NextDouble over the range, subtracts 0.5 and passes it through RoundValue, then
		/// clamps the result between minValue and maxValue inclusive.
		/// </summary>
		public override int Next(int minValue, int maxValue)
		{
			if (minValue > maxValue)
			{
				throw new ArgumentOutOfRangeException("minValue is greater than maxValue.");
			}

			return (int)Math.Min(Math.Max(LimitedStream.RoundValue(minValue + (WideKeyAlgorithm.NextRandomDouble<System.Random>(this, 174, 140) *
												(maxValue - minValue)) - 0.5, 0, MidpointRounding.AwayFromZero, 1008, 954), (double)minValue), (double)maxValue);
		}

		public override void NextBytes(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentOutOfRangeException("buffer");
			}

			ArrayZeroer.FillRandom(this.rng, buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Divides a random uint by 2^32, so results run from 0 to just below 1; uint.MaxValue
		/// gives about 0.99999999977.
		/// </summary>
		public override double NextDouble()
		{
			SecureMailSession.FillRandomBytes<System.Random>(this, this.scratch, 'ɽ', 'ɪ');
			uint i = EcdhKeyExchange.ReadUInt32Value(this.scratch, 0, 466, 'ǿ');
			double result = ((double)i / ((double)uint.MaxValue + (double)1));

			return result;
		}

		internal static int GetFeedbackSize<T0>(T0 a, int b, short c) where T0 : SymmetricAlgorithm
		{
			return a.FeedbackSize;
		}
	}
}
