namespace SFTPConnector10X {
    internal sealed class IC: IL {
        protected internal override IA eX() {
            // Each call creates a new IB that holds this IC as its owner.
            IA a = new IB(false, this);
            return a;
        }
        /// <summary>
        /// This function is used to read a byte from the specified pointer
        /// </summary>
        internal static byte R(System.IntPtr pointer, int offset, int key, int check) {
            // The method only returns when check XOR key equals 117, for example key 0 with check
            // 117; any other pair spins here forever.
            while ((check ^ key) != 117) {
            }
            return System.Runtime.InteropServices.Marshal.ReadByte(pointer, offset);
        }
        /// <summary>
        ///     A helper function for converting bytes to string
        /// </summary>
        /// <param name="encoding">The encoding used to convert the bytes</param>
        /// <param name="bytes">A byte array</param>
        /// <param name="index">Starting index of the byte array</param>
        /// <param name="count">Count of the byte array</param>
        /// <returns>The converted result</returns>
        internal static string o(System.Text.Encoding encoding, byte[] bytes, int index, int count, int key, int check) {
            // Decoding only happens when check XOR key equals 62; any other pair never returns.
            while ((check ^ key) != 62) {
            }
            return encoding.GetString(bytes, index, count);
        }
    }
}
