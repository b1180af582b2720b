namespace XmlOpsu
{
    /// <summary>
    /// Decrypting side. It shares the key schedule with the encryptor, so both must be built from
    /// the same key bytes to round-trip.
    /// </summary>
    internal sealed class BlockCipherTransform : DecryptingTransform 
    {
        uint[] expandedKey = new uint[40];
        uint[] sBox = new uint[1024];

        /**
        * Creates a new decryption transform with the specified parameters
        * @param key The decryption key
        * @param iv The starting initialization vector
        * @param cipherMode The cipher mode to use
        * @param paddingMode The padding mode to use
        */
        internal BlockCipherTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, 16, 16, cipherMode, paddingMode)
        {
            CipherCore.ExpandKey(key, this.expandedKey, this.sBox);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // In CFB and OFB the block function only produces a keystream that is XORed with the
            // data, so decryption must run the forward rounds. Running the inverse rounds here
            // would give wrong plaintext in those modes.
            bool usesDecryption = this.Mode != System.Security.Cryptography.CipherMode.CFB && this.Mode != System.Security.Cryptography.CipherMode.OFB;
            //intentionally handle these cipher modes the same, since the encryption step is the same for both
            if (usesDecryption)
            {
                CipherCore.DecryptBlock(WorkingBlock, this.expandedKey, this.sBox);
            }
            else
            {
                CipherCore.EncryptBlock(WorkingBlock, this.expandedKey, this.sBox);
            }
        }
    }
}
