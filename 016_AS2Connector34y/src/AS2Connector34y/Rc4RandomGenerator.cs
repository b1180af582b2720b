/*
 * Produces an RC4 keystream through the RandomNumberGenerator interface. InitializeState runs the
 * key schedule over a 256-entry permutation, and each GetBytes call continues the output from
 * where the previous call stopped. The two stream indexes live in indexTable.Table[0] and [1];
 * keying resets them, and every request saves them back.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    /// <summary>
    /// An implementation of ARC4 in C#. 
    /// </summary>
    internal sealed class Rc4RandomGenerator : System.Security.Cryptography.RandomNumberGenerator
    {
        public Rc4RandomGenerator()
        {
            // A new instance has an all-zero state array and zero indexes until InitializeState is
            // given a key.
            this.indexTable = new HashComputer.IndexTable();
            this.state = new int[256];
            this.indexTable.Table = new int[2];
            this.indexTable.Table[0] = this.indexTable.Table[1] = 0;
        }

        /// <summary>
        /// Perform initialisation to turn this object into a stream cipher
        /// </summary>
        /// <param name="key">the key to use.</param>
        public void InitializeState(byte[] key)
        {
            // The indexes are reset before the key check, so a null or empty key restarts the
            // stream position but leaves the permutation unchanged.
            this.indexTable.Table[0] = this.indexTable.Table[1] = 0;
            if (key == null || key.Length == 0)
            {
                return;
            }
            int i;
            // initialise state to 0 thru 255
            for (i = 0; i < 256; i++)
            {
                this.state[i] = i;
            }
            int j = 0;
            int tmp;
            for (i = 0; i < 256; i++)
            {
                // Runs RC4 key scheduling, cycling through the key with i % key.Length. With the
                // key {1, 2}, step 0 gives j = (0 + 0 + 1) & 0xFF = 1 and swaps entries 0 and 1.
                j = (j + this.state[i] + key[i % key.Length]) & 0xFF;
                tmp = this.state[i];
                this.state[i] = this.state[j];
                this.state[j] = tmp;
            }
        }
        public override void GetBytes(byte[] buffer)
        {
            // Both methods draw from and advance the same keystream.
            GetNonZeroBytes(buffer);
        }
        public override void GetNonZeroBytes(byte[] buffer)
        {
            if (buffer == null || buffer.Length <= 0)
            {
                return;
            }
            int x = indexTable.Table[0];
            int y = indexTable.Table[1];
            int tmp = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each byte advances x by one and y by the value at state[x], swaps the two
                // entries, then outputs the entry at (state[x] + state[y]) & 0xFF. The masks keep
                // every index within 0–255.
                x = (x + 1) & 0xFF;
                y = (y + state[x]) & 0xFF;
                tmp = state[x];
                state[x] = state[y];
                state[y] = tmp;
                int xorIndex;
                xorIndex = (state[x] + state[y]) & 0xFF;
                buffer[i] = (byte)(state[xorIndex] & 0xFF);
            }
            // Saving x and y lets the next call resume exactly where this one ended.
            indexTable.Table[0] = x;
            indexTable.Table[1] = y;
        }

        private int[] state;
        private HashComputer.IndexTable indexTable;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ProfileSettings
        {
            internal string host;
            internal string path;
            internal string userName;
            internal string secret;
            internal string realm;
            internal string domain;
            internal bool useSsl;
            internal bool allowRetry;
            internal string profileName;
            internal string serverUrl;
            internal string certificate;
            internal bool compress;
            internal bool sign;
            internal bool encrypt;
            internal RecordList transport;
            internal int timeout;
            internal string notes;
        }
    }
}
