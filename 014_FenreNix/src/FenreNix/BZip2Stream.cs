namespace FenreNix {
    /// <summary>
    /// The input stream of a bzip2 zip entry: a CompressionInputStream over a StreamingInflater,
    /// which it hands itself to, so that the decoder pulls the next chunk of compressed data (g)
    /// whenever it has used what it was given.
    /// </summary>
    internal sealed class BZip2Stream : CompressionInputStream {
        public BZip2Stream(ByteSink b, StreamingInflater d, int j, int l, bool m)
            : base(b, d, j, l, m) {
            d.SetCallback(this);
        }

        /// <summary>Reads the next chunk of compressed data into the inflater.</summary>
        internal void g() {
            ReadSource();
        }
    }
}
