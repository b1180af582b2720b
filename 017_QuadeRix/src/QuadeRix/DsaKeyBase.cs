/*
 * Holds the DSA numbers P, Q, G, Y and X that the DSA readers fill in, and turns them into key
 * objects through ValidateDsaKey, which each reader calls last from its constructor. Validation
 * checks which values are present and derives Y when only X is given. It builds the public key
 * into ProviderKey and, when X exists, the private key into NativeKey.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
    internal abstract class DsaKeyBase : CryptoKeyBase
    {
        protected internal BigNumber PrivateValue = null;
        protected internal BigNumber Prime = null;
        protected internal BigNumber SubPrime = null;
        protected internal BigNumber Generator = null;
        protected internal BigNumber PublicValue = null;

        protected internal DsaKeyBase()
        {
            this.KeyType = 2;
        }

        protected internal void ValidateDsaKey(string provider)
        {
            DsaPrivateKeySpec privateSpec;
            DsaPublicKeySpec publicSpec;
            if (Prime == null || SubPrime == null || Generator == null)
            {
                string message = "DSA key data is missing one or more parameters.";
                throw new ConnectionException(280, message);
            }
            if (this.PublicValue == null && this.PrivateValue == null)
            {
                string message = "DSA key data contained no public or private values.";
                throw new ConnectionException(280, message);
            }
            if (this.PublicValue == null)
            {
                // Y is derived as G to the power X mod P; for example P = 23, G = 5, X = 6 gives Y
                // = 15625 mod 23 = 8. Because Y is set past this point, the public key below is
                // always built.
                this.PublicValue = Generator.ModPow(this.PrivateValue, Prime);
            }
            try
            {
                KeyFactory factory = CryptoKeyBase.CreateProvider("DSA", provider);
                if (this.PublicValue != null)
                {
                    publicSpec = new DsaPublicKeySpec(this.PublicValue, Prime, SubPrime, Generator);
                    this.ProviderKey = factory.GeneratePublic(publicSpec);
                }
                if (this.PrivateValue != null)
                {
                    privateSpec = new DsaPrivateKeySpec(this.PrivateValue, Prime, SubPrime, Generator);
                    this.NativeKey = factory.GeneratePrivate(privateSpec);
                }
            }
            catch (Exception exception)
            {
                // Any failure from the factory or the key specs ends here with a single message,
                // and the original exception is not passed on.
                string str = "Could not validate DSA key data.";
                throw new ConnectionException(280, str);
            }
        }

        public override int GetKeySize()
        {
            return (Prime == null) ? 0 : Prime.BitLength();
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct DsaParseState
        {
            internal PreambleDocument Header;
            internal MimeMessage Sequence;
            internal RnifRequestHandler Integer;
            internal int Version;
            internal string Label;
            internal bool IsValid;
            internal int Length;
        }
    }
}
