/*
 * Decrypts and authenticates an AES-encrypted entry read from BaseStream, laid out as salt, a
 * 2-byte password verifier, ciphertext and a 10-byte authentication code. The constructor reads
 * the header and gets keys from AesKeyMaterial. Read and ReadByte pull data through FillBuffer,
 * which reads ciphertext in block-aligned chunks, passes it to the Hmac, decrypts it in place with
 * AesCtrTransform, and on the last chunk reads and checks the code. Position and DataEnd count
 * from the start of the entry, so DataEnd includes the header and the code.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace SyleNia
{
  internal sealed class AesDecryptStream2 : ByteStream
  {
    internal const int AuthCodeLength = 10;
    internal ByteStream BaseStream;
    internal byte[] Salt = (byte[]) null;
    internal byte[] PasswordVerifierRead = new byte[2];
    internal byte[] EncryptionKey = (byte[]) null;
    internal byte[] AuthKey = (byte[]) null;
    internal AesCtrTransform Cipher = (AesCtrTransform) null;
    internal AesKeySettings KeySettings = (AesKeySettings) null;
    internal byte[] Buffer = new byte[16000];
    internal int ReadPosition = 0;
    internal int BufferLength = 0;
    internal bool IsFinalBlock = false;
    internal long DataEnd = 0;
    internal long Position = 0;
    internal byte[] AuthCode = (byte[]) null;
    internal HmacSha1 Hmac = (HmacSha1) null;

    public AesDecryptStream2(
      ByteStream baseStream,
      byte[] password,
      int strength,
      long dataEnd,
      AesKeyMaterial keyMaterial)
    {
      try
      {
        this.BaseStream = baseStream;
        this.AuthCode = new byte[AuthCodeLength];
        this.KeySettings = new AesKeySettings(strength);
        this.Salt = new byte[this.KeySettings.GetSaltLength()];
        ReadFully(baseStream, this.Salt, this.KeySettings.GetSaltLength());
        ReadFully(baseStream, this.PasswordVerifierRead, 2);
        keyMaterial.Derive(password, this.Salt, this.KeySettings);
        this.EncryptionKey = keyMaterial.GetEncryptionKey();
        this.AuthKey = keyMaterial.GetAuthenticationKey();
        byte[] verifier = keyMaterial.GetPasswordVerifier();
        // When ByteArrayHelper.l returns false for the derived and stored verifiers, construction
        // stops with error 105 before the cipher or the Hmac is built.
        if (!ByteArrayHelper.l(verifier, this.PasswordVerifierRead))
          throw new SslChainException(105, "The password is missing or incorrect.");
        this.Cipher = new AesCtrTransform(this.EncryptionKey);
        this.Hmac = new HmacSha1(this.AuthKey);
        TextHelpers.InitializeHash<HashAlgorithm>(this.Hmac, 798, 887);
      }
      catch (CryptographicException)
      {
        throw new SslChainException(199, "Error creating keys.");
      }
      this.DataEnd = dataEnd;
      // The salt and verifier have already been consumed, so Position starts past them. For
      // strength 3 that is 16 + 2 = 18.
      this.Position = (long) (this.Salt.Length + 2);
    }

    private int RoundUp(int value, int blockSize)
    {
      // Rounds up to a multiple of blockSize; for example, 100 with 16 becomes 112.
      int rounded = (value + (blockSize - 1)) / blockSize * blockSize;
      return rounded;
    }

    private static void ReadFully(ByteStream input, byte[] data, int length)
    {
      // Keeps reading until length bytes have arrived, since one Read may return fewer. A result
      // of zero or below means the header is truncated.
      for (int offset = 0, read; offset < length; offset += read)
      {
        if ((read = input.Read(data, offset, length - offset)) <= 0)
          throw new System.IO.IOException("Unexpected EOF; AES header not found.");
      }
    }

    private int FillBuffer(int count)
    {
      // Once the whole buffer has been consumed, it is refilled from the start.
      if (this.ReadPosition == this.Buffer.Length)
      {
        this.ReadPosition = 0;
        this.BufferLength = 0;
      }
      int start = this.BufferLength;
      int available = this.BufferLength - this.ReadPosition;
      if (available >= count)
        return count;
      if (this.IsFinalBlock)
      {
        if (available <= 0)
          return -1;
        return available;
      }
      int toRead = 0;
      bool isLast = false;
      if (this.BufferLength < this.Buffer.Length)
      {
        // A non-final read is 1024 bytes, or the shortfall rounded up to whole blocks, capped by
        // the free buffer space. Keeping chunks block-aligned keeps the keystream in step, because
        // TransformBlocks consumes one counter value per 16 bytes.
        toRead = 1024;
        if (count > toRead + available)
          toRead = this.RoundUp(count - available, this.Cipher.GetBlockSize());
        if (toRead > this.Buffer.Length - this.BufferLength)
          toRead = this.Buffer.Length - this.BufferLength;
        // The read stops 10 bytes short of DataEnd so the authentication code is not taken as
        // ciphertext. For example, with Position 18, nothing buffered and DataEnd 128, 0 + 10 + 18
        // + 1024 >= 128, so toRead becomes 100 and this chunk is the last.
        if ((long) available + 10L + this.Position + (long) toRead >= this.DataEnd)
        {
          toRead = (int) (this.DataEnd - (long) available - 10L - this.Position);
          isLast = true;
        }
      }
      while (toRead > 0)
      {
        int read = this.BaseStream.Read(this.Buffer, this.BufferLength, toRead);
        if (read == -1)
          throw new IOException("Unexpected EOF; AES footer not found.");
        toRead -= read;
        this.BufferLength += read;
      }
      int length = this.BufferLength - start;
      if (isLast)
      {
        this.IsFinalBlock = true;
        // The last chunk is rounded up to whole blocks because TransformBlocks rejects partial
        // blocks, so 100 becomes 112. The extra bytes lie past BufferLength and are never
        // returned.
        length = this.RoundUp(length, this.Cipher.GetBlockSize());
        for (int index = 0; index < AuthCodeLength; ++index)
        {
          int value = this.BaseStream.ReadByte();
          if (value == -1)
            throw new IOException("Unexpected end of AES data: could not read footer.");
          this.AuthCode[index] = (byte) value;
        }
      }
      try
      {
        // These Hmac calls run before TransformBlocks, so they see the bytes as read from
        // BaseStream, not the decrypted ones.
        HashComputer.y<HashAlgorithm>(this.Hmac, this.Buffer, start, this.BufferLength - start, this.Buffer, start, 944, 1006);
        if (isLast)
        {
          CertificateStore3.TransformWithHash<HashAlgorithm>(this.Hmac, SessionBase.EmptyBytes, 0, 0, 476, 443);
          byte[] computed = (byte[]) (object) BitMath.O((HashAlgorithm) this.Hmac);
          for (int index = 0; index < this.AuthCode.Length; ++index)
          {
            // Only the first 10 computed bytes are checked against the stored code. Any exception
            // in this block is rethrown as an IOException with its message.
            if ((int) this.AuthCode[index] != (int) computed[index])
              throw new IOException("Authentication code mismatch in AES block.");
          }
        }
      }
      catch (Exception ex)
      {
        throw new IOException(SslChainException.GetMessage(ex));
      }
      this.Cipher.TransformBlocks(this.Buffer, start, length);
      int remaining = this.BufferLength - this.ReadPosition;
      return remaining < count ? remaining : count;
    }

    public override int ReadByte()
    {
      // Returns -1 once no bytes remain or once Position reaches the start of the 10-byte code.
      if (this.FillBuffer(1) == -1 || this.Position + 10L == this.DataEnd)
        return -1;
      ++this.Position;
      int value = (int) this.Buffer[this.ReadPosition];
      ++this.ReadPosition;
      return value;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      if (count == 0)
        return 0;
      int available = this.FillBuffer(count);
      // End of data is signalled with -1, not 0. A positive result may be smaller than count.
      if (available == -1)
        return -1;
      ArrayUtil.p(this.Buffer, this.ReadPosition, buffer, offset, available);
      this.ReadPosition += available;
      this.Position += (long) available;
      return available;
    }

    static AesDecryptStream2()
    {
      AsnResolverElement.RegisterResolver();
    }

    internal static object GetConfigSection<T0>(T0 sectionName, char check1, char check2) where T0 : class
    {
      return ConfigurationSettings.GetConfig((string) (object) sectionName);
    }

    internal static IPAddress GetAddress<T0>(T0 endPoint, char check1, short check2) where T0 : IPEndPoint
    {
      return endPoint.Address;
    }

    internal static int GetExtensionCount(IntPtr certificate, short check1, short check2)
    {
      return CertLib.GetExtensionCount(certificate);
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct HashState
    {
      internal uint[] Words;
      internal int Count;
    }
  }
}
