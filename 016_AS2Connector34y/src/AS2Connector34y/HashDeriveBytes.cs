namespace AS2Connector34y
{
    using System;
    using System.Security.Cryptography;

    internal sealed class HashDeriveBytes : CipherTransform
    {
        public HashDeriveBytes()
        {
            this.Label = "SHA1";
        }

        public void SetHashName(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            this.Label = value;
        }

        public override byte[] Transform(byte[] seed, int length)
        {
            if (seed == null)
            {
                throw new ArgumentNullException("rgbSeed");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("Argument cannot be neagtive (cbReturn).");
            }
            byte[] buffer = new byte[length];
            HashAlgorithm algorithm = (HashAlgorithm) BitMath.d(this.Label);
            byte[] counterBytes = new byte[4];
            int hashLength = BitMath.S(algorithm) / 8;
            int counter = 0;
            int offset = 0;
            while (offset < length)
            {
                counterBytes[0] = (byte) (counter >> 0x18);
                counterBytes[1] = (byte) (counter >> 0x10);
                counterBytes[2] = (byte) (counter >> 8);
                counterBytes[3] = (byte) counter;
                byte[] outputBuffer = new byte[seed.Length];
                SetTaskCommand.ComputeHashBlock<HashAlgorithm>(algorithm, seed, 0, seed.Length, outputBuffer, 0, 0x55, 0x20);
                HashFeeder.v<HashAlgorithm>(algorithm, counterBytes, 0, 4, 0x1fe, 0x19e);
                byte[] hash = BitMath.R(algorithm);
                if (hashLength <= (length - offset))
                {
                    GetTaskCommand.I<Array, Array>(hash, 0, buffer, offset, hashLength, '\u0336', '\u030F');
                }
                else
                {
                    GetTaskCommand.I<Array, Array>(hash, 0, buffer, offset, length - offset, '\u03A6', '\u039F');
                }
                CryptoContext.ResetHash<HashAlgorithm>(algorithm, 0x3b0, 0x38f);
                counter++;
                offset += hashLength;
            }
            return buffer;
        }
    }
}
