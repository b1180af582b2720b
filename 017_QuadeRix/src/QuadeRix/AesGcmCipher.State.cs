namespace QuadeRix {
    internal partial class AesGcmCipher
    {
        /// <summary>The associated data and the tag length in bits of an encryption.</summary>
        internal sealed class GcmParameters
        {
            internal byte[] AssociatedData;
            internal int TagLength;
        }

        private sealed partial class AesGcmEncryptor
        {
            private HashState state;
            private GcmParameters parameters = new GcmParameters();
            private byte[] nonce;
        }

        private sealed partial class AesGcmDecryptor
        {
            private HashState state;
            private byte[] key;
            private byte[] nonce;
            private byte[] tag;
        }
    }
}
