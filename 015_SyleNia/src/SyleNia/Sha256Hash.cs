/*
 * Computes a 256-bit SHA-256 digest over an eight-word state, using the same buffering, bit
 * counting and padding scheme as Sha1Hash. HashCore fills a 64-byte buffer, ProcessBlock expands
 * it to a 64-word schedule and runs 64 rounds against RoundConstants, and HashFinal pads, appends
 * the 64-bit bit count and writes the state big-endian. Initialize, which the constructor calls,
 * resets the state and counters before new input.
 */
using System;
using System.Security.Cryptography;

namespace SyleNia
{
    internal sealed class Sha256Hash : HashAlgorithm
    {
        private const int BlockSize = 64;

        /// <summary>
        /// Holds one constant for each round. ProcessBlock indexes it by round number 0 to 63, so
        /// it needs at least 64 entries.
        /// </summary>
        public static uint[] RoundConstants = new uint[]
        {
            1116352408u, 1899447441u, 3049323471u, 3921009573u, 961987163u, 1508970993u, 2453635748u, 2870763221u,
            3624381080u, 310598401u, 607225278u, 1426881987u, 1925078388u, 2162078206u, 2614888103u, 3248222580u,
            3835390401u, 4022224774u, 264347078u, 604807628u, 770255983u, 1249150122u, 1555081692u, 1996064986u,
            2554220882u, 2821834349u, 2952996808u, 3210313671u, 3336571891u, 3584528711u, 113926993u, 338241895u,
            666307205u, 773529912u, 1294757372u, 1396182291u, 1695183700u, 1986661051u, 2177026350u, 2456956037u,
            2730485921u, 2820302411u, 3259730800u, 3345764771u, 3516065817u, 3600352804u, 4094571909u, 275423344u,
            430227734u, 506948616u, 659060556u, 883997877u, 958139571u, 1322822218u, 1537002063u, 1747873779u,
            1955562222u, 2024104815u, 2227730452u, 2361852424u, 2428436474u, 2756734187u, 3204031479u, 3329325298u
        };

        private int _bufferPosition;
        private byte[] _buffer;
        private uint _bitCountLow;
        private uint _bitCountHigh;
        private uint[] _state;
        private bool _finalized;
        /// <summary>
        /// Set once the bit count wraps past 64 bits. HashCore then ignores further input until
        /// Initialize clears it.
        /// </summary>
        private bool _lengthOverflow;

        public Sha256Hash()
        {
            _state = new uint[8];
            _bufferPosition = 0;
            _buffer = new byte[BlockSize];
            _bitCountHigh = 0u;
            _bitCountLow = 0u;
            _finalized = false;
            _lengthOverflow = false;
            HashSizeValue = 256;
            Initialize();
        }

        public override void Initialize()
        {
            _bitCountLow = 0u;
            _bitCountHigh = 0u;
            _bufferPosition = 0;
            _state[0] = 1779033703u;
            _state[1] = 3144134277u;
            _state[2] = 1013904242u;
            _state[3] = 2773480762u;
            _state[4] = 1359893119u;
            _state[5] = 2600822924u;
            _state[6] = 528734635u;
            _state[7] = 1541459225u;
            _finalized = false;
            _lengthOverflow = false;
        }

        /// <summary>
        /// Rotates value right by bits. The callers here pass counts from 2 to 25.
        /// </summary>
        private uint RotateRight(uint value, int bits)
        {
            return value >> bits | value << 32 - bits;
        }

        protected override byte[] HashFinal()
        {
            if (!_finalized)
            {
                // Padding runs only once. Later HashFinal calls without Initialize skip it and
                // return the same digest. The buffer and counts are wiped afterward.
                Pad();
                for (int i = 0; i < _buffer.Length; i++)
                {
                    _buffer[i] = 0;
                }
                _bitCountLow = 0u;
                _bitCountHigh = 0u;
                _finalized = true;
            }

            HashValue = new byte[32];
            for (int i = 0; i < HashValue.Length; i++)
            {
                // (3 - i & 3) parses as (3 - i) & 3, which gives shifts of 24, 16, 8 and 0. For
                // example, for i = 5 it is (-2) & 3 = 2, so byte 5 is bits 16 to 23 of _state[1].
                HashValue[i] = (byte)(_state[i >> 2] >> ((3 - i & 3) << 3));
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
                // The count is in bits, not bytes, so the low word wraps after 2^29 bytes and
                // carries into _bitCountHigh.
                _bitCountLow += 8u;
                if (_bitCountLow == 0u)
                {
                    _bitCountHigh++;
                    if (_bitCountHigh == 0u)
                    {
                        _lengthOverflow = true;
                    }
                }
                if (_bufferPosition == BlockSize)
                {
                    ProcessBlock();
                }
            }
        }

        private void ProcessBlock()
        {
            // Each block gets a fresh 64-word schedule, and its first 16 words are the buffer read
            // big-endian.
            uint[] schedule = new uint[BlockSize];
            int i;
            for (i = 0; i < 16; i++)
            {
                schedule[i] = (uint)_buffer[i * 4] << 24
                    | (uint)_buffer[i * 4 + 1] << 16
                    | (uint)_buffer[i * 4 + 2] << 8
                    | _buffer[i * 4 + 3];
            }
            for (i = 16; i < BlockSize; i++)
            {
                // Words 16 to 63 each combine four earlier words. Words i - 16 and i - 7 are added
                // directly, and words i - 15 and i - 2 go through rotate-and-shift mixes first.
                // All additions wrap modulo 2^32.
                uint s0 = RotateRight(schedule[i - 15], 7) ^ RotateRight(schedule[i - 15], 18) ^ schedule[i - 15] >> 3;
                uint s1 = RotateRight(schedule[i - 2], 17) ^ RotateRight(schedule[i - 2], 19) ^ schedule[i - 2] >> 10;
                schedule[i] = schedule[i - 16] + s0 + schedule[i - 7] + s1;
            }

            uint a = _state[0];
            uint b = _state[1];
            uint c = _state[2];
            uint d = _state[3];
            uint e = _state[4];
            uint f = _state[5];
            uint g = _state[6];
            uint h = _state[7];

            // Each round computes temp1 from e, f, g, h, the round constant and the schedule word,
            // and temp2 from a, b and c. Then e takes d + temp1, a takes temp1 + temp2, and the
            // other registers shift down one place.
            for (i = 0; i < BlockSize; i++)
            {
                uint sigma0 = RotateRight(a, 2) ^ RotateRight(a, 13) ^ RotateRight(a, 22);
                uint majority = a & b ^ a & c ^ b & c;
                uint temp2 = sigma0 + majority;
                uint sigma1 = RotateRight(e, 6) ^ RotateRight(e, 11) ^ RotateRight(e, 25);
                uint choice = e & f ^ ~e & g;
                uint temp1 = h + sigma1 + choice + RoundConstants[i] + schedule[i];
                h = g;
                g = f;
                f = e;
                e = d + temp1;
                d = c;
                c = b;
                b = a;
                a = temp1 + temp2;
            }

            // The working registers are added to the chaining state, so each block builds on all
            // earlier ones.
            _state[0] += a;
            _state[1] += b;
            _state[2] += c;
            _state[3] += d;
            _state[4] += e;
            _state[5] += f;
            _state[6] += g;
            _state[7] += h;
            _bufferPosition = 0;
        }

        private void Pad()
        {
            // Once more than 55 bytes are used, the 128 marker byte and the 8-byte length cannot
            // share the block. For example, at 58, byte 58 gets 128 and bytes 59 to 63 get zeros,
            // that block is compressed, and the next block is zeroed up to 56. At 55, the marker
            // lands at 55 and no zeros follow.
            if (_bufferPosition > 55)
            {
                _buffer[_bufferPosition++] = 128;
                while (_bufferPosition < BlockSize)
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

            // The 64-bit bit count goes in bytes 56 to 63, most significant byte first.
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
