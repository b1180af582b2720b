using System;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal abstract class DecryptorBase : CipherTransformBase {
    // The starting IV, put back in ak after a final block so the next message starts the chain again.
    private byte[] startIv;

    protected DecryptorBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding) {
      startIv = (ak != null) ? (byte[])ak.Clone() : null;
	  return;
    }

    protected abstract void DecryptBlock();

    protected override void ProcessEcb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      while (inputCount > 0) {
        Buffer.BlockCopy(input, inputOffset, aj, 0, ah);
        inputOffset += ah;
        this.DecryptBlock();
        Buffer.BlockCopy(aj, 0, output, outputOffset, ah);
        outputOffset += ah;
        inputCount -= ah;
      }
    }

    protected override void ProcessCbc(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      while (inputCount > 0) {
        Buffer.BlockCopy(input, inputOffset, aj, 0, ah);
        this.DecryptBlock();
        for (int i = 0; i < ah; ++i) {
          aj[i] ^= ak[i];
          ak[i] = input[inputOffset++];
        }
        Buffer.BlockCopy(aj, 0, output, outputOffset, ah);
        outputOffset += ah;
        inputCount -= ah;
      }
    }

    protected override void ProcessOfb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      Buffer.BlockCopy(ak, 0, aj, 0, ah);
      while (inputCount > 0) {
        this.DecryptBlock();
        int count = inputCount < ah ? inputCount : ah;
        for (int i = 0; i < count; ++i) {
          output[outputOffset++] = (byte)(aj[i] ^ input[inputOffset++]);
          inputCount--;
        }
      }
      Buffer.BlockCopy(aj, 0, ak, 0, ah);
    }

    protected override void ProcessCfb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      Buffer.BlockCopy(ak, 0, aj, 0, ah);
      while (inputCount > 0) {
        this.DecryptBlock();
        int count = inputCount < ah ? inputCount : ah;
        for (int i = 0; i < count; ++i) {
          byte value = (byte)(aj[i] ^ input[inputOffset]);
          aj[i] = input[inputOffset++];
          output[outputOffset++] = value;
          inputCount--;
        }
      }
      Buffer.BlockCopy(aj, 0, ak, 0, ah);
    }

    public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
      byte[] result;
      int padCount;
      byte[] trimmed;
      if (inputOffset + inputCount > inputBuffer.Length) {
        throw new Exception("Offset and length combination goes beyond bounds of array.");
      }
      if (al != CipherMode.CFB && al != CipherMode.OFB) {
        if (inputCount % ah != 0) {
          throw new Exception("Length must be a multiple of InputBlockSize.");
        }
      }
      result = new byte[inputCount];
      ProcessBlocks(inputBuffer, inputOffset, inputCount, result, 0);
      if (startIv != null) Buffer.BlockCopy(startIv, 0, ak, 0, startIv.Length);
      if (al != CipherMode.CFB && al != CipherMode.OFB) {
        padCount = 0;
        switch (am) {
          case PaddingMode.PKCS7:
            padCount = result.Length > 0 ? result[result.Length - 1] : 0;
            break;
          case PaddingMode.Zeros:
            while (padCount < result.Length && result[result.Length - (1 + padCount)] == 0) {
              padCount++;
            }
            break;
        }
        if (padCount > result.Length) {
          throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
        }
        if (padCount > 0) {
          trimmed = new byte[result.Length - padCount];
          Buffer.BlockCopy(result, 0, trimmed, 0, trimmed.Length);
          result = trimmed;
        }
      }
      byte[] final = result;
      return final;
    }
  }
}
