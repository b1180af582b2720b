namespace AS2Connector34y
{
    using System.Security.Cryptography;

    internal sealed class Pbkdf2Generator
    {
        private static byte[] EmptyBytes = new byte[0];
        private string algorithmName;
        private DigestAlgorithmIdentifier.HeaderInfo info;
        private int keyLengthBits;
        private byte[] password;
        private byte[] salt;

        public Pbkdf2Generator()
        {
            this.algorithmName = "HMACSHA1";
            this.password = new byte[0];
            this.salt = new byte[0];
        }

        public string GetAlgorithmName()
        {
            return this.algorithmName;
        }

        public void SetAlgorithmName(string value)
        {
            this.algorithmName = value;
        }

        public byte[] GetPassword()
        {
            return this.password;
        }

        public void SetPassword(byte[] value)
        {
            this.password = value;
        }

        public byte[] GetSalt()
        {
            return this.salt;
        }

        public void SetSalt(byte[] value)
        {
            this.salt = value;
        }

        public int GetIterationCount()
        {
            return this.info.Length;
        }

        public void SetIterationCount(int value)
        {
            this.info.Length = value;
        }

        public int GetKeyLengthBits()
        {
            return this.keyLengthBits;
        }

        public void SetKeyLengthBits(int value)
        {
            this.keyLengthBits = value;
        }

        public byte[] DeriveKey()
        {
            return this.Pbkdf2(BitMath.A(this.GetAlgorithmName()), this.GetPassword(), this.GetSalt(), this.GetIterationCount(), this.GetKeyLengthBits());
        }

        public byte[] Pbkdf2(KeyedHashAlgorithm hmac, byte[] password, byte[] salt, int iterations, int keyLength)
        {
            keyLength /= 8;
            int hashLength = BitMath.S(hmac) / 8;
            this.info.Bytes = new byte[keyLength];
            if (keyLength > (Asn1Node.C(2.0, 32.0, '\u020F', 0x269) - 1.0)*hashLength)
            {
                throw new ConnectorException2(200, "derived key too long");
            }
            if (password == null)
            {
                password = EmptyBytes;
            }
            if (salt == null)
            {
                salt = EmptyBytes;
            }
            int blockCount = this.GetBlockCount(keyLength, hashLength);
            byte[] data = new byte[blockCount * hashLength];
            int offset = 0;
            for (int j = 0; j < blockCount; j++)
            {
                ComputeBlock(hmac, password, salt, iterations, j, data, offset);
                offset += hashLength;
            }
            NetworkHelper.CopyBytes(data, 0, this.info.Bytes, 0, keyLength);
            return this.info.Bytes;
        }

        private static void ComputeBlock(KeyedHashAlgorithm hmac, byte[] password, byte[] salt, int iterations, int blockIndex, byte[] output, int outputOffset)
        {
            blockIndex++;
            byte[] block = new byte[salt.Length + 4];
            NetworkHelper.CopyBytes(salt, 0, block, 0, salt.Length);
            block[salt.Length] = (byte)(blockIndex & 0xff000000);
            block[salt.Length + 1] = (byte)(blockIndex & 0xff0000);
            block[salt.Length + 2] = (byte)(blockIndex & 0xff00);
            block[salt.Length + 3] = (byte)(blockIndex & 0xff);
            byte[] result = new byte[BitMath.S((HashAlgorithm) hmac) / 8];
            for (int j = 0; j < iterations; j++)
            {
                CryptoContext.ResetHash<HashAlgorithm>((HashAlgorithm) hmac, 0x3e6, 0x3d9);
                BitMath.S(hmac, password);
                HashFeeder.v<HashAlgorithm>((HashAlgorithm) hmac, block, 0, block.Length, 0x390, 0x3f0);
                block = BitMath.R((HashAlgorithm) hmac);
                XorInto(result, block);
            }
            NetworkHelper.CopyBytes(result, 0, output, outputOffset, result.Length);
        }

        private int GetBlockCount(int length, int blockLength)
        {
            int count = length / blockLength + ((length % blockLength) > 0 ? 1 : 0);
            return count;
        }

        private static void XorInto(byte[] target, byte[] source)
        {
            for (int i = 0; i < target.Length; i++)
            {
                target[i] ^= source[i];
            }
        }
    }
}
