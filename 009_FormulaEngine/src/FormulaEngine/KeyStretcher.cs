namespace FormulaEngine {
	// Derives key bytes from a password and a salt by repeated HMAC-SHA1 hashing.
	internal sealed class KeyStretcher
	{
        // The key used for every HMAC computation.
        internal byte[] Password = null;
        // The salt that starts each derived block.
        internal byte[] Salt = null;

        // Number of hash iterations per derived block.
        internal int IterationCount = 0;

        public KeyStretcher()
        {

        }

        public KeyStretcher(byte[] password, byte[] salt, int iterations)
        {
            // <param name="password">The password used to derive the key. </param>
            // <param name="salt">The key salt used to derive the key. </param>
            // <param name="iterations">The number of iterations for the operation. </param>
            //

            this.Password = password;
            this.Salt = salt;
            IterationCount = iterations;
        }

        private byte[] ComputeHmac(byte[] key, byte[] data)
        {
            // <remarks>
            // Gets a SHA1 HMAC for the entire input vector.
            // </remarks>
            // <param name="key">The hmac key. </param>
            // <param name="data">The data used for the hash operation. </param>
            // <returns>The hashed output of the HMAC. </returns>
            //

            byte[] result  = new HmacSha1(key).ComputeHash(data);
            return result;
        }

        private byte[] ComputeBlock(byte[] key, byte[] data, int blockIndex)
        {
            // <remarks>
            // Calculates one 20-byte (SHA1 hash length) block of the derived key.
            // </remarks>
            // <param name="key">The hmac key.</param>
            // <param name="data">The salt.</param>
            // <param name="blockIndex">The index of this particular 20-byte block.</param>
            // <returns>The resultant 20-byte block.</returns>
            //

            byte[] buffer = new byte[ data.Length + 4 ];

            SystemHelper.CopyIfAny( data, 0, buffer, 0, data.Length );
            // Only the low byte of the 4-byte big-endian block index is written, so indexes above
            // 255 wrap.
            buffer[ data.Length + 3 ] = ( byte ) blockIndex;

            byte[] block = new byte[20];
            
            int iteration = 1;

            // Each round hashes the previous round's output and XORs it into the block; with a
            // count of 0 the block stays all zeros.
            while (iteration <= IterationCount)
            {
                buffer = ComputeHmac( key, buffer );

                int n = 0;

                while (n < buffer.Length)
                {
                    block[n] ^= buffer[n];
                    n++;
                }
                iteration++;
            }

            return block;
        }

        public byte[] DeriveKey(int keyLength)
        {
            // <remarks>
            // Derive a key of the requested length based on the iterations set.
            // </remarks>
            //

            int recEndIndex         = 20;
            // Number of 20-byte blocks, rounded up; for a keyLength of 50 this gives 3 blocks.
            int now                 = 1 + (keyLength - 1) / recEndIndex;
            int padding = recEndIndex * now - keyLength;
            // Bytes taken from the last block; for 50 this is 20 - (60 - 50) = 10.
            int lastLength = recEndIndex - padding;

            byte[] result = new byte[keyLength];

            int fj  = 0;

            while (fj < now)
            {
                // Block indexes start at 1.
                byte[] block = this.ComputeBlock(this.Password, this.Salt, fj + 1);
                int copyLength = recEndIndex;

                if ( fj + 1 == now )
                {
                    copyLength = lastLength;
                }

                SystemHelper.CopyIfAny(block, 0, result, 20 * fj, copyLength);
                fj++;
            }

            return result;
        }

    }
}
