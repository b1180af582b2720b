namespace QuadeRix {

    internal sealed class MemoryBufferStream : StreamWrapper {
        /// <summary>
        /// Get the stream length.
        /// </summary>
        public System.Int64 GetLength() {
            return (base.baseStream.Length);
        }

        public byte[] ToArray2() {
            return ToArray();
        }

        /// <summary>
        /// Reset the stream.
        /// </summary>
        public void Reset() {
            // Sets position to zero before truncating, so the next write starts at the beginning.
            base.baseStream.Position = 0;
            base.baseStream.SetLength(0);
        }

        public MemoryBufferStream() {
        }

    }
}
