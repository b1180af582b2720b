namespace HttpOpsl
{
	/// <summary>
	/// A mask generator of the RSA padding code: a mask of the asked length from a seed.
	/// </summary>
	internal abstract class ByteTransform
	{
		public abstract byte[] Transform(byte[] seed, int length);
	}

	/// <summary>
	/// MGF1 of the OAEP and PSS paddings (the hash of the seed and a 32-bit counter, block after
	/// block); also the text joiners its callers name.
	/// </summary>
	internal sealed class Mgf1Generator : ByteTransform
	{
		private string hashName = "SHA1";

		/// <summary>Sets the hash the mask is made with (SHA1 unless set).</summary>
		internal void h(string hashName)
		{
			this.hashName = hashName;
		}

		public override byte[] Transform(byte[] seed, int length)
		{
			byte[] mask = new byte[length];
			byte[] input = new byte[seed.Length + 4];
			System.Array.Copy(seed, 0, input, 0, seed.Length);
			using (System.Security.Cryptography.HashAlgorithm hash = System.Security.Cryptography.HashAlgorithm.Create(this.hashName))
			{
				int done = 0;
				for (uint counter = 0; done < length; counter++)
				{
					input[seed.Length] = (byte)(counter >> 24);
					input[seed.Length + 1] = (byte)(counter >> 16);
					input[seed.Length + 2] = (byte)(counter >> 8);
					input[seed.Length + 3] = (byte)counter;
					byte[] block = hash.ComputeHash(input);
					int count = System.Math.Min(block.Length, length - done);
					System.Array.Copy(block, 0, mask, done, count);
					done += count;
				}
			}
			return mask;
		}

		/// <summary>The two values joined as text.</summary>
		internal static string E<T0, T1>(T0 first, T1 second, int key1, char key2)
		{
			return string.Concat(first, second);
		}

		/// <summary>The two values joined as text.</summary>
		internal static string Concat<T0, T1>(T0 first, T1 second, int key1, char key2)
		{
			return string.Concat(first, second);
		}
	}
}
