using System.Security.Cryptography;

namespace HttpOpsl
{
	/// <summary>The smaller of two counts, as the hash and channel code clamp their chunks.</summary>
	internal sealed class ClampHelper
	{
		internal static int L(int first, int second, int key1, int key2)
		{
			return System.Math.Min(first, second);
		}
	}

	/// <summary>The text joiner the connection and log code calls.</summary>
	internal sealed class StringConcat
	{
		internal static string E<T0, T1>(T0 first, T1 second, int key1, int key2)
		{
			return string.Concat(first, second);
		}
	}

	/// <summary>
	/// A random source for key generation backed by a cryptographic generator; also joins the
	/// pieces of a message or header.
	/// </summary>
	internal sealed class InfoBuilder : System.Random
	{
		private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

		protected override double Sample()
		{
			byte[] buffer = new byte[8];
			this.generator.GetBytes(buffer);
			return (System.BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
		}

		public override int Next()
		{
			return (int)(Sample() * int.MaxValue);
		}

		public override int Next(int minValue, int maxValue)
		{
			return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
		}

		public override void NextBytes(byte[] buffer)
		{
			this.generator.GetBytes(buffer);
		}

		internal static string Join(string[] parts)
		{
			return string.Concat(parts);
		}

		internal static string S(string[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}
	}

	/// <summary>
	/// The DSA algorithm type ManagedDsa implements; also hash set-up and hex formatting of status
	/// codes.
	/// </summary>
	internal abstract class HashInitializer : DSA
	{
		/// <summary>The domain parameters p, q and g, and the public value y.</summary>
		internal BigNumber x, b, I, s;

		/// <summary>The j of the domain parameters, when known.</summary>
		internal BigNumber r;

		/// <summary>Whether the FIPS 186 key generation is used.</summary>
		internal bool n;

		/// <summary>The generation counter.</summary>
		internal int hp;

		/// <summary>Resets the hash to its initial state.</summary>
		internal static void C<T0>(T0 hash, int key1, int key2) where T0 : HashAlgorithm
		{
			hash.Initialize();
		}

		/// <summary>The number in the format given (X8: eight upper-case hex digits).</summary>
		internal static string D<T0>(ref int value, T0 format, int key1, int key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}
	}
}
