using System.Text;

namespace QuadeRix
{
    /// <summary>Class ByteArrayOutputStream.</summary>
    internal sealed class StreamText
        : InputStream
    {
        /// <summary>Constructor.</summary>
        internal StreamText() : base(new System.IO.MemoryStream())
        {
        }

        private byte[] GetBuffer()
        {
            return ((System.IO.MemoryStream)WrappedStream).ToArray();
        }

        /// <summary>
        /// Gets the contents of the stream as a string using the default encoding.
        /// </summary>
        /// <returns>The contents of the stream as a string.</returns>
        public override string ToString()
        {
            // Decodes with the default encoding from TextCodec, the same encoding TextBuilder
            // uses.
            byte[] data = GetBuffer();
            return MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(TextCodec.GetDefaultEncoding(), data, 0, data.Length, 300, 307);
        }

        internal sealed class ConverterState
        {
            internal IPortClient Reader;
            internal ElementList Writer;
        }
    }
}
