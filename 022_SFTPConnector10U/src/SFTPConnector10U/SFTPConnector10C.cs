using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
	internal sealed class Md5Hasher : HashAlgorithm
	{
		private byte[] buffer;
		private HttpFileReceiver.WordBuffers state;

		public Md5Hasher()
		{
			state = new HttpFileReceiver.WordBuffers();
			state.Words = new uint[4];
			state.Keys = new uint[2];
			this.buffer = new byte[64];
			this.HashSizeValue = 128;

			try
			{
				SftpConnectorException.InitializeHash<HashAlgorithm>(this, '7', 106);
			}
			catch (Exception)
			{
			}
		}

		public object CopyState()
		{
			Md5Hasher copy = new Md5Hasher();
			int index = 0;
			while (index < state.Words.Length)
			{
				copy.state.Words[index] = state.Words[index];
				index++;
			}
			index = 0;
			while (index < state.Keys.Length)
			{
				copy.state.Keys[index] = state.Keys[index];
				index++;
			}
			index = 0;
			while (index < buffer.Length)
			{
				copy.buffer[index] = buffer[index];
				index++;
			}
			return copy;
		}

		public override void Initialize()
		{
			state.Keys[0] = state.Keys[1] = 0;
			state.Words[0] = 0x67452301;
			state.Words[1] = 0xefcdab89;
			state.Words[2] = 0x98badcfe;
			state.Words[3] = 0x10325476;
			int index = 0;
			while (index < buffer.Length)
			{
				buffer[index] = 0;
				index++;
			}
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			int index;
			int partLength;
			int bufferIndex = (int)state.Keys[0] >> 3 & 0x3F;
			state.Keys[0] = (uint)((ulong)state.Keys[0] + ((ulong)count << 3));

			if ((state.Keys[0] & 0xffffffff) < (uint)count << 3)
			{
				state.Keys[1]++;
			}
			state.Keys[1] += (uint)count >> 29;
			partLength = 64 - bufferIndex;
			if (count >= partLength)
			{
				Buffer.BlockCopy(data, offset, buffer, bufferIndex, partLength);
				ProcessBlock(buffer);
				byte[] block = new byte[64];
				for (index = partLength; index + 64 - 1 < count; index += 64)
				{
					Buffer.BlockCopy(data, index + offset, block, 0, block.Length);
					ProcessBlock(block);
				}
				bufferIndex = 0;
			}
			else
			{
				index = 0;
			}
			Array.Copy(data, offset + index, buffer, bufferIndex, count - index);
		}

		protected override byte[] HashFinal()
		{
			byte[] bits = this.ToBytes(state.Keys);
			uint length = state.Keys[0] >> 3 & 0x3F;
			uint padLength = length < 56 ? 56 - length : 120 - length;
			byte[] padding = new byte[padLength];
			padding[0] = 0x80;
			for (int i = 1; i < padLength; i++)
			{
				padding[i] = 0;
			}
			HashCore(padding, 0, padding.Length);
			HashCore(bits, 0, bits.Length);
			this.HashValue = this.ToBytes(state.Words);
			return this.HashValue;
		}

		private void ProcessBlock(byte[] block)
		{
			uint a = state.Words[0];
			uint b = state.Words[1];
			uint c = state.Words[2];
			uint d = state.Words[3];
			uint[] x = this.ToWords(block);
			a += (b & c | ~b & d) + x[0] + 3614090360U;
			a = (a << 7) | (a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[1] + 3905402710U;
			d = (d << 12) | (d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[2] + 606105819U;
			c = (c << 17) | (c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[3] + 3250441966U;
			b = (b << 22) | (b >> 10);
			b += c;
			a += (b & c | ~b & d) + x[4] + 4118548399U;
			a = (a << 7) | (a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[5] + 1200080426U;
			d = (d << 12) | (d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[6] + 2821735955U;
			c = (c << 17) | (c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[7] + 4249261313U;
			b = (b << 22) | (b >> 10);
			b += c;
			a += (b & c | ~b & d) + x[8] + 1770035416U;
			a = (a << 7) | (a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[9] + 2336552879U;
			d = (d << 12) | (d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[10] + 4294925233U;
			c = (c << 17) | (c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[11] + 2304563134U;
			b = (b << 22) | (b >> 10);
			b += c;
			a += (b & c | ~b & d) + x[12] + 1804603682U;
			a = (a << 7) | (a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[13] + 4254626195U;
			d = (d << 12) | (d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[14] + 2792965006U;
			c = (c << 17) | (c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[15] + 1236535329U;
			b = (b << 22) | (b >> 10);
			b += c;
			a += (b & d | c & ~d) + x[1] + 4129170786U;
			a = (a << 5) | (a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[6] + 3225465664U;
			d = (d << 9) | (d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[11] + 643717713U;
			c = (c << 14) | (c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[0] + 3921069994U;
			b = (b << 20) | (b >> 12);
			b += c;
			a += (b & d | c & ~d) + x[5] + 3593408605U;
			a = (a << 5) | (a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[10] + 38016083U;
			d = (d << 9) | (d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[15] + 3634488961U;
			c = (c << 14) | (c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[4] + 3889429448U;
			b = (b << 20) | (b >> 12);
			b += c;
			a += (b & d | c & ~d) + x[9] + 568446438U;
			a = (a << 5) | (a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[14] + 3275163606U;
			d = (d << 9) | (d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[3] + 4107603335U;
			c = (c << 14) | (c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[8] + 1163531501U;
			b = (b << 20) | (b >> 12);
			b += c;
			a += (b & d | c & ~d) + x[13] + 2850285829U;
			a = (a << 5) | (a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[2] + 4243563512U;
			d = (d << 9) | (d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[7] + 1735328473U;
			c = (c << 14) | (c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[12] + 2368359562U;
			b = (b << 20) | (b >> 12);
			b += c;
			a += (b ^ c ^ d) + x[5] + 4294588738U;
			a = (a << 4) | (a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[8] + 2272392833U;
			d = (d << 11) | (d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[11] + 1839030562U;
			c = (c << 16) | (c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[14] + 4259657740U;
			b = (b << 23) | (b >> 9);
			b += c;
			a += (b ^ c ^ d) + x[1] + 2763975236U;
			a = (a << 4) | (a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[4] + 1272893353U;
			d = (d << 11) | (d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[7] + 4139469664U;
			c = (c << 16) | (c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[10] + 3200236656U;
			b = (b << 23) | (b >> 9);
			b += c;
			a += (b ^ c ^ d) + x[13] + 681279174U;
			a = (a << 4) | (a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[0] + 3936430074U;
			d = (d << 11) | (d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[3] + 3572445317U;
			c = (c << 16) | (c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[6] + 76029189U;
			b = (b << 23) | (b >> 9);
			b += c;
			a += (b ^ c ^ d) + x[9] + 3654602809U;
			a = (a << 4) | (a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[12] + 3873151461U;
			d = (d << 11) | (d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[15] + 530742520U;
			c = (c << 16) | (c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[2] + 3299628645U;
			b = (b << 23) | (b >> 9);
			b += c;
			a += (c ^ (b | ~d)) + x[0] + 4096336452U;
			a = (a << 6) | (a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[7] + 1126891415U;
			d = (d << 10) | (d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[14] + 2878612391U;
			c = (c << 15) | (c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[5] + 4237533241U;
			b = (b << 21) | (b >> 11);
			b += c;
			a += (c ^ (b | ~d)) + x[12] + 1700485571U;
			a = (a << 6) | (a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[3] + 2399980690U;
			d = (d << 10) | (d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[10] + 4293915773U;
			c = (c << 15) | (c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[1] + 2240044497U;
			b = (b << 21) | (b >> 11);
			b += c;
			a += (c ^ (b | ~d)) + x[8] + 1873313359U;
			a = (a << 6) | (a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[15] + 4264355552U;
			d = (d << 10) | (d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[6] + 2734768916U;
			c = (c << 15) | (c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[13] + 1309151649U;
			b = (b << 21) | (b >> 11);
			b += c;
			a += (c ^ (b | ~d)) + x[4] + 4149444226U;
			a = (a << 6) | (a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[11] + 3174756917U;
			d = (d << 10) | (d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[2] + 718787259U;
			c = (c << 15) | (c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[9] + 3951481745U;
			b = (b << 21) | (b >> 11);
			b += c;
			state.Words[0] += a;
			state.Words[1] += b;
			state.Words[2] += c;
			state.Words[3] += d;
		}

		private byte[] ToBytes(uint[] words)
		{
			int length = words.Length * 4;
			byte[] bytes = new byte[length];
			uint wordIndex = 0;
			uint byteIndex = 0;
			while (byteIndex < length)
			{
				bytes[byteIndex++] = (byte)(words[wordIndex]);
				bytes[byteIndex++] = (byte)(words[wordIndex] >> 8);
				bytes[byteIndex++] = (byte)(words[wordIndex] >> 16);
				bytes[byteIndex++] = (byte)(words[wordIndex] >> 24);
				wordIndex++;
			}
			return bytes;
		}

		private uint[] ToWords(byte[] bytes)
		{
			int length = bytes.Length / 4;
			uint[] words = new uint[length];
			uint wordIndex = 0;
			uint byteIndex = 0;
			while (wordIndex < length)
			{
				words[wordIndex] = (uint)(bytes[byteIndex++] & 255 | bytes[byteIndex++] << 8 & 65280 | bytes[byteIndex++] << 16 & 16711680) | (uint)bytes[byteIndex++] << 24 & 4278190080U;
				wordIndex++;
			}
			return words;
		}

		internal static object ReadStructure<T0>(IntPtr pointer, T0 structureType, char first, char second)
			where T0 : Type
		{
			object result = null;
			int attempt = 0;
			int step = 6;
			int[] table = CertificateEntry.lookupTable;
			byte[] handleBytes = SecHandle.w;
			char[] chars = CharLookup.eH;
			int[] entries = LookupTables2.Entries;
			while (true)
			{
				switch (step)
				{
					case 0:
					case 11:
						result = Marshal.PtrToStructure(pointer, structureType);
						step = chars[472] - 34037;
						break;
					case 1:
						step = 10;
						break;
					case 2:
					case 8:
					case 9:
						result = null;
						step = chars[472] - 34037;
						break;
					case 4:
						step = entries[115] - 34789;
						break;
					case 5:
						return result;
					case 6:
						attempt = 0;
						step = 10;
						break;
					case 7:
						attempt++;
						step = 5;
						break;
					case 10:
						if (((second ^ first) - 56 ^ attempt) == 0)
						{
							step = handleBytes[85] - 15;
						}
						else
						{
							step = table[346] - 65143;
						}
						break;
					default:
						step = 6;
						break;
				}
			}
		}

		internal sealed class HashState
		{
			internal int Width;
			internal bool IsActive;
			internal int Mode;
			internal string Name;
			internal string Host;
			internal NtlmAuthenticator Connection;
			internal byte[] Token;
			internal DigestAuth Manager;
			internal ByteBuffer Owner;
			internal bool Busy;
			internal bool Closed;
			internal int Length;
			internal int Port;
			internal object Payload;
			internal CacheManager Options;
			internal Certificate Factory;
			internal bool Verified;
			internal bool Secure;
			internal bool Ready;
			internal string Label;
			internal IEventSink Network;
			internal int Retries;
			internal ByteBuffer HostFallback;
			internal string Identity;

			internal HashState()
			{
			}
		}
	}

	internal sealed class ChainedHash : HashAlgorithm
	{
		private HashAlgorithm md5;
		private As2profileGetSelf.HashHolder data = new As2profileGetSelf.HashHolder();

		public ChainedHash()
		{
			HashSizeValue = 288;

			try
			{
				SftpConnectorException.InitializeHash<HashAlgorithm>(this, 'Ť', 313);
			}
			catch (Exception)
			{
			}
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			if (array == null)
			{
				throw new ArgumentNullException("data");
			}
			StreamBuffer.TransformHash<HashAlgorithm>(md5, array, offset, count, array, offset, 'ş', 'ī');
			data.Hasher.TransformBlock(array, offset, count, array, offset);
		}

		protected override byte[] HashFinal()
		{
			byte[] empty = new byte[0];
			HashBlockFinalizer.e<HashAlgorithm>(md5, empty, 0, empty.Length, 836, '̻');
			HashBlockFinalizer.e<HashAlgorithm>(data.Hasher, empty, 0, empty.Length, 681, '˖');
			byte[] md5Hash = CryptoHelper.Y(md5);
			byte[] sha1Hash = CryptoHelper.Y(data.Hasher);
			HashValue = new byte[HashSizeValue / 8];
			Buffer.BlockCopy(md5Hash, 0, HashValue, 0, md5Hash.Length);
			Array.Copy(sha1Hash, 0, HashValue, md5Hash.Length, sha1Hash.Length);
			return HashValue;
		}

		public override void Initialize()
		{
			md5 = new Md5Hasher();
			ICryptoTransform transform = EdiintMessageStream.GetHashAlgorithm<string>("SHA1", '˽', 'ʢ');
			data.Hasher = transform as HashAlgorithm;
		}
	}

	internal sealed class Pbkdf2Deriver
	{
		public string GetAlgorithmName()
		{
			return algorithmName;
		}

		public void SetAlgorithmName(string name)
		{
			algorithmName = name;
		}

		public byte[] GetSalt()
		{
			return saltHolder.o;
		}

		public void SetSalt(byte[] salt)
		{
			saltHolder.o = salt;
		}

		public byte[] GetPassword()
		{
			return password;
		}

		public void SetPassword(byte[] value)
		{
			password = value;
		}

		public int GetIterationCount()
		{
			return iterationCount;
		}

		public void SetIterationCount(int count)
		{
			iterationCount = count;
		}

		public int GetKeyLength()
		{
			return keyLength;
		}

		public void SetKeyLength(int length)
		{
			keyLength = length;
		}

		public byte[] DeriveKey()
		{
			return DeriveBytes(CryptoHelper.n(GetAlgorithmName()), GetSalt(), GetPassword(), GetIterationCount(), GetKeyLength());
		}

		public byte[] DeriveBytes(KeyedHashAlgorithm algorithm, byte[] key, byte[] message, int iterations, int length)
		{
			length = length / 8;
			int hashLength = CryptoHelper.L(algorithm) / 8;
			derivedKey = new byte[length];
			int blockCount;
			byte[] blocks;
			int offset;
			int blockIndex;
			if (length > (MathStreamHelpers.Power(2.0, 32.0, 'ũ', 325) - 1) * hashLength)
			{
				throw new SftpException2(200, "derived key too long");
			}
			if (key == null)
			{
				key = EmptyBytes;
			}
			if (message == null)
			{
				message = EmptyBytes;
			}
			blockCount = GetBlockCount(length, hashLength);
			blocks = new byte[blockCount * hashLength];
			offset = 0;
			blockIndex = 0;
			while (blockIndex < blockCount)
			{
				ComputeBlock(algorithm, key, message, iterations, blockIndex, blocks, offset);
				offset += hashLength;
				blockIndex++;
			}
			MimeTypeTable.N(blocks, 0, derivedKey, 0, length);
			return derivedKey;
		}

		private static void ComputeBlock(KeyedHashAlgorithm algorithm, byte[] key, byte[] message, int iterations, int counter, byte[] output, int outputOffset)
		{
			counter++;
			byte[] input = new byte[message.Length + 4];
			MimeTypeTable.N(message, 0, input, 0, message.Length);
			input[message.Length] = (byte)(counter & 4278190080L);
			input[message.Length + 1] = (byte)(counter & 16711680);
			input[message.Length + 2] = (byte)(counter & 65280);
			input[message.Length + 3] = (byte)(counter & 255);
			byte[] result = new byte[CryptoHelper.L(algorithm) / 8];
			int iteration = 0;
			while (iteration < iterations)
			{
				SftpConnectorException.InitializeHash<HashAlgorithm>(algorithm, '̄', 857);
				CryptoHelper.v(algorithm, key);
				HashBlockFinalizer.e<HashAlgorithm>(algorithm, input, 0, input.Length, 33, '^');
				input = CryptoHelper.Y(algorithm);
				Xor(result, input);
				iteration++;
			}
			MimeTypeTable.N(result, 0, output, outputOffset, result.Length);
		}

		private static void Xor(byte[] target, byte[] source)
		{
			int index = 0;
			while (index < target.Length)
			{
				target[index] = (byte)(target[index] ^ source[index]);
				index++;
			}
		}

		private int GetBlockCount(int length, int blockLength)
		{
			int count = (length / blockLength) + (length % blockLength > 0 ? 1 : 0);
			return count;
		}

		private string algorithmName;
		private byte[] password;
		private int iterationCount;
		private int keyLength;
		private byte[] derivedKey;
		private HandleValidator.co saltHolder;
		private static byte[] EmptyBytes = new byte[0];

		public Pbkdf2Deriver()
		{
			saltHolder = new HandleValidator.co();
			algorithmName = "HMACSHA1";
			byte[] salt = new byte[0];
			saltHolder.o = salt;
			this.password = new byte[0];
		}
	}
}
