namespace XmlOpsu
{
    /// <summary>
    /// Encrypting side of the cipher: every block goes through the forward rounds. The base is
    /// given a 16-byte block size for both input and output, which every CipherCore call assumes.
    /// </summary>
    internal sealed class BlockEncryptor3 : EncryptingTransform 
    {
        uint[] expandedKey = new uint[40];
        uint[] sBox = new uint[1024];

        /**
        * Creates a new encryption transform with the specified parameters
        * @param key The encryption key
        * @param iv The starting initialization vector
        * @param cipherMode The cipher mode to use
        * @param paddingMode The padding mode to use
        */
        internal BlockEncryptor3(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, 16, 16, cipherMode, paddingMode)
        {
            // Tables are built once per instance, so repeated transforms with the same key skip
            // the key schedule.
            CipherCore.ExpandKey(key, this.expandedKey, this.sBox);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            CipherCore.EncryptBlock(WorkingBlock, this.expandedKey, this.sBox);
        }
    }
}
