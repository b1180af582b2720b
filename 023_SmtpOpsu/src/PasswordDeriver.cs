/*
 * Expands a seed into any number of bytes. It hashes the seed followed by a four-byte big-endian
 * counter that starts at zero, and concatenates the digests. The hash name is kept in Tag, SHA1 by
 * default. DeriveOptions is a field holder used by the other derivers.
 */
using System;
using System.Security.Cryptography;


namespace SmtpOpsu 
{
    /// <summary>
    /// Derives bytes by hashing the seed together with a big-endian counter.
    /// </summary>
    internal sealed class PasswordDeriver : ByteTransform
	{
		public PasswordDeriver() 
		{
			Tag = "SHA1";
		}

		public void SetHashAlgorithm(string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			Tag = value;
		}

        public override byte[] Transform(byte[] rgbSeed, int cbReturn)
        {
			if (rgbSeed == null) throw new ArgumentNullException("rgbSeed");
			if (cbReturn < 0) throw new ArgumentOutOfRangeException("Argument cannot be neagtive (cbReturn).");

			// With SHA1 (20-byte digest) and cbReturn 50, counters 0, 1 and 2 run, and the last
			// pass copies only 10 bytes. A cbReturn of 0 returns an empty array without hashing.
			byte[] result = new byte[cbReturn];
			HashAlgorithm hash = ArrayZeroer.CreateHashAlgorithm(Tag);
			byte[] counterBytes = new byte[4];
			int hashLength = ArrayZeroer.GetHashSize(hash) / 8;
			int counter = 0, offset = 0;
			while (offset < cbReturn)
			{
				counterBytes[0] = (byte)(counter >> 24);
				counterBytes[1] = (byte)(counter >> 16);
				counterBytes[2] = (byte)(counter >> 8);
				counterBytes[3] = (byte)counter;

				byte[] scratch = new byte[rgbSeed.Length];
				DsaEncodedKey.TransformHashBlock<HashAlgorithm>(hash, rgbSeed, 0, rgbSeed.Length, scratch, 0, 'Ś', 288);
				BlockEncryptor2.TransformFinal<HashAlgorithm>(hash, counterBytes, 0, 4, 85, 44);
				byte[] digest = (byte[])ArrayZeroer.GetHashValue(hash);

				if (hashLength <= cbReturn - offset)
				{
					ElGamalParameters.CopyBlock<Array, Array>(digest, 0, result, offset, hashLength, 391, 'Ǧ');
				}
				else
				{
					ElGamalParameters.CopyBlock<Array, Array>(digest, 0, result, offset, cbReturn - offset, 647, '˦');
				}

				// The hash is reinitialized so the next counter block starts from a fresh state.
				SetOfEncoder.InitializeHash<HashAlgorithm>(hash, 910, 939);
				counter++;
				offset += hashLength;
			}

			return result;
		}

		internal sealed class DeriveOptions
		{
			internal string HashName;

			internal string Password;

			internal DeriveOptions()
			{
			}
		}
	}
}
