/*
 * Implements a 16-byte block cipher transform for encryption and decryption in ECB, CBC, CFB, OFB
 * and CTS modes, with PKCS7, ANSI X9.23, ISO 10126 and zero padding. The mode routines stage data
 * in InputBuffer and call the subclass's ProcessBlock, which transforms that buffer in place with
 * the expanded key. KeyBytes acts as the running feedback register, so consecutive calls continue
 * one chain. TransformFinalBlock handles the last chunk: it pads on encryption or strips padding
 * on decryption, hands the data to TransformByMode, and then restores KeyBytes from the IV
 * captured at construction so the object can start a new message. The sealed subclasses fix block
 * and feedback size at 16 and decide which key schedule and block direction ProcessBlock uses.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
 
namespace SmtpOpsu
{
    /// <summary>
    /// Shared encryption logic for every mode; a subclass supplies only ProcessBlock, which must
    /// transform InputBuffer in place using KeySchedule and Rounds.
    /// </summary>
    internal abstract class EncryptTransformBase : CipherTransformBase
    {
  /// <summary>
  /// Expanded key words filled by the subclass constructor and read by ProcessBlock for each block.
  /// </summary>
  internal uint[] KeySchedule;
  /// <summary>
  /// Round count returned by key expansion and passed with KeySchedule to each block operation.
  /// </summary>
  internal int Rounds;
  internal PseudoRandomStream ChainBlock;
  /// <summary>
  /// Every mode routine reads its result back from InputBuffer after this call, so an
  /// implementation must leave its output there.
  /// </summary>
  protected abstract void ProcessBlock();

        /// <summary>
        /// Replaces the IV, additional data and tag length of an authenticated mode; the other modes have none.
        /// </summary>
        public virtual void OnInitialize(byte[] a, byte[] e, int q) {}

        /// <summary>
        /// Keeps a copy of the starting IV because the chaining routines overwrite KeyBytes with
        /// feedback. TransformFinalBlock and TransformFinal copy it back afterwards, and it stays
        /// null when KeyBytes is null.
        /// </summary>
        protected EncryptTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding) { this.initialIv = this.KeyBytes != null ? (byte[])this.KeyBytes.Clone() : null; }
        protected byte[] initialIv;

        /// <summary>
        /// Each block goes through ProcessBlock on its own, so no state carries between blocks. The
        /// loop steps a whole InputBlock at a time, which is why TransformFinalBlock pads or
        /// rejects lengths that are not block multiples.
        /// </summary>
        protected override void TransformEcb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     input,
     inputOffset,
     this.InputBuffer,
     0,
     this.InputBlock,
     571,
     'ɚ'
    );
    inputOffset += this.InputBlock;
    ProcessBlock();
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     output,
     outputOffset,
     this.InputBlock,
     960,
     'Ρ'
    );
    outputOffset += this.InputBlock;
    inputCount -= this.InputBlock;
   }
        }

        /// <summary>
        /// After ProcessBlock, InputBuffer holds the ciphertext block, and that is the value the
        /// next plaintext block is XORed into. Example with 32 bytes: block 1 becomes E(IV^P1)=C1,
        /// and block 2 becomes E(C1^P2).
        /// </summary>
        protected override void TransformCbc(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    623,
    'Ȏ'
   );
   while (inputCount > 0)
   {
    for (int i = 0; i < this.InputBlock; i++)
     this.InputBuffer[i] ^= input[inputOffset++];
    ProcessBlock();
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     output,
     outputOffset,
     this.InputBlock,
     451,
     'Ƣ'
    );
    outputOffset += this.InputBlock;
    inputCount -= this.InputBlock;
   }
   // Stores the last ciphertext block as the new feedback register so that a later call continues
   // the same chain.
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// The register is encrypted again on each pass, so the keystream never depends on the
        /// data. The same steps decrypt.
        /// </summary>
        protected override void TransformOfbNext(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    939,
    'ϊ'
   );
   while (inputCount > 0)
   {
    ProcessBlock();
    // i is the number of bytes this pass consumes; it bounds the XOR loop and is subtracted from
    // inputCount.
    int i = ExtendedMailClient.ComputeMinimum(
     inputCount,
     this.InputBlock,
     671,
     683
    );
    for (int k = 0; k < i; k++)
     output[outputOffset++] = (byte) (this.InputBuffer[k] ^ input[inputOffset++]);
    inputCount = inputCount - i;
   }
   // Saves the last keystream block so that the next call resumes the stream where this one
   // stopped.
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Produces one output byte per block operation, using only the first byte ProcessBlock
        /// yields. buffer is filled from the register before ProcessBlock overwrites it, and its
        /// bytes from index 1 are put back at the front afterwards. The keystream byte goes into
        /// the last slot, so the register moves forward one byte at a time. Example: 3 input bytes
        /// take 3 block operations.
        /// </summary>
        protected override void TransformOfbFirst(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    300,
    'ō'
   );
   byte[] buffer = new byte[this.InputBlock];
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     buffer,
     0,
     this.InputBlock,
     297,
     'ň'
    );
    ProcessBlock();
    output[outputOffset++] = (byte) (this.InputBuffer[0] ^ input[inputOffset++]);
    inputCount--;
    this.InputBuffer[this.InputBlock - 1] = this.InputBuffer[0];
    ElGamalParameters.b(
     buffer,
     1,
     this.InputBuffer,
     0,
     this.InputBlock - 1,
     742,
     'ʇ'
    );
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Same one-byte-per-operation scheme as the byte-wise OFB routine, except that the
        /// ciphertext byte just produced, rather than the keystream byte, enters the last slot of
        /// the register. This makes each later byte depend on all earlier ciphertext.
        /// </summary>
        protected override void TransformCfbFirst(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    484,
    'ƅ'
   );
   byte[] buffer = new byte[this.InputBlock];
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     buffer,
     0,
     this.InputBlock,
     1003,
     'Ί'
    );
    ProcessBlock();
    byte item = (byte) (this.InputBuffer[0] ^ input[inputOffset++]);
    // The register must receive the output byte here; the decrypting side feeds the same
    // ciphertext byte, which keeps both registers in step.
    this.InputBuffer[this.InputBlock - 1] = item;
    output[outputOffset++] = item;
    inputCount--;
    ElGamalParameters.b(
     buffer,
     1,
     this.InputBuffer,
     0,
     this.InputBlock - 1,
     702,
     '˟'
    );
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Each ciphertext byte overwrites the keystream byte it came from. After a full block,
        /// InputBuffer therefore holds that ciphertext block, which is the next feedback input.
        /// </summary>
        protected override void TransformCfbNext(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    128,
    'á'
   );
   while (inputCount > 0)
   {
    ProcessBlock();
    int i = ExtendedMailClient.ComputeMinimum(
     inputCount,
     this.InputBlock,
     369,
     325
    );
    for (int k = 0; k < i; k++)
    {
     byte item = (byte) (this.InputBuffer[k] ^ input[inputOffset++]);
     this.InputBuffer[k] = item;
     output[outputOffset++] = item;
    }
    inputCount = inputCount - i;
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Used once Started is set. It sizes InputBuffer to exactly inputCount and runs
        /// ProcessBlock once over it, so the block operation sees the caller's length instead of
        /// InputBlock.
        /// </summary>
        protected override void TransformDirect(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   if ((this.InputBuffer == null) || (this.InputBuffer.Length != inputCount))
    this.InputBuffer = new byte[inputCount];
   ElGamalParameters.b(
    input,
    inputOffset,
    this.InputBuffer,
    0,
    inputCount,
    609,
    'Ȁ'
   );
   ProcessBlock();
   Array.Copy(
    this.InputBuffer,
    0,
    output,
    outputOffset,
    inputCount
   );
        }

        /// <summary>
        /// Ciphertext stealing. The last full block and the partial tail are written in swapped
        /// order, and the penultimate ciphertext is cut short, so the output is exactly as long as
        /// the input. Example with block 16 and 20 buffered bytes: data = C(n-1), 16 bytes; the
        /// 4-byte tail is zero-filled, chained from data, and gives data2. The result is the
        /// earlier output, then data2, then the first 4 bytes of data.
        /// </summary>
        protected override byte[] TransformFinal(byte[] input, int inputOffset, int inputCount)
        {
   byte[] buffer = new byte[inputCount + this.BufferedLength];
   // count is the number of bytes already written to buffer; the last BufferedLength bytes stay in
   // ShiftBuffer for the stealing steps below.
   int count = this.TransformCtsBlocks(
    input,
    inputOffset,
    inputCount,
    buffer,
    0
   );
   if (this.BufferedLength <= this.InputBlock)
    throw new Exception("CTS require the plaintext to be longer than one block.");
   byte[] data = new byte[this.InputBlock];
   this.TransformCbc(
    this.ShiftBuffer,
    0,
    this.InputBlock,
    data,
    0
   );
   // Zero-fills the partial block so it can pass through CBC as a whole block. Because the
   // previous TransformCbc left data in KeyBytes, this block chains from it.
   for (int i = this.BufferedLength; i < this.ShiftBuffer.Length; i++)
    this.ShiftBuffer[i] = 0;
   byte[] data2 = new byte[this.InputBlock];
   this.TransformCbc(
    this.ShiftBuffer,
    this.InputBlock,
    this.InputBlock,
    data2,
    0
   );
   byte[] result = new byte[count + this.BufferedLength];
   ElGamalParameters.b(
    buffer,
    0,
    result,
    0,
    count,
    699,
    '˚'
   );
   ElGamalParameters.b(
    data2,
    0,
    result,
    count,
    data2.Length,
    631,
    'Ȗ'
   );
   ElGamalParameters.b(
    data,
    0,
    result,
    count + data2.Length,
    this.BufferedLength - this.InputBlock,
    982,
    'η'
   );
   // Clears the buffered count and restores the IV so the next message starts from the beginning.
   this.BufferedLength = 0;
   if (this.initialIv != null)
    Array.Copy(this.initialIv, 0, this.KeyBytes, 0, this.initialIv.Length);
   return result;
        }

        /// <summary>
        /// Last-chunk entry point. It checks bounds, sends Started transforms and CTS to their own
        /// paths, pads for the block modes, and then runs the chosen mode over the whole input.
        /// </summary>
        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
        {
   if ((inputOffset + inputCount) > input.Length)
    throw new Exception("Offset and length combination goes beyond bounds of array.");
   if (this.Started)
   {
    byte[] buffer = new byte[inputCount];
    this.TransformDirect(
     input,
     inputOffset,
     inputCount,
     buffer,
     0
    );
    return buffer;
   }
   if (this.Mode == CipherMode.CTS)
    return this.TransformFinal(
     input,
     inputOffset,
     inputCount
    );
   int remainder = inputCount % this.InputBlock;
   // CFB and OFB run here as stream modes, so any length passes through with no padding.
   if ((this.Mode != CipherMode.CFB) && (this.Mode != CipherMode.OFB))
   {
    if ((remainder > 0) && (this.Padding == PaddingMode.None))
     throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
    if (this.Padding != PaddingMode.None)
    {
     // remainder is always below InputBlock, so padLength ranges from 1 to 16. Input that is
     // already aligned gains a whole extra block (none with Zeros). For example, 20 bytes gives
     // 12 pad bytes of value 12, and 32 bytes gives 16 bytes of value 16.
     int padLength = ((remainder == 0) && (this.Padding == PaddingMode.Zeros)) ? 0 : this.InputBlock - remainder;
     if (padLength > 0)
     {
      byte[] buffer = new byte[inputCount + padLength];
      ElGamalParameters.b(
       input,
       inputOffset,
       buffer,
       0,
       inputCount,
       117,
       '\u0014'
      );
      // For PKCS7, ANSI X9.23 and ISO 10126 the final byte records the pad length. Zero padding
      // relies on the zeros alone.
      byte padValue = 0;
      switch (this.Padding)
      {
       case PaddingMode.PKCS7:
       case PaddingMode.ANSIX923:
       case PaddingMode.ISO10126:
        padValue = (byte) padLength;
        break;

       case PaddingMode.Zeros:
        padValue = 0;
        break;
      }
      // Random fill, used only when the padding mode is ISO10126.
      byte[] randomBytes = ArrayZeroer.GetRandomBytes(this.InputBlock);
      for (int i = inputCount; i < (inputCount + padLength); i++)
      {
       byte item = padValue;
       // Every pad byte except the last follows the scheme: zeros for ANSIX923, random bytes for
       // ISO10126, padValue for the others. The final byte is always padValue. Example: 20 bytes
       // with ANSIX923 gives 11 zeros and then 12.
       if (i < (((inputCount + padLength) - 1)))
       {
        if (this.Padding == PaddingMode.ANSIX923)
         item = 0;
        if (this.Padding == PaddingMode.ISO10126)
         item = randomBytes[i % this.InputBlock];
       }
       buffer[i] = item;
      }
      // The padded copy replaces the caller's input from here on, so the caller's array is not
      // written to.
      input = buffer;
      inputOffset = 0;
      inputCount += padLength;
     }
    }
   }
   byte[] result = new byte[inputCount];
   this.TransformByMode(
    input,
    inputOffset,
    inputCount,
    result,
    0
   );
   // Puts the original IV back so the next message starts a new chain instead of continuing this
   // one.
   if (this.initialIv != null)
    Array.Copy(this.initialIv, 0, this.KeyBytes, 0, this.initialIv.Length);
   return result;
        }
    }

    internal sealed class EncryptTransform : EncryptTransformBase
    {
  /// <summary>
  /// Block and feedback size are both fixed at 16 bytes. ExpandKey fills KeySchedule as its second
  /// argument, and the array passed third is not kept.
  /// </summary>
  internal EncryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
  {
   // Rounds is replaced by the value ExpandKey returns, so the 10 set just before it is never used.
   this.KeySchedule = new uint[64];
   this.Rounds = 10;
   this.Rounds = BlockCipherCore2.ExpandKey(key, this.KeySchedule, new uint[64]);
   this.Reusable = true;
   this.MultipleBlocks = true;
  }

        /// <summary>
        /// Encrypts in every mode, including CFB and OFB, whose keystream comes from encryption.
        /// </summary>
        protected override void ProcessBlock()
        {
   BlockCipherCore2.EncryptBlock(this.InputBuffer, this.KeySchedule, this.Rounds);
        }
    }

    /// <summary>
    /// Shared decryption logic for every mode. It mirrors the encrypting base, but feedback is
    /// taken from the incoming ciphertext, and padding is removed after the data is transformed.
    /// </summary>
    internal abstract class DecryptTransformBase : CipherTransformBase
    {
    	/// <summary>
    	/// Returns a.Name from the FileSystemInfo passed in; c and d take no part in the result.
    	/// </summary>
    	internal static string GetFileName<T0>(T0 a, char c, int d) where T0 : System.IO.FileSystemInfo { return a.Name; }

  /// <summary>
  /// Key schedule chosen by the subclass constructor: the encryption schedule for CFB and OFB, and
  /// the decryption schedule for the other modes.
  /// </summary>
  internal uint[] WorkingKeys;
  internal int Rounds;
  internal PseudoRandomStream CipherBuffer;
  protected abstract void ProcessBlock();

        /// <summary>
        /// Replaces the IV, additional data, expected tag and tag length of an authenticated mode; the other modes have none.
        /// </summary>
        public virtual void OnInitialize(byte[] a, byte[] e, byte[] m, int q) {}

        /// <summary>
        /// Keeps a copy of the starting IV so that TransformFinalBlock can restore KeyBytes after
        /// chaining has changed it.
        /// </summary>
        protected DecryptTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding) { this.initialIv = this.KeyBytes != null ? (byte[])this.KeyBytes.Clone() : null; }
        protected byte[] initialIv;

        /// <summary>
        /// Each block is decrypted on its own. Callers guarantee whole blocks, because
        /// TransformFinalBlock rejects any other length.
        /// </summary>
        protected override void TransformEcb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     input,
     inputOffset,
     this.InputBuffer,
     0,
     this.InputBlock,
     294,
     'Ň'
    );
    inputOffset += this.InputBlock;
    ProcessBlock();
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     output,
     outputOffset,
     this.InputBlock,
     186,
     'Û'
    );
    outputOffset += this.InputBlock;
    inputCount -= this.InputBlock;
   }
        }

        /// <summary>
        /// Decrypts the block and XORs it with the previous ciphertext held in KeyBytes. Only after
        /// that does it replace that byte of KeyBytes with the current ciphertext. Storing first
        /// would XOR with the wrong block. KeyBytes is updated inside the loop, so no final save is
        /// needed.
        /// </summary>
        protected override void TransformCbc(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     input,
     inputOffset,
     this.InputBuffer,
     0,
     this.InputBlock,
     641,
     'ˠ'
    );
    ProcessBlock();
    for (int i = 0; i < this.InputBlock; i++)
    {
     this.InputBuffer[i] ^= this.KeyBytes[i];
     this.KeyBytes[i] = input[inputOffset++];
    }
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     output,
     outputOffset,
     this.InputBlock,
     999,
     'Ά'
    );
    outputOffset += this.InputBlock;
    inputCount -= this.InputBlock;
   }
        }

        /// <summary>
        /// The steps match encryption because the keystream comes only from repeatedly encrypting
        /// the register.
        /// </summary>
        protected override void TransformOfbNext(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    460,
    'ƭ'
   );
   while (inputCount > 0)
   {
    ProcessBlock();
    int i = ExtendedMailClient.ComputeMinimum(
     inputCount,
     this.InputBlock,
     975,
     1019
    );
    for (int k = 0; k < i; k++)
     output[outputOffset++] = (byte) (this.InputBuffer[k] ^ input[inputOffset++]);
    inputCount = inputCount - i;
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Byte-wise keystream identical to the encrypting side. Decryption is the same XOR against
        /// the first byte of each block operation.
        /// </summary>
        protected override void TransformOfbFirst(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    572,
    'ɝ'
   );
   byte[] buffer = new byte[this.InputBlock];
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     buffer,
     0,
     this.InputBlock,
     194,
     '£'
    );
    ProcessBlock();
    output[outputOffset++] = (byte) (this.InputBuffer[0] ^ input[inputOffset++]);
    inputCount--;
    this.InputBuffer[this.InputBlock - 1] = this.InputBuffer[0];
    ElGamalParameters.b(
     buffer,
     1,
     this.InputBuffer,
     0,
     this.InputBlock - 1,
     323,
     'Ģ'
    );
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Feeds the incoming ciphertext byte, not the plaintext produced, into the register. This
        /// matches what the encrypting side fed, so both registers stay equal.
        /// </summary>
        protected override void TransformCfbFirst(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    464,
    'Ʊ'
   );
   byte[] buffer = new byte[this.InputBlock];
   while (inputCount > 0)
   {
    ElGamalParameters.b(
     this.InputBuffer,
     0,
     buffer,
     0,
     this.InputBlock,
     308,
     'ŕ'
    );
    ProcessBlock();
    // The byte at inputOffset is used twice, once for the plaintext and once for the register, so
    // the offset advances only after both uses.
    byte item = (byte) (this.InputBuffer[0] ^ input[inputOffset]);
    this.InputBuffer[this.InputBlock - 1] = input[inputOffset];
    inputOffset++;
    output[outputOffset++] = item;
    inputCount--;
    ElGamalParameters.b(
     buffer,
     1,
     this.InputBuffer,
     0,
     this.InputBlock - 1,
     618,
     'ȋ'
    );
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Each keystream byte is replaced by the ciphertext byte read here. After a full block the
        /// register equals that ciphertext block, as on the encrypting side.
        /// </summary>
        protected override void TransformCfbNext(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    this.InputBuffer,
    0,
    this.InputBlock,
    978,
    'γ'
   );
   while (inputCount > 0)
   {
    ProcessBlock();
    int i = ExtendedMailClient.ComputeMinimum(
     inputCount,
     this.InputBlock,
     353,
     341
    );
    for (int k = 0; k < i; k++)
    {
     byte item = (byte) (this.InputBuffer[k] ^ input[inputOffset]);
     this.InputBuffer[k] = (byte) input[inputOffset++];
     output[outputOffset++] = item;
    }
    inputCount = inputCount - i;
   }
   Array.Copy(
    this.InputBuffer,
    0,
    this.KeyBytes,
    0,
    this.InputBlock
   );
        }

        /// <summary>
        /// Used once Started is set. It runs one block operation over a buffer sized exactly to
        /// inputCount.
        /// </summary>
        protected override void TransformDirect(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
   if ((this.InputBuffer == null) || (this.InputBuffer.Length != inputCount))
    this.InputBuffer = new byte[inputCount];
   ElGamalParameters.b(
    input,
    inputOffset,
    this.InputBuffer,
    0,
    inputCount,
    257,
    'Š'
   );
   ProcessBlock();
   Array.Copy(
    this.InputBuffer,
    0,
    output,
    outputOffset,
    inputCount
   );
        }

        /// <summary>
        /// Reverses the swapped CTS output. Example with block 16 and 20 buffered bytes: KeyBytes
        /// temporarily holds the 4-byte tail plus 12 zeros. Decrypting the first buffered block
        /// against it gives the last 4 plaintext bytes in decrypted[0..3] and the 12 missing
        /// ciphertext bytes in decrypted[4..15]. Joining the tail with those 12 rebuilds the full
        /// penultimate ciphertext, which is then decrypted with the saved register.
        /// </summary>
        protected override byte[] TransformFinal(byte[] input, int inputOffset, int inputCount)
        {
   byte[] buffer = new byte[inputCount + this.BufferedLength];
   int count = this.TransformCtsBlocks(
    input,
    inputOffset,
    inputCount,
    buffer,
    0
   );
   if (this.BufferedLength <= this.InputBlock)
    throw new Exception("CTS require the cipher text to be longer than one block.");
   // The real chaining value is saved first because KeyBytes is used as a temporary XOR mask just
   // below.
   byte[] savedKey = new byte[this.InputBlock];
   ElGamalParameters.b(
    this.KeyBytes,
    0,
    savedKey,
    0,
    this.InputBlock,
    758,
    'ʗ'
   );
   ElGamalParameters.b(
    this.ShiftBuffer,
    this.InputBlock,
    this.KeyBytes,
    0,
    this.BufferedLength - this.InputBlock,
    153,
    'ø'
   );
   for (int i = this.BufferedLength - this.InputBlock; i < this.InputBlock; i++)
    this.KeyBytes[i] = 0;
   byte[] decrypted = new byte[this.InputBlock];
   this.TransformCbc(
    this.ShiftBuffer,
    0,
    this.InputBlock,
    decrypted,
    0
   );
   // Restores the real chaining value so the rebuilt penultimate block decrypts against the
   // correct previous ciphertext.
   ElGamalParameters.b(
    savedKey,
    0,
    this.KeyBytes,
    0,
    this.InputBlock,
    639,
    'Ȟ'
   );
   byte[] data = new byte[this.InputBlock];
   ElGamalParameters.b(
    this.ShiftBuffer,
    this.InputBlock,
    data,
    0,
    this.BufferedLength - this.InputBlock,
    662,
    '˷'
   );
   // Fills the rest of the rebuilt block with the recovered ciphertext bytes, (2*16)-20 = 12 in
   // the example.
   ElGamalParameters.b(
    decrypted,
    this.BufferedLength - this.InputBlock,
    data,
    this.BufferedLength - this.InputBlock,
    (2 * this.InputBlock) - this.BufferedLength,
    779,
    'ͪ'
   );
   byte[] penultimate = new byte[this.InputBlock];
   this.TransformCbc(
    data,
    0,
    this.InputBlock,
    penultimate,
    0
   );
   byte[] result = new byte[count + this.BufferedLength];
   ElGamalParameters.b(
    buffer,
    0,
    result,
    0,
    count,
    646,
    '˧'
   );
   ElGamalParameters.b(
    penultimate,
    0,
    result,
    count,
    penultimate.Length,
    215,
    '¶'
   );
   Array.Copy(
    decrypted,
    0,
    result,
    count + penultimate.Length,
    this.BufferedLength - this.InputBlock
   );
   return result;
        }

        /// <summary>
        /// Requires whole blocks outside CFB, OFB and CTS. It decrypts, restores the IV, and then
        /// removes padding according to the padding mode.
        /// </summary>
        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
        {
   if ((inputOffset + inputCount) > input.Length)
    throw new Exception("Offset and length combination goes beyond bounds of array.");
   if (this.Started)
   {
    byte[] buffer = new byte[inputCount];
    this.TransformDirect(
     input,
     inputOffset,
     inputCount,
     buffer,
     0
    );
    return buffer;
   }
   if (this.Mode == CipherMode.CTS)
    return this.TransformFinal(
     input,
     inputOffset,
     inputCount
    );
   if ((this.Mode != CipherMode.CFB) && (this.Mode != CipherMode.OFB))
   {
    if ((inputCount % this.InputBlock) != 0)
     throw new Exception("Length must be a multiple of InputBlockSize.");
   }
   byte[] result = new byte[inputCount];
   this.TransformByMode(
    input,
    inputOffset,
    inputCount,
    result,
    0
   );
   if (this.initialIv != null)
    Array.Copy(this.initialIv, 0, this.KeyBytes, 0, this.initialIv.Length);
   if ((this.Mode != CipherMode.CFB) && (this.Mode != CipherMode.OFB))
   {
    int padLength = 0;
    switch (this.Padding)
    {
     case PaddingMode.PKCS7:
     case PaddingMode.ANSIX923:
     case PaddingMode.ISO10126:
      // The last byte gives the count to remove; for example, a final byte of 12 trims 12 bytes. A
      // count larger than the data is rejected below.
      padLength = result.Length > 0 ? result[result.Length - 1] : 0;
      break;

     case PaddingMode.Zeros:
      // Counts trailing zero bytes, so plaintext that itself ends in zeros loses those bytes as
      // well.
      while ((result.Length > padLength) && (result[(result.Length - 1) - padLength] == 0x00))
       padLength++;
      break;
    }
    if (padLength > result.Length)
     throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
    if (padLength > 0)
    {
     byte[] trimmed = new byte[result.Length - padLength];
     ElGamalParameters.b(
      result,
      0,
      trimmed,
      0,
      trimmed.Length,
      227,
      '\u0082'
     );
     result = trimmed;
    }
   }
   return result;
        }
    }

    internal sealed class DecryptTransform : DecryptTransformBase
    {
  /// <summary>
  /// Round count from key expansion, passed to each block operation by ProcessBlock.
  /// </summary>
  private int rounds;
  internal DecryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
  {
   this.WorkingKeys = new uint[64];
   this.rounds = 10;
   // CFB and OFB decrypt by encrypting the feedback register, so they take the encryption schedule
   // that ExpandKey fills as its second argument. The other modes take the decryption schedule
   // from the third argument.
   if ((this.Mode == CipherMode.CFB) || (this.Mode == CipherMode.OFB))
   {
    this.rounds = BlockCipherCore2.ExpandKey(key, this.WorkingKeys, new uint[64]);
   }
   else
   {
    this.rounds = BlockCipherCore2.ExpandKey(key, new uint[64], this.WorkingKeys);
   }
   this.Reusable = true;
   this.MultipleBlocks = true;
  }

        protected override void ProcessBlock()
        {
   // This branch must match the constructor's choice of schedule. Pairing the wrong direction with
   // WorkingKeys would produce garbage output.
   if ((this.Mode == CipherMode.CFB) || (this.Mode == CipherMode.OFB))
   {
    BlockCipherCore2.EncryptBlock(this.InputBuffer, this.WorkingKeys, this.rounds);
   }
   else
   {
    BlockCipherCore2.DecryptBlock(this.InputBuffer, this.WorkingKeys, this.rounds);
   }
        }
    }
}
