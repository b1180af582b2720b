using System;
using System.Security.Cryptography;

namespace EltaFen
{
	/// <summary>
	/// Computes the SHA-1 hash.
	/// </summary>
	internal sealed class Sha1Algorithm : HashAlgorithm
	{
		#region Methods

		/// <summary>
		/// Intializes the SHA-1 hash computing
		/// </summary>
		public Sha1Algorithm()
		{
			// The 64-byte block buffer, the 80-word schedule and the length counters all live in
			// this one scratch object and are reset together by Initialize.
			_words = new ScriptEvent.ScratchBuffer();
			_hash = new uint[HashSize];
			_partIndex = 0;
            _words.bytes = new byte[WordSize * 16];
            _wordIndex = 0;
            _words.offset = 0;
            _words.flag = false;
            _overflow = false;
            _words.table = new uint[80];
            // HashSizeValue is in bits: 20 bytes * 8 = 160.
            HashSizeValue = HashSize * 8;
            try
            {
                DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(this, 865, 859);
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
            // The bit count is split over two 32-bit fields: _words.offset holds the low half and
            // _wordIndex the high half.
            _words.offset = 0;
			_wordIndex = 0;
			_partIndex = 0;
			_hash[0] = 0x67452301;
			_hash[1] = 0xefcdab89;
			_hash[2] = 0x98badcfe;
			_hash[3] = 0x10325476;
			_hash[4] = 0xc3d2e1f0;
            _words.flag = false;
            _overflow = false;
		}

		/// <summary>
		/// Retrieves the value of the computed hash code after all data in the object has been hashed. 
		/// </summary>
		/// <returns>The value of the computed hash code.</returns>
		protected override byte[] HashFinal()
		{
            // A second HashFinal without Initialize skips the trailer and re-emits the stored
            // state, so the digest is not padded twice.
            if (!_words.flag)
			{
				AddTrailer();
				// The block buffer is wiped so message bytes do not stay in memory after
				// finalising.
				for (int i = 0; i < _words.bytes.Length; i++)
				{
					_words.bytes[i] = 0;
				}

                _words.offset = 0;
				_wordIndex = 0;
                _words.flag = true;
			}
			this.HashValue = new byte[HashSize];

			for (int i = 0; i < this.HashValue.Length; i++)
			{
				// Each word is written big-endian. For example, i = 5 reads _hash[1] shifted right
				// by 16.
				this.HashValue[i] = (byte)(_hash[i >> 2] >> (8 * (3 - (i & 3))));
			}

			object buff = this.HashValue;
            return (byte[])buff;
		}

		/// <summary>
		/// Routes data written to the object into the SHA1 hash algorithm for computing the hash. 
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

			// Once the 64-bit bit count wraps, any further input is silently ignored.
			while (length > 0 && !_overflow)
			{
				length--;
                _words.bytes[_partIndex++] = data[offset++];
                // The counter advances by 8 per byte because the length is kept in bits. When the
                // low half wraps to 0, the high half is carried.
                _words.offset += 8;
				if (_words.offset == 0)
				{
					_wordIndex++;
					if (_wordIndex == 0)
					{
						_overflow = true;
					}
				}

				//
				// If the buffer is full.
				//
				if (_partIndex == WordSize * 16)
				{
					ProcessBuffer();
				}
			}
		}
		#endregion

		#region common constants
		private const int HashSize = 20;
		#endregion

        /// <summary>
        /// There is one additive constant for each 20-round group, indexed 0 to 3 in round order.
        /// </summary>
        private static uint[] ks = new uint[] { 0x5a827999, 0x6ed9eba1, 0x8f1bbcdc, 0xca62c1d6 };

		/// <summary>
		/// Process the current block of data to produce a partial hash code
		/// </summary>
		private void ProcessBuffer()
		{
			// The 64 block bytes are read as 16 big-endian words.
			for (int i = 0; i < 16; i++)
			{
                _words.table[i] = (uint)(((_words.bytes[i * 4] << 24) & 0xff000000));
                _words.table[i] |= (uint)(((_words.bytes[i * 4 + 1] << 16) & 0x00ff0000));
                _words.table[i] |= (uint)(((_words.bytes[i * 4 + 2] << 8) & 0x0000ff00));
                _words.table[i] |= (uint)(_words.bytes[i * 4 + 3] & 0x000000ff);
			}

			for (int i = 16; i < 80; i++)
			{
                // The schedule expands to 80 words, each rotated left by 1.
                uint n = _words.table[i - 3] ^ _words.table[i - 8] ^ _words.table[i - 14] ^ _words.table[i - 16];
                _words.table[i] = (n << 1) | (n >> 31);
			}

			uint a = _hash[0];
			uint b = _hash[1];
			uint c = _hash[2];
			uint d = _hash[3];
			uint e = _hash[4];

			for (int i = 0; i < 20; i++)
			{
                uint n = ((a << 5) | (a >> 27)) + ((b & c) | (~b & d)) + e + _words.table[i] + ks[0];
				e = d;
				d = c;
				// The rotate left by 30 feeds into c before b is overwritten, so this assignment
				// must stay ahead of b = a.
				c = ((b << 30) | (b >> 2));
				b = a;
				a = n;
			}
			for (int i = 20; i < 40; i++)
			{
                uint n = ((a << 5) | (a >> 27)) + (b ^ c ^ d) + e + _words.table[i] + ks[1];
				e = d;
				d = c;
				c = ((b << 30) | (b >> 2));
				b = a;
				a = n;
			}
			for (int i = 40; i < 60; i++)
			{
                uint n = ((a << 5) | (a >> 27)) + ((b & c) | (b & d) | (c & d)) + e + _words.table[i] + ks[2];
				e = d;
				d = c;
				c = ((b << 30) | (b >> 2));
				b = a;
				a = n;
			}
			for (int i = 60; i < 80; i++)
			{
                uint n = ((a << 5) | (a >> 27)) + (b ^ c ^ d) + e + _words.table[i] + ks[3];
				e = d;
				d = c;
				c = ((b << 30) | (b >> 2));
				b = a;
				a = n;
			}

			// The compressed block is added into the running state modulo 2^32.
			_hash[0] += a;
			_hash[1] += b;
			_hash[2] += c;
			_hash[3] += d;
			_hash[4] += e;
            _partIndex = 0;
		}

        /// <summary>
        /// If there is too much in the buffer, process it. Then write the rest and the length to the buffer.
        /// </summary>
		private void AddTrailer()
		{
			// From byte 56 onward there is no room for the 0x80 marker plus the 8-byte length.
			// Example: with 60 bytes, 0x80 goes at 60, zeros fill to 64, that block is processed,
			// then a fresh block is zeroed up to 56.
			if (_partIndex > 55)
			{
				_words.bytes[_partIndex++] = 128;
				while (_partIndex < 64)
				{
					_words.bytes[_partIndex++] = 0;
				}
				ProcessBuffer();
				while (_partIndex < 56)
				{
					_words.bytes[_partIndex++] = 0;
				}
			}
            else
            {
                _words.bytes[_partIndex++] = 128;
                while (_partIndex < 56)
		        {
                    _words.bytes[_partIndex++] = 0;
                }
            }

		    // The length goes in as a 64-bit big-endian bit count, high half first, filling bytes
		    // 56 to 63.
		    _words.bytes[56] = (byte)(_wordIndex >> 24);
		    _words.bytes[57] = (byte)(_wordIndex >> 16);
		    _words.bytes[58] = (byte)(_wordIndex >> 8);
		    _words.bytes[59] = (byte)_wordIndex;
		    _words.bytes[60] = (byte)(_words.offset >> 24);
		    _words.bytes[61] = (byte)(_words.offset >> 16);
		    _words.bytes[62] = (byte)(_words.offset >> 8);
		    _words.bytes[63] = (byte)_words.offset;
		    ProcessBuffer();
		}

		#region private fields
		private ScriptEvent.ScratchBuffer _words;
		private uint[] _hash;
		private int _partIndex;
        private uint _wordIndex;
        private bool _overflow;

        const int WordSize = 4;
		#endregion
	}
}
