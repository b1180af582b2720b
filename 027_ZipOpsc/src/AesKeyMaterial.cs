namespace ZipOpsc
{
    sealed class AesKeyMaterial
    {
        // salt - salt of the current keys (maybe zero length)
        internal byte[] salt = new byte[0];
        // lastPassword - user password (maybe zero length, initially unknown)
        internal byte[] lastPassword = new byte[0];
        // lastKeySize - key size of the current keys, zero for not-yet-computed
        internal int lastKeySize = 0;
        // encryptionKey - key used by AES algorithm
        internal byte[] encryptionKey = null;
        // authKey - the authentication key
        internal byte[] authKey = null;
        // passwordVerifier - 2-byte password verification value
        internal byte[] passwordVerifier = null;
        // if true, reuse the current salt when its length fits
        internal bool reuseSalt = false;

        public AesKeyMaterial()
        {
        }

        public void SetReuseSalt(bool reuse)
        {
            this.reuseSalt = reuse;
        }

        public byte[] GetEncryptionKey()
        {
            return this.encryptionKey;
        }

        public byte[] GetAuthKey()
        {
            return this.authKey;
        }

        public byte[] GetPasswordVerifier()
        {
            return this.passwordVerifier;
        }

        public byte[] GetSalt()
        {
            return this.salt;
        }

        /// <summary>
        /// Keys are rederived only when the password, salt or key size changes; otherwise the
        /// cached keys are kept.
        /// </summary>
        public void DeriveKeys(byte[] password, byte[] saltValue, AesStrength strength)
        {
            // Are we asking for new key?
            // This depends on the password, the salt or the key size being changed
            if ((!PemEncoding.BytesEqual(password, this.lastPassword) || !PemEncoding.BytesEqual(saltValue, this.salt) || (lastKeySize != strength.KeySize())))
            {
            }
            else
            {
                return;
            }

            // encryptionKey[] = key used by AES-nn-CTR
            // authKey[] = authentication key
            // passwordVerifier[] = 2-byte verification value for password

            System.Security.Cryptography.Rfc2898DeriveBytes state = new System.Security.Cryptography.Rfc2898DeriveBytes(password, saltValue, 1000);
            int keySize = strength.KeySize();
            // Derives 1000 iterations' worth of output in one block, split in order: encryption
            // key, auth key, then a 2-byte verifier. For AES-256 that is 32 + 32 + 2 = 66 bytes.
            byte[] keyData = state.GetBytes(2 * keySize + 2);
            encryptionKey = new byte[keySize];
            authKey = new byte[keySize];
            passwordVerifier = new byte[2];

            ZipUtilities.CopyBlock(keyData, 0, encryptionKey, 0, keySize);
            ZipUtilities.CopyBlock(keyData, keySize, authKey, 0, keySize);
            ZipUtilities.CopyBlock(keyData, keySize * 2, passwordVerifier, 0, 2);

            // The caller's arrays are kept by reference, so changing them later makes the cache
            // comparison wrong.
            this.lastPassword = password;
            this.salt = saltValue;
            this.lastKeySize = strength.KeySize();
        }

        public void Initialize(byte[] password, AesStrength strength)
        {
            byte[] saltValue = null;
            // The old salt is reused only when requested and only if its length matches this
            // strength; otherwise a fresh random salt is drawn. The request holds for this one
            // call, so the next entry draws a fresh salt.
            if ((reuseSalt && (salt.Length == strength.SaltSize())))
            {
                saltValue = salt;
            }
            else
            {
                saltValue = FenreNix.CryptoHelper.GetRandomBytes(strength.SaltSize());
            }
            reuseSalt = false;
            DeriveKeys(password, saltValue, strength);
        }
    }
}
