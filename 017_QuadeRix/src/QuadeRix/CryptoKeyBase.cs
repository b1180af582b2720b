/*
 * Holds the state shared by the RSA and DSA key readers. Subclasses parse key material into number
 * fields, then build key objects through a KeyFactory from CreateProvider and store them in
 * NativeKey and ProviderKey, with KeyType recording the key family. Callers read the results back
 * through the getters and the abstract GetKeySize.
 */
using Union = MelmeTro.FeedOps.Union;

namespace QuadeRix
{
    internal abstract class CryptoKeyBase
    {
        protected internal AsymmetricKey NativeKey = null;
        protected internal CertificateResult ProviderKey = null;
        /// <summary>
        /// Left at 0 here; the RSA base sets it to 1 and the DSA base to 2 in their constructors.
        /// </summary>
        protected internal int KeyType = 0;

        public abstract int GetKeySize();

        public AsymmetricKey GetNativeKey()
        {
            return NativeKey as AsymmetricKey;
        }

        public CertificateResult GetProviderKey()
        {
            return ProviderKey as CertificateResult;
        }

        public int GetKeyTypeValue()
        {
            return KeyType;
        }

        protected internal static KeyFactory CreateProvider(string algorithm, string provider)
        {
            return ((provider == null) || (provider.Length <= 0)) ? KeyFactory.GetInstance(algorithm) : KeyFactory.CreateForAlgorithm(algorithm, provider);
        }

        protected static byte[] CloneBytes(byte[] data)
        {
            Union.y(data, 0, data.Length, 428, 386);
            byte[] result = data as byte[];
            return result;
        }

        internal sealed class KeyParseState
        {
            internal bool HasVersion;
            internal bool HasPrivate;
            internal byte[] Data;
            internal bool HasOwner;
            internal MimeEntity Reader;
            internal StreamWrapper FirstReader;
            internal StreamWrapper SecondReader;
            internal bool IsEncrypted;
            internal bool IsPkcs1;
        }
    }
}
