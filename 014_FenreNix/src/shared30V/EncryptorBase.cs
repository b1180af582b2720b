using System;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal abstract class EncryptorBase : CipherTransformBase {
    // The starting IV, put back in ak after a final block so the next message starts the chain again.
    private byte[] startIv;

    protected EncryptorBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding) {
      startIv = (ak != null) ? (byte[])ak.Clone() : null;
	  return;
    }

    protected abstract void EncryptBlock();

    protected override void ProcessEcb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      while (inputCount > 0) {
        Buffer.BlockCopy(input, inputOffset, aj, 0, ah);
        inputOffset += ah;
        EncryptBlock();
        Buffer.BlockCopy(aj, 0, output, outputOffset, ah);
        outputOffset += ah;
        inputCount -= ah;
      }
    }

    protected override void ProcessCbc(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      Buffer.BlockCopy(ak, 0, aj, 0, ah);
      while (inputCount > 0) {
        for (int i = 0; i < ah; ++i) {
          aj[i] ^= input[inputOffset++];
        }
        EncryptBlock();
        Buffer.BlockCopy(aj, 0, output, outputOffset, ah);
        outputOffset += ah;
        inputCount -= ah;
      }

      Buffer.BlockCopy(aj, 0, ak, 0, ah);
    }

    protected override void ProcessOfb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      Buffer.BlockCopy(ak, 0, aj, 0, ah);
      while (inputCount > 0) {
        EncryptBlock();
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
        EncryptBlock();
        int count = inputCount < ah ? inputCount : ah;
        for (int i = 0; i < count; ++i) {
          byte value = (byte)(aj[i] ^ input[inputOffset++]);
          aj[i] = value;
          output[outputOffset++] = value;
          inputCount--;
        }
      }
      Buffer.BlockCopy(aj, 0, ak, 0, ah);
    }

    public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
      int remainder;
      byte[] result;
      if (inputOffset + inputCount > inputBuffer.Length) {
        throw new Exception("Offset and length combination goes beyond bounds of array.");
      }
      remainder = inputCount % ah;
      if (al != CipherMode.CFB && al != CipherMode.OFB) {
        if (remainder > 0 && am == PaddingMode.None) {
          throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
        }
        if (am != PaddingMode.None) {
          int padCount = (remainder == 0 && am == PaddingMode.Zeros) ? 0 : ah - remainder;
          if (padCount > 0) {
            byte padByte = 0;
            byte[] padded = new byte[inputCount + padCount];
            Buffer.BlockCopy(inputBuffer, inputOffset, padded, 0, inputCount);
            switch (am) {
              case PaddingMode.PKCS7:
                padByte = (byte)padCount;
                break;
              case PaddingMode.Zeros:
                padByte = 0;
                break;
            }
            for (int i = inputCount; i < inputCount + padCount; ++i) {
              padded[i] = padByte;
            }
            if (am == PaddingMode.ANSIX923 || am == PaddingMode.ISO10126) {
              padded[inputCount + padCount - 1] = (byte)padCount;
            }
            inputBuffer = padded;
            inputOffset = 0;
            inputCount += padCount;
          }
        }
      }
      result = new byte[inputCount];
      ProcessBlocks(inputBuffer, inputOffset, inputCount, result, 0);
      if (startIv != null) Buffer.BlockCopy(startIv, 0, ak, 0, startIv.Length);
      byte[] final = result;
      return final;
    }
  }
}
