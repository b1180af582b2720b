/*
 * Base for the parsed key objects. Subclasses fill privateKey, publicKey and keyType, and callers
 * read them through the getters. keyType starts at 0 here; the RsaKey and BufferFiller
 * constructors set it to 1 and 2.
 */
namespace SFTPConnector10U
{
    internal abstract class AsymmetricKey
    {
        protected internal KeyInfoBase privateKey;
        protected internal PublicKeyInfo publicKey;
        protected internal int keyType;
        public KeyInfoBase GetPrivateKey()
        {
            return (this.privateKey as KeyInfoBase);
        }

        public PublicKeyInfo GetPublicKey()
        {
            return (this.publicKey as PublicKeyInfo);
        }

        public int GetKeyType()
        {
            return this.keyType;
        }

        public abstract int GetKeySize();
        /// <summary>
        /// A provider-specific factory is used only when provider is non-null and GetStringLength
        /// reports a length above zero. A null provider goes straight to CreateForAlgorithm.
        /// </summary>
        protected internal static PrivateKey CreateKeyFactory(string algorithm, string provider)
        {
            return (((provider != null) && (HttpFileReceiver.GetStringLength<string>(provider, 0x35f, '̊') > 0)) ? PrivateKey.CreatePrivateKey(algorithm, provider) : PrivateKey.CreateForAlgorithm(algorithm));
        }

        protected AsymmetricKey()
        {
            this.privateKey = null;
            this.publicKey = null;
            this.keyType = 0;
        }
    }
}
