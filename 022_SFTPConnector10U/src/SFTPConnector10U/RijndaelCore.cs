/*
 * Implements the AES (Rijndael) block function with 32-bit lookup tables that the static
 * constructor builds once from GF(2^8) arithmetic. ExpandKey turns a 16-, 24- or 32-byte key into
 * an encryption schedule and a reversed decryption schedule and returns the round count.
 * EncryptBlock and DecryptBlock then transform one 16-byte block in place, using the matching
 * schedule and that count. Blocks and key words are read and written big-endian.
 */
namespace SFTPConnector10U
{
  internal sealed class RijndaelCore : SFTPConnector10U.AesCipher
  {
    /// <summary>
    /// SBox and InverseSBox are mutual inverses. Te0-Te3 and Td0-Td3 fold the byte substitution
    /// into the column mix of a forward or inverse round, with each table being the previous one
    /// rotated right by 8 bits. Tk0-Tk3 apply only the inverse column mix and are used to convert
    /// the key schedule.
    /// </summary>
    private static uint[] SBox;
    private static uint[] Te0;
    private static uint[] Te1;
    private static uint[] Te2;
    private static uint[] Te3;
    private static uint[] InverseSBox;
    private static uint[] Td0;
    private static uint[] Td1;
    private static uint[] Td2;
    private static uint[] Td3;
    private static uint[] Rcon;
    private static uint[] Tk0;
    private static uint[] Tk1;
    private static uint[] Tk2;
    private static uint[] Tk3;
    private static uint RotateRight(uint value)
    {
      // Rotates right by one byte, so 0xAABBCCDD becomes 0xDDAABBCC.
      uint result = (value << 24) | (value >> 8);
      return result;
    }
    private static uint MultiplyByTwo(uint value)
    {
      // Doubles a byte in GF(2^8), reducing by 0x1B when bit 7 was set: 0x57 gives 0xAE and 0x80
      // gives 0x1B. Inputs are expected to be below 256.
      uint result = ((value << 1) & (uint) 0xFF) ^ (uint) ((value & 0x80) != 0 ? (byte) 27 : (byte) 0);

      return result;
    }

    private static uint Multiply(uint left, uint right, uint[] expTable, uint[] logTable)
    {
      // Multiplies by adding logarithms mod 255. Zero has no logarithm, which is why it is checked
      // first. With generator 3, 3 * 3 = expTable[1 + 1] = 5.
      uint result = (left == 0 || right == 0)? (uint) 0 : (uint) expTable[(logTable[left] + logTable[right]) % 255];
      return result;
    }

    private static uint ReadUInt32(byte[] data, int offset)
    {
      // Reads four bytes big-endian, so 01 02 03 04 becomes 0x01020304.
      uint result = (uint) (((data[offset] << 24) & 0xFF000000u) | ((data[offset+1] << 16) & 0x00FF0000) | ((data[offset+2] << 8) & (ushort) 65280) | (data[offset+3] & 255));

      return result;
    }
    static RijndaelCore()
    {
			RijndaelCore.SBox = new uint[256];
			RijndaelCore.Te0 = new uint[256];
			RijndaelCore.Te1 = new uint[256];
			RijndaelCore.Te2 = new uint[256];
			RijndaelCore.Te3 = new uint[256];
			RijndaelCore.InverseSBox = new uint[256];
			RijndaelCore.Td0 = new uint[256];
			RijndaelCore.Td1 = new uint[256];
			RijndaelCore.Td2 = new uint[256];
			RijndaelCore.Td3 = new uint[256];
			RijndaelCore.Rcon = new uint[10];
			RijndaelCore.Tk0 = new uint[256];
			RijndaelCore.Tk1 = new uint[256];
			RijndaelCore.Tk2 = new uint[256];
			RijndaelCore.Tk3 = new uint[256];

      uint index;
      uint value;
      uint rotated;

      uint[] expTable = new uint[256];
      uint[] logTable = new uint[256];

      index = 0;
      value = 1;

      for (; index < 256; index++)
      {
        expTable[index] = value;
        logTable[value] = index;
        // Multiplies value by 3 (value XOR 2*value), which cycles through all 255 nonzero bytes.
        // At index 255 it returns to 1, so logTable[1] ends as 255, which equals 0 mod 255.
        value ^= RijndaelCore.MultiplyByTwo(value);
      }
      index = 0;
      value = 1;

      for (; index < 10; index++)
      {
				// The round constants are successive doublings in the top byte: 0x01000000,
				// 0x02000000 up to 0x80000000, then 0x1B000000 and 0x36000000.
				RijndaelCore.Rcon[index] = value << 24;
        value = RijndaelCore.MultiplyByTwo(value);
      }

			// Zero has no inverse, so its entry is set directly and the loop starts at 1.
			RijndaelCore.SBox[0] = 99;
			RijndaelCore.InverseSBox[99] = 0;
      for (index = 1; index < 256; index++)
      {
        // expTable[255 - log x] is the multiplicative inverse of x, and XOR with four one-bit left
        // rotations and 99 completes the affine step. For index 1: the inverse is 1, 1^2^4^8^16 =
        // 0x1F, and XOR 0x63 gives 0x7C.
        value = expTable[255 - logTable[index]];
        rotated = value;
        rotated = ((rotated << 1) | (rotated >> 7)) & 255;
        value ^= rotated;
        rotated = ((rotated << 1) | (rotated >> 7)) & 255;
        value ^= rotated;
        rotated = ((rotated << 1) | (rotated >> 7)) & 255;
        value ^= rotated;
        rotated = ((rotated << 1) | (rotated >> 7)) & 255;
        value ^= (rotated ^ 99);
				RijndaelCore.SBox[index] = value;
				RijndaelCore.InverseSBox[value] = index;
      }
			for (index = 0; index < 256; index++)
      {
				value = RijndaelCore.SBox[index];
				rotated = RijndaelCore.MultiplyByTwo(value);
				// From the high byte down, Te0 holds 2s, s, s and 3s, where s XOR 2s gives 3s.
				RijndaelCore.Te0[index] = (value ^ rotated) ^ (value << 8) ^ (value << 16) ^ (rotated << 24);
				RijndaelCore.Te1[index] = RijndaelCore.RotateRight(RijndaelCore.Te0[index]);
				RijndaelCore.Te2[index] = RijndaelCore.RotateRight(RijndaelCore.Te1[index]);
				RijndaelCore.Te3[index] = RijndaelCore.RotateRight(RijndaelCore.Te2[index]);
				rotated = RijndaelCore.InverseSBox[index];
				// From the high byte down, Td0 holds 14, 9, 13 and 11 times the inverse S-box
				// value.
				RijndaelCore.Td0[index] = RijndaelCore.Multiply(0xB, rotated, expTable, logTable) ^ (RijndaelCore.Multiply(0xD, rotated, expTable, logTable) << 8) ^ (RijndaelCore.Multiply(0x9, rotated, expTable, logTable) << 16) ^ (RijndaelCore.Multiply(0xE, rotated, expTable, logTable) << 24);
				RijndaelCore.Td1[index] = RijndaelCore.RotateRight(RijndaelCore.Td0[index]);
				RijndaelCore.Td2[index] = RijndaelCore.RotateRight(RijndaelCore.Td1[index]);
				RijndaelCore.Td3[index] = RijndaelCore.RotateRight(RijndaelCore.Td2[index]);
      }
      for (index = 0; index < 256; index++)
      {
        // InverseSBox[SBox[i]] is i, so indexing Td through SBox cancels the substitution and
        // leaves only the inverse column mix of byte i.
        RijndaelCore.Tk0[index] = RijndaelCore.Td0[RijndaelCore.SBox[index]];
				RijndaelCore.Tk1[index] = RijndaelCore.Td1[RijndaelCore.SBox[index]];
				RijndaelCore.Tk2[index] = RijndaelCore.Td2[RijndaelCore.SBox[index]];
				RijndaelCore.Tk3[index] = RijndaelCore.Td3[RijndaelCore.SBox[index]];
      }
    }
		/// <summary>
		/// Both arrays must hold the full expansion: the loops write 44, 54 and 64 words for 128-,
		/// 192- and 256-bit keys, so 64 words fit every case. The decryption array receives 4 *
		/// (rounds + 1) words.
		/// </summary>
		internal static int ExpandKey(byte[] key, uint[] encryptKeys, uint[] decryptKeys)
    {
      int round = 0;
      int position = 0;
      int outIndex = 0;
      int keyBits = key.Length * 8;
      int rounds = 10;/*The exact number of rounds was selected to provide a reasonable security margin for each key size.
       At present, these values are Nr = 10 for a 128-bit key, Nr = 12 for a 192-bit key, Nr = 14 for 256-bit key.*/
      switch (keyBits)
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

      // Copies the key as keyBits / 32 big-endian words, for example 4 words for a 16-byte key. A
      // key of any length other than 16, 24 or 32 bytes keeps rounds at 10 and matches no
      // expansion branch below.
      for (round = 0; round < keyBits >> 5; round++)
      {
				encryptKeys[round] = RijndaelCore.ReadUInt32(key, round * 4);
      }

      switch (keyBits)
      {
        case 128:
          for (round = 0, position = 0; round < 10; round++, position += 4)
          {
						// The first word of each group XORs the word one group back with the round
						// constant and with the previous word's bytes substituted and rotated left
						// one byte: bytes 2, 1, 0 and 3 move to positions 3, 2, 1 and 0.
						encryptKeys[position + 4] = encryptKeys[position] ^ RijndaelCore.Rcon[round] ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 3] >> 16) & 255] << 24) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 3] >> 8) & 255] << 16) ^ (uint) ((uint) RijndaelCore.SBox[encryptKeys[position + 3] & 255] << 8) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 3] >> 24) & 255]);
						encryptKeys[position + 5] = encryptKeys[position + 1] ^ encryptKeys[position + 4];
						encryptKeys[position + 6] = encryptKeys[position + 2] ^ encryptKeys[position + 5];
						encryptKeys[position + 7] = encryptKeys[position + 3] ^ encryptKeys[position + 6];
          }

          break;
        case 192:
          // Eight groups of six words reach index 53, so the last two words lie past the 52 that
          // 12 rounds use.
          for (round = 0, position = 0; round < 8; round++, position += 6)
          {
						encryptKeys[position + 6] = encryptKeys[position] ^ RijndaelCore.Rcon[round] ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 5] >> 16) & 255] << 24) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 5] >> 8) & 255] << 16) ^ (uint) ((uint) RijndaelCore.SBox[encryptKeys[position + 5] & 255] << 8) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 5] >> 24) & 255]);
						encryptKeys[position + 7] = encryptKeys[position + 1] ^ encryptKeys[position + 6];
						encryptKeys[position + 8] = encryptKeys[position + 2] ^ encryptKeys[position + 7];
						encryptKeys[position + 9] = encryptKeys[position + 3] ^ encryptKeys[position + 8];
						encryptKeys[position + 10] = encryptKeys[position + 4] ^ encryptKeys[position + 9];
						encryptKeys[position + 11] = encryptKeys[position + 5] ^ encryptKeys[position + 10];
          }
          break;
        case 256:
          for (round = 0; round < 7; round++, position += 8)
          {
						encryptKeys[position + 8] = encryptKeys[position] ^ RijndaelCore.Rcon[round] ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 7] >> 16) & 255] << 24) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 7] >> 8) & 255] << 16) ^ (uint) ((uint) RijndaelCore.SBox[encryptKeys[position + 7] & 255] << 8) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 7] >> 24) & 255]);
						encryptKeys[position + 9] = encryptKeys[position + 1] ^ encryptKeys[position + 8];
						encryptKeys[position + 10] = encryptKeys[position + 2] ^ encryptKeys[position + 9];
						encryptKeys[position + 11] = encryptKeys[position + 3] ^ encryptKeys[position + 10];
						// 256-bit keys add a substitution without rotation or round constant
						// halfway through each group of eight.
						encryptKeys[position + 12] = encryptKeys[position + 4] ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 11] >> 24) & 255] << 24) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 11] >> 16) & 255] << 16) ^ (uint) ((uint) RijndaelCore.SBox[(encryptKeys[position + 11] >> 8) & 255] << 8) ^ (uint) ((uint) RijndaelCore.SBox[encryptKeys[position + 11] & 255]);
						encryptKeys[position + 13] = encryptKeys[position + 5] ^ encryptKeys[position + 12];
						encryptKeys[position + 14] = encryptKeys[position + 6] ^ encryptKeys[position + 13];
						encryptKeys[position + 15] = encryptKeys[position + 7] ^ encryptKeys[position + 14];
          }
          break;
      }

      // After the expansion, position is 4 * rounds (40, 48 or 56), the start of the last round
      // key, which is copied unchanged as the first decryption key.
      decryptKeys[outIndex++] = encryptKeys[position++];
      decryptKeys[outIndex++] = encryptKeys[position++];
      decryptKeys[outIndex++] = encryptKeys[position++];
      decryptKeys[outIndex++] = encryptKeys[position++];

      for (round = 1; round < rounds; round++)
      {
				// Steps back eight words: the four just read plus the four of the previous round
				// key. Each word goes through the Tk tables so that the inner keys fit the inverse
				// rounds in DecryptBlock.
				position -= 8;
				decryptKeys[outIndex++] = RijndaelCore.Tk0[(encryptKeys[position] >> 24) & 255] ^ RijndaelCore.Tk1[(encryptKeys[position] >> 16) & 255] ^ RijndaelCore.Tk2[(encryptKeys[position] >> 8) & 255] ^ RijndaelCore.Tk3[encryptKeys[position] & 255];
				position++;
				decryptKeys[outIndex++] = RijndaelCore.Tk0[(encryptKeys[position] >> 24) & 255] ^ RijndaelCore.Tk1[(encryptKeys[position] >> 16) & 255] ^ RijndaelCore.Tk2[(encryptKeys[position] >> 8) & 255] ^ RijndaelCore.Tk3[encryptKeys[position] & 255];
				position++;
				decryptKeys[outIndex++] = RijndaelCore.Tk0[(encryptKeys[position] >> 24) & 255] ^ RijndaelCore.Tk1[(encryptKeys[position] >> 16) & 255] ^ RijndaelCore.Tk2[(encryptKeys[position] >> 8) & 255] ^ RijndaelCore.Tk3[encryptKeys[position] & 255];
				position++;
				decryptKeys[outIndex++] = RijndaelCore.Tk0[(encryptKeys[position] >> 24) & 255] ^ RijndaelCore.Tk1[(encryptKeys[position] >> 16) & 255] ^ RijndaelCore.Tk2[(encryptKeys[position] >> 8) & 255] ^ RijndaelCore.Tk3[encryptKeys[position] & 255];
				position++;
      }

      // The loop leaves position at 8, so moving back 8 copies the original key's first four words
      // unchanged as the final decryption key.
      position -= 8;
			decryptKeys[outIndex++] = encryptKeys[position++];
			decryptKeys[outIndex++] = encryptKeys[position++];
			decryptKeys[outIndex++] = encryptKeys[position++];
			decryptKeys[outIndex++] = encryptKeys[position++];

      return rounds;
    }
    /// <summary>
    /// Expects at least 16 bytes in block and 4 * (rounds + 1) words of the encryption schedule in
    /// keys. The result overwrites block.
    /// </summary>
    internal static void EncryptBlock(byte[] block, uint[] keys, int rounds)
    {
      uint[] state = new uint[4];
      uint[] next = new uint[4];
      uint[] swap = null;
      int keyIndex = 0;
      int index = 0;
      int byteIndex = 0;

      for (index = 0; index < 4; index++)
      {
        state[index] = keys[keyIndex++] ^ RijndaelCore.ReadUInt32(block, byteIndex);
        byteIndex += 4;
      }

      // Each inner round takes one byte from each of four state words, choosing words i, i+1, i+2
      // and i+3 mod 4 to perform the row shift. next and state are swapped so that no new array is
      // allocated.
      for (index = 1; index < rounds; index++)
      {
        next[0] = keys[keyIndex++] ^ RijndaelCore.Te0[state[0] >> 24 & 255] ^ RijndaelCore.Te1[state[1] >> 16 & 255] ^ RijndaelCore.Te2[state[2] >> 8 & 255] ^ RijndaelCore.Te3[state[3] & 255];
        next[1] = keys[keyIndex++] ^ RijndaelCore.Te0[state[1] >> 24 & 255] ^ RijndaelCore.Te1[state[2] >> 16 & 255] ^ RijndaelCore.Te2[state[3] >> 8 & 255] ^ RijndaelCore.Te3[state[0] & 255];
        next[2] = keys[keyIndex++] ^ RijndaelCore.Te0[state[2] >> 24 & 255] ^ RijndaelCore.Te1[state[3] >> 16 & 255] ^ RijndaelCore.Te2[state[0] >> 8 & 255] ^ RijndaelCore.Te3[state[1] & 255];
        next[3] = keys[keyIndex++] ^ RijndaelCore.Te0[state[3] >> 24 & 255] ^ RijndaelCore.Te1[state[0] >> 16 & 255] ^ RijndaelCore.Te2[state[1] >> 8 & 255] ^ RijndaelCore.Te3[state[2] & 255];
        swap = next;
				next = state;
        state = swap;
      }

      // The last round uses the plain S-box without the column mix, putting each substituted byte
      // back in its own position.
      next[0] = keys[keyIndex++] ^ RijndaelCore.SBox[state[0] >> 24 & 255] << 24 ^ RijndaelCore.SBox[state[1] >> 16 & 255] << 16 ^ RijndaelCore.SBox[state[2] >> 8 & 255] << 8 ^ RijndaelCore.SBox[state[3] & 255];
      next[1] = keys[keyIndex++] ^ RijndaelCore.SBox[state[1] >> 24 & 255] << 24 ^ RijndaelCore.SBox[state[2] >> 16 & 255] << 16 ^ RijndaelCore.SBox[state[3] >> 8 & 255] << 8 ^ RijndaelCore.SBox[state[0] & 255];
      next[2] = keys[keyIndex++] ^ RijndaelCore.SBox[state[2] >> 24 & 255] << 24 ^ RijndaelCore.SBox[state[3] >> 16 & 255] << 16 ^ RijndaelCore.SBox[state[0] >> 8 & 255] << 8 ^ RijndaelCore.SBox[state[1] & 255];
      next[3] = keys[keyIndex++] ^ RijndaelCore.SBox[state[3] >> 24 & 255] << 24 ^ RijndaelCore.SBox[state[0] >> 16 & 255] << 16 ^ RijndaelCore.SBox[state[1] >> 8 & 255] << 8 ^ RijndaelCore.SBox[state[2] & 255];

      byteIndex = 0;

      for (index = 0; index < 4; index++)
      {
        block[byteIndex++] = (byte) (next[index] >> 24);
        block[byteIndex++] = (byte) (next[index] >> 16);
        block[byteIndex++] = (byte) (next[index] >> 8);
        block[byteIndex++] = (byte) (next[index]);
      }
    }
    /// <summary>
    /// Takes the decryption schedule from ExpandKey and the same round count. Here the inverse row
    /// shift chooses words i, i-1, i-2 and i-3 mod 4.
    /// </summary>
    internal static void DecryptBlock(byte[] block, uint[] keys, int rounds)
    {
      uint[] state = new uint[4];
      uint[] next = new uint[4];
      uint[] swap = null;
      int keyIndex = 0;
      int index = 0;
      int byteIndex = 0;

      for (index = 0; index < 4; index++)
      {
				state[index] = keys[keyIndex++] ^ RijndaelCore.ReadUInt32(block, byteIndex);
        byteIndex += 4;
      }

      for (index = 1; index < rounds; index++)
      {
        next[0] = keys[keyIndex++] ^ RijndaelCore.Td0[state[0] >> 24 & 255] ^ RijndaelCore.Td1[state[3] >> 16 & 255] ^ RijndaelCore.Td2[state[2] >> 8 & 255] ^ RijndaelCore.Td3[state[1] & 255];
        next[1] = keys[keyIndex++] ^ RijndaelCore.Td0[state[1] >> 24 & 255] ^ RijndaelCore.Td1[state[0] >> 16 & 255] ^ RijndaelCore.Td2[state[3] >> 8 & 255] ^ RijndaelCore.Td3[state[2] & 255];
        next[2] = keys[keyIndex++] ^ RijndaelCore.Td0[state[2] >> 24 & 255] ^ RijndaelCore.Td1[state[1] >> 16 & 255] ^ RijndaelCore.Td2[state[0] >> 8 & 255] ^ RijndaelCore.Td3[state[3] & 255];
        next[3] = keys[keyIndex++] ^ RijndaelCore.Td0[state[3] >> 24 & 255] ^ RijndaelCore.Td1[state[2] >> 16 & 255] ^ RijndaelCore.Td2[state[1] >> 8 & 255] ^ RijndaelCore.Td3[state[0] & 255];
        swap = next;
				next = state;
        state = swap;
      }

      // The last round uses InverseSBox without the inverse column mix and ends with the original
      // key's first four words from the schedule.
      next[0] = keys[keyIndex++] ^ RijndaelCore.InverseSBox[state[0] >> 24 & 255] << 24 ^ RijndaelCore.InverseSBox[state[3] >> 16 & 255] << 16 ^ RijndaelCore.InverseSBox[state[2] >> 8 & 255] << 8 ^ RijndaelCore.InverseSBox[state[1] & 255];
      next[1] = keys[keyIndex++] ^ RijndaelCore.InverseSBox[state[1] >> 24 & 255] << 24 ^ RijndaelCore.InverseSBox[state[0] >> 16 & 255] << 16 ^ RijndaelCore.InverseSBox[state[3] >> 8 & 255] << 8 ^ RijndaelCore.InverseSBox[state[2] & 255];
      next[2] = keys[keyIndex++] ^ RijndaelCore.InverseSBox[state[2] >> 24 & 255] << 24 ^ RijndaelCore.InverseSBox[state[1] >> 16 & 255] << 16 ^ RijndaelCore.InverseSBox[state[0] >> 8 & 255] << 8 ^ RijndaelCore.InverseSBox[state[3] & 255];
      next[3] = keys[keyIndex++] ^ RijndaelCore.InverseSBox[state[3] >> 24 & 255] << 24 ^ RijndaelCore.InverseSBox[state[2] >> 16 & 255] << 16 ^ RijndaelCore.InverseSBox[state[1] >> 8 & 255] << 8 ^ RijndaelCore.InverseSBox[state[0] & 255];

      byteIndex = 0;

      for (index = 0; index < 4; index++)
      {
        block[byteIndex++] = (byte) (next[index] >> 24);
        block[byteIndex++] = (byte) (next[index] >> 16);
        block[byteIndex++] = (byte) (next[index] >> 8);
        block[byteIndex++] = (byte) (next[index]);
      }
    }
  }
}
