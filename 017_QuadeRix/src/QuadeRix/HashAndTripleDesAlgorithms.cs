using System;
using MelmeTro;
using System.Diagnostics;
using System.Security.Cryptography;
namespace QuadeRix
{
	/// <summary>
	/// SHA-1 message digest.
	/// </summary>
	internal sealed class Sha1HashAlgorithm : System.Security.Cryptography.HashAlgorithm
	{
		// Define the length of the SHA-1 message hash in bytes.
		private const int SHA1HashSize = 20;

		/// <summary>
		/// Grows by 8 per byte and wraps to zero every 2^29 bytes, which is when the high word in
		/// context.checksum is bumped.
		/// </summary>
		private uint msgCount;  // Low 32 bits of the message bit count
		bool wasFinalized;	  // Flag to indicate that HashFinal has been called
		/// <summary>
		/// Reused by every block, so ProcessBlock must fill entries 0..15 before it derives 16..79
		/// from them.
		/// </summary>
		uint[] words;		  // Expanded key block treated as uint[80]

		RowMatcher.Buffer context;

		/// <summary>
		/// Initializes an instance of the Secure Hash Algorithm SHA-1.
		/// </summary>
		public Sha1HashAlgorithm()
		{
			context = new RowMatcher.Buffer();

			context.codes = new uint[20];

			context.count = 0;

			context.data = new byte[64];

			context.checksum = 0;

			msgCount = 0;

			wasFinalized = false;

			context.isFinal = false;

			words = new uint[80];

			HashSizeValue = SHA1HashSize * 8;

			try
			{
				// Any failure here is swallowed, so the hash is still built; a caller must call
				// Initialize before the first block to load the start values.
				SshClient2.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this, 703, 'ˇ');
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Initializes the hash algorithm.
		/// </summary>
		public override void Initialize()
		{
			msgCount = 0;

			context.checksum = 0;

			context.count = 0;

			// The five start words of SHA-1; Initialize must run before any HashCore, since the
			// constructor leaves these at zero.
			context.codes[0] = 0x67452301;
			context.codes[1] = 0xEFCDAB89;
			context.codes[2] = 0x98BADCFE;
			context.codes[3] = 0x10325476;
			context.codes[4] = 0xC3D2E1F0;

			wasFinalized = false;

			context.isFinal = false;
		}

		/// <summary>
		/// Finalizes the hash calculation and returns the calculated value.
		/// </summary>
		/// <returns>The hash value.</returns>
		protected override byte[] HashFinal()
		{
			int i;

			// A second HashFinal without Initialize skips padding and returns the same digest
			// again from context.codes.
			if (wasFinalized == false)
			{
				// Finalize the message to be hashed
				Finalize();

				// Clear the hash buffer
				for (i = 0; i < 64; i++)
					context.data[i] = 0;

				msgCount = 0;

				context.checksum = 0;

				wasFinalized = true;
			}

			// Transform hashed message words into a bytes for return value
			HashValue = new byte[SHA1HashSize];
			// Big-endian output: byte 0 is the top byte of codes[0], byte 3 its low byte, byte 4
			// the top byte of codes[1].
			for (i = 0; i < SHA1HashSize; i++)
				HashValue[i] = (byte)(context.codes[i>>2] >> (8 * (3 - (i%4))));

			return HashValue;
		}

		/// <summary>
		/// Updates the hash with a portion of data.
		/// </summary>
		/// <param name="data">An array of <see cref="byte"/> to hash.</param>
		/// <param name="start">The starting index to hash from.</param>
		/// <param name="length">The length of <paramref name="data"/> to hash.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is a null reference.</exception>
		protected override void HashCore(byte[] data, int start, int length)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			// Once the 64-bit bit count has wrapped, isFinal stays set and all later input is
			// dropped without an error.
			while (length > 0 && !context.isFinal)
			{
				length--;

				// Copy the next message byte to the hash buffer
				context.data[context.count++] = data[start++];
				// Counts bits, not bytes; for example, 3 bytes give msgCount 24.
				msgCount += 8;

				// If there is a carry out of the message bit counter then
				// increment the upper 32 bits of the counter.
				if (msgCount == 0)
					if (++context.checksum == 0)
						context.isFinal = true;

				// If the hash buffer is now full, process the bytes in the buffer
				if (context.count == 64)
					ProcessBlock();
			}
		}

		// Process a block (expanded key) of hash message
		private void ProcessBlock()
		{
			int j;

			// Reads the 64-byte block as 16 big-endian words, so bytes 01 02 03 04 give
			// 0x01020304.
			for (j = 0; j < 16; ++j)
				words[j] = ((uint)(0x000000ff & context.data[j*4]) << 24)
						  | ((uint)(0x000000ff & context.data[j*4 + 1]) << 16)
						  | ((uint)(0x000000ff & context.data[j*4 + 2]) << 8)
						  | ((uint)(0x000000ff & context.data[j*4 + 3]));

			for (j = 16; j < 80; j++)
			{
				uint temp = words[j-3] ^ words[j-8] ^ words[j-14] ^ words[j-16];
				// Rotate left by 1; the schedule depends on this rotation.
				words[j] = ((temp<<1) | (temp>>(31)));
			}

			uint a = context.codes[0];
			uint b = context.codes[1];
			uint c = context.codes[2];
			uint d = context.codes[3];
			uint e = context.codes[4];

			// 80 rounds in four groups of 20, each with its own mixing function and constant from
			// K.
			for (j=0; j<20; j++)
			{
				uint t = ((a<<5) | (a>>(27)))
						 + ((b & c) | ((~b) & d))
						 + e + words[j] + K[0];
				e = d;
				d = c;
				c = (b<<30) | (b>>(2));
				b = a;
				a = t;
			}

			for (j=20; j<40; j++)
			{
				uint t = ((a<<5) | (a>>(27))) + (b ^ c ^ d) + e + words[j] + K[1];
				e = d;
				d = c;
				c = (b<<30) | (b>>(2));
				b = a;
				a = t;
			}

			for (j=40; j<60; j++)
			{
				uint t = ((a<<5) | (a>>(27))) + ((b & c) | (b & d) | (c & d)) + e + words[j] + K[2];
				e = d;
				d = c;
				c = (b<<30) | (b>>(2));
				b = a;
				a = t;
			}

			for (j=60; j<80; j++)
			{
				uint t = ((a<<5) | (a>>(27))) + (b ^ c ^ d) + e + words[j] + K[3];
				e = d;
				d = c;
				c = (b<<30) | (b>>(2));
				b = a;
				a = t;
			}

			context.codes[0] += a;
			context.codes[1] += b;
			context.codes[2] += c;
			context.codes[3] += d;
			context.codes[4] += e;

			// Resets the fill position so that HashCore and Finalize start the next block at byte
			// 0.
			context.count = 0;
		}

		// The Secure Hash Algorithm is a closed (finite length message)
		// algorithm that must be terminated with padding and a bit count.
		private void Finalize()
		{
			// With more than 55 bytes buffered, the 0x80 marker and the 8-byte length do not both
			// fit, so a second block is needed. For example, count 60 pads to 64, processes that
			// block, then zero-fills a new block up to 56.
			if (context.count > 55)
			{
				context.data[context.count++] = 0x80;
				while (context.count < 64)
					context.data[context.count++] = 0x00;
				ProcessBlock();
				while (context.count < 56)
					context.data[context.count++] = 0x00;
			}
			else
			{
				context.data[context.count++] = 0x80;
				while (context.count < 56)
					context.data[context.count++] = 0x00;
			}
			// Bytes 56..63 hold the 64-bit message length in bits, big-endian, high word first.
			context.data[56] = (byte)(context.checksum >> 24);
			context.data[57] = (byte)(context.checksum >> 16);
			context.data[58] = (byte)(context.checksum >> 8);
			context.data[59] = (byte)context.checksum;
			context.data[60] = (byte)(msgCount >> 24);
			context.data[61] = (byte)(msgCount >> 16);
			context.data[62] = (byte)(msgCount >> 8);
			context.data[63] = (byte)msgCount;
			ProcessBlock();
		}

		/// <summary>
		/// One constant per 20-round group, in round order.
		/// </summary>
		private static uint[] K = new uint[]{0x5A827999,0x6ED9EBA1,0x8F1BBCDC,0xCA62C1D6};
	}

	/// <summary>
	/// SHA-256 message digest.
	/// </summary>
	internal sealed class Sha256HashAlgorithm : System.Security.Cryptography.HashAlgorithm
	{
		private const int StateWordCount = 8;
		private const int BlockSizeValue = 64;

		private int offset;		// Current position in the hash buffer
		private byte[] buffer;	// Hash buffer of one message block
		/// <summary>
		/// Together with hashState.Counter this makes a 64-bit bit count; if it overflows, overflow
		/// is set and input stops.
		/// </summary>
		private uint highCount;	// Upper 32 bits of the message bit count
		bool complete;	  // Flag to indicate that HashFinal has been called
		bool overflow;	  // Flag set when the message bit count overflows

		private MelmeTro.PortOps.TestConnection.HashState hashState;

		/// <summary>
		/// Initializes an instance of the Secure Hash Algorithm SHA-2.
		/// </summary>
		public Sha256HashAlgorithm()
		{
			hashState = new MelmeTro.PortOps.TestConnection.HashState();

			hashState.State = new uint[StateWordCount];

			offset = 0;

			buffer = new byte[BlockSizeValue];

			highCount = 0;

			hashState.Counter = 0;

			complete = false;

			overflow = false;

			HashSizeValue = 256;

			try
			{
				// Failures are ignored, as in the SHA-1 class, so Initialize must still load the
				// start state.
				SshClient2.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this, 635, 'ȃ');
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Initializes the hash algorithm.
		/// </summary>
		public override void Initialize()
		{
			hashState.Counter = 0;

			highCount = 0;

			offset = 0;

			hashState.State[0] = 0x6a09e667;
			hashState.State[1] = 0xbb67ae85;
			hashState.State[2] = 0x3c6ef372;
			hashState.State[3] = 0xa54ff53a;
			hashState.State[4] = 0x510e527f;
			hashState.State[5] = 0x9b05688c;
			hashState.State[6] = 0x1f83d9ab;
			hashState.State[7] = 0x5be0cd19;

			complete = false;

			overflow = false;
		}

		private uint rotr32(uint val, int n)
		{
			// Callers pass only n between 2 and 25; with n equal to 0, the shift by 32 would be
			// taken mod 32 in C# and not give zero.
			uint result = ((val >> n) | (val << (32 - n)));
			return result;
		}

		/// <summary>
		/// Finalizes the hash calculation and returns the calculated value.
		/// </summary>
		/// <returns>The hash value.</returns>
		protected override byte[] HashFinal()
		{
			int i;

			// Later calls skip padding and return the stored state again until Initialize is
			// called.
			if (complete == false)
			{
				// Finalize the message to be hashed
				Finalize();

				// Clear the hash buffer
				for (i = 0; i < buffer.Length; i++)
					buffer[i] = 0;

				hashState.Counter = 0;

				highCount = 0;

				complete = true;
			}

			// Transform hashed message words into a bytes for return value
			HashValue = new byte[32];
			for (i = 0; i < HashValue.Length; i++)
				HashValue[i] = (byte)(hashState.State[i>>2] >> ((3-(i&3))<<3));
			return HashValue;
		}

		/// <summary>
		/// Updates the hash with a portion of data.
		/// </summary>
		/// <param name="data">An array of <see cref="byte"/> to hash.</param>
		/// <param name="offset">The starting index to hash from.</param>
		/// <param name="length">The length of <paramref name="data"/> to hash.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is a null reference.</exception>
		protected override void HashCore(byte[] data, int offset, int length)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			// Input after the 64-bit count wraps is silently ignored.
			while (length > 0 && !overflow)
			{
				length--;

				// Copy the next message byte to the hash buffer
				buffer[this.offset++] = data[offset++];
				hashState.Counter += 8;

				// If there is a carry out of the message bit counter then
				// increment the upper 32 bits of the counter.
				if (hashState.Counter == 0)
					if (++highCount == 0)
						overflow = true;

				// If the hash buffer is now full, process the bytes in the buffer
				if (this.offset == BlockSizeValue)
					ProcessBlock();
			}

		}

		/// <summary>
		/// The Secure Hash Algorithm is a closed (finite length message)
		/// algorithm that must be terminated with padding and a bit count.
		/// </summary>
		private void Finalize()
		{
			// Same rule as SHA-1: more than 55 buffered bytes leave no room for the 0x80 marker
			// plus the 8-byte length, so one more block is processed.
			if (this.offset > 55)
			{
				buffer[this.offset++] = 0x80;
				while (this.offset < BlockSizeValue)
					buffer[this.offset++] = 0x00;
				ProcessBlock();
				while (this.offset < 56)
					buffer[this.offset++] = 0x00;
			}
			else
			{
				buffer[this.offset++] = 0x80;
				while (this.offset < 56)
					buffer[this.offset++] = 0x00;
			}
			buffer[56] = (byte)(highCount >> 24);
			buffer[57] = (byte)(highCount >> 16);
			buffer[58] = (byte)(highCount >> 8);
			buffer[59] = (byte)(highCount);
			buffer[60] = (byte)(hashState.Counter >> 24);
			buffer[61] = (byte)(hashState.Counter >> 16);
			buffer[62] = (byte)(hashState.Counter >> 8);
			buffer[63] = (byte)(hashState.Counter);
			ProcessBlock();
		}

		/// <summary>
		/// Processes a block (expanded key) of hash message
		/// </summary>
		private void ProcessBlock()
		{
			// Size 64 matches the 64 rounds, not the byte block; it is also equal to
			// BlockSizeValue.
			uint[] block = new uint[BlockSizeValue];

			for (int pos = 0; pos < 16; ++pos)
				block[pos]  = (uint)((((uint)buffer[pos*4])<<24)&0xff000000);
			for (int pos = 0; pos < 16; ++pos)
				block[pos] |= (uint)((((uint)buffer[pos*4+1])<<16)&0x00ff0000);
			for (int pos = 0; pos < 16; ++pos)
				block[pos] |= (uint)((((uint)buffer[pos*4+2])<< 8)&0x0000ff00);
			for (int pos = 0; pos < 16; ++pos)
				block[pos] |= (uint)((((uint)buffer[pos*4+3])    )&0x000000ff);

			// Message schedule: each new word mixes words 16, 15, 7 and 2 positions back.
			for (int pos = 16; pos < BlockSizeValue; ++pos)
				block[pos] = block[pos-16]
				  + (rotr32(block[pos-15],  7) ^ rotr32(block[pos-15], 18) ^ (block[pos-15] >>  3))
				  + block[pos-7]
				  + (rotr32(block[pos- 2], 17) ^ rotr32(block[pos- 2], 19) ^ (block[pos- 2] >> 10));

			uint a = hashState.State[0];
			uint b = hashState.State[1];
			uint c = hashState.State[2];
			uint d = hashState.State[3];
			uint e = hashState.State[4];
			uint f = hashState.State[5];
			uint g = hashState.State[6];
			uint h = hashState.State[7];

			for (int pos = 0; pos < BlockSizeValue; ++pos)
			{
				uint s0 = rotr32(a, 2) ^ rotr32(a, 13) ^ rotr32(a, 22);
				uint maj = (a & b) ^ (a & c) ^ (b & c);
				uint t2 = s0 + maj;
				uint s1 = rotr32(e, 6) ^ rotr32(e, 11) ^ rotr32(e, 25);
				uint ch = (e & f) ^ ((~e) & g);
				uint t1 = h + s1 + ch + Sha256RoundConstants[pos] + block[pos];
				h = g;
				g = f;
				f = e;
				e = d + t1;
				d = c;
				c = b;
				b = a;
				a = t1 + t2;
			}
			hashState.State[0] += a;
			hashState.State[1] += b;
			hashState.State[2] += c;
			hashState.State[3] += d;
			hashState.State[4] += e;
			hashState.State[5] += f;
			hashState.State[6] += g;
			hashState.State[7] += h;

			// This clears the field, not the HashCore parameter that has the same name, so buffer
			// filling restarts at 0.
			offset = 0;
		}

		/// <summary>
		/// Array storing the Round Constants for SHA-256.
		/// </summary>
		public static uint[] Sha256RoundConstants = new uint[]
		{ 0x428a2f98u, 0x71374491u, 0xb5c0fbcfu, 0xe9b5dba5u, 0x3956c25bu, 0x59f111f1u, 0x923f82a4u, 0xab1c5ed5u,
		  0xd807aa98u, 0x12835b01u, 0x243185beu, 0x550c7dc3u, 0x72be5d74u, 0x80deb1feu, 0x9bdc06a7u, 0xc19bf174u,
		  0xe49b69c1u, 0xefbe4786u, 0x0fc19dc6u, 0x240ca1ccu, 0x2de92c6fu, 0x4a7484aau, 0x5cb0a9dcu, 0x76f988dau,
		  0x983e5152u, 0xa831c66du, 0xb00327c8u, 0xbf597fc7u, 0xc6e00bf3u, 0xd5a79147u, 0x06ca6351u, 0x14292967u,
		  0x27b70a85u, 0x2e1b2138u, 0x4d2c6dfcu, 0x53380d13u, 0x650a7354u, 0x766a0abbu, 0x81c2c92eu, 0x92722c85u,
		  0xa2bfe8a1u, 0xa81a664bu, 0xc24b8b70u, 0xc76c51a3u, 0xd192e819u, 0xd6990624u, 0xf40e3585u, 0x106aa070u,
		  0x19a4c116u, 0x1e376c08u, 0x2748774cu, 0x34b0bcb5u, 0x391c0cb3u, 0x4ed8aa4au, 0x5b9cca4fu, 0x682e6ff3u,
		  0x748f82eeu, 0x78a5636fu, 0x84c87814u, 0x8cc70208u, 0x90befffau, 0xa4506cebu, 0xbef9a3f7u, 0xc67178f2u };
	}

	/// <summary>
	/// Triple-DES symmetric algorithm.
	/// </summary>
	internal class TripleDesCipher : DesAlgorithmBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TripleDesCipher"/> class.
		/// </summary>
		public TripleDesCipher()
		{
			// 128 bits means two keys, where the third key equals the first; 192 bits means three
			// independent keys. No other size is legal.
			LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(128, 192, 64) };
			KeySizeValue = 128;
		}

		public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] IV)
		{
			// Return a new decryptor object
			return new TripleDesDecryptor(key, IV, ModeValue, PaddingValue);
		}

		public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] IV)
		{
			// Return a new encryptor object
			return new TripleDesEncryptor(key, IV, ModeValue, PaddingValue);
		}

		/// <summary>
		/// Sets the secret key of the algorithm.
		/// </summary>
		public override void SetKeyBytes(byte[] key)
		{
			base.SetKeyBytes(key);
			DesAlgorithmBase.ValidateKey(KeyValue, 0);
			DesAlgorithmBase.ValidateKey(KeyValue, 8);
			// With a 16-byte key only two 8-byte parts exist, so the third check runs only for
			// 24-byte keys.
			if (KeyValue.Length == 24)
				DesAlgorithmBase.ValidateKey(KeyValue, 16);
		}
	}

	/// <summary>
	/// Triple-DES encryption transform.
	/// </summary>
	internal sealed class TripleDesEncryptor : WordBlockTransform
	{
		internal TripleDesEncryptor(byte[] key, byte[] iv,
								   System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			keyBufferA = new uint[32];
			keyBufferB = new uint[32];
			keyBufferC = new uint[32];

			DesCipher.CreateKeySchedule(key, 0, keyBufferA);
			DesCipher.CreateKeySchedule(key, 8, keyBufferB);

			// Perform EDE sequence using 2 or 3 keys
			if (key.Length == 24)
			{
				// This replaces the array already created above; for 16-byte keys the third
				// schedule is the same array as the first.
				keyBufferC = new uint[32];
				DesCipher.CreateKeySchedule(key, 16, keyBufferC);
			}
			else
				keyBufferC = keyBufferA;

			// reusable and multiBlock are set here; how the base class uses them is decided there.
			reusable = true;

			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			TripleDesBlockCipher.EncryptBlock(registerBlock, keyBufferA, keyBufferB, keyBufferC);
		}
	}

	/// <summary>
	/// Triple-DES decryption transform.
	/// </summary>
	internal sealed class TripleDesDecryptor : CipherDecryptorBase
	{
		private uint[] keyB;
		private DbOperationBase.WordBuffer keyC;

		internal TripleDesDecryptor(byte[] key, byte[] iv,
			System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) :
			base(iv, 8, 8, mode, padding)
		{
			keyC = new DbOperationBase.WordBuffer();
			workKeys = new uint[32];
			keyB = new uint[32];
			keyC.Words = new uint[32];

			DesCipher.CreateKeySchedule(key, 0, workKeys);
			DesCipher.CreateKeySchedule(key, 8, keyB);

			// Perform EDE sequence using 2 or 3 keys
			if (key.Length == 24)
			{
				// Allocated again on purpose; with two keys, keyC.Words shares the first key's
				// schedule, so the sequence is K1-K2-K1.
				keyC.Words = new uint[32];
				DesCipher.CreateKeySchedule(key, 16, keyC.Words);
			}
			else
				keyC.Words = workKeys;

			reusable = true;
			multiBlock = true;
		}

		protected override void DecryptBlock()
		{
			// CFB and OFB only ever run the cipher forward on the feedback register, so decryption
			// uses the encrypt direction here too.
			if (mode == System.Security.Cryptography.CipherMode.CFB || mode == System.Security.Cryptography.CipherMode.OFB)
				TripleDesBlockCipher.EncryptBlock(registerBlock, workKeys, keyB, keyC.Words);
			else
				TripleDesBlockCipher.DecryptBlock(registerBlock, workKeys, keyB, keyC.Words);
		}
	}

	/// <summary>
	/// Triple-DES block operations.
	/// </summary>
	internal sealed class TripleDesBlockCipher : TripleDesCipher
	{
		/// <summary>
		/// Encrypt one block of data in place.
		/// </summary>
		/// <param name="block">Encrypt this block and write the result back into it</param>
		internal static void EncryptBlock(byte[] block, uint[] key, uint[] key2, uint[] key3)
		{
			uint[] words = new uint[2];
			int bytepos, pos;

			// Pack bytes into integers
			for (bytepos = pos = 0; pos < 2; ++pos)
				words[pos] = ((uint)block[bytepos++] & 0xff)
					| (((uint)block[bytepos++]<<8) & 0xff00)
					| (((uint)block[bytepos++]<<16) & 0xff0000)
					| (((uint)block[bytepos++]<<24) & 0xff000000);

			// Encrypt-decrypt-encrypt order; DecryptBlock must apply the inverse steps with the
			// keys in reverse order.
			DesCipher.EncryptBlock(words, key);
			DesCipher.DecryptBlock(words, key2);
			DesCipher.EncryptBlock(words, key3);

			// Unpack integers to bytes
			for (bytepos = pos = 0; pos < 2; ++pos)
			{
				block[bytepos++] = (byte)(words[pos]);
				block[bytepos++] = (byte)(words[pos]>>8);
				block[bytepos++] = (byte)(words[pos]>>16);
				block[bytepos++] = (byte)(words[pos]>>24);
			}
		}

		/// <summary>
		/// Decrypt one block of data in place.
		/// </summary>
		/// <param name="block">Decrypt this block and write the result back into it</param>
		internal static void DecryptBlock(byte[] block, uint[] key, uint[] key2, uint[] key3)
		{
			uint[] words = new uint[2];
			int bytepos, pos;

			// Pack bytes into integers
			for (bytepos = pos = 0; pos < 2; ++pos)
				words[pos] = ((uint)block[bytepos++] & 0xff)
					| (((uint)block[bytepos++]<<8) & 0xff00)
					| (((uint)block[bytepos++]<<16) & 0xff0000)
					| (((uint)block[bytepos++]<<24) & 0xff000000);

			// Exact inverse of EncryptBlock: key3 first, key last, with X and o swapped.
			DesCipher.DecryptBlock(words, key3);
			DesCipher.EncryptBlock(words, key2);
			DesCipher.DecryptBlock(words, key);

			// Unpack integers to bytes
			for (bytepos = pos = 0; pos < 2; ++pos)
			{
				block[bytepos++] = (byte)(words[pos]);
				block[bytepos++] = (byte)(words[pos]>>8);
				block[bytepos++] = (byte)(words[pos]>>16);
				block[bytepos++] = (byte)(words[pos]>>24);
			}
		}

		public TripleDesBlockCipher()
		{
		}
	}
}
