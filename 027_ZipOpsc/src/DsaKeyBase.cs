/*
 * Defines an abstract asymmetric-algorithm base with two byte-array fields, a length field, and
 * abstract methods that create or apply VersionFormatter key data.
 */
namespace ZipOpsc
{
    internal abstract class DsaKeyBase : System.Security.Cryptography.AsymmetricAlgorithm
    {
        internal byte[] keyBytes;
        internal byte[] keyData;
        internal int keyLength;
        public abstract VersionFormatter CreateKeyData(bool includePrivateParameters);
        public abstract void ApplyKey(VersionFormatter key);
        protected DsaKeyBase() {}
    }
}
