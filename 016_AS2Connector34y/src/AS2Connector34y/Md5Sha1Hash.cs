namespace AS2Connector34y
{
    using System;
    using System.Security.Cryptography;

    internal sealed class Md5Sha1Hash : HashAlgorithm
    {
        private HashAlgorithm sha1;
        private HashAlgorithm md5;

        public Md5Sha1Hash()
        {
            base.HashSizeValue = 0x120;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 208, 239);
            }
            catch (Exception)
            {
            }
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            SetTaskCommand.ComputeHashBlock<HashAlgorithm>(this.md5, data, offset, count, data, offset, 812, 857);
            this.sha1.TransformBlock(data, offset, count, data, offset);
        }

        protected override byte[] HashFinal()
        {
            byte[] empty = new byte[0];
            HashFeeder.v<HashAlgorithm>(this.md5, empty, 0, empty.Length, 401, 497);
            HashFeeder.v<HashAlgorithm>(this.sha1, empty, 0, empty.Length, 558, 590);
            byte[] md5Hash = BitMath.R(this.md5);
            byte[] sha1Hash = BitMath.R(this.sha1);
            base.HashValue = new byte[base.HashSizeValue / 8];
            GetTaskCommand.I<Array, Array>(md5Hash, 0, base.HashValue, 0, md5Hash.Length, '\u02D2', '\u02EB');
            Array.Copy(sha1Hash, 0, base.HashValue, md5Hash.Length, sha1Hash.Length);
            return base.HashValue;
        }

        public override void Initialize()
        {
            this.md5 = new Md5Hash();
            this.sha1 = nsoftware.Sys.Internal.Public.SSLSockFilter.CreateHashAlgorithm<string>("SHA1", '\u01D3', 399);
        }

        internal sealed class Slot
        {
            internal HeaderEntry First;
            internal bool IsSet;
            internal HeaderEntry Second;

            internal Slot()
            {
            }
        }
    }
}
