/*
 * Table-driven AES. A static constructor builds GF(2^8) log and antilog tables once and derives
 * the S-box, its inverse, the round constants and the combined round tables from them. ExpandKey
 * turns a 16-, 24- or 32-byte key into an encryption schedule and an inverse schedule and returns
 * the round count. EncryptBlock and DecryptBlock then transform one 16-byte big-endian block in
 * place, and need the matching schedule plus that round count.
 */
using System.Security.Cryptography;

namespace XmlOpsu
{
	// Summary:
	//     Represents the Advanced Encryption Standard (AES), which is also known as
	//     Rijndael.
	internal sealed class RijndaelCore : BlockCipherAlgorithm
	{
		// block cipher precomputed tables
		// Te0,Te1,Te2,Te3,Te4 tables
		private static uint[] sBox;
		/// <summary>
		/// te0[x] holds s = sBox[x] times the column 02 01 01 03, as big-endian bytes. te1 to te3
		/// are that word rotated right by 8, 16 and 24 bits, so each output column costs four
		/// lookups and XORs.
		/// </summary>
		private static uint[] te0; 
		private static uint[] te1;
		private static uint[] te2;
		private static uint[] te3;

        // Td0,Td1,Td2,Td3,Td4 tables
        private static uint[] inverseSBox;
        /// <summary>
        /// td0[x] holds inverseSBox[x] times 0e 09 0d 0b, big-endian; td1 to td3 are its byte
        /// rotations.
        /// </summary>
        private static uint[] td0;
        private static uint[] td1;
        private static uint[] td2;
        private static uint[] td3;

        //rcons
		private static uint[] roundConstants;

		//multiplication tables
		private static uint[] keyTd0;
		/// <summary>
		/// keyTd0[x] equals td0[sBox[x]]. Since the inverse S-box cancels the S-box, this applies
		/// only the inverse column mixing to x, which ExpandKey uses on round-key words.
		/// </summary>
		private static uint[] keyTd1;
		private static uint[] keyTd2;
		private static uint[] keyTd3;

        /// <summary>
        /// Example: 0x11223344 becomes 0x44112233.
        /// </summary>
        private static uint RotateRight8(uint value)
		{
            uint rotated = ((value << 24) | (value >> 8));
            return rotated;
		}

		/// <summary>
		/// Doubles a byte in GF(2^8). 0x57 gives 0xae; 0x80 overflows to 0x100, is masked to 0 and
		/// is reduced with 0x1b.
		/// </summary>
		private static uint XTime(uint value)
		{
            uint product = (uint) ((uint)((value << 1 ) & 0xff ) ^ (uint) (((value & 0x80) != 0) ? 0x1b : 0));    
            return product;
		}
        
        /// <summary>
        /// Multiplies through the log tables; any zero operand gives 0, since zero has no
        /// logarithm. Powers of 3 repeat every 255, hence % 255. Example: log[3] = 1, so 3 * 3 =
        /// alog[2] = 5.
        /// </summary>
        private static uint Multiply(uint a, uint b, uint[] alog, uint[] log)
		{
            uint product = (a == 0 || b == 0) ? (uint) 0 : alog[(log[a] + log[b]) % 255];
            return product;
		}

		static RijndaelCore()
		{
			sBox = new uint[256];
			te0 = new uint[256];
			te1 = new uint[256];
			te2 = new uint[256];
			te3 = new uint[256];
			inverseSBox = new uint[256];
			td0 = new uint[256];
			td1 = new uint[256];
			td2 = new uint[256];
			td3 = new uint[256];
			roundConstants = new uint[10];
			keyTd0 = new uint[256];
			keyTd1 = new uint[256];
			keyTd2 = new uint[256];
			keyTd3 = new uint[256];
            
			uint i;
			uint t;
            uint d;

#region logtables
			uint[] logtable = new uint[256];
			uint[] alog = new uint[256];

            // generate the log and alog tables
            i = 0;
            t = 1;
            // Fills alog[i] = 3^i. At i = 255 the power returns to 1, so logtable[1] ends as 255,
            // not 0. That is harmless, because indices are reduced mod 255 and alog[255 - 255] is
            // 1.
            while (i < 256)
            {
                alog[i] = t;
                logtable[t] = i;
                i++;
                // multiply t by 3 (alog base)
                t ^= XTime(t);
            }
#endregion
            // generate the sbox

            // first generate the rcon
            i = 0;
            t = 1;
            // Successive doublings give 01, 02, 04, ..., 80, 1b, 36, each stored in the top byte
            // of a word.
            while (i < 10)
            {
                roundConstants[i] = (t << 24);
                i++;
                t = XTime(t);
            }

            // Zero has no inverse, so its S-box value is the affine constant alone.
            sBox[0] = 0x63;
            inverseSBox[0x63] = 0;

            i = 1;
            while (i < 256)
            {
                t = alog[255 - logtable[i]]; // logtable[i] * (255-1) // mod 255 
                
                // affine transform
                d = t;
                // Four rotate-left-by-1 copies of the inverse are XORed in, then 0x63. For i = 1
                // the inverse is 1, so t = 1 ^ 2 ^ 4 ^ 8 ^ 16 = 0x1f, and 0x1f ^ 0x63 gives
                // sBox[1] = 0x7c.
                d = (((d << 1) | (d >> 7)) & 0xff);
                t ^= d;
                d = (((d << 1) | (d >> 7)) & 0xff);
                t ^= d;
                d = (((d << 1) | (d >> 7)) & 0xff);
                t ^= d;
                d = (((d << 1) | (d >> 7)) & 0xff);
                t ^= d;
                t ^= 0x63;
                sBox[i] = t;
                // The inverse S-box is filled as the forward one is built; this works because the
                // S-box is a permutation of 0-255.
                inverseSBox[t] = i;
                i++;
            }

            // generate the tboxes
            i = 0;
            while (i < 256)
            {
                t = sBox[i];
                uint r = XTime(t);

                // Byte layout from the top: r (2s), t (s), t (s), t ^ r (3s).
                te0[i] = t ^ r ^ (t << 8) ^ (t << 16) ^ (r << 24);
                te1[i] = RotateRight8(te0[i]);
                te2[i] = RotateRight8(te1[i]);
                te3[i] = RotateRight8(te2[i]);

                d = inverseSBox[i];
                
                // Byte layout from the top: 0e·d, 09·d, 0d·d, 0b·d.
                td0[i] = Multiply(0xb, d, alog, logtable) ^
                        (Multiply(0xd, d, alog, logtable) << 8) ^
                        (Multiply(0x9, d, alog, logtable) << 16) ^
                        (Multiply(0xe, d, alog, logtable) << 24);
                td1[i] = RotateRight8(td0[i]);
                td2[i] = RotateRight8(td1[i]);
                td3[i] = RotateRight8(td2[i]);
                i++;
            }
            
            // combine the inverse tables with the sbox for the key inversion
			i=0;
			while (i < 256)
			{
				keyTd0[i] = td0[sBox[i]];
				keyTd1[i] = td1[sBox[i]];
				keyTd2[i] = td2[sBox[i]];
				keyTd3[i] = td3[sBox[i]];
				i++;
			}
		}
        /// <summary>
        /// Same big-endian packing as the block loads below.
        /// </summary>
        private static uint ReadWord(byte[] data, int offset)
		{
            uint word = (uint) (data[offset] << 24 & 0xff000000 |
                    data[offset + 1] << 16 & 0x00ff0000 |
                    data[offset + 2] << 8 & 0x0000ff00 |
                    data[offset + 3] & 0x000000ff);
            return word;
		}
		/// <summary>
		/// encKey needs room for 44, 54 or 64 words for 16-, 24- or 32-byte keys, since the loops
		/// write that far. decKey receives 4 * (rounds + 1) words. Any other key length keeps
		/// rounds at 10 and runs no expansion branch.
		/// </summary>
		internal static int ExpandKey(byte[] key, uint[] encKey, uint[] decKey)
		{
			var i = 0;
			var j = 0;
			var k = 0;
            var keyBits = key.Length * 8;

            var rounds = 10;
            int bits = keyBits;
            switch (bits)
            {
                case 128:
                    rounds = 10;
                    break;
                case 192:
                    rounds = 12;
                    break;
                case 256:
                    rounds = 14;
                    break;
            }

            // Set the first key.
            
            for (i = 0; i < keyBits >> 5; i++)
            {
                // keyBits >> 5 is the key length in words: 4, 6 or 8.
                encKey[i] = ReadWord(key, i * 4);
            }

            // Set the rest of the key.
            bits = keyBits;
            switch (bits)
            {
                case 128:
                    // 128-bit key.
                    for (i = 0, j = 0; i < 10; ++i, j += 4)
                    {
                        // The previous word is rotated left one byte and then substituted: its
                        // second byte moves to the top and its top byte to the bottom. The round
                        // constant is XORed in, and the next words chain by XOR.
                        encKey[j + 4] = encKey[j] ^ roundConstants[i] ^
                            (sBox[(encKey[j + 3] >> 16) & 0xff] << 24) ^
                            (sBox[(encKey[j + 3] >> 8) & 0xff] << 16) ^
                            (sBox[(encKey[j + 3]) & 0xff] << 8) ^
                            (sBox[(encKey[j + 3] >> 24) & 0xff]);
                        encKey[j + 5] = encKey[j + 1] ^ encKey[j + 4];
                        encKey[j + 6] = encKey[j + 2] ^ encKey[j + 5];
                        encKey[j + 7] = encKey[j + 3] ^ encKey[j + 6];
                    }
                    break;
                case 192:
                    // 192-bit key.
                    for (i = 0, j = 0; i < 8; ++i, j += 6)
                    {
                        // Eight steps of six words produce words 6 to 53, although a 12-round
                        // schedule only reads words 0 to 51.
                        encKey[j + 6] = encKey[j] ^ roundConstants[i] ^
                            (sBox[(encKey[j + 5] >> 16) & 0xff] << 24) ^
                            (sBox[(encKey[j + 5] >> 8) & 0xff] << 16) ^
                            (sBox[(encKey[j + 5]) & 0xff] << 8) ^
                            (sBox[(encKey[j + 5] >> 24) & 0xff]);
                        encKey[j + 7] = encKey[j + 1] ^ encKey[j + 6];
                        encKey[j + 8] = encKey[j + 2] ^ encKey[j + 7];
                        encKey[j + 9] = encKey[j + 3] ^ encKey[j + 8];
                        encKey[j + 10] = encKey[j + 4] ^ encKey[j + 9];
                        encKey[j + 11] = encKey[j + 5] ^ encKey[j + 10];
                    }
                    break;
                case 256:
                    // 256-bit key.
                    for (i = 0; i < 7; ++i, j += 8)
                    {
                        // Seven steps of eight words produce words 8 to 63; a 14-round schedule
                        // reads words 0 to 59.
                        encKey[j + 8] = encKey[j] ^ roundConstants[i] ^
                            (sBox[(encKey[j + 7] >> 16) & 0xff] << 24) ^
                            (sBox[(encKey[j + 7] >> 8) & 0xff] << 16) ^
                            (sBox[(encKey[j + 7]) & 0xff] << 8) ^
                            (sBox[(encKey[j + 7] >> 24) & 0xff]);
                        encKey[j + 9] = encKey[j + 1] ^ encKey[j + 8];
                        encKey[j + 10] = encKey[j + 2] ^ encKey[j + 9];
                        encKey[j + 11] = encKey[j + 3] ^ encKey[j + 10];

                        // Halfway through each 8-word step, a 256-bit key applies the S-box
                        // without rotation or round constant.
                        encKey[j + 12] = encKey[j + 4] ^
                            (sBox[(encKey[j + 11] >> 24) & 0xff] << 24) ^
                            (sBox[(encKey[j + 11] >> 16) & 0xff] << 16) ^
                            (sBox[(encKey[j + 11] >> 8) & 0xff] << 8) ^
                            (sBox[(encKey[j + 11]) & 0xff]);
                        encKey[j + 13] = encKey[j + 5] ^ encKey[j + 12];
                        encKey[j + 14] = encKey[j + 6] ^ encKey[j + 13];
                        encKey[j + 15] = encKey[j + 7] ^ encKey[j + 14];
                    }
                    break;
            }

            // Invert the key.
            decKey[k++] = encKey[j++];
		    // The expansion loops leave j at the last round key (40, 48 or 56). With the copy
		    // above, these four copies put that key unchanged at the front of decKey.
		    decKey[k++] = encKey[j++];
            decKey[k++] = encKey[j++];
            decKey[k++] = encKey[j++];

            // Walks the middle round keys backwards, passing each word through the keyTd tables.
            // The result is the round keys of the equivalent inverse cipher that DecryptBlock
            // expects.
            for (i = 1; i < rounds; i++)
            {
                // j has just passed four words of the current key, so stepping back 8 reaches the
                // start of the previous one. For a 16-byte key: 44 goes to 36, and the last pass
                // reads words 4 to 7.
                j -= 8;
                decKey[k++] = keyTd0[(encKey[j] >> 24) & 0xff] ^
                    keyTd1[(encKey[j] >> 16) & 0xff] ^
                    keyTd2[(encKey[j] >> 8) & 0xff] ^
                    keyTd3[(encKey[j]) & 0xff];
                ++j;
                decKey[k++] = keyTd0[(encKey[j] >> 24) & 0xff] ^
                    keyTd1[(encKey[j] >> 16) & 0xff] ^
                    keyTd2[(encKey[j] >> 8) & 0xff] ^
                    keyTd3[(encKey[j]) & 0xff];
                ++j;
                decKey[k++] = keyTd0[(encKey[j] >> 24) & 0xff] ^
                    keyTd1[(encKey[j] >> 16) & 0xff] ^
                    keyTd2[(encKey[j] >> 8) & 0xff] ^
                    keyTd3[(encKey[j]) & 0xff];
                ++j;
                decKey[k++] = keyTd0[(encKey[j] >> 24) & 0xff] ^
                    keyTd1[(encKey[j] >> 16) & 0xff] ^
                    keyTd2[(encKey[j] >> 8) & 0xff] ^
                    keyTd3[(encKey[j]) & 0xff];
                ++j;
            }
            // Round key 0, at words 0 to 3, is copied raw and ends the decryption schedule.
            j -= 8;
            decKey[k++] = encKey[j++];
            decKey[k++] = encKey[j++];
            decKey[k++] = encKey[j++];
            decKey[k++] = encKey[j++];
            return rounds;
		}
		/// <summary>
		/// block must hold 16 bytes; key must be the encKey schedule from ExpandKey, and 4 *
		/// (rounds + 1) of its words are consumed.
		/// </summary>
		internal static void EncryptBlock(byte[] block, uint[] key, int rounds) 
		{
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;

			var keyIndex = 0;
			int i;
			var byteIndex = 0;

			for(i=0; i < 4; ++i)
			{			
				state[i] = key[keyIndex++] ^
					(uint) (
					block[byteIndex++] << 24 & 0xff000000 | 
					block[byteIndex++] << 16 & 0x00ff0000 | 
					block[byteIndex++] << 8 & 0x0000ff00 | 
					block[byteIndex++] & 0x000000ff);
			}
			
			// Each output column takes its bytes from columns c, c+1, c+2 and c+3. This shifts the
			// rows inside the same lookups that mix the columns.
			for (i = 1; i < rounds; ++i)
			{
				temp[0] = 
					key[keyIndex++] ^ 
					te0[state[0] >> 24 & 0xff] ^ 
					te1[state[1] >> 16 & 0xff] ^ 
					te2[state[2] >> 8 & 0xff] ^ 
					te3[state[3] & 0xff];
				temp[1] = 
					key[keyIndex++] ^ 
					te0[state[1] >> 24 & 0xff] ^ 
					te1[state[2] >> 16 & 0xff] ^ 
					te2[state[3] >> 8 & 0xff] ^ 
					te3[state[0] & 0xff];
				temp[2] = 
					key[keyIndex++] ^ 
					te0[state[2] >> 24 & 0xff] ^ 
					te1[state[3] >> 16 & 0xff] ^ 
					te2[state[0] >> 8 & 0xff] ^ 
					te3[state[1] & 0xff];
				temp[3] = 
					key[keyIndex++] ^ 
					te0[state[3] >> 24 & 0xff] ^ 
					te1[state[0] >> 16 & 0xff] ^ 
					te2[state[1] >> 8 & 0xff] ^ 
					te3[state[2] & 0xff];

				// exchange the temp buffers
				swap = temp;
				// The swap trades array references instead of copying, so the next round reads
				// what this round wrote.
				temp = state;
				state = swap;
			}

			// The last round has no column mixing: only S-box bytes, the same row shift and the
			// final round key.
			temp[0] = 
				key[keyIndex++] ^ 
				(uint) (sBox[state[0] >> 24 & 0xff] << 24 ^ 
				  sBox[state[1] >> 16 & 0xff] << 16 ^ 
				  sBox[state[2] >> 8 & 0xff] << 8 ^ 
				  sBox[state[3] & 0xff]);
			temp[1] = 
				key[keyIndex++] ^ 
				(uint) (sBox[state[1] >> 24 & 0xff] << 24 ^
				  sBox[state[2] >> 16 & 0xff] << 16 ^ 
				  sBox[state[3] >> 8 & 0xff] << 8 ^ 
				  sBox[state[0] & 0xff]);
			temp[2] = 
				key[keyIndex++] ^ 
				(uint) (sBox[state[2] >> 24 & 0xff] << 24 ^ 
				  sBox[state[3] >> 16 & 0xff] << 16 ^ 
				  sBox[state[0] >> 8 & 0xff] << 8 ^ 
				  sBox[state[1] & 0xff]);
			temp[3] = 
				key[keyIndex++] ^ 
				(uint) (sBox[state[3] >> 24 & 0xff] << 24 ^ 
				  sBox[state[0] >> 16 & 0xff] << 16 ^ 
				  sBox[state[1] >> 8 & 0xff] << 8 ^ 
				  sBox[state[2] & 0xff]);
			
			// Copy the temp variables over
			for (i = 0, byteIndex = 0; i < 4; ++i)
			{
				// Output is written back big-endian, over the input block.
				block[byteIndex++] = (byte) (temp[i] >> 24);
				block[byteIndex++] = (byte) (temp[i] >> 16);
				block[byteIndex++] = (byte) (temp[i] >> 8);
				block[byteIndex++] = (byte) temp[i];
			}
		}
		/// <summary>
		/// key must be the decKey schedule from ExpandKey; passing encKey does not invert
		/// EncryptBlock.
		/// </summary>
		internal static void DecryptBlock(byte[] block, uint[] key, int rounds) 
		{
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;

		    var keyIndex = 0;
			int i;
		    var byteIndex = 0;

			for(i = 0; i < 4; ++i)
			{			
				state[i] = key[keyIndex++] ^
					(uint) (block[byteIndex++] << 24 & 0xff000000 | 
					block[byteIndex++] << 16 & 0x00ff0000 | 
					block[byteIndex++] << 8 & 0x0000ff00 | 
					block[byteIndex++] & 0x000000ff);
			}
			
			for (i = 1; i < rounds; ++i)
			{
                // For the inverse shift, the bytes come from columns c, c+3, c+2 and c+1, the
                // reverse of the encryption pattern.
                temp[0] =
                    key[keyIndex++] ^
                    td0[state[0] >> 24 & 0xff] ^
                    td1[state[3] >> 16 & 0xff] ^
                    td2[state[2] >> 8 & 0xff] ^
                    td3[state[1] & 0xff];
                temp[1] =
                    key[keyIndex++] ^
                    td0[state[1] >> 24 & 0xff] ^
                    td1[state[0] >> 16 & 0xff] ^
                    td2[state[3] >> 8 & 0xff] ^
                    td3[state[2] & 0xff];
                temp[2] =
                    key[keyIndex++] ^
                    td0[state[2] >> 24 & 0xff] ^
                    td1[state[1] >> 16 & 0xff] ^
                    td2[state[0] >> 8 & 0xff] ^
                    td3[state[3] & 0xff];
                temp[3] =
                    key[keyIndex++] ^
                    td0[state[3] >> 24 & 0xff] ^
                    td1[state[2] >> 16 & 0xff] ^
                    td2[state[1] >> 8 & 0xff] ^
                    td3[state[0] & 0xff];

				// exchange the temp buffers
                swap = temp;
                temp = state;
                state = swap;
			}

            // The final round uses only the inverse S-box with the same reversed column pattern,
            // then adds the last decKey words, which are round key 0.
            temp[0] =
                key[keyIndex++] ^
                (uint) (inverseSBox[state[0] >> 24 & 0xff] << 24 ^
                  inverseSBox[state[3] >> 16 & 0xff] << 16 ^
                  inverseSBox[state[2] >> 8 & 0xff] << 8 ^
                  inverseSBox[state[1] & 0xff]);

            temp[1] =
                key[keyIndex++] ^
                (uint) (inverseSBox[state[1] >> 24 & 0xff] << 24 ^
                  inverseSBox[state[0] >> 16 & 0xff] << 16 ^
                  inverseSBox[state[3] >> 8 & 0xff] << 8 ^
                  inverseSBox[state[2] & 0xff]);
            temp[2] =
                key[keyIndex++] ^
                (uint) (inverseSBox[state[2] >> 24 & 0xff] << 24 ^
                  inverseSBox[state[1] >> 16 & 0xff] << 16 ^
                  inverseSBox[state[0] >> 8 & 0xff] << 8 ^
                  inverseSBox[state[3] & 0xff]);
            temp[3] =
                key[keyIndex++] ^
                (uint) (inverseSBox[state[3] >> 24 & 0xff] << 24 ^
                  inverseSBox[state[2] >> 16 & 0xff] << 16 ^
                  inverseSBox[state[1] >> 8 & 0xff] << 8 ^
                  inverseSBox[state[0] & 0xff]);

			// Copy the temp variables over
			for (i = 0, byteIndex = 0; i < 4; ++i)
			{
				block[byteIndex++] = (byte) (temp[i] >> 24);
				block[byteIndex++] = (byte) (temp[i] >> 16);
				block[byteIndex++] = (byte) (temp[i] >> 8);
				block[byteIndex++] = (byte) temp[i];
			}
			
		}

		public RijndaelCore() { }
	}
}
