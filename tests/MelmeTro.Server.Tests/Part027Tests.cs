using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;
using ZipOpsc;

namespace MelmeTro.Server.Tests
{
    public class Part027Tests
    {
        // The AES counter mode of encrypted ZIP entries: the key stream is AES-ECB of a
        // little-endian counter that starts at 1, and the same call decrypts.
        [Fact]
        public void AesCtrTransformUsesALittleEndianCounterFromOne()
        {
            byte[] key = new byte[16];
            for (int i = 0; i < key.Length; i++) key[i] = (byte)(i * 7 + 1);
            byte[] counters = new byte[32];
            counters[0] = 1;
            counters[16] = 2;
            byte[] expected = new byte[32];
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.CreateEncryptor(key, new byte[16]).TransformBlock(counters, 0, 32, expected, 0);
            }

            byte[] data = new byte[32];
            new AesCtrTransform(key).Transform(data);
            Assert.Equal(expected, data);

            new AesCtrTransform(key).Transform(data);
            Assert.Equal(new byte[32], data);

            Assert.Throws<IOException>(() => new AesCtrTransform(key).TransformRange(new byte[20], 0, 20));
        }
    }
}
