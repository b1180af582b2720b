namespace ZipOpsc
{
    internal sealed class CipherHelper : TarEntry
    {
        public CipherHelper() { }
        /// <summary>
        /// Hands the name and stream unchanged to the TarEntry constructor; the empty overload uses
        /// TarEntry's parameterless one.
        /// </summary>
        public CipherHelper(string name, ReadStream stream) : base(name, stream) { }

        /// <summary>
        /// Holds a byte array and an int position; the constructor sets neither, so callers must
        /// assign both.
        /// </summary>
        internal sealed class ByteBuffer
        {
            internal byte[] Bytes;
            internal int Position;

            internal ByteBuffer() { }
        }
    }
}
