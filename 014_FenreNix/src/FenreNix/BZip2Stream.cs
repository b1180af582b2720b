namespace FenreNix {
    /// <summary>
    /// The input stream of a bzip2 zip entry: a CompressionInputStream over a StreamingInflater,
    /// which it hands itself to, so that the decoder pulls the next chunk of compressed data (ReadNextChunk)
    /// whenever it has used what it was given.
    /// </summary>
    internal sealed class BZip2Stream : CompressionInputStream {
        public BZip2Stream(ByteSink b, StreamingInflater d, int j, int l, bool m)
            : base(b, d, j, l, m) {
            d.SetCallback(this);
        }

        /// <summary>Reads the next chunk of compressed data into the inflater.</summary>
        internal void ReadNextChunk() {
            ReadSource();
        }

        internal static bool l<T0>(T0 text, char key1, int key2) where T0 : class {
            return string.IsNullOrEmpty((string) (object) text);
        }
    }
}
