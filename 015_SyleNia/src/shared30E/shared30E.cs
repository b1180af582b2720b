using System;
using System.Security.Cryptography;

namespace shared30E
{
    abstract class CipherTransformBase : CipherTransformBase2
    {
        // The starting IV, put back in zk after a final block so the next message starts the chain again.
        private byte[] startIv;

        protected CipherTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding)
            : base(iv, inputSize, outputSize, mode, padding)
        {
            startIv = (zk != null) ? (byte[])zk.Clone() : null;
        }
        protected override void EncryptCbc(byte[] input, int inputOffset, int len, byte[] res, int pos)
        {
            while (len > 0)
            {
                ArrayCopier.U(input, inputOffset, zi, 0, s);
                inputOffset += s;

                ProcessBlock();

                ArrayCopier.U(zi, 0, res, pos, s);
                pos += s;
                len -= s;
            }
        }
        protected override void DecryptCbc(byte[] input, int inputOffset, int len, byte[] res, int pos)
        {
            while (len > 0)
            {
                ArrayCopier.U(input, inputOffset, zi, 0, s);

                ProcessBlock();
                for (int j = 0; j < s; j++)
                {
                    zi[j] ^= zk[j];
                    zk[j] = input[inputOffset++];
                }
                ArrayCopier.U(zi, 0, res, pos, s);
                pos += s;
                len -= s;
            }
        }
        protected override void EncryptCfb(byte[] input, int inputOffset, int len, byte[] res, int pos)
        {
            ArrayCopier.U(zk, 0, zi, 0, s);

            while (len > 0)
            {
                ProcessBlock();
                int j = ArithmeticHelper.g(len, s, 501, 403);
                for (int k = 0; k < j; k++)
                {
                    res[pos++] = (byte)((zi[k]) ^ (input[inputOffset++]));
                    len--;
                }
            }
            ArrayCopier.U(zi, 0, zk, 0, s);
        }
        protected override void DecryptCfb(byte[] input, int inputOffset, int len, byte[] res, int offset)
        {
            ArrayCopier.U(zk, 0, zi, 0, s);

            while (len > 0)
            {
                ProcessBlock();
                int j = ArithmeticHelper.g(len, s, 409, 511);
                for (int i = 0; i < j; i++)
                {
                    byte tmp = (byte)(zi[i] ^ input[inputOffset]);
                    zi[i] = input[inputOffset++];
                    res[offset++] = tmp;
                    len--;
                }
            }
            ArrayCopier.U(zi, 0, zk, 0, s);
        }

        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int len)
        {
            if (inputOffset + len > input.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            if (!(((zm == CipherMode.CFB || zm == CipherMode.OFB))))
            {
                if (len % s != 0)
                    throw new Exception("Length must be a multiple of InputBlockSize.");
            }

            byte[] result = new byte[len];

            TransformCore(input, inputOffset, len, result, 0);
            if (startIv != null)
            {
                Array.Copy(startIv, 0, zk, 0, startIv.Length);
            }

            if(!(((zm == CipherMode.CFB || zm == CipherMode.OFB))))
            {
                int padLength = 0;
                switch (n)
                {
                    case PaddingMode.PKCS7:
                        padLength = result.Length > 0 ? result[result.Length - 1] : 0;
                        if (padLength == 0 || padLength > s || padLength > result.Length)
                            throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
                        int mismatch = 0;
                        for (int i = result.Length - padLength; i < result.Length; i++)
                            mismatch |= result[i] ^ padLength;
                        if (mismatch != 0)
                            throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
                        break;
                    case PaddingMode.Zeros:
                        while (padLength < result.Length && result[result.Length - (1 + padLength)] == 0)
                            padLength++;
                        break;
                }

                if (padLength > result.Length)
                    throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
                if (padLength > 0)
                {
                    byte[] trimmed = new byte[result.Length - padLength];
                    ArrayCopier.U(result, 0, trimmed, 0, trimmed.Length);
                    result = trimmed;
                }
            }

            return result as byte[];
        }
    }

    sealed partial class AesTransform : CipherTransformBase
    {
        internal AesTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {
            roundKeys = new uint[64];
            this.rounds = 10;

            if (((zm == CipherMode.CFB || zm == CipherMode.OFB)))
            {
                this.rounds = AesKeyOps.G(key, roundKeys, new uint[64]);
            }
            else
            {
                this.rounds = AesKeyOps.G(key, new uint[64], roundKeys);
            }
            zg = true;
            l = true;
        }

        protected override void ProcessBlock()
        {
            if (((zm == CipherMode.CFB || zm == CipherMode.OFB)))
            {
                AesKeyOps.M(zi, roundKeys, this.rounds);
            }
            else
            {
                AesKeyOps.B(zi, roundKeys, this.rounds);
            }
        }
    }


    sealed partial class DesTransform : BlockCipherTransform
    {
        internal DesTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            subKeys = new uint[32];
            DesKeyOps.C(key, 0, subKeys);
            zg = true;
            l = true;
        }

        protected override void ProcessKeyBlock()
        {
            DesKeyOps.p(zi, subKeys);
        }
    }

    sealed partial class DesBlockTransform : CipherTransformBase
    {
        internal DesBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            subKeysAlt = new uint[32];
            DesKeyOps.C(key, 0, subKeysAlt);
            zg = true;
            l = true;
        }

        protected override void ProcessBlock()
        {
            if (((zm == CipherMode.CFB || zm == CipherMode.OFB)))
            {
                DesKeyOps.p(zi, subKeysAlt);
            }
            else
            {
                DesKeyOps.J(zi, subKeysAlt);
            }
        }
    }

    sealed partial class KeyedCipherTransform : BlockCipherTransform
    {
        internal KeyedCipherTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            keyData = new KeyHolders.KeyHolder();
            object schedule = KeyScheduleOps.w(key);

            keyData.m = schedule as int[];
            zg = true;
            l = true;
        }

        protected override void ProcessKeyBlock()
        {
            KeyScheduleOps.A(zi, keyData.m);
        }
    }

    sealed partial class CastTransform : CipherTransformBase
    {
        internal CastTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            if (((zm == CipherMode.CFB || zm == CipherMode.OFB)))
            {
                keyWords = KeyScheduleOps.w(key);
            }
            else
            {
                keyWords = KeyScheduleOps.w(key);
            }
            zg = true;
            l = true;
        }

        protected override void ProcessBlock()
        {
            if (((zm == CipherMode.CFB || zm == CipherMode.OFB)))
            {
                KeyScheduleOps.A(zi, keyWords);
            }
            else
            {
                KeyScheduleOps.F(zi, keyWords);
            }
        }
    }

    sealed partial class TripleDesTransform : BlockCipherTransform
    {
        internal TripleDesTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            keyOne = new uint[32];
            this.keyTwo = new uint[32];
            keyThree = new uint[32];
            DesKeyOps.C(key, 0, keyOne);
            DesKeyOps.C(key, 8, this.keyTwo);
            if (key.Length == 24)
            {
                keyThree = new uint[32];
                DesKeyOps.C(key, 16, keyThree);
            }
            else
            {
                keyThree = keyOne;
            }
            zg = true;
            l = true;
        }

        protected override void ProcessKeyBlock()
        {
            TripleDesOps.V(zi, keyOne, this.keyTwo, keyThree);
        }
    }

    sealed partial class TripleDesCfbTransform : CipherTransformBase
    {
        internal TripleDesCfbTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            keyA = new uint[32];
            base.G = new uint[32];
            keyC = new uint[32];
            DesKeyOps.C(key, 0, keyA);
            DesKeyOps.C(key, 8, base.G);
            if (key.Length == 24)
            {
                keyC = new uint[32];
                DesKeyOps.C(key, 16, keyC);
            }
            else
            {
                keyC = keyA;
            }
            zg = true;
            l = true;
        }

        protected override void ProcessBlock()
        {
            if (((zm == CipherMode.CFB || zm == CipherMode.OFB)))
            {
                TripleDesOps.V(zi, keyA, base.G, keyC);
            }
            else
            {
                TripleDesOps.h(zi, keyA, base.G, keyC);
            }
        }
    }

}
