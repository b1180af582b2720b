using System.Security.Cryptography;

namespace FenreNix
{
    /// <summary>
    /// The DSA key pair of the certificates CertificateCodec makes: the framework's DSA provider,
    /// signing the SHA-1 hash of the data it is given, as the DSA with SHA-1 signatures need.
    /// </summary>
    internal sealed class CustomDsaProvider : DSA
    {
        private DSACryptoServiceProvider provider;

        public CustomDsaProvider()
        {
            this.provider = new DSACryptoServiceProvider();
            this.LegalKeySizesValue = this.provider.LegalKeySizes;
            this.KeySizeValue = this.provider.KeySize;
        }

        /// <summary>
        /// A new size makes a new key of that size.
        /// </summary>
        public override int KeySize
        {
            get { return this.provider.KeySize; }
            set
            {
                base.KeySize = value;
                this.provider = new DSACryptoServiceProvider(value);
            }
        }

        public override byte[] CreateSignature(byte[] data)
        {
            return this.provider.SignData(data);
        }

        public override bool VerifySignature(byte[] data, byte[] signature)
        {
            return this.provider.VerifyData(data, signature);
        }

        public override DSAParameters ExportParameters(bool includePrivateParameters)
        {
            return this.provider.ExportParameters(includePrivateParameters);
        }

        public override void ImportParameters(DSAParameters parameters)
        {
            this.provider.ImportParameters(parameters);
        }
    }
}
