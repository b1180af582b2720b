/*
 * Computes a 160-bit SHA-1 digest through the HashAlgorithm hooks. HashCore copies input into a
 * 64-byte buffer and counts message bits, ProcessBlock folds each full buffer into the five-word
 * chaining state, and HashFinal pads, appends the length and writes the state out big-endian. The
 * constructor calls Initialize, and Initialize must run again before a new message, because after
 * HashFinal the instance keeps the finished state.
 */
using System;
using System.Security.Cryptography;

namespace SyleNia
{
    internal sealed class Sha1Hash : HashAlgorithm
    {
        private const int HashSizeBytes = 20;

        /// <summary>
        /// Holds one additive constant for each group of 20 rounds in ProcessBlock, indexed 0 to 3.
        /// </summary>
        private static readonly uint[] RoundConstants = new uint[] { 1518500249u, 1859775393u, 2400959708u, 3395469782u };

        private uint[] _state;
        private int _bufferPosition;
        /// <summary>
        /// _bitCountHigh and _bitCountLow together form one 64-bit count of message bits, with the
        /// high word first. The count grows by 8 for each byte.
        /// </summary>
        private uint _bitCountHigh;
        private uint _bitCountLow;
        private bool _finalized;
        private uint[] _schedule;
        private byte[] _buffer;
        /// <summary>
        /// Set when the 64-bit bit count wraps. HashCore then stops taking bytes until Initialize
        /// clears it.
        /// </summary>
        private bool _lengthOverflow;

        public Sha1Hash()
        {
            _state = new uint[HashSizeBytes];
            _bufferPosition = 0;
            _buffer = new byte[64];
            _bitCountHigh = 0u;
            _bitCountLow = 0u;
            _finalized = false;
            _lengthOverflow = false;
            _schedule = new uint[80];
            HashSizeValue = 160;
            Initialize();
        }

        public override void Initialize()
        {
            _bitCountLow = 0u;
            _bitCountHigh = 0u;
            _bufferPosition = 0;
            _state[0] = 1732584193u;
            _state[1] = 4023233417u;
            _state[2] = 2562383102u;
            _state[3] = 271733878u;
            _state[4] = 3285377520u;
            _finalized = false;
            _lengthOverflow = false;
        }

        protected override byte[] HashFinal()
        {
            if (!_finalized)
            {
                // Padding runs only once. A second HashFinal without Initialize skips it and emits
                // the same state again. The buffer and counts are zeroed after use.
                Pad();
                for (int i = 0; i < 64; i++)
                {
                    _buffer[i] = 0;
                }
                _bitCountLow = 0u;
                _bitCountHigh = 0u;
                _finalized = true;
            }

            HashValue = new byte[HashSizeBytes];
            for (int i = 0; i < HashSizeBytes; i++)
            {
                // Each state word is written most significant byte first. For example, i = 5 reads
                // _state[1] and shifts it by 8 * (3 - 1) = 16.
                HashValue[i] = (byte)(_state[i >> 2] >> 8 * (3 - (i & 3)));
            }
            return HashValue;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            if (array == null)
            {
                throw new ArgumentNullException("data");
            }

            while (cbSize > 0 && !_lengthOverflow)
            {
                cbSize--;
                _buffer[_bufferPosition++] = array[ibStart++];
                // The count is in bits, so the low word wraps after 2^29 bytes and carries into
                // the high word.
                _bitCountLow += 8u;
                if (_bitCountLow == 0u)
                {
                    _bitCountHigh++;
                    if (_bitCountHigh == 0u)
                    {
                        _lengthOverflow = true;
                    }
                }
                // A full 64-byte buffer is compressed at once, and ProcessBlock resets
                // _bufferPosition to 0.
                if (_bufferPosition == 64)
                {
                    ProcessBlock();
                }
            }
        }

        private void ProcessBlock()
        {
            int i;
            for (i = 0; i < 16; i++)
            {
                _schedule[i] = (uint)_buffer[i * 4] << 24
                    | (uint)_buffer[i * 4 + 1] << 16
                    | (uint)_buffer[i * 4 + 2] << 8
                    | _buffer[i * 4 + 3];
            }
            for (i = 16; i < 80; i++)
            {
                // Each later word is the XOR of four earlier words, rotated left by 1, until all
                // 80 entries are filled.
                uint temp = _schedule[i - 3] ^ _schedule[i - 8] ^ _schedule[i - 14] ^ _schedule[i - 16];
                _schedule[i] = temp << 1 | temp >> 31;
            }

            uint a = _state[0];
            uint b = _state[1];
            uint c = _state[2];
            uint d = _state[3];
            uint e = _state[4];
            uint next;

            // The four groups of 20 rounds differ only in the mixing function and the constant.
            // Every round rotates a left by 5 and b left by 30, and shifts the five registers down
            // by one.
            for (i = 0; i < 20; i++)
            {
                next = (a << 5 | a >> 27) + (b & c | ~b & d) + e + _schedule[i] + RoundConstants[0];
                e = d;
                d = c;
                c = b << 30 | b >> 2;
                b = a;
                a = next;
            }
            for (i = 20; i < 40; i++)
            {
                next = (a << 5 | a >> 27) + (b ^ c ^ d) + e + _schedule[i] + RoundConstants[1];
                e = d;
                d = c;
                c = b << 30 | b >> 2;
                b = a;
                a = next;
            }
            for (i = 40; i < 60; i++)
            {
                next = (a << 5 | a >> 27) + (b & c | b & d | c & d) + e + _schedule[i] + RoundConstants[2];
                e = d;
                d = c;
                c = b << 30 | b >> 2;
                b = a;
                a = next;
            }
            for (i = 60; i < 80; i++)
            {
                next = (a << 5 | a >> 27) + (b ^ c ^ d) + e + _schedule[i] + RoundConstants[3];
                e = d;
                d = c;
                c = b << 30 | b >> 2;
                b = a;
                a = next;
            }

            // The registers are added to the state rather than replacing it, which chains this
            // block onto all earlier ones. The additions wrap modulo 2^32.
            _state[0] += a;
            _state[1] += b;
            _state[2] += c;
            _state[3] += d;
            _state[4] += e;
            _bufferPosition = 0;
        }

        private void Pad()
        {
            // The 128 marker byte and the 8-byte length need 9 bytes, so they do not fit once 56
            // or more bytes are used. For example, at 60, byte 60 gets 128 and bytes 61 to 63 get
            // zeros, that block is compressed, and a second block is zeroed up to 56.
            if (_bufferPosition > 55)
            {
                _buffer[_bufferPosition++] = 128;
                while (_bufferPosition < 64)
                {
                    _buffer[_bufferPosition++] = 0;
                }
                ProcessBlock();
                while (_bufferPosition < 56)
                {
                    _buffer[_bufferPosition++] = 0;
                }
            }
            else
            {
                _buffer[_bufferPosition++] = 128;
                while (_bufferPosition < 56)
                {
                    _buffer[_bufferPosition++] = 0;
                }
            }

            // Bytes 56 to 63 hold the bit count big-endian, high word first.
            _buffer[56] = (byte)(_bitCountHigh >> 24);
            _buffer[57] = (byte)(_bitCountHigh >> 16);
            _buffer[58] = (byte)(_bitCountHigh >> 8);
            _buffer[59] = (byte)_bitCountHigh;
            _buffer[60] = (byte)(_bitCountLow >> 24);
            _buffer[61] = (byte)(_bitCountLow >> 16);
            _buffer[62] = (byte)(_bitCountLow >> 8);
            _buffer[63] = (byte)_bitCountLow;
            ProcessBlock();
        }
    }
}
