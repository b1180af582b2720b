using System;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal abstract partial class CipherTransformBase : ICryptoTransform {
    protected CipherTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) {
      af = false;
      ag = false;
      ah = 0;
      ai = 0;
      aj = null;
      ak = null;
      al = CipherMode.ECB;
      am = PaddingMode.None;
      an = false;
      ah = blockSize;
      ai = feedbackSize;
      al = mode;
      am = padding;
      ak = iv != null ? (byte[])iv.Clone() : null;
      aj = new byte[ah];
	  return;
    }

    public virtual bool IsReusable() {
      bool result = af;
      return result;
    }

    public virtual bool IsMultiBlock() {
      bool result = ag;
      return result;
    }

    public virtual int GetBlockSize() {
      int result = ah;
      return result;
    }

    public virtual int GetFeedbackSize() {
      int result = ai;
      return result;
    }

    public virtual bool Reusable { get {
      bool result = IsReusable();
      return result;
    } }

    public virtual bool MultiBlock { get {
      bool result = IsMultiBlock();
      return result;
    } }

    public virtual int BlockSize {
      get {
        int result = GetBlockSize();
        return result;
      }
    }

    public virtual int FeedbackSize {
      get {
        int result = GetFeedbackSize();
        return result;
      }
    }

    protected virtual void Dispose2(bool disposing) {
      if (an) {
        return;
      }
      an = true;
	  return;
    }

    ~CipherTransformBase() {
      Dispose2(false);
	  return;
    }

    public void Dispose()
    {
      Dispose2(true);
	  return;
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      int result;
      if (inputOffset + inputCount > inputBuffer.Length) {
        throw new Exception("Input offset and length combination goes beyond bounds of array.");
      }
      if (outputOffset + inputCount > outputBuffer.Length) {
        throw new Exception("Output offset and length combination goes beyond bounds of array.");
      }
      if (al != CipherMode.CFB && al != CipherMode.OFB) {
        inputCount = inputCount / ah * ah;
      }
      result = ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
      return result;
    }

    public int ProcessBlocks(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
      if (al == CipherMode.ECB) {
        ProcessEcb(input, inputOffset, inputCount, output, outputOffset);
      } else if (al == CipherMode.CBC) {
        ProcessCbc(input, inputOffset, inputCount, output, outputOffset);
      } else if (al == CipherMode.OFB) {
        ProcessOfb(input, inputOffset, inputCount, output, outputOffset);
      } else if (al == CipherMode.CFB) {
        ProcessCfb(input, inputOffset, inputCount, output, outputOffset);
      }
      return inputCount;
    }

    protected abstract void ProcessEcb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);
    protected abstract void ProcessCbc(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);
    protected abstract void ProcessOfb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);
    protected abstract void ProcessCfb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);
    public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
  }
}
