/*
 * Runs a block function over byte buffers in the CipherMode modes. Subclasses implement
 * ProcessBlock, which transforms feedbackRegister in place, and each mode method here moves data
 * through that register and chains it with chainIv. TransformFinalBlock is the entry for a final
 * call: bypassed transforms go to ProcessUnbuffered, CTS goes to ProcessCtsFinal, and every other
 * mode goes to DispatchByMode, after which chainIv is restored from initialIv and padding is
 * stripped. The OFB, OFB8 and CFB methods store their last register in chainIv, so a later call
 * carries on the chain.
 */
using System;

namespace SFTPConnector10U
{
	internal abstract class CipherTransformBase : SFTPConnector10U.BlockCipherTransform
	{
    /// <summary>
    /// Implementations must transform all of feedbackRegister in place, because every mode method
    /// below reads the result back from that register right after the call.
    /// </summary>
    protected abstract void ProcessBlock();
    internal uint[] EncryptionRoundKeys;
    internal uint[] DecryptionRoundKeys;
    internal uint[] SubstitutionWords;
    internal byte[] FeedbackBuffer;
    internal int Position;
    internal uint[] TempWords;
    internal ushort[] Tags;
    internal int[] Indices;
    internal SFTPConnector10U.Rc4RandomGenerator Owner;
    internal uint[] Tag;
    internal uint[] CounterWords;
    internal int RoundCount;

    protected CipherTransformBase(byte[] rgb, int start, int len, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode P2) : base(rgb, start, len, mode, P2)
		{
		}

    /// <summary>
    /// Each pass handles one whole block: input bytes go into feedbackRegister, ProcessBlock runs,
    /// the register goes to output, and start, outputOffset and length each move by blockSize. No
    /// state links one block to the next.
    /// </summary>
    protected override void ProcessEcbBlocks(byte[] data, int start, int length, byte[] output, int outputOffset)
    {
      while (length > 0)
      {
        MdnMessage.S(data, start, this.feedbackRegister, 0, this.blockSize, 955, 931);
        start += this.blockSize;
        this.ProcessBlock();
        MdnMessage.S(this.feedbackRegister, 0, output, outputOffset, this.blockSize, 58, 34);
        outputOffset += this.blockSize;
        length -= this.blockSize;
      }
    }

    protected override void ProcessCbcBlocks(byte[] data, int start, int length, byte[] output, int outputOffset)
    {
      while (length > 0)
      {
        MdnMessage.S(data, start, this.feedbackRegister, 0, this.blockSize, 190, 166);
        this.ProcessBlock();
        // Each byte is XORed with the previous chain value before that value is overwritten with
        // this block's input byte, so every block is combined with the input block before it.
        // start advances inside this loop rather than after the copy. For the second block,
        // chainIv holds the first block's input bytes.
        for (int index = 0 ; index < this.blockSize; index++)
        {
          this.feedbackRegister[index] ^= this.chainIv[index];
          this.chainIv[index] = data[start++];
        }
        MdnMessage.S(this.feedbackRegister, 0, output, outputOffset, this.blockSize, 316, 292);
        outputOffset += this.blockSize;
        length -= this.blockSize;
      }
    }

    protected override void ProcessOfbBlocks(byte[] data, int start, int length, byte[] output, int outputOffset)
    {

      // The register is seeded from chainIv. Each ProcessBlock then transforms the previous
      // register value, and the output XOR never writes back, so the keystream depends on the IV
      // and key only, not on the data.
      MdnMessage.S(this.chainIv, 0, this.feedbackRegister, 0, blockSize, 608, 632);
      while (length > 0)
      {
        this.ProcessBlock();
        // The inner loop decrements length once per byte, so count must be no more than length or
        // blockSize. If it is the smaller of the two, 20 bytes at blockSize 16 use 16 and then 4
        // register bytes.
        int count = MelmeTro.SftpconnectorOps.Util.GetMinimum(length, blockSize, 62, '~');

        for (int index = 0; index < count; index++)
        {
          output[outputOffset++] = (byte) (this.feedbackRegister[index] ^ data[start++]);
          length--;
        }
      }

      // Keeps the last register as the chain value so that a following call resumes the keystream
      // from it.
      Array.Copy(this.feedbackRegister, 0, this.chainIv, 0, blockSize);
    }

    protected override void ProcessOfb8Blocks(byte[] data, int start, int length, byte[] output, int outputOffset)
    {
      MdnMessage.S(this.chainIv, 0, this.feedbackRegister, 0, blockSize, 302, 310);
      // ProcessBlock overwrites the register, so saved keeps its pre-block contents for the
      // one-byte shift below.
      byte[] saved = new byte[blockSize];

      while (length > 0)
      {
        MdnMessage.S(this.feedbackRegister, 0, saved, 0, blockSize, 841, 849);
        this.ProcessBlock();
        output[outputOffset++] = (byte) (this.feedbackRegister[0] ^ data[start++]);
        length--;
        // Rebuilds the register as the old contents shifted left one byte with the new keystream
        // byte appended. The last byte is set first, and the copy from saved[1] fills only
        // positions 0 to blockSize-2, so it does not disturb that byte. With blockSize 16,
        // saved[1..15] land in 0..14 and byte 15 holds the keystream byte.
        this.feedbackRegister[blockSize - 1] = this.feedbackRegister[0];
        MdnMessage.S(saved, 1, this.feedbackRegister, 0, blockSize - 1, 321, 345);
      }

      Array.Copy(this.feedbackRegister, 0, this.chainIv, 0, blockSize);
    }

    protected override void ProcessCfbBlocks(byte[] data, int start, int length, byte[] output, int outputOffset)
    {
      MdnMessage.S(this.chainIv, 0, this.feedbackRegister, 0, blockSize, 736, 760);

      while (length > 0)
      {
        this.ProcessBlock();
        int count = MelmeTro.SftpconnectorOps.Util.GetMinimum(length, blockSize, 229, '¥');

        for (int index = 0; index < count; index++)
        {
          // The output byte is computed before the register byte is replaced by the input byte, so
          // the next ProcessBlock transforms this pass's input rather than its output.
          byte value = (byte) (this.feedbackRegister[index] ^ data[start]);

          this.feedbackRegister[index] = data[start++];
          output[outputOffset++] = value;
          length--;
        }
      }

      Array.Copy(this.feedbackRegister, 0, this.chainIv, 0, blockSize);
    }

    protected override void ProcessUnbuffered(byte[] data, int start, int length, byte[] output, int outputOffset)
    {
      // The register is resized to exactly length when it differs, and the new size stays for
      // later calls. One call thus handles a single block of any size, with no chaining.
      if (feedbackRegister == null || feedbackRegister.Length != length) feedbackRegister = new Byte[length];

      MdnMessage.S(data, start, this.feedbackRegister, 0, length, 506, 482);
      this.ProcessBlock();
      Array.Copy(this.feedbackRegister, 0, output, outputOffset, length);
    }
    protected override byte[] ProcessCtsFinal(byte[] data, int start, int length)
    {
      byte[] buffered = new byte[length];
      int bufferedCount = ProcessCtsBuffered(data, start, length, buffered, 0);

      // More than one block must be left pending after ProcessCtsBuffered, and the copy counts
      // below also need pendingCount to be at most 2 * blockSize. Example: blockSize 16 with
      // pendingCount 21 leaves a 5-byte tail.
      if (this.pendingCount <= blockSize) throw new Exception("CTS require the cipher text to be longer than one block.");

      byte[] savedIv = new byte[blockSize];
      MdnMessage.S(this.chainIv, 0, savedIv, 0, blockSize, 647, 671);
      // chainIv becomes the tail bytes after the first pending block, zero-filled to blockSize. In
      // the example, bytes 0-4 of lastBlock are XORed with the tail, while bytes 5-15 come out of
      // ProcessBlock unchanged because the XOR is with zero.
      MdnMessage.S(pendingBuffer, blockSize, this.chainIv, 0, pendingCount - blockSize, 221, 197);

      for (int index = pendingCount - blockSize; index < blockSize; index++) this.chainIv[index] = 0;

      byte[] lastBlock = new byte[blockSize];
      ProcessCbcBlocks(pendingBuffer, 0, blockSize, lastBlock, 0);
      // ProcessCbcBlocks replaced chainIv with the block it just read, so the saved value is put
      // back before the second block is processed.
      MdnMessage.S(savedIv, 0, this.chainIv, 0, blockSize, 308, 300);

      byte[] joined = new byte[blockSize];
      // joined is the tail followed by the trailing bytes of lastBlock: in the example, 5 tail
      // bytes plus lastBlock[5..15], which together fill one block.
      MdnMessage.S(pendingBuffer, blockSize, joined, 0, pendingCount - blockSize, 79, 87);
      MdnMessage.S(lastBlock, pendingCount - blockSize, joined, pendingCount - blockSize, 2 * blockSize - pendingCount, 243, 235);

      byte[] joinedBlock = new byte[blockSize];
      ProcessCbcBlocks(joined, 0, blockSize, joinedBlock, 0);
      // The result holds the buffered output, then joinedBlock, then the first pendingCount -
      // blockSize bytes of lastBlock: bufferedCount + 16 + 5 bytes in the example.
      byte[] result = new byte[bufferedCount + pendingCount];
      MdnMessage.S(buffered, 0, result, 0, bufferedCount, 472, 448);
      MdnMessage.S(joinedBlock, 0, result, bufferedCount, joinedBlock.Length, 42, 50);
      Array.Copy(lastBlock, 0, result, bufferedCount + joinedBlock.Length, pendingCount - blockSize);

      return result;
    }
    public override byte[] TransformFinalBlock(byte[] data, int start, int length)
    {
      if (start + length > data.Length) throw new Exception("Offset and length combination goes beyond bounds of array.");

      byte[] result;

      if (this.isBypassed)
      {
        byte[] output = new byte[length];
        ProcessUnbuffered(data, start, length, output, 0);
        result = output;
      }
      else if (cipherMode == System.Security.Cryptography.CipherMode.CTS)
      {
        result = ProcessCtsFinal(data, start, length);
      }
      else
        {
        // CFB and OFB accept any length, but every other mode here needs whole blocks, so 20 bytes
        // at blockSize 16 throws.
        if (cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB) if (length % blockSize != 0) throw new Exception("Length must be a multiple of InputBlockSize.");

        byte[] output = new byte[length];
        DispatchByMode(data, start, length, output, 0);
        // Resets the chain to the starting IV so the next message on this transform begins from
        // it. When initialIv is null, the chain stays where this call left it.
        if (initialIv != null)
        {
          Array.Copy(initialIv, 0, chainIv, 0, initialIv.Length);
        }

        if (cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB)
        {
          int padding = 0;

          switch (this.paddingMode)
          {
            case System.Security.Cryptography.PaddingMode.PKCS7:
            case System.Security.Cryptography.PaddingMode.ANSIX923:
            case System.Security.Cryptography.PaddingMode.ISO10126:
                // These three modes read the pad count from the last byte, so output ending in 03
                // 03 03 gives padding 3 and a trimmed array 3 bytes shorter.
                padding = output.Length > 0 ? output[output.Length - 1] : 0;
                break;
            case System.Security.Cryptography.PaddingMode.Zeros:
                // Counts trailing zero bytes, stopping at the start of the array, so an all-zero
                // output is trimmed to empty. Any padding mode not listed leaves padding at 0.
                for (; output.Length > padding && output[output.Length - (1 + padding)] == 0; padding++);
                break;
          }

          // A pad count larger than the output, such as 20 on a 16-byte result, throws. A count of
          // 0 leaves the output as it is.
          if (padding > output.Length) throw new System.Security.Cryptography.CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");

          if (padding > 0)
          {
            byte[] trimmed = new byte[output.Length - padding];

            MdnMessage.S(output, 0, trimmed, 0, trimmed.Length, 300, 308);
            output = trimmed;
          }
        }

        result = output;
      }

      return result;
		}

    internal sealed class CipherState
    {
      internal int Index;
      internal int Length2;
      internal int Count;
      internal string Label;
      internal string Value;
      internal SFTPConnector10U.ObjectStack Stack;

      internal CipherState()
      {
      }
    }
	}
}
