/*
 * Reads one text line at a time from a stream, byte by byte, turning each byte value straight into
 * a char; ChunkReader reads the text lines of a recording through it.
 */
using System.IO;
using System.Text;

namespace QuadeRix {
    internal sealed class LineReader {
        private Stream stream;
        internal LineReader(Stream a) {
            stream = a;
        }

        internal string ReadLine() {
            StringBuilder builder = new StringBuilder();
            string line;
            while (true) {
                int b = ConnectionEventsBase4.ReadDecoded<Stream>(stream, 330, 'ŷ');
                // A value of -1 ends the stream: any partial text is returned, but an empty
                // builder gives null, which ChunkReader takes as the end of the recording.
                if (b == -1) {
                    line = builder.Length != 0 ? EdiHelpers.FormatAsString<object>(builder, 'S', 21) : null;
                    break;
                }
                // A 13 (CR) ends the line, and the one byte read after it is discarded unchecked,
                // so a CR LF ending is consumed whole.
                if (b == 13) {
                    ConnectionEventsBase4.ReadDecoded<Stream>(stream, 349, 'Š');
                    line = EdiHelpers.FormatAsString<object>(builder, 'ǽ', 443);
                    break;
                }
                builder.Append((char)b);
            }
            return line;
        }
    }
}
