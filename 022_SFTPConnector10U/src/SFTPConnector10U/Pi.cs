/*
 * Derives key bytes from passwords, salts and seeds with named hash algorithms, and sets up a
 * 64-bit block cipher with its encrypt and decrypt transforms. PbkdfKeyDeriver repeats salt and
 * password into 64-byte blocks and hashes them with a diversifier of 1, 2 or 3, adding each digest
 * back into its input in the PKCS #12 manner. Pkcs12KeyGenerator hashes a seed with a rising
 * counter, and HmacHelper2 either hands off to Pbkdf2Deriver or chains iterated digests. Setters
 * replace the defaults from the constructors and are read only when a derivation runs.
 * CustomBlockCipher builds CipherEncryptor2 and CipherDecryptor, which build their key schedule
 * the same way and pick core routines by mode.
 */
using System;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class PbkdfKeyDeriver
	{
		private string password;

		private byte[] salt;

		private ReservedTypes.NamedValue hashName;

		public void SetHashAlgorithmName(string a)
		{
			hashName.Name = (a as string);
		}

		public void SetPassword(string a)
		{
			password = a;
		}

		public void SetSalt(byte[] a)
		{
			salt = a;
		}

		/// <summary>
		/// The diversifier is 64 bytes of 1; a is the iteration count and b the number of bytes
		/// wanted. DeriveSecondKey and DeriveThirdKey differ only in using 2 and 3.
		/// </summary>
		public byte[] DeriveFirstKey(int a, int b)
		{
			byte[] array = new byte[64];
			for (int i = 0; i < 64; i++)
			{
				(array as byte[])[i] = 1;
			}
			return (byte[])DeriveKey(a, array, b);
		}

		public byte[] DeriveSecondKey(int a, int b)
		{
			byte[] array = new byte[64];
			for (int i = 0; i < 64; i++)
			{
				(array as byte[])[i] = 2;
			}
			return DeriveKey(a, array, b) as byte[];
		}

		public byte[] DeriveThirdKey(int a, int b)
		{
			byte[] array = new byte[64];
			for (int i = 0; i < 64; i++)
			{
				(array as byte[])[i] = 3;
			}
			return (byte[])DeriveKey(a, array, b);
		}

		private byte[] DeriveKey(int a, byte[] b, int c)
		{
			HashAlgorithm hash = EdiintMessageStream.GetHashAlgorithm(hashName.Name, '\u015B', '\u0104') as HashAlgorithm;
			int num = hash.HashSize / 8;
			byte[] saltBlock;
			// An empty salt or password adds no bytes to I.
			if (salt == null || salt.Length == 0)
			{
				saltBlock = SftpConnectionBase.EmptyBytes;
			}
			else
			{
				// The salt is repeated up to the next multiple of 64 bytes. An 8-byte salt becomes
				// eight copies in 64 bytes, and a 65-byte salt fills 128 bytes.
				saltBlock = new byte[64 * (int)Math.Ceiling((double)salt.Length / 64.0)];
				for (int i = 0; i < saltBlock.Length; i++)
				{
					saltBlock[i] = salt[i % salt.Length];
				}
			}
			byte[] passwordBlock;
			byte[] passwordBytes = GetPasswordBytes();
			if (passwordBytes == null || passwordBytes.Length == 0)
			{
				passwordBlock = SftpConnectionBase.EmptyBytes;
			}
			else
			{
				passwordBlock = new byte[64 * (int)Math.Ceiling((double)passwordBytes.Length / 64.0)];
				for (int i = 0; i < passwordBlock.Length; i++)
				{
					passwordBlock[i] = passwordBytes[i % passwordBytes.Length];
				}
			}
			ByteBuffer inputBuffer = new ByteBuffer();
			inputBuffer.Append(saltBlock);
			inputBuffer.Append(passwordBlock);
			byte[] b2 = inputBuffer.ToArray();
			// With MD5 (16-byte digest) and c = 24, two rounds run and yield 32 bytes, which are
			// later cut to 24.
			int num2 = (int)Math.Ceiling((double)c / (double)num);
			byte[] array = SftpConnectionBase.EmptyBytes;
			for (int i = 0; i < num2; i++)
			{
				hash.Initialize();
				hash.TransformBlock(b, 0, b.Length, b, 0);
				hash.TransformFinalBlock(b2, 0, b2.Length);
				byte[] block = CryptoHelper.Y(hash);
				// With a of 0 or 1 this loop is skipped and the single digest is used.
				for (int j = 1; j < a; j++)
				{
					hash.Initialize();
					block = hash.ComputeHash(block);
				}
				// B is the digest repeated to 64 bytes, so a 16-byte digest appears four times.
				byte[] array2 = new byte[64];
				for (int j = 0; j < array2.Length; j++)
				{
					array2[j] = block[j % block.Length];
				}
				for (int j = 0; j < b2.Length / 64; j++)
				{
					int k = 1;
					for (int l = 63; l >= 0; l--)
					{
						k += (b2[j * 64 + l] & 0xFF) + (array2[l] & 0xFF);
						b2[j * 64 + l] = (byte)k;
						k >>= 8;
					}
				}
				// Grows the output by this round's digest.
				byte[] array3 = PemCodec.CopyBytes(array);
				array = new byte[array3.Length + block.Length];
				Array.Copy(array3, 0, array, 0, array3.Length);
				Array.Copy(block, 0, array, array3.Length, block.Length);
			}
			ByteBuffer outputBuffer = new ByteBuffer();
			outputBuffer.Append(array);
			// Trims the concatenated digests to the requested length c.
			object obj4 = outputBuffer.GetRange(0, c);
			return (byte[])obj4;
		}

		private byte[] GetPasswordBytes()
		{
			byte[] array;
			object obj;
			if (password.Length == 0)
			{
				obj = SftpConnectionBase.EmptyBytes;
			}
			else
			{
				// Room for two bytes per character plus two more; any byte the encoder does not
				// write stays zero.
				array = new byte[(password.Length + 1) * 2];
				ReflectionHelpers.GetEncoding(1016, 1010).GetBytes(password, 0, password.Length, (byte[])array, 0);
				obj = (byte[])array;
			}
			return obj as byte[];
		}

		public PbkdfKeyDeriver()
		{
			hashName = new ReservedTypes.NamedValue();
			hashName.Name = "MD5";
			password = "";
			salt = new byte[0];
		}
	}
	/// <summary>
	/// Defaults to SHA1. Description holds the hash name that Transform looks up.
	/// </summary>
	internal sealed class Pkcs12KeyGenerator : ByteTransformer
	{
		public Pkcs12KeyGenerator()
		{
			Description = "SHA1";
		}

		public void SetHashName(string a)
		{
			if (a == null)
			{
				throw new ArgumentNullException("value");
			}
			Description = a;
		}

		/// <summary>
		/// The output is hash(seed || counter) for counters 0, 1, 2 and so on, each as 4 big-endian
		/// bytes, concatenated and cut to n, as in MGF1. For n = 50 with SHA1's 20-byte digest,
		/// counters 0 to 2 give 20 + 20 + 10 bytes. An n of 0 returns an empty array without
		/// hashing.
		/// </summary>
		public override byte[] Transform(byte[] a, int n)
		{
			if (a == null)
			{
				throw new ArgumentNullException("rgbSeed");
			}
			if (n < 0)
			{
				throw new ArgumentOutOfRangeException("Argument cannot be neagtive (cbReturn).");
			}
			object obj = new byte[n];
			object obj2 = CryptoHelper.v(Description);
			object obj3 = new byte[4];
			int num = (obj2 as HashAlgorithm).HashSize / 8;
			int i = 0;
			int num2 = 0;
			while (num2 < n)
			{
				(obj3 as byte[])[0] = (byte)(i >> 24);
				(obj3 as byte[])[1] = (byte)(i >> 16);
				(obj3 as byte[])[2] = (byte)(i >> 8);
				(obj3 as byte[])[3] = (byte)i;
				byte[] buffer = new byte[a.Length];
				(obj2 as HashAlgorithm).TransformBlock(a, 0, a.Length, (object)buffer as byte[], 0);
				(obj2 as HashAlgorithm).TransformFinalBlock((object)obj3 as byte[], 0, 4);
				byte[] array = CryptoHelper.Y(obj2 as HashAlgorithm);
				// Only the last block can be partial.
				if (num <= n - num2)
				{
					Array.Copy((Array)((object)array as byte[]), 0, obj as byte[], num2, num);
				}
				else
				{
					Array.Copy((Array)((object)array as byte[]), 0, (Array)(byte[])obj, num2, n - num2);
				}
				(obj2 as HashAlgorithm).Initialize();
				i++;
				num2 += num;
			}
			return (byte[])obj;
		}
	}
	internal sealed class HmacHelper2
	{
		private GT.HmacParameters h;

		private static byte[] emptyBytes = new byte[0];

		public void SetHashName(string a)
		{
			h.p = (a as string);
		}

		public void SetPassword(string a)
		{
			h.U = (a as string);
		}

		public void SetData(byte[] a)
		{
			h.w = (a as byte[]);
		}

		/// <summary>
		/// Derives exactly enough bytes for b and c together, then fills b from the start and c
		/// from where b ended. A null segment is skipped. For b of 16 and c of 8, 24 bytes are
		/// derived: bytes 0-15 go to b and 16-23 to c.
		/// </summary>
		public void HashSegments(int a, byte[] b, byte[] c, bool d)
		{
			int num = 0;
			if (b != null)
			{
				num += b.Length;
			}
			if (c != null)
			{
				num += c.Length;
			}
			object obj = ComputeHmac(a, h.p, h.U, h.w, num, d);
			int num2 = 0;
			if (b != null)
			{
				Array.Copy((Array)((object)obj as byte[]), num2, b, 0, b.Length);
				num2 += b.Length;
			}
			if (c != null)
			{
				Array.Copy((Array)(byte[])obj, num2, c, 0, c.Length);
				num2 += c.Length;
			}
		}

		/// <summary>
		/// When the looked-up name contains "hmac", derivation goes to Pbkdf2Deriver with c's UTF-8
		/// bytes as salt, d as password, a as the iteration count and e*8 bits of key. Otherwise
		/// rounds of iterated hashing are appended until e bytes exist.
		/// </summary>
		public static byte[] ComputeHmac(int a, string b, string c, byte[] d, int e, bool f)
		{
			byte[] array;
			if (TextSearchHelper.FindTextIndex(SetOfAttributeEntries.ReadEnvironmentVariable(b, 900, 1008), "hmac", 503, 413) >= 0)
			{
				object obj = new Pbkdf2Deriver();
				(obj as Pbkdf2Deriver).SetAlgorithmName(b);
				(obj as Pbkdf2Deriver).SetKeyLength(e * 8);
				(obj as Pbkdf2Deriver).SetSalt(PemCodec.EncodeUtf8(c));
				(obj as Pbkdf2Deriver).SetIterationCount(a);
				((Pbkdf2Deriver)obj).SetPassword(d);
				array = (obj as Pbkdf2Deriver).DeriveKey();
			}
			else
			{
				object obj = CryptoHelper.v(b);
				byte[] array2 = emptyBytes;
				// A null or empty c and a null d both become empty input.
				if (c != null && c.Length > 0)
				{
					array2 = PemCodec.EncodeUtf8(c);
				}
				if (d == null)
				{
					d = emptyBytes;
				}
				object obj2 = new byte[e];
				byte[] array3 = emptyBytes;
				int num2 = 0;
				int num3 = 0;
				while (num3 < e)
				{
					(obj as HashAlgorithm).Initialize();
					// f decides whether the previous digest is hashed before c's bytes (false) or
					// after them (true). In the first round that digest is empty.
					if (!f)
					{
						(obj as HashAlgorithm).TransformBlock((byte[])array3, 0, (array3 as byte[]).Length, (byte[])array3, 0);
					}
					(obj as HashAlgorithm).TransformBlock((byte[])array2, 0, ((object)array2 as byte[]).Length, (object)array2 as byte[], 0);
					if (f)
					{
						(obj as HashAlgorithm).TransformBlock((byte[])array3, 0, (array3 as byte[]).Length, (byte[])array3, 0);
					}
					(obj as HashAlgorithm).TransformFinalBlock(d, 0, d.Length);
					array3 = CryptoHelper.Y(obj as HashAlgorithm);
					for (int i = 1; i < a; i++)
					{
						(obj as HashAlgorithm).Initialize();
						array3 = (obj as HashAlgorithm).ComputeHash((byte[])array3);
					}
					// Copies from the start of each digest. With MD5 and e = 24, the first round
					// gives 16 bytes and the second 8; num2 is reset after each round.
					for (int i = 0; i < array3.Length && num3 < e; i++)
					{
						(obj2 as byte[])[num3++] = array3[num2++];
					}
					num2 = 0;
				}
				array = (byte[])obj2;
			}
			return (byte[])array;
		}

		public HmacHelper2()
		{
			h.p = "MD5";
			h.U = "";
			h.w = new byte[0];
		}
	}
	/// <summary>
	/// Key sizes are in bits, 8 to 128 in steps of 8. The block is fixed at 64 bits and the
	/// defaults are a 64-bit key, CBC mode and no padding.
	/// </summary>
	internal class CustomBlockCipher : SymmetricCipherBase
	{
		public CustomBlockCipher()
		{
			KeySizes[] obj = new KeySizes[1];
			obj[0] = new KeySizes(8, 128, 8);
			LegalKeySizesValue = (KeySizes[])obj;
			obj = new KeySizes[1];
			obj[0] = new KeySizes(64, 64, 0);
			LegalBlockSizesValue = (KeySizes[])obj;
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 64;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// Bit sizes are divided by 8 for byte counts, so 64 bits gives an 8-byte key or IV.
			SetKey(CryptoHelper.F(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIv(CryptoHelper.F(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] n, byte[] i)
		{
			object obj = new CipherDecryptor(n, i, ModeValue, PaddingValue);
			return (ICryptoTransform)obj;
		}

		public override ICryptoTransform CreateEncryptor(byte[] z, byte[] i)
		{
			object obj = new CipherEncryptor2(z, i, ModeValue, PaddingValue);
			return (ICryptoTransform)obj;
		}
	}
	internal sealed class CipherEncryptor2 : CipherModeTransform
	{
		private int[] keySchedule;

		internal CipherEncryptor2(byte[] n, byte[] i, CipherMode g, PaddingMode j)
			: base(i, 8, 8, g, j)
		{
			// The key schedule is built once per transform from key n.
			keySchedule = CipherCore.Y(n);
			supportsMultiBlock = true;
			isReusable = true;
		}

		protected override void EncryptBlock()
		{
			CipherCore.T(feedbackRegister, keySchedule);
		}
	}
	internal sealed class CipherDecryptor : CipherTransformBase
	{
		internal static void AppendItem<T0, T1>(T0 list, T1 value, int key1, int key2) where T0 : System.Collections.ArrayList { list.Add(value); }
		internal CipherDecryptor(byte[] n, byte[] k, CipherMode g, PaddingMode j)
			: base(k, 8, 8, g, j)
		{
			Indices = CipherCore.Y(n);
			supportsMultiBlock = true;
			isReusable = true;
		}

		/// <summary>
		/// In CFB and OFB the register goes through the same routine CipherEncryptor2 uses, since
		/// those modes only run the cipher forward over the feedback register. Other modes use a
		/// separate routine.
		/// </summary>
		protected override void ProcessBlock()
		{
			if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
			{
				CipherCore.o(feedbackRegister, Indices);
			}
			else
			{
				CipherCore.T(feedbackRegister, Indices);
			}
		}
	}
}
