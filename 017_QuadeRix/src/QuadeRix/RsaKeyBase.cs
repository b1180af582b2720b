/*
 * Holds the RSA numbers that the RSA readers fill in and turns them into key objects through
 * ValidateRsaKey, which each reader calls last from its constructor. A modulus and at least one
 * exponent are required. The public key goes into ProviderKey when e is present. The private key
 * goes into NativeKey when d is present, in CRT form if e, p and q are all known and as plain
 * modulus and d otherwise.
 */
using System;

namespace QuadeRix
{
    internal abstract class RsaKeyBase : CryptoKeyBase
    {
        protected internal BigNumber Modulus = null;

        protected internal BigNumber PublicExponent = null;

        protected internal BigNumber PrivateExponent = null;

        protected internal BigNumber Prime1 = null;

        protected internal BigNumber Prime2 = null;

        /// <summary>
        /// Exponent1 is d mod (Prime1 - 1), Exponent2 is d mod (Prime2 - 1) and Coefficient is
        /// Prime2 inverse mod Prime1, the values ValidateRsaKey fills in when a reader leaves them
        /// null.
        /// </summary>
        protected internal BigNumber Exponent1 = null;

        protected internal BigNumber Exponent2 = null;

        protected internal BigNumber Coefficient = null;

        protected internal RsaKeyBase()
        {
            this.KeyType = 1;
        }

        protected internal void ValidateRsaKey(string provider)
        {
            RsaPublicKeySpec publicSpec;
            RsaPrivateCrtKeySpec crtSpec;
            RsaPrivateKeySpec privateSpec;
            if (this.Modulus == null)
            {
                string message = "RSA key data contained no modulus.";
                throw new ConnectionException(280, message);
            }
            if (this.PublicExponent == null && this.PrivateExponent == null)
            {
                string message = "RSA key data contained no public or private values.";
                throw new ConnectionException(280, message);
            }
            try
            {
                KeyFactory factory = CryptoKeyBase.CreateProvider("RSA", provider);
                if (this.PublicExponent != null)
                {
                    publicSpec = new RsaPublicKeySpec(this.Modulus, this.PublicExponent);
                    this.ProviderKey = factory.GeneratePublic(publicSpec);
                }
                if (this.PrivateExponent != null)
                {
                    if (this.PublicExponent != null && this.Prime1 != null && this.Prime2 != null)
                    {
                        // Example: p = 61, q = 53, d = 2753 give Exponent1 = 2753 mod 60 = 53,
                        // Exponent2 = 2753 mod 52 = 49 and Coefficient = 38, since 53 × 38 = 2014
                        // = 33 × 61 + 1.
                        if (this.Exponent1 == null)
                        {
                            this.Exponent1 = this.PrivateExponent.Mod(this.Prime1.Subtract(BigNumber.One));
                        }
                        if (this.Exponent2 == null)
                        {
                            this.Exponent2 = this.PrivateExponent.Mod(this.Prime2.Subtract(BigNumber.One));
                        }
                        if (this.Coefficient == null)
                        {
                            this.Coefficient = this.Prime2.ModInverse(this.Prime1);
                        }
                        crtSpec = new RsaPrivateCrtKeySpec(this.Modulus, this.PublicExponent, this.PrivateExponent, this.Prime1, this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient);
                        this.NativeKey = factory.GeneratePrivate(crtSpec);
                    }
                    else
                    {
                        privateSpec = new RsaPrivateKeySpec(this.Modulus, this.PrivateExponent);
                        this.NativeKey = factory.GeneratePrivate(privateSpec);
                    }
                }
            }
            catch (Exception exception)
            {
                string str1 = "Could not validate RSA key data.";
                throw new ConnectionException(280, str1);
            }
        }

        public override int GetKeySize()
        {
            // Bit length of the modulus, e.g. 12 for 3233; 0 when no modulus was read.
            return (this.Modulus == null) ? 0 : this.Modulus.BitLength();
        }
    }
}
