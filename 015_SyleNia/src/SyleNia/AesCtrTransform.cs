/*
 * Produces an AES counter-mode keystream and XORs it into data in place, so the same calls both
 * encrypt and decrypt. Each 16-byte keystream block is Encryptor's output for the current Counter,
 * and the counter then advances. One instance must therefore process a stream's blocks once each,
 * in order.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SyleNia
{
  internal sealed class AesCtrTransform
  {
    internal SymmetricAlgorithm Aes = (SymmetricAlgorithm) null;
    internal ICryptoTransform Encryptor = (ICryptoTransform) null;
    internal byte[] Counter = new byte[16];
    internal int BlockSize = 16;

    public AesCtrTransform(byte[] key)
    {
      this.Aes = BitMath.II("aes");
      BitMath.H(this.Aes, CipherMode.ECB);
      this.Encryptor = IntParser.D<SymmetricAlgorithm>(this.Aes, key, new byte[this.BlockSize], 980, (char) 1008);
      for (int index = 1; index < this.Counter.Length; ++index)
        this.Counter[index] = (byte) 0;
      this.Counter[0] = (byte) 1;
    }

    public int GetBlockSize()
    {
      int size = this.BlockSize;
      return size;
    }

    private void IncrementCounter()
    {
      for (int index = 0; index < this.Counter.Length; ++index)
      {
        // The increment is little-endian: byte 0 rises first, and a carry moves to the next byte
        // only when a byte wraps to 0. For example, FF 00 ... becomes 00 01 ....
        this.Counter[index] = (byte) ((int) this.Counter[index] + 1 & (int) byte.MaxValue);
        if ((int) this.Counter[index] != 0)
          break;
      }
    }

    public byte[] NextKeystreamBlock()
    {
      byte[] block = new byte[this.Counter.Length];
      this.Encryptor.TransformBlock(this.Counter, 0, 16, block, 0);
      this.IncrementCounter();
      return block;
    }

    public void ApplyKeystream(byte[] data)
    {
      // Only a whole 16-byte block is accepted. Any failure while producing or applying the
      // keystream surfaces as an IOException.
      if (data.Length != this.Counter.Length)
        throw new IOException("Wrong data size for AES encryption.");
      try
      {
        byte[] keystream = this.NextKeystreamBlock();
        for (int index = 0; index < data.Length; ++index)
          data[index] ^= keystream[index];
      }
      catch (Exception)
      {
        throw new IOException("Unable to get keystream block.");
      }
    }

    public void TransformBuffer(byte[] data)
    {
      this.TransformBlocks(data, 0, data.Length);
    }

    public void TransformBlocks(byte[] data, int offset, int count)
    {
      // The size check comes before any keystream is drawn, so a rejected call leaves the counter
      // unchanged. Each 16-byte step consumes one counter value.
      if (count % this.BlockSize != 0)
        throw new IOException("EncryptData: Block size mismatch.");
      try
      {
        while (count > 0)
        {
          byte[] keystream = this.NextKeystreamBlock();
          for (int index = 0; index < keystream.Length; ++index)
            data[offset + index] ^= keystream[index];
          offset += this.BlockSize;
          count -= this.BlockSize;
        }
      }
      catch (Exception)
      {
        throw new IOException("EncryptData: Unable to encrypt data.");
      }
    }

    static AesCtrTransform()
    {
      AsnResolverElement.RegisterResolver();
    }

    internal sealed class KeystreamBuffer
    {
      internal byte[] Bytes;

      internal KeystreamBuffer()
      {
      }
    }
  }
}
