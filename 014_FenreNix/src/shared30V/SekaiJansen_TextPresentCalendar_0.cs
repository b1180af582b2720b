using System;
using System.Security.Cryptography;

namespace shared30v {
  #region Class SymmetricTransformBase
  internal abstract partial class SymmetricTransformBase : System.Security.Cryptography.ICryptoTransform, System.IDisposable {
    protected SymmetricTransformBase(byte[] key, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) {
      canReuse = false;
      canTransformMultiple = false;
      blockSize = 0;
      outputSize = 0;
      state = null;
      iv = null;
      cipherMode = System.Security.Cryptography.CipherMode.ECB;
      paddingMode = System.Security.Cryptography.PaddingMode.None;
      disposed = false;
      blockSize = inputBlockSize;
      outputSize = outputBlockSize;
      cipherMode = mode;
      paddingMode = padding;
      iv = key != null ? (byte[])key.Clone() : null;
      startIv = key != null ? (byte[])key.Clone() : null;
      state = new byte[blockSize];
    }
    // The starting IV, put back in iv after a final block so the next message starts the chain again.
    protected byte[] startIv;
    public virtual bool IsReusable() {
      bool result_ = canReuse;
      return result_;
    }
    public virtual bool SupportsMultipleBlocks() {
      bool result_ = canTransformMultiple;
      return result_;
    }
    public virtual int GetInputBlockSize() {
      int result_ = blockSize;
      return result_;
    }
    public virtual int GetOutputBlockSize() {
      int result_ = outputSize;
      return result_;
    }
    public virtual bool CanReuseTransform {
      get {
        bool result_ = this.IsReusable();
        return result_;
      }
    }
    public virtual bool CanTransformMultipleBlocks {
      get {
        bool result_ = this.SupportsMultipleBlocks();
        return result_;
      }
    }
    public virtual int InputBlockSize {
      get {
        int result_ = this.GetInputBlockSize();
        return result_;
      }
    }
    public virtual int OutputBlockSize {
      get {
        int result_ = this.GetOutputBlockSize();
        return result_;
      }
    }
    protected virtual void Dispose2(bool disposing_) {
      if (disposed) return;
      disposed = true;
    }
    ~SymmetricTransformBase() {
      Dispose2(false);
    }
    public void Dispose() {
      Dispose2(true);
    }
    // Transform block.
    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      if(inputOffset + inputCount > inputBuffer.Length) throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
      if(outputOffset + inputCount > outputBuffer.Length) throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
      if (cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB) {
        inputCount = (inputCount / blockSize) * blockSize;
      }
      int result_ = DispatchTransform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
      return result_;
    }
    // Transform block.
    public int DispatchTransform(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      if (cipherMode == System.Security.Cryptography.CipherMode.ECB) TransformEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
      else if (cipherMode == System.Security.Cryptography.CipherMode.CBC) TransformCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
      else if (cipherMode == CipherMode.OFB) TransformOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
      else if (cipherMode == CipherMode.CFB) TransformCfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
      int result_ = inputCount;
      return result_;
    }
  }
  #endregion
  #region Class EncryptorBase
  internal abstract partial class EncryptorBase : SymmetricTransformBase {
    protected EncryptorBase(byte[] key, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(key, inputBlockSize, outputBlockSize, mode, padding) {
    }
    protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      while (inputCount > 0) {
        Buffer.BlockCopy(inputBuffer, inputOffset, state, 0, blockSize);
        inputOffset += blockSize;
        EncryptBlock();
        Buffer.BlockCopy(state, 0, outputBuffer, outputOffset, blockSize);
        outputOffset += blockSize;
        inputCount -= blockSize;
      }
    }
    protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      Buffer.BlockCopy(iv, 0, state, 0, blockSize);
      while (inputCount > 0) {
        // Xor with IV.
        for (int i = 0; i < blockSize; i++) {
          state[i] ^= inputBuffer[inputOffset++];
        }
        EncryptBlock();
        // Copy to output.
        Buffer.BlockCopy(state, 0, outputBuffer, outputOffset, blockSize);
        outputOffset += blockSize;
        inputCount -= blockSize;
      }
      Buffer.BlockCopy(state, 0, iv, 0, blockSize);
    }
    protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      Buffer.BlockCopy(iv, 0, state, 0, blockSize);
      while (inputCount > 0) {
        EncryptBlock();
        int count = shared30v.dd.j(inputCount, blockSize, 774, 849);
        for (int i = 0; i < count; i++) {
          outputBuffer[outputOffset++] = (byte)(state[i] ^ inputBuffer[inputOffset++]);
          inputCount--;
        }
      }
      Buffer.BlockCopy(state, 0, iv, 0, blockSize);
    }
    protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      Buffer.BlockCopy(iv, 0, state, 0, blockSize);
      while (inputCount > 0) {
        EncryptBlock();
        int count = shared30v.dd.j(inputCount, blockSize, 522, 605);
        for (int i = 0; i < count; i++) {
          byte output_ = (byte)(state[i] ^ inputBuffer[inputOffset++]); state[i] = output_; outputBuffer[outputOffset++] = output_;
          inputCount--;
        }
      }
      Buffer.BlockCopy(state, 0, iv, 0, blockSize);
    }
    // Final transform the specified byte array.
    public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
      if(inputOffset + inputCount > inputBuffer.Length) throw new System.Exception("Offset and length combination goes beyond bounds of array.");
      int leftOver_Size_ = inputCount % blockSize;
      if (cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB) {
        if (leftOver_Size_ > 0 && paddingMode == System.Security.Cryptography.PaddingMode.None) 
          throw new System.Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
        if (paddingMode != System.Security.Cryptography.PaddingMode.None) {
          // Padding needed!
          // Calculate number of pad bytes needed.
          int padSize_ = (leftOver_Size_ == 0 && paddingMode == System.Security.Cryptography.PaddingMode.Zeros) ? 0 : blockSize - leftOver_Size_;
          if (padSize_ > 0) {
            byte[] inputBuffer2_ = new byte[inputCount + padSize_];
            Buffer.BlockCopy(inputBuffer, inputOffset, inputBuffer2_, 0, inputCount);
            // Determine the pad byte value.
            byte val_ = 0;
            switch (paddingMode) {
              case System.Security.Cryptography.PaddingMode.PKCS7:
                val_ = (byte)padSize_;
                break;
              case System.Security.Cryptography.PaddingMode.Zeros:
                val_ = 0x00;
                break;
            }
            for (int i = inputCount; i < inputCount + padSize_; i++) {
              inputBuffer2_[i] = val_;
            }
            if (paddingMode == System.Security.Cryptography.PaddingMode.ANSIX923 || paddingMode == System.Security.Cryptography.PaddingMode.ISO10126) {
              inputBuffer2_[inputCount + padSize_ - 1] = (byte)padSize_;
            }
            inputBuffer = inputBuffer2_;
            inputOffset = 0;
            inputCount += padSize_;
          }
        }
      }
      byte[] outputBuffer_ = new byte[inputCount];
      DispatchTransform(inputBuffer, inputOffset, inputCount, outputBuffer_, 0);
      if (startIv != null) System.Array.Copy(startIv, 0, iv, 0, startIv.Length);
      // Return result.
      byte[] result_ = outputBuffer_;
      return result_;
    }
  }
  #endregion
  #region Class Encryptor128
  internal sealed partial class Encryptor128 : EncryptorBase {
    // Constructor.
    internal Encryptor128(byte[] Key, byte[] IV, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(IV, 16, 16, mode, padding) {
      keySchedule = new uint[64];
      rounds = 10;
      rounds = shared30v.x.B(Key, keySchedule, new uint[64]);
      canReuse = true;
      canTransformMultiple = true;
    }
    // Encrypts/decrypts one block of data.
    protected override void EncryptBlock() {
      shared30v.x.d(state, keySchedule, rounds);
    }
    static Encryptor128() {
      xG.O();
    }
  }
  #endregion
  #region Class DecryptorBase
  internal abstract partial class DecryptorBase : SymmetricTransformBase {
    protected DecryptorBase(byte[] key, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(key, inputBlockSize, outputBlockSize, mode, padding) {
    }
    protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      while (inputCount > 0) {
        Buffer.BlockCopy(inputBuffer, inputOffset, state, 0, blockSize);
        inputOffset += blockSize;
        DecryptBlock();
        Buffer.BlockCopy(state, 0, outputBuffer, outputOffset, blockSize);
        outputOffset += blockSize;
        inputCount -= blockSize;
      }
    }
    protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      while (inputCount > 0) {
        Buffer.BlockCopy(inputBuffer, inputOffset, state, 0, blockSize);
        DecryptBlock();
        // Xor with IV.
        for (int i = 0; i < blockSize; i++) {
          state[i] ^= iv[i];
          iv[i] = inputBuffer[inputOffset++];
        }
        Buffer.BlockCopy(state, 0, outputBuffer, outputOffset, blockSize);
        outputOffset += blockSize;
        inputCount -= blockSize;
      }
    }
    protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      Buffer.BlockCopy(iv, 0, state, 0, blockSize);
      while (inputCount > 0) {
        DecryptBlock();
        int count = shared30v.dd.j(inputCount, blockSize, 305, 358);
        for (int i = 0; i < count; i++) {
          outputBuffer[outputOffset++] = (byte)(state[i] ^ inputBuffer[inputOffset++]);
          inputCount--;
        }
      }
      Buffer.BlockCopy(state, 0, iv, 0, blockSize);
    }
    protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      Buffer.BlockCopy(iv, 0, state, 0, blockSize);
      while (inputCount > 0) {
        DecryptBlock();
        int count = shared30v.dd.j(inputCount, blockSize, 124, 43);
        for (int i = 0; i < count; i++) {
          byte inputByte_ = inputBuffer[inputOffset++]; byte output_ = (byte)(state[i] ^ inputByte_); state[i] = inputByte_; outputBuffer[outputOffset++] = output_;
          inputCount--;
        }
      }
      Buffer.BlockCopy(state, 0, iv, 0, blockSize);
    }
    public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
      if(inputOffset + inputCount > inputBuffer.Length) throw new System.Exception("Offset and length combination goes beyond bounds of array.");
      if (cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB) 
        if(inputCount % blockSize != 0) throw new System.Exception("Length must be a multiple of InputBlockSize.");
      byte[] Result = new byte[inputCount];
      DispatchTransform(inputBuffer, inputOffset, inputCount, Result, 0);
      if (startIv != null) System.Array.Copy(startIv, 0, iv, 0, startIv.Length);
      // Remove padding.
      if (cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB) {
        int Pad = 0;
        switch (paddingMode) {
          case System.Security.Cryptography.PaddingMode.PKCS7:
            // Look at the very last byte in the output and remove that many bytes.
            // Added bounds check; if padding is greater than buffer size, fail as invalid.
            Pad = Result.Length > 0 ? Result[Result.Length-1] : 0;
            break;
          case System.Security.Cryptography.PaddingMode.Zeros:
            // Look at the very last byte in the output and remove bytes until non-zero byte is encountered.
            while(Pad < Result.Length && Result[Result.Length - (1 + Pad)] == 0x00) Pad++;
            break;
        }
        if (Pad > Result.Length) throw new System.Security.Cryptography.CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
        if (Pad > 0) {
          byte[] TempResult = new byte[Result.Length-Pad];
          Buffer.BlockCopy(Result, 0, TempResult, 0, TempResult.Length);
          Result = TempResult;
        }
      }
      return Result;
    }
  }
  #endregion
  #region Class Decryptor128
  internal sealed partial class Decryptor128 : DecryptorBase {
    // Constructor.
    internal Decryptor128(byte[] Key, byte[] IV, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(IV, 16, 16, mode, padding) {
      // Create the key schedule.
      keySchedule = new uint[64];
      rounds = 10;
      if (cipherMode == System.Security.Cryptography.CipherMode.CFB || cipherMode == System.Security.Cryptography.CipherMode.OFB) {
        rounds = shared30v.x.B(Key, keySchedule, new uint[64]);
      } else {
        rounds = shared30v.x.B(Key, new uint[64], keySchedule);
      }
      canReuse = true;
      canTransformMultiple = true;
    }
    // Encrypts/decrypts one block of data.
    protected override void DecryptBlock() {
      if (cipherMode == System.Security.Cryptography.CipherMode.CFB || cipherMode == System.Security.Cryptography.CipherMode.OFB) {
        shared30v.x.d(state, keySchedule, rounds);
      } else {
        shared30v.x.O(state, keySchedule, rounds);
      }
    }
    static Decryptor128() {
      xG.O();
    }
  }
  #endregion
  #region Class Encryptor64
  internal sealed partial class Encryptor64 : EncryptorBase {
    // Constructor.
    internal Encryptor64(byte[] Key, byte[] IV, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(IV, 8, 8, mode, padding) {
      keySchedule = new uint[32];
      N.B(Key, 0, keySchedule);
      canReuse = true;
      canTransformMultiple = true;
    }
    // Encrypts/decrypts one block of data.
    protected override void EncryptBlock() {
      N.d(state, keySchedule);
    }
    static Encryptor64() {
      xG.O();
    }
  }
  #endregion
  #region Class Decryptor64
  internal sealed partial class Decryptor64 : DecryptorBase {
    // Constructor.
    internal Decryptor64(byte[] Key, byte[] IV, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(IV, 8, 8, mode, padding) {
      // Create the key schedule.
      keySchedule = new uint[32];
      N.B(Key, 0, keySchedule);
      canReuse = true;
      canTransformMultiple = true;
    }
    // Encrypts/decrypts one block of data.
    protected override void DecryptBlock() {
      if (cipherMode == System.Security.Cryptography.CipherMode.CFB || cipherMode == System.Security.Cryptography.CipherMode.OFB) {
        N.d(state, keySchedule);
      } else {
        N.k(state, keySchedule);
      }
    }
    static Decryptor64() {
      xG.O();
    }
  }
  #endregion
}
