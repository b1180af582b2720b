using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// MGF1 of PKCS #1 (OAEP and PSS): the mask is Hash(seed || counter) for counter = 0, 1, ...,
	/// cut to the length asked for. The hash is SHA-1 unless o names another.
	/// </summary>
	internal sealed class MaskGenerationFunction
	{
		private string hashName = "SHA1";

		/// <summary>Holds the sink that ClientWrapper forwards its events to.</summary>
		internal struct EventRouter
		{
			internal IConfigSink A;
		}

		/// <summary>Sets the hash by name.</summary>
		internal void o(string name)
		{
			this.hashName = name;
		}

		/// <summary>The mask of the given length from the seed.</summary>
		internal byte[] u(byte[] seed, int length)
		{
			HashAlgorithm hash = CryptoHelper.CreateHashTransform(this.hashName);
			byte[] mask = new byte[length];
			byte[] input = new byte[seed.Length + 4];
			Array.Copy(seed, 0, input, 0, seed.Length);
			int done = 0;
			for (uint counter = 0; done < length; counter++)
			{
				input[seed.Length] = (byte)(counter >> 24);
				input[seed.Length + 1] = (byte)(counter >> 16);
				input[seed.Length + 2] = (byte)(counter >> 8);
				input[seed.Length + 3] = (byte)counter;
				byte[] block = hash.ComputeHash(input);
				int count = Math.Min(block.Length, length - done);
				Array.Copy(block, 0, mask, done, count);
				done += count;
			}
			return mask;
		}
	}
}
