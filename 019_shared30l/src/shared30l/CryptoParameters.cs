/*
 * An octet-string type with static helpers for a symmetric algorithm's key or feedback size,
 * Array.Clone, Math.Min and string concatenation. Each helper returns once key XOR check matches
 * its constant.
 */
using System;
using System.Security.Cryptography;

namespace shared30l
{
	internal sealed class CryptoParameters : Asn1OctetString
	{
		public CryptoParameters() : base()
		{
		}

		/// <summary>
		/// An XOR of 31 returns KeySize and 32 returns FeedbackSize. Any other value keeps the loop
		/// running.
		/// </summary>
		internal static int GetKeyOrFeedbackSize(System.Security.Cryptography.SymmetricAlgorithm algorithm, int key, int check)
		{
			for (;;)
			{
				switch (check ^ key)
				{
				case 31:
					return algorithm.KeySize;

				case 32:
					return algorithm.FeedbackSize;
				}
			}
		}

		internal static object CloneArray(System.Array source, int key, int check)
		{
			while ((check ^ key) != 31)
			{
			}
			return source.Clone();
		}

		internal static int GetMinimum(int first, int second, int key, int check)
		{
			while ((check ^ key) != 31)
			{
			}
			return System.Math.Min(first, second);
		}

		/// <summary>
		/// ContentTypeAttribute passes 514 and 541, whose XOR is 31, so the two strings are joined
		/// at once.
		/// </summary>
		internal static string ConcatStrings(string first, string second, int key, int check)
		{
			while ((check ^ key) != 31)
			{
			}
			return first + second;
		}
	}
}
