namespace AS2Connector34y
{
    using System;
    using System.Security.Cryptography;

    internal sealed class Pkcs12KeyDerivation
    {
        private string hashName;
        private string password;
        private DsaParametersKey.KeyMaterial material;

        public Pkcs12KeyDerivation()
        {
            this.hashName = "MD5";
            this.password = "";
            this.material.F = new byte[0];
        }

        public void SetHashName(string value)
        {
            this.hashName = value;
        }

        public void SetPassword(string value)
        {
            this.password = value;
        }

        public void SetSalt(byte[] value)
        {
            this.material.F = value;
        }

        public byte[] DeriveKeyBytes(int iterations, int length)
        {
            byte[] diversifier = new byte[0x40];
            for (int i = 0; i < 0x40; i++)
            {
                diversifier[i] = 1;
            }
            return this.Derive(iterations, diversifier, length);
        }

        public byte[] DeriveIvBytes(int iterations, int length)
        {
            byte[] diversifier = new byte[0x40];
            for (int i = 0; i < 0x40; i++)
            {
                diversifier[i] = 2;
            }
            return this.Derive(iterations, diversifier, length);
        }

        public byte[] DeriveMacBytes(int iterations, int length)
        {
            byte[] diversifier = new byte[0x40];
            for (int i = 0; i < 0x40; i++)
            {
                diversifier[i] = 3;
            }
            return this.Derive(iterations, diversifier, length);
        }

        private byte[] Derive(int iterations, byte[] diversifier, int length)
        {
            HashAlgorithm algorithm = nsoftware.Sys.Internal.Public.SSLSockFilter.CreateHashAlgorithm<string>(this.hashName, '\u014B', 0x117);
            int hashLength = NamespaceXml.GetHashSize<HashAlgorithm>(algorithm, '\u0377', '\u031E') / 8;
            byte[] saltBlock = null;
            if ((this.material.F == null) || (this.material.F.Length == 0))
            {
                saltBlock = ComponentBase.EmptyBytes;
            }
            else
            {
                saltBlock = new byte[0x40 * ((int) EdiElementNode.CeilingValue(((double) this.material.F.Length) / 64.0, 0x24c, 0x24a))];
                for (int i = 0; i < saltBlock.Length; i++)
                {
                    saltBlock[i] = this.material.F[i % this.material.F.Length];
                }
            }
            byte[] passwordBlock = null;
            byte[] passwordBytes = this.GetPasswordBytes();
            if ((passwordBytes == null) || (passwordBytes.Length == 0))
            {
                passwordBlock = ComponentBase.EmptyBytes;
            }
            else
            {
                passwordBlock = new byte[0x40 * ((int) EdiElementNode.CeilingValue(((double) passwordBytes.Length) / 64.0, 0x18e, 0x188))];
                for (int j = 0; j < passwordBlock.Length; j++)
                {
                    passwordBlock[j] = passwordBytes[j % passwordBytes.Length];
                }
            }
            ByteBuffer concatenation = new ByteBuffer();
            concatenation.Append(saltBlock);
            concatenation.Append(passwordBlock);
            byte[] input = concatenation.ToArray();
            int blockCount = (int) EdiElementNode.CeilingValue((double) length / ((double) hashLength), 0x268, 0x26e);
            byte[] result = ComponentBase.EmptyBytes;
            for (int k = 0; k < blockCount; k++)
            {
                CryptoContext.ResetHash<HashAlgorithm>(algorithm, 0x248, 0x277);
                SetTaskCommand.ComputeHashBlock<HashAlgorithm>(algorithm, diversifier, 0, diversifier.Length, diversifier, 0, 0x3dc, 0x3a9);
                HashFeeder.v<HashAlgorithm>(algorithm, input, 0, input.Length, 0x14c, 0x12c);
                byte[] hash = BitMath.R(algorithm);
                for (int round = 1; round < iterations; round++)
                {
                    CryptoContext.ResetHash<HashAlgorithm>(algorithm, 0x138, 0x107);
                    hash = CipherBase.T<HashAlgorithm>(algorithm, hash, 0x25f, 0x21a);
                }
                int carry = 0;
                byte[] hashBlock = new byte[0x40];
                for (int n = 0; n < hashBlock.Length; n++)
                {
                    hashBlock[n] = hash[n % hash.Length];
                }
                for (int chunk = 0; chunk < (input.Length / 0x40); chunk++)
                {
                    carry = 1;
                    for (int pos = 0x3f; pos >= 0; pos--)
                    {
                        carry += (input[(chunk * 0x40) + pos] & 0xff) + (hashBlock[pos] & 0xff);
                        input[(chunk * 0x40) + pos] = (byte) carry;
                        carry = carry >> 8;
                    }
                }
                byte[] previous = CertificateCodec.CopyBytes(result);
                result = new byte[previous.Length + hash.Length];
                GetTaskCommand.I<Array, Array>(previous, 0, result, 0, previous.Length, '\u01D1', '\u01E8');
                Array.Copy(hash, 0, result, previous.Length, hash.Length);
            }
            ByteBuffer output = new ByteBuffer();
            output.Append(result);
            return output.Slice(0, length);
        }

        private byte[] GetPasswordBytes()
        {
            byte[] buffer;
            if (HashDeriveBytes.GetStringLength<string>(this.password, '\u036F', '\u037C') == 0)
            {
                buffer = ComponentBase.EmptyBytes;
            }
            else
            {
                buffer = new byte[(HashDeriveBytes.GetStringLength<string>(this.password, '\u0154', '\u0147') + 1) * 2];
                HeaderParameter2.GetEncoding(356, 302).GetBytes(this.password, 0, HashDeriveBytes.GetStringLength<string>(this.password, 'c', 'p'), buffer, 0);
            }
            return buffer;
        }
    }
}
