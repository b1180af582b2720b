/*
 * Turns a password, a salt and a hash name into key and IV bytes. Callers set the hash name,
 * password and salt through the setters, then call ComputeHmacParts. That method asks
 * DeriveHmacKey for key.Length plus iv.Length bytes in one pass and splits them, key first.
 * DeriveHmacKey hands any name that contains "hmac" after normalization to Pbkdf2Deriver, and uses
 * any other name as a plain digest that it chains over repeated rounds.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu 
{
    /// <summary>
    /// Derives keys from a password, using PBKDF2 for HMAC algorithms and iterated digest chaining otherwise.
    /// </summary>
	internal sealed class HmacDeriver
    {
		/// <summary>
		/// Salt passed to DeriveHmacKey; SetKeyBytes sets it, and it is empty by default.
		/// </summary>
		private byte[] salt;

		private PasswordDeriver.DeriveOptions options;

		public void SetHashName(string value)
		{
			options.HashName = value;
		}

		public void SetPassword(string value)
		{
			options.Password = value;
		}

		public void SetKeyBytes(byte[] value)
		{
			salt = value;
		}

		/// <summary>
		/// Fills key and iv in place, and either may be null; with both null, zero bytes are
		/// derived. With a 16-byte key and an 8-byte iv, 24 bytes are derived: bytes 0-15 go to key
		/// and bytes 16-23 go to iv.
		/// </summary>
		public void ComputeHmacParts(int iterations, byte[] key, byte[] iv, bool digestAfterPassword)
		{
			int totalLength = 0;

			if (key != null)
            {
                totalLength += key.Length;
            }

            if (iv != null)
            {
                totalLength += iv.Length;
            }

            byte[] derived = DeriveHmacKey(iterations, options.HashName, options.Password, salt, totalLength, digestAfterPassword);
			int offset = 0;
            if (key != null)
			{
				ElGamalParameters.CopyBlock<Array, Array>(derived, offset, key, 0, key.Length, 306, 'œ');
				offset += key.Length;
			}
            if (iv != null)
			{
				ElGamalParameters.CopyBlock<Array, Array>(derived, offset, iv, 0, iv.Length, 375, 'Ė');
			}
        }


        public static byte[] DeriveHmacKey(int iterations, string hashName, string password, byte[] salt, int length, bool digestAfterPassword)
        {
            if (XOAuth2Mechanism.IndexOfText<string, string>(AttachmentPart.NormalizeText<string>(hashName, 161, 140), "hmac", '\u03A2', 927) >= 0)
            {
                Pbkdf2Deriver deriver = new Pbkdf2Deriver();
                deriver.SetHashName(hashName);
                // Pbkdf2Deriver takes its length in bits, so 24 bytes becomes 192.
                deriver.SetDerivedKeyLength(length * 8);
                deriver.SetPassword(CertificateCodec.EncodeDefault(password));
                deriver.SetIterationCount(iterations);
                deriver.SetSalt(salt);
                return deriver.DeriveKeyBytes();
            }
            else
            {
                // Digest chaining: each outer round yields one digest, whose bytes are appended to
                // result until length is reached. MD5 (16 bytes) with length 24 runs two outer
                // rounds and keeps 8 bytes of the second.
                HashAlgorithm hash = ArrayZeroer.CreateHashAlgorithm(hashName);

                byte[] passwordBytes = EmptyBytes;
                if (password != null && LimitedStream.GetStringLength<string>(password, 308, 317) > 0)
                {
                    passwordBytes = CertificateCodec.EncodeDefault(password);
                }

                // Replacing a null salt keeps the salt.Length call below from failing; only the
                // local parameter changes.
                if (salt == null)
                {
                    salt = EmptyBytes;
                }

                byte[] result = new byte[length];
                byte[] digest = EmptyBytes;
                int digestIndex = 0;
                int outputIndex = 0;
                while (outputIndex < length)
                {
                    SetOfEncoder.InitializeHash<HashAlgorithm>(hash, 716, 745);
                    // digestAfterPassword decides whether the previous round's digest is hashed
                    // before or after the password. In the first round the digest is empty, so the
                    // order matters only from the second round on.
                    if (!digestAfterPassword)
                    {
                        DsaEncodedKey.TransformHashBlock<HashAlgorithm>(hash, digest, 0, digest.Length, digest, 0, 'ƿ', 453);
                    }
                    DsaEncodedKey.TransformHashBlock<HashAlgorithm>(hash, passwordBytes, 0, passwordBytes.Length, passwordBytes, 0, '`', 26);
                    if (digestAfterPassword)
                    {
                        DsaEncodedKey.TransformHashBlock<HashAlgorithm>(hash, digest, 0, digest.Length, digest, 0, 'ǋ', 433);
                    }
                    BlockEncryptor2.TransformFinal<HashAlgorithm>(hash, salt, 0, salt.Length, 547, 602);
                    digest = (byte[])ArrayZeroer.GetHashValue(hash);

                    // Rounds after the first rehash the digest alone; with iterations of 1 or less
                    // this loop does not run.
                    for (int round = 1; round < iterations; round++)
                    {
                        SetOfEncoder.InitializeHash<HashAlgorithm>(hash, 560, 533);
                        digest = MacDataEncoder.ComputeMac<HashAlgorithm>(hash, digest, 955, 919);
                    }

                    while (outputIndex < length && digestIndex < digest.Length)
                    {
                        result[outputIndex++] = digest[digestIndex++];
                    }

                    // Each new digest is read from its first byte.
                    digestIndex = 0;
                }

                return result;
            }
		}

		/// <summary>
		/// Defaults are MD5, an empty password and an empty salt, so every field has a value before
		/// any setter is called.
		/// </summary>
		public HmacDeriver()
		{
			options = new PasswordDeriver.DeriveOptions();
			options.HashName = "MD5";
			options.Password = "";
			salt = new byte[0];
		}

		private static byte[] EmptyBytes = new byte[0];
	}
}
