using System;
using System.Security.Cryptography;

namespace EltaFen
{
	/// <summary>
	/// Computes the SHA-256 hash.
	/// </summary>
	internal sealed class Sha256Algorithm : HashAlgorithm
	{
		#region Methods

		/// <summary>
		/// Intializes the SHA-256 hash computing
		/// </summary>
		public Sha256Algorithm()
		{
            // The state is 8 words; the block buffer and the bit counters share the same object.
            _words.Words = new uint[HashSize];

			_partIndex = 0;
			_words.Buffer = new byte[BlockSize];
			_words.Low = 0;
			_words.High = 0;
			_finalized = false;
			_overflow = false;
			// HashSizeValue is in bits: 8 words * 32 = 256.
			HashSizeValue = HashSize * 32;
			try
			{
				DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(this, 294, 284);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Resets the hash state.
		/// </summary>
		public override void Initialize()
		{
			// Here High holds the low 32 bits of the bit count and Low holds the upper 32 bits.
			// The trailer writes Low first, so the order must stay as it is.
			_words.High = 0;
			_words.Low = 0;
			_partIndex = 0;
			_words.Words[0] = 0x6a09e667;
			_words.Words[1] = 0xbb67ae85;
			_words.Words[2] = 0x3c6ef372;
			_words.Words[3] = 0xa54ff53a;
			_words.Words[4] = 0x510e527f;
			_words.Words[5] = 0x9b05688c;
			_words.Words[6] = 0x1f83d9ab;
			_words.Words[7] = 0x5be0cd19;
			_finalized = false;
			_overflow = false;
		}

		private uint ROTR(uint x, int n)
		{
			// n must be between 1 and 31. With n = 0 the left shift by 32 is masked to 0 in C# and
			// the result is not a rotation.
			uint ret = (x >> n | x << 32 - n);
			return ret;
		}

		/// <summary>
		/// Retrieves the value of the computed hash code after all data in the object has been hashed. 
		/// </summary>
		/// <returns>The value of the computed hash code.</returns>
		protected override byte[] HashFinal()
		{
			// This guard stops a repeated HashFinal from appending a second trailer.
			if (!_finalized)
			{
				AddTrailer();
				// The block buffer is cleared so input bytes do not stay in memory.
				for (int i = 0; i < _words.Buffer.Length; i++)
				{
                    _words.Buffer[i] = 0;
				}

				_words.High = 0;
				_words.Low = 0;
				_finalized = true;
			}
			this.HashValue = new byte[32];

			for (int i = 0; i < this.HashValue.Length; i++)
			{
				// The output is big-endian per word. For example, byte i = 6 comes from Words[1]
				// shifted right by 8.
				this.HashValue[i] = (byte)(_words.Words[i >> 2] >> ((3 - (i & 3)) << 3));
			}

            object buff = this.HashValue;
            return buff as byte[];
		}

		/// <summary>
		/// Routes data written to the object into the SHA-256 hash algorithm for computing the hash. 
		/// </summary>
		/// <param name="data">The input data</param>
		/// <param name="offset">
		/// The offset into the byte array from which to begin using data.
		/// </param>
		/// <param name="length">The number of bytes in the byte array to use as data</param>
		protected override void HashCore(byte[] data, int offset, int length)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			// Input past a 2^64-bit length is dropped without error.
			while (length > 0 && !_overflow)
			{
				length--;
				_words.Buffer[_partIndex++] = data[offset++];
				// High counts bits and carries into Low when it wraps to 0.
				_words.High += 8;
				if (_words.High == 0)
				{
					_words.Low++;
					if (_words.Low == 0)
					{
						_overflow = true;
					}
				}

				//
				// If the buffer is full.
				//
				if (_partIndex == BlockSize)
				{
					ProcessBuffer();
				}
			}
		}

		#endregion

        #region common constants
        private const int HashSize = 8;
        #endregion

        /// <summary>
        /// There are 64 round constants, one per round. The index must match the round loop count.
        /// </summary>
        public static uint[] RoundConstants = new uint[]{0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 

	0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5, 
	0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 
	0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174, 
	0xe49b69c1, 0xefbe4786, 0xfc19dc6, 0x240ca1cc, 
	0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da, 
	0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 
	0xc6e00bf3, 0xd5a79147, 0x6ca6351, 0x14292967, 
	0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 
	0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85, 
	0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 
	0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070, 
	0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 
	0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3, 
	0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 
	0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2};

        /// <summary>
        /// Process the current block of data to produce a partial hash code
        /// </summary>
		private void ProcessBuffer()
		{
			// BlockSize (64) happens to equal the number of schedule words, so this array holds
			// the full message schedule.
			uint[] w = new uint[BlockSize];

			for (int t = 0; t < 16; t++)
			{
				w[t] = (uint)(((_words.Buffer[t * 4] << 24) & 0xff000000));
				w[t] |= (uint)(((_words.Buffer[t * 4 + 1] << 16) & 0x00ff0000));
				w[t] |= (uint)(((_words.Buffer[t * 4 + 2] << 8) & 0x0000ff00));
				w[t] |= (uint)(_words.Buffer[t * 4 + 3] & 0x000000ff);
			}

			// Each schedule word depends on words t-2, t-7, t-15 and t-16, so it must be filled in
			// increasing t.
			for (int t = 16; t < 64; t++)
			{
				uint s1;
				uint s0;
				s0 = ROTR(w[t - 15], 7) ^ ROTR(w[t - 15], 18) ^ (w[t - 15] >> 3);
				s1 = ROTR(w[t - 2], 17) ^ ROTR(w[t - 2], 19) ^ (w[t - 2] >> 10);
				w[t] = w[t - 16] + s0 + w[t - 7] + s1;
			}

			uint a = _words.Words[0];
			uint b = _words.Words[1];
			uint c = _words.Words[2];
			uint d = _words.Words[3];
			uint e = _words.Words[4];
			uint f = _words.Words[5];
			uint g = _words.Words[6];
			uint h = _words.Words[7];

			for (int i = 0; i < 64; i++)
			{
				// In this code S1 is the rotation sum applied to a, and S0 is the one applied to
				// e.
				uint S1 = ROTR(a, 2) ^ ROTR(a, 13) ^ ROTR(a, 22);
				uint maj = (a & b) ^ (a & c) ^ (b & c);
				uint T2 = S1 + maj;

				uint S0 = ROTR(e, 6) ^ ROTR(e, 11) ^ ROTR(e, 25);
				uint ch = (e & f) ^ ((~e) & g);
				uint T1 = h + S0 + ch + RoundConstants[i] + w[i];

				h = g;
				g = f;
				f = e;
				// e and a both use T1 computed from the old values, so neither may be updated
				// before T1 and T2 are computed.
				e = d + T1;
				d = c;
				c = b;
				b = a;
				a = T1 + T2;
			}

			_words.Words[0] += a;
			_words.Words[1] += b;
			_words.Words[2] += c;
			_words.Words[3] += d;
			_words.Words[4] += e;
			_words.Words[5] += f;
			_words.Words[6] += g;
			_words.Words[7] += h;
			_partIndex = 0;
		}

        /// <summary>
        /// If there is too much in the buffer, process it. Then write the rest and the length to the buffer.
        /// </summary>
        private void AddTrailer()
		{
			// Past byte 55, the 0x80 marker and the 8-byte length cannot share this block, so an
			// extra block is processed first.
			if (_partIndex > 55)
			{
				_words.Buffer[_partIndex++] = 128;
				while (_partIndex < 64)
				{
					_words.Buffer[_partIndex++] = 0;
				}

				ProcessBuffer();
				while (_partIndex < 56)
				{
					_words.Buffer[_partIndex++] = 0;
				}
			}
			else
			{
				_words.Buffer[_partIndex++] = 128;
				while (_partIndex < 56)
				{
					_words.Buffer[_partIndex++] = 0;
				}
			}

			// The 64-bit bit count goes in big-endian at bytes 56 to 63, with the upper word (Low)
			// first.
			_words.Buffer[56] = (byte)(_words.Low >> 24);
            _words.Buffer[57] = (byte)(_words.Low >> 16);
            _words.Buffer[58] = (byte)(_words.Low >> 8);
            _words.Buffer[59] = (byte)_words.Low;
            _words.Buffer[60] = (byte)(_words.High >> 24);
            _words.Buffer[61] = (byte)(_words.High >> 16);
            _words.Buffer[62] = (byte)(_words.High >> 8);
            _words.Buffer[63] = (byte)_words.High;
            ProcessBuffer();
		}

		#region private fields
        private MatchElement.CipherState _words;
		private int _partIndex;
		private bool _finalized;
		private bool _overflow;

		private const int BlockSize = 64;
		#endregion
	}
}
