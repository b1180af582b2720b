/*
 * Turns a password and salt into key bytes. When the algorithm name mentions HMAC it uses a PBKDF2
 * generator, and otherwise it uses a repeated-digest scheme. An instance keeps a hash name,
 * password and salt set through its setters, with MD5, an empty password and an empty salt as
 * defaults. DeriveKeyParts then asks the static DeriveKey for one output long enough to fill both
 * a key and an IV.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MelmeTro; 

namespace AS2Connector34y
{
    internal sealed class KeyDerivation
    {
        public static byte[] DeriveKey(int iterations, string algorithm, string password, byte[] salt, int length, bool appendPrevious)
        {
            // The check is case-insensitive and matches anywhere in the name, so "HMACSHA1" takes
            // this branch. The requested length is converted from bytes to bits for the generator.
            if (algorithm.ToLower().IndexOf("hmac") >= 0)
            {
                Pbkdf2Generator generator = new Pbkdf2Generator();
                generator.SetAlgorithmName(algorithm);
                generator.SetKeyLengthBits(length * 8);
                generator.SetPassword(CertificateCodec.EncodeDefault(password));
                generator.SetIterationCount(iterations);
                generator.SetSalt(salt);
                return generator.DeriveKey();
            }
            else
            {
                HashAlgorithm hs = HashAlgorithm.Create(algorithm);

                byte[] kkey = Empty;
                // A null or empty password adds no bytes to the digest rather than failing.
                if (password != null && password.Length > 0)
                {
                    kkey = CertificateCodec.EncodeDefault(password);
                }

                if (salt == null)
                {
                    salt = Empty;
                }

                byte[] final = new byte[length];
                byte[] p1 = Empty;
                int count = 0;
                int counter = 0;
                int j;

                // Each round yields one digest. With MD5 (16 bytes) and length 24, round one fills
                // bytes 0–15, and the first 8 bytes of round two fill bytes 16–23. Later rounds
                // feed in the previous digest, before the password by default or after it when
                // appendPrevious is set. In round one p1 is empty, so the order doesn't matter
                // there.
                while (count < length)
                {
                    hs.Initialize();
                    if (!appendPrevious)
                    {
                        hs.TransformBlock(p1, 0, p1.Length, p1, 0);
                    }
                    hs.TransformBlock(kkey, 0, kkey.Length, kkey, 0);

                    if (appendPrevious)
                    {
                        hs.TransformBlock(p1, 0, p1.Length, p1, 0);
                    }

                    hs.TransformFinalBlock(salt, 0, salt.Length);

                    p1 = hs.Hash;
                    // The first hash counts as one iteration, so iterations of 0 or 1 leave a
                    // single digest per round.
                    for (j = 1; j < iterations; j++)
                    {
                        hs.Initialize();
                        p1 = hs.ComputeHash(p1);
                    }

                    for (j = 0; (count < length) && (j < p1.Length); j++)
                    {
                        final[count] = p1[j]; ++count;
                    }
                    counter++;
                }
                return final;
            }
        }

        private string password;
        private byte[] salt;

        public void SetHashAlgorithm(string name)
	    {
		    this.settings.f = name;
	    }
        public void SetPassword(string value)
	    {
		    this.password = value;
	    }
        public void SetSalt(byte[] value)
	    {
		    this.salt = value;
	    }

        /// <summary>
        /// Sizes one derivation to key.Length plus iv.Length and hands out its bytes in order. With
        /// an 8-byte key and an 8-byte IV, bytes 0–7 go to key and bytes 8–15 go to iv. A null
        /// array is skipped and takes no bytes. Both arrays are filled in place, so callers must
        /// allocate them at the sizes they want.
        /// </summary>
        public void DeriveKeyParts(int iterations, byte[] key, byte[] iv, bool appendPrevious)
	    {
		    int k = 0;
		    if (key != null)
		    {
			    k += key.Length;
		    }
		    if (iv != null)
		    {
			    k += iv.Length;
		    }
		    byte[] array = AS2Connector34y.KeyDerivation.DeriveKey(iterations, this.settings.f, this.password, this.salt, k, appendPrevious);

            int j = 0;

            if (key != null)
		    {
			    Buffer.BlockCopy(array, j, key, 0, key.Length);
			    j += key.Length;
		    }
		    if (iv != null)
		    {
			    Buffer.BlockCopy(array, j, iv, 0, iv.Length);
			    j += iv.Length;
            }
        }

		private MelmeTro.As2connectorOps.AppLock.AppLockSettings settings;
	public KeyDerivation()
	{
		this.settings = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();
		this.settings.f = "MD5";
		this.password = "";
		this.salt = new byte[0];
	}

	private static byte[] Empty = new byte[0];
    }
}
