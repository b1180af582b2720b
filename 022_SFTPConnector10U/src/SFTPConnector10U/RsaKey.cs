/*
 * Shared RSA base. Subclass constructors fill the modulus, exponent and CRT fields from their own
 * formats and then call BuildKeys. BuildKeys checks the minimum data, fills in missing CRT values
 * and asks the "RSA" factory for public and private key objects. keyType is fixed at 1. The nested
 * HmacParameters struct is a separate bundle of fields with no logic.
 */
namespace SFTPConnector10U
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    internal abstract class RsaKey : AsymmetricKey
    {
        protected internal BigNumber modulus;
        protected internal BigNumber publicExponent;
        protected internal BigNumber privateExponent;
        protected internal BigNumber prime1;
        protected internal BigNumber prime2;
        protected internal BigNumber exponent1;
        protected internal BigNumber exponent2;
        protected internal BigNumber coefficient;
        protected internal RsaKey()
        {
            this.modulus = null;
            this.publicExponent = null;
            this.privateExponent = null;
            this.prime1 = null;
            this.prime2 = null;
            this.exponent1 = null;
            this.exponent2 = null;
            this.coefficient = null;
            base.keyType = 1;
        }

        protected internal void BuildKeys(string provider)
        {
            // The modulus is required for both keys, so its absence fails with code 280 before any
            // factory work. These checks are outside the try and keep their own messages.
            if (this.modulus == null)
            {
                throw new SftpException2(280, "RSA key data contained no modulus.");
            }
            if ((this.publicExponent == null) && (this.privateExponent == null))
            {
                throw new SftpException2(280, "RSA key data contained no public or private values.");
            }
            try
            {
                object factory = AsymmetricKey.CreateKeyFactory("RSA", provider);
                // The public key needs only modulus and publicExponent; a private-only input
                // leaves publicKey null.
                if (this.publicExponent != null)
                {
                    base.publicKey = (factory as PrivateKey).CreateKey(new RsaPublicKeySpec(this.modulus, this.publicExponent));
                }
                if (this.privateExponent != null)
                {
                    // The full form needs publicExponent and both primes. Any missing exponent1,
                    // exponent2 or coefficient is derived from privateExponent and the primes, so
                    // inputs that supply only the coefficient, such as RsaSshKeyPair, still reach
                    // this branch.
                    if (((this.publicExponent != null) && (this.prime1 != null)) && (this.prime2 != null))
                    {
                        if (this.exponent1 == null)
                        {
                            // x is applied to each prime with BigNumber.g, and Q is then applied
                            // to privateExponent with the result. The values are written back to
                            // the fields, not only passed to the spec.
                            this.exponent1 = this.privateExponent.Q(this.prime1.x(BigNumber.g));
                        }
                        if (this.exponent2 == null)
                        {
                            this.exponent2 = this.privateExponent.Q(this.prime2.x(BigNumber.g));
                        }
                        if (this.coefficient == null)
                        {
                            this.coefficient = this.prime2.l(this.prime1);
                        }
                        base.privateKey = (factory as PrivateKey).GetKeySpec(new DsaPrivateKeySpec(this.modulus, this.publicExponent, this.privateExponent, this.prime1, this.prime2, this.exponent1, this.exponent2, this.coefficient));
                    }
                    else
                    {
                        // Without the public exponent or either prime, the private key is built
                        // from modulus and privateExponent alone.
                        base.privateKey = (factory as PrivateKey).GetKeySpec(new DsaPublicKeySpec(this.modulus, this.privateExponent));
                    }
                }
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Could not validate RSA key data.");
            }
        }

        public override int GetKeySize()
        {
            // Returns 0 while modulus is unset; otherwise the size comes from modulus through w.
            return ((this.modulus != null) ? this.modulus.w() : 0);
        }

        internal static DateTime GetLastWriteTime<T0>(T0 info, int key1, short key2) where T0 : FileSystemInfo
        {
            return info.LastWriteTime;
        }

    /// <summary>
    /// LayoutKind.Auto lets the runtime choose the field order, so this struct has no fixed memory
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct HmacParameters
    {
        internal string name;
        internal string hashAlgorithm;
        internal byte[] key;
    }
    }
}
