/*
 * Implements keyed hashing by the HMAC construction over a named hash, and a 64-bit block cipher
 * that works on 16-bit words with 52 subkeys. HmacBase keeps one inner hasher and a second hasher
 * in a shared HashState: HashCore primes the inner one with the inner-padded key block and feeds
 * it whole blocks, and HashFinal hashes the outer-padded key followed by the inner digest.
 * Rc5Cipher builds Rc5Encryptor and Rc5Decryptor, which expand the key once and then send every
 * buffered block through Rc5Core.CryptBlock. Encryption and decryption run the same round function
 * and differ only in the subkey table.
 */
using System.Runtime.InteropServices;

namespace SmtpOpsu
{
	/// <summary>
	/// Each subclass only passes a hash name, so supporting another hash needs a branch in
	/// SetBlockSize and a name that CreateHashAlgorithm accepts. The constructor order matters:
	/// SetBlockSize allocates the pad buffers that SetKey fills, and SetHashAlgorithm creates
	/// innerHash, which SetKey uses for long keys.
	/// </summary>
	internal abstract class HmacBase : System.Security.Cryptography.KeyedHashAlgorithm
	{
		private System.Security.Cryptography.HashAlgorithm innerHash;
		private string hashName;
		private byte[] outerPad;
		private byte[] pending;
		/// <summary>
		/// Holds the inner-padded key block in Buffer, the outer hasher, the fill level of pending
		/// in Position, and IsHashed, which is true from the first HashCore call until Initialize.
		/// </summary>
		private DsaRawKey.HashState state = new DsaRawKey.HashState();
		protected HmacBase(string algorithm, byte[] key)
		{
			state.IsHashed = false;
			innerHash = null;
			state.Hasher = (System.Security.Cryptography.HashAlgorithm) null;
			pending = null;
			state.Position = 0;
			SetBlockSize(algorithm);
			SetHashAlgorithm(algorithm);
			SetKey(key);
		}

		/// <summary>
		/// Block sizes are in bytes and follow each hash's compression block: 64 for the SHA-1,
		/// SHA-224, SHA-256, MD5 and RIPEMD-160 names, and 128 for SHA-384 and SHA-512. Any other
		/// name throws before any buffers are allocated.
		/// </summary>
		public void SetBlockSize(string algorithm)
		{
			if (CertificateCodec.EqualsIgnoreCase(algorithm, "SHA1"))
			{
				blockSize = 64;
			}
			else
			{
				if (CertificateCodec.EqualsIgnoreCase(algorithm, "SHA224"))
				{
					blockSize = 64;
				}
				else
				{
					if (CertificateCodec.EqualsIgnoreCase(algorithm, "SHA256"))
					{
						blockSize = 64;
					}
					else
					{
						if (CertificateCodec.EqualsIgnoreCase(algorithm, "SHA384"))
						{
							blockSize = 128;
						}
						else
						{
							if (CertificateCodec.EqualsIgnoreCase(algorithm, "SHA512"))
							{
								blockSize = 128;
							}
							else
							{
								if (CertificateCodec.EqualsIgnoreCase(algorithm, "MD5"))
								{
									blockSize = 64;
								}
								else
								{
									if (CertificateCodec.EqualsIgnoreCase(algorithm, "RIPEMD160"))
									{
										blockSize = 64;
									}
									else
									{
										throw new System.Security.Cryptography.CryptographicException("Keyed hash algorithm " + algorithm + " is not supported.");
									}
								}
							}
						}
					}
				}
			}

			state.Buffer = new byte[blockSize];
			outerPad = new byte[blockSize];
		}

		public void SetHashAlgorithm(string algorithm)
		{
			hashName = algorithm;
			innerHash = CreateHashAlgorithm(hashName);
			state.Hasher = CreateHashAlgorithm(hashName);
			state.IsHashed = false;
			// HashSizeValue is in bits, so for SHA256 it is 256 and HashValue is 32 bytes.
			HashSizeValue = ArrayZeroer.GetHashSize(state.Hasher);
			HashValue = new byte[HashSizeValue / 8];
		}

		protected virtual System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(string algorithm)
		{
			return ArrayZeroer.CreateHashAlgorithm(algorithm) as System.Security.Cryptography.HashAlgorithm;
		}

		public override byte[] Key
		{
			get
			{
				return (byte[]) base.Key;
			}
			set
			{
				SetKey(value);
			}
		}

		/// <summary>
		/// Builds the HMAC pads: the key is zero-extended to one block and XORed with 0x36 for the
		/// inner block and with 0x5C for the outer block. A null key counts as empty, so both pads
		/// become constant bytes.
		/// </summary>
		public void SetKey(byte[] key)
		{
			if (state.IsHashed)
				throw new System.Security.Cryptography.CryptographicException("Cannot set key once hashing has begun.");
			if (key == null)
			{
				KeyValue = new byte[0];
			}
			else
			{
				// Keys longer than one block are replaced through ComputeMac over innerHash.
				// Shorter keys are cloned, so later changes to the caller's array do not reach the
				// pads.
				if (key.Length > blockSize)
					KeyValue = MacDataEncoder.ComputeMac<System.Security.Cryptography.HashAlgorithm>(innerHash, key, 962, 1006);
				else
					KeyValue = (byte[]) DsaComponentsKey.CloneValue<System.Array>(key, 283, 349);
			}
			// The pads are zeroed first so that bytes left over from an earlier, longer key do not
			// stay past the end of the new key.
			for (int index = 0; index < blockSize; index++)
			{
				state.Buffer[index] = 0;
				outerPad[index] = 0;
			}
			ElGamalParameters.b<System.Array, System.Array>(KeyValue, 0, state.Buffer, 0, KeyValue.Length, 612, 'ȅ');
			ElGamalParameters.b<System.Array, System.Array>(KeyValue, 0, outerPad, 0, KeyValue.Length, 362, 'ċ');
			for (int index = 0; index < blockSize; index++)
			{
				state.Buffer[index] ^= 0x36;
				outerPad[index] ^= 0x5C;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Resetting IsHashed makes the next HashCore call prime innerHash again with the inner
		/// pad. This lets the object be reused and lets SetKey run again.
		/// </summary>
		public override void Initialize()
		{
			state.IsHashed = false;
			state.Position = 0;
			SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(innerHash, 362, 335);
			state.Hasher.Initialize();
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			// The first call of each message hashes the inner pad block before any data. Because
			// pending is allocated here, HashFinal calls HashCore with no data when no data came
			// in.
			if (!state.IsHashed)
			{
				SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(innerHash, 241, 212);
				DsaEncodedKey.TransformHashBlock<System.Security.Cryptography.HashAlgorithm>(innerHash, state.Buffer, 0, blockSize, state.Buffer, 0, '\u007F', 5);
				pending = new byte[blockSize];
				state.IsHashed = true;
			}
			int done = 0;
			while (done < count)
			{
				// Data is buffered so that innerHash gets whole blocks. Example with a 64-byte
				// block: Position 50 and 30 new bytes give a first chunk of 14 bytes, which fills
				// pending and flushes it, and then 16 bytes start the next block.
				var chunk = ExtendedMailClient.ComputeMinimum(pending.Length - state.Position, count - done, 242, 198);
				ElGamalParameters.b<System.Array, System.Array>(data, offset + done, pending, state.Position, chunk, 731, 'ʺ');
				state.Position += chunk;
				done += chunk;
				if (state.Position == pending.Length)
				{
					DsaEncodedKey.TransformHashBlock<System.Security.Cryptography.HashAlgorithm>(innerHash, pending, 0, pending.Length, pending, 0, 'ɘ', 546);
					state.Position = 0;
				}
			}
		}

		protected override byte[] HashFinal()
		{
			if (!state.IsHashed)
			{
				HashCore(new byte[0], 0, 0);
			}
			// Finalize the original hash.
			BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(innerHash, pending, 0, state.Position, 923, 994);
			state.Position = 0;
			var innerResult = ArrayZeroer.GetHashValue(innerHash);
			// Write the outer hash and return the hash value.
			SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(state.Hasher, 724, 753);
			DsaEncodedKey.TransformHashBlock<System.Security.Cryptography.HashAlgorithm>(state.Hasher, outerPad, 0, blockSize, outerPad, 0, 'Ʃ', 467);
			BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(state.Hasher, innerResult as byte[], 0, (innerResult as byte[]).Length, 210, 171);
			// Copies the outer digest into HashValue, so callers receive the same array object on
			// each call.
			System.Array.Copy((System.Array) ArrayZeroer.GetHashValue(state.Hasher), 0, HashValue, 0, HashSizeValue / 8);
			return HashValue;
		}

		/// <summary>
		/// Field initializers run before the constructor body, so SetBlockSize always replaces this
		/// 64 before it is read.
		/// </summary>
		private int blockSize = 64;
	}

	internal sealed class HmacMd5 : HmacBase
	{
		public HmacMd5() : this(null)
		{
		}

		public HmacMd5(byte[] key) : base("MD5", key)
		{
		}
	}

	internal sealed class HmacRipemd160 : HmacBase
	{
		public HmacRipemd160() : this(null)
		{
		}

		public HmacRipemd160(byte[] key) : base("RIPEMD160", key)
		{
		}

		/// <summary>
		/// Wraps Marshal.Copy, which copies length bytes from source starting at startIndex to
		/// unmanaged memory at destination.
		/// </summary>
		internal static void CopyToPointer(byte[] source, int startIndex, nint destination, int length, char key1, char key2)
		{
			System.Runtime.InteropServices.Marshal.Copy(source, startIndex, destination, length);
		}
	}

	internal sealed class HmacSha1 : HmacBase
	{
		public HmacSha1() : this(null)
		{
		}

		public HmacSha1(byte[] key) : base("SHA1", key)
		{
		}

		internal static System.Net.EndPoint GetRemoteEndPoint<T0>(T0 socket, int key1, short key2) where T0 : System.Net.Sockets.Socket
		{
			return socket.RemoteEndPoint;
		}

		/// <summary>
		/// The format is cast from object to string, so any T0 other than string throws
		/// InvalidCastException, while a null format gives the general format.
		/// </summary>
		internal static string FormatUInt<T0>(ref uint value, T0 format, char key1, int key2) where T0 : class
		{
			return value.ToString((string) (object) format);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct NativeHandle
		{
			internal nint Handle;
		}
	}

	internal sealed class HmacSha224 : HmacBase
	{
		public HmacSha224() : this(null)
		{
		}

		public HmacSha224(byte[] key) : base("SHA224", key)
		{
		}
	}

	internal sealed class HmacSha256 : HmacBase
	{
		/// <summary>
		/// Both generic arguments are cast, so a must be a StringBuilder and value a string, or an
		/// InvalidCastException is thrown.
		/// </summary>
		internal static void InsertText<T0, T1>(T0 a, int index, T1 value, int c, int d) where T0 : class where T1 : class { ((System.Text.StringBuilder)(object)a).Insert(index, (string)(object)value); }

		public HmacSha256() : this(null)
		{
		}

		public HmacSha256(byte[] key) : base("SHA256", key)
		{
		}

		/// <summary>
		/// Returns a negative number, zero or a positive number, following the CompareInfo rules
		/// and the given options.
		/// </summary>
		internal static int CompareStrings<T0, T1, T2>(T0 compareInfo, T1 first, T2 second, System.Globalization.CompareOptions options, char key1, char key2) where T0 : System.Globalization.CompareInfo where T1 : class where T2 : class
		{
			return compareInfo.Compare((string) (object) first, (string) (object) second, options);
		}

		/// <summary>
		/// Expands substitution patterns such as $1 in replacement against the groups this match
		/// captured.
		/// </summary>
		internal static string GetMatchResult<T0, T1>(T1 match, T0 replacement, char key1, int key2) where T0 : class where T1 : System.Text.RegularExpressions.Match
		{
			return match.Result((string) (object) replacement);
		}
	}

	internal sealed class HmacSha384 : HmacBase
	{
		/// <summary>
		/// Returns defaultValue when the registry key has no value with this name.
		/// </summary>
		internal static object GetRegistryValue<T0, T1, T2>(T0 a, T2 name, T1 defaultValue, int c, char d) where T0 : class where T2 : class { return ((Microsoft.Win32.RegistryKey)(object)a).GetValue((string)(object)name, defaultValue); }

		public HmacSha384() : this(null)
		{
		}

		public HmacSha384(byte[] key) : base("SHA384", key)
		{
		}
	}

	internal sealed class HmacSha512 : HmacBase
	{
		public HmacSha512() : this(null)
		{
		}

		public HmacSha512(byte[] key) : base("SHA512", key)
		{
		}
	}

	/// <summary>
	/// The defaults are a 128-bit key, a 64-bit block, CBC mode and no padding, so input must
	/// already be a whole number of 8-byte blocks.
	/// </summary>
	internal class Rc5Cipher : SymmetricCipherBase
	{
		public Rc5Cipher()
		{
			LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(128, 128, 0)};
			LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(64, 64, 0)};
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = System.Security.Cryptography.CipherMode.CBC;
			PaddingValue = System.Security.Cryptography.PaddingMode.None;
		}

		public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new Rc5Decryptor(key, iv, ModeValue, PaddingValue);
		}

		public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Rc5Encryptor(key, iv, ModeValue, PaddingValue);
		}

		/// <summary>
		/// 128 bits gives 16 random key bytes, and the 64-bit block gives an 8-byte IV.
		/// </summary>
		public override void GenerateKey()
		{
			SetKey(ArrayZeroer.GetRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(ArrayZeroer.GetRandomBytes(BlockSizeValue / 8));
		}

		public override void SetKey(byte[] key)
		{
			base.SetKey(key);
		}

		/// <summary>
		/// ToUpper without arguments follows the current culture's casing rules.
		/// </summary>
		internal static string NormalizeToUpper<T0>(T0 value, char key1, char key2) where T0 : class
		{
			return ((string) (object) value).ToUpper();
		}

		internal static void ClearList<T0>(T0 list, int key1, char key2) where T0 : System.Collections.ArrayList
		{
			list.Clear();
		}
	}

	internal sealed class Rc5Encryptor : EncryptTransformBase
	{
		private ushort[] RotationTable;

		/// <summary>
		/// The 52-entry table holds six subkeys for each of 8 rounds plus four for the output step.
		/// </summary>
		internal Rc5Encryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			RotationTable = new ushort[52];
			Rc5Core.ExpandKey(key, RotationTable);
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			Rc5Core.CryptBlock(InputBuffer, RotationTable);
		}

		internal static int FreeCertificateContext(nint context, short key1, char key2)
		{
			return nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateContext(context);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct Rc5Slot
		{
			internal EcPoint Context;
			internal BigNum Parent;
		}
	}

	internal sealed class Rc5Decryptor : DecryptTransformBase
	{
		internal static System.PlatformID F<T0>(T0 a, int c, int d) where T0 : class { return ((System.OperatingSystem)(object)a).Platform; }

		private SecurityContext.HandleBuffer keySchedule;

		internal Rc5Decryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			keySchedule.Data = new ushort[52];
			// CFB and OFB only ever run the cipher forward, even when decrypting, so those modes
			// need the encryption schedule and not the inverted one.
			if (Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB)
			{
				Rc5Core.ExpandKey(key, keySchedule.Data);
			}
			else
			{
				Rc5Core.ExpandDecryptKey(key, keySchedule.Data);
			}

			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			Rc5Core.CryptBlock(InputBuffer, keySchedule.Data);
		}

		internal static nint GetBufferPointer(nsoftware.Sys.Internal.Public.SecBuffer buffer, short key1, char key2)
		{
			return nsoftware.Sys.Internal.Public.SSLSockFilter.GetPVBuffer(buffer);
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException unless the two characters form a valid high and low
		/// surrogate pair.
		/// </summary>
		internal static int ToCodePoint(char highSurrogate, char lowSurrogate, short key1, char key2)
		{
			return char.ConvertToUtf32(highSurrogate, lowSurrogate);
		}
	}

	internal sealed class Rc5Core : Rc5Cipher
	{
		/// <summary>
		/// Reads and writes 16-bit words in big-endian order, so block bytes 0 and 1 form the first
		/// word.
		/// </summary>
		private static ushort ReadUInt16(byte[] data, int offset)
		{
			return (ushort) ((ushort) (data[offset] << 8) & 0xFF00 | data[offset + 1] & 0xFF);
		}

		private static void WriteUInt16(ushort value, byte[] data, int offset)
		{
			data[offset] = (byte) (value >> 8);
			data[offset + 1] = (byte) value;
		}

		/// <summary>
		/// The first key.Length/2 words come straight from the key, which is eight words for a
		/// 16-byte key. Each later word joins the low 7 bits of one earlier word with the high 9
		/// bits of the next, taken within the previous group of eight. Example: word 8 is
		/// word1&lt;&lt;9 | word2&gt;&gt;7, and word 14 wraps around to word7&lt;&lt;9 |
		/// word0&gt;&gt;7.
		/// </summary>
		internal static void ExpandKey(byte[] key, ushort[] schedule)
		{
			for (int index = 0; index < schedule.Length; index++)
			{
				if (index < key.Length >> 1)
				{
					schedule[index] = ReadUInt16(key, index << 1);
				}
				else
				{
					uint high = schedule[(((index + 0x01) % 0x08) != 0) ? (index - 0x07) : (index - 0x0F)] & 0xFFFFu;
					uint low = schedule[(((index + 0x02) % 0x08) < 0x02) ? (index - 0x0E) : (index - 0x06)] & 0xFFFFu;
					schedule[index] = (ushort) ((high << 0x09 | low >> 0x07) & 0xFFFFu);
				}
			}
		}

		/// <summary>
		/// Reverses the forward schedule for decryption. Each multiplicative subkey becomes its
		/// inverse modulo 65537, and each additive subkey becomes its negation modulo 65536. The
		/// two subkeys of the multiply-add layer are copied unchanged. In the middle rounds the two
		/// additive subkeys swap places, because CryptBlock swaps the middle words; the first and
		/// last positions keep their order.
		/// </summary>
		internal static void ExpandDecryptKey(byte[] key, ushort[] schedule)
		{
			ushort[] forward = new ushort[52];
			ExpandKey(key, forward);
			int next = 0;
			schedule[48] = Inverse(forward[next++]);
			schedule[49] = (ushort) -forward[next++];
			schedule[50] = (ushort) -forward[next++];
			schedule[51] = Inverse(forward[next++]);

			for (int index = 42; index >= 0; index -= 6)
			{
				schedule[index + 4] = forward[next++];
				schedule[index + 5] = forward[next++];
				schedule[index] = Inverse(forward[next++]);
				if (index > 0)
				{
					schedule[index + 2] = (ushort) -forward[next++];
					schedule[index + 1] = (ushort) -forward[next++];
				}
				else
				{
					schedule[1] = (ushort) -forward[next++];
					schedule[2] = (ushort) -forward[next++];
				}
				schedule[index + 3] = Inverse(forward[next++]);
			}
		}

		/// <summary>
		/// Each of the 8 rounds uses 6 subkeys (48 in total), and the final step uses the last 4,
		/// so the schedule must have 52 entries. The output writes e before d, which undoes the
		/// middle-word swap made by the last round.
		/// </summary>
		internal static void CryptBlock(byte[] block, ushort[] schedule)
		{
			ushort c = ReadUInt16(block, 0);
			ushort d = ReadUInt16(block, 2);
			ushort e = ReadUInt16(block, 4);
			ushort f = ReadUInt16(block, 6);
			int a = 0;
			ushort j;
			ushort l;

			for (int round = 8; round > 0; round--)
			{
				c = Multiply(c, schedule[a++]);
				d = (ushort) (d + schedule[a++] & 0xFFFF);
				e = (ushort) (e + schedule[a++] & 0xFFFF);
				f = Multiply(f, schedule[a++]);
				l = (ushort) (c ^ e);
				l = Multiply(l, schedule[a++]);
				j = (ushort) (l + (d ^ f) & 0xFFFF);
				j = Multiply(j, schedule[a++]);
				l = (ushort) (j + l & 0xFFFF);
				c ^= j;
				f ^= l;
				l ^= d;
				d = (ushort) (e ^ j);
				e = l;
			}

			c = Multiply(c, schedule[a++]);
			WriteUInt16(c, block, 0);
			WriteUInt16((ushort) (e + schedule[a++] & 0xFFFF), block, 2);
			WriteUInt16((ushort) (d + schedule[a++] & 0xFFFF), block, 4);
			f = Multiply(f, schedule[a]);
			WriteUInt16(f, block, 6);
		}

		/// <summary>
		/// Multiplies modulo 65537, with 0 standing for 65536. Subtracting 1 first turns 0 into
		/// 65535, so c is the true product of values from 1 to 65536. The product is then reduced
		/// as the low half minus the high half, adding 1 when the subtraction borrows. Example: 0
		/// times 2 gives c = 0x20000, low 0 and high 2, and the result is 0 - 2 + 1, which is
		/// 65535. For 0 times 0, c wraps around the uint to 0 and the result is 1.
		/// </summary>
		private static ushort Multiply(ushort a, ushort b)
		{
			a = (ushort) ((a & 0xFFFF) - 1 & 0xFFFF);
			ushort e = (ushort) ((b & 0xFFFF) - 1 & 0xFFFF);
			uint c = (uint) (a & 0xFFFF) * (e & 0xFFFFu) + (a & 0xFFFFu) + (e & 0xFFFFu) + 0x01;
			a = (ushort) (c & 0xFFFFu);
			e = (ushort) (c >> 0x10 & 0xFFFFu);
			int h = (a & 0xFFFF) - (e & 0xFFFF);
			int w;
			if ((a & 0xFFFF) > (e & 0xFFFF))
			{
				w = 0;
			}
			else
			{
				w = 1;
			}
			a = (ushort) (h + w & 0xFFFF);
			return a;
		}

		/// <summary>
		/// Finds the inverse modulo 65537 with the extended Euclidean algorithm. Values 0 and 1 are
		/// their own inverses and are returned at once. Example: for 2, one step gives e = -32768,
		/// and then g reaches 0, so 65537 is added and the result is 32769, since 2 × 32769 =
		/// 65538, which is 1 modulo 65537.
		/// </summary>
		private static ushort Inverse(ushort a)
		{
			int b = 65537;
			int c = a & 0xFFFF;
			int d = 0;
			int e = 1;

			if (c <= 1)
				return a;

			while (true)
			{
				int g = b % c;
				int f = b / c;
				if (g == 0)
				{
					if (e < 0)
						e += 65537;
					return (ushort) (e & 0xFFFF);
				}
				b = c;
				c = g;
				int j = e;
				e = d - f * e;
				d = j;
			}
		}

		public Rc5Core()
		{
		}

		internal static int GetWin32Version(int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.RtlLib.GetWin32NTVersion();
		}

		internal sealed class Rc5Context
		{
			internal int Count;
			internal bool Reversed;
			internal bool Ready;
			internal ExtendedArrayList Owner;
			internal string Name;
			internal ChainNode Buffer;

			internal Rc5Context()
			{
			}
		}
	}
}
