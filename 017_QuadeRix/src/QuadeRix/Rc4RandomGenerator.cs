using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// RC4 keystream generator. Its output is reproducible from the seed,
	/// so it is only suitable for applications which require repeatability.
	/// </summary>
	internal sealed class Rc4RandomGenerator : RandomNumberGenerator
	{
		private AttributeValue.Rc4State rc4;

		/// <summary>
		/// Construction of an object.
		/// </summary>
		public Rc4RandomGenerator()
		{
			rc4 = new AttributeValue.Rc4State();
			rc4.Permutation = new int[256];
			rc4.Indexes = new int[2];
			rc4.Indexes[0] = rc4.Indexes[1] = 0;
		}
		
		/// <summary>
		/// Initializes the RC4 state from the key.
		/// </summary>
		/// <param name="key">Secret key to seed the keystream.</param>
		public void Seed(byte[] key)
		{
			rc4.Indexes[0] = rc4.Indexes[1] = 0;

			if (key == null || key.Length == 0)
			{
				return;
			}

			for (int i = 0; i < 256; i++)
			{
				rc4.Permutation[i] = i;
			}

			int j = 0;
			int n1 = 0;

			for (int i = 0; i < 256; i++)
			{
				j = (j + rc4.Permutation[i] + key[i % key.Length]) & 255;
				n1 = rc4.Permutation[i];
				rc4.Permutation[i] = rc4.Permutation[j];
				rc4.Permutation[j] = n1;
			}
		}

		/// <summary>
		/// Returns the array of ints that holds the permutation state of this generator.
		/// </summary>
		/// <returns>int[].</returns>
		public int[] GetState()
		{
			return rc4.Permutation;
		}
		
		public override void GetBytes(byte[] data)
		{
            PpmdEncodeStream.FillNonZeroRandom<RandomNumberGenerator>(this, data, 933, 1012);
		}
		
		/// <summary>
		/// Fills the array with the next bytes of the keystream.
		/// </summary>
		/// <param name="data">a byte array to be filled.</param>
		public override void GetNonZeroBytes(byte[] data)
		{
			int saveActionObject_resultMark = 0;

			if (data == null || data.Length <= 0)
			{
				return;
			}

			int i = rc4.Indexes[0];
			int j = rc4.Indexes[1];
			int n1 = 0;

			for (int n = 0; n < data.Length; n++)
			{
				i = (i + 1) & 255;
				j = (j + rc4.Permutation[i]) & 255;

				n1 = rc4.Permutation[i];
				rc4.Permutation[i] = rc4.Permutation[j];
				rc4.Permutation[j] = n1;

				data[saveActionObject_resultMark++] = (byte)(rc4.Permutation[(rc4.Permutation[i] + rc4.Permutation[j]) & 255]);
			}
			rc4.Indexes[0] = i;
			rc4.Indexes[1] = j;
		}
	}
}
