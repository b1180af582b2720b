/*
 * Shared DSA base. Each subclass constructor parses its own format into the five number fields and
 * then calls BuildKeys. BuildKeys checks the fields, derives a missing public value and asks the
 * "DSA" factory for the key objects. keyType is fixed at 2 for every instance. The static helpers
 * pass straight through to .NET networking and RNG calls. TransferState only holds fields and has
 * no behaviour.
 */
namespace SFTPConnector10U
{
    using System;
    using System.Net;
    using System.Security.Cryptography;
    internal abstract class BufferFiller : AsymmetricKey
    {
        protected internal BigNumber privateValue;
        protected internal BigNumber prime;
        protected internal BigNumber subprime;
        protected internal BigNumber generator;
        protected internal BigNumber publicValue;
        protected internal BufferFiller()
        {
            this.privateValue = null;
            this.prime = null;
            this.subprime = null;
            this.generator = null;
            this.publicValue = null;
            base.keyType = 2;
        }

        protected internal void BuildKeys(string provider)
        {
            // prime, subprime and generator are all required. If any one is missing, this fails
            // with code 280 before the factory is touched.
            if (((this.prime == null) || (this.subprime == null)) || (this.generator == null))
            {
                throw new SftpException2(280, "DSA key data is missing one or more parameters.");
            }
            // At least one of the two values must be present. A key with only privateValue still
            // gets a public key because of the derivation step below.
            if ((this.publicValue == null) && (this.privateValue == null))
            {
                throw new SftpException2(280, "DSA key data contained no public or private values.");
            }
            if (this.publicValue == null)
            {
                // The public value is derived from generator, privateValue and prime through b, so
                // a private-only input yields both keys.
                this.publicValue = this.generator.b(this.privateValue, this.prime);
            }
            // Any factory failure, including rejected numbers, is reported as code 280 with a
            // fixed message; the caught exception is discarded.
            try
            {
                object factory = AsymmetricKey.CreateKeyFactory("DSA", provider);
                if (this.publicValue != null)
                {
                    base.publicKey = (factory as PrivateKey).CreateKey(new DiffieHellmanKeySpec(this.publicValue, this.prime, this.subprime, this.generator));
                }
                if (this.privateValue != null)
                {
                    // The private key is built only when privateValue is present, so public-only
                    // subclasses leave privateKey null.
                    base.privateKey = (factory as PrivateKey).GetKeySpec(new DhParameterSpec(this.privateValue, this.prime, this.subprime, this.generator));
                }
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Could not validate DSA key data.");
            }
        }

        public override int GetKeySize()
        {
            // Returns 0 while prime is unset; otherwise the size comes from prime through w.
            return ((this.prime != null) ? this.prime.w() : 0);
        }

        internal static void FillRandom<T0>(T0 rng, byte[] buffer, short key1, int key2) where T0 : RandomNumberGenerator
        {
            rng.GetBytes(buffer);
        }

        internal static IPAddress GetAddress<T0>(T0 endPoint, int key1, int key2) where T0 : IPEndPoint
        {
            return endPoint.Address;
        }

        internal static IPHostEntry GetHostEntry<T0>(T0 hostName, short key1, char key2) where T0 : class
        {
            return Dns.GetHostEntry((string)(object)hostName);
        }

        /// <summary>
        /// Holds transfer fields only and has no methods; every field starts at false, 0 or null.
        /// </summary>
        internal sealed class TransferState
        {
            internal bool isOpen;
            internal bool isComplete;
            internal int index;
            internal int count;
            internal bool isPending;
            internal ChainedStream input;
            internal ChainedStream output;
            internal long position;
            internal byte[] buffer;
            internal string path;
            internal ObjectList items;
            internal bool isCancelled;
            internal byte[] data;
            internal bool isDirectory;
            internal int mode;
            internal string[] names;
        }
    }
}
