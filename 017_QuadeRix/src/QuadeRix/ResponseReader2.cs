/*
 * Parses a recorded socket trace into DataChunk objects for MockSocket. Each text line holds
 * |-separated name=value fields. ChunkReader reads the lines through LineReader and, when a line
 * gives a DataChunkSize, reads that many raw bytes straight from the same stream and then moves
 * two bytes past them, so text lines and data blocks must follow each other exactly in the stream.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix {
    internal class ResponseReader2 {
        internal Stream BaseStream;
        internal LineReader LineReader;
        internal bool isFirstCall;
        internal ResponseReader2(Stream a) {
            BaseStream = a;
            LineReader = new LineReader(a);
        }

        internal void Close() {
            IoHelper.CloseStream<Stream>(BaseStream, '˃', 712);
        }

        /// <summary>
        /// Looks up name plus "=" among the fields and returns what follows it in the first field
        /// TextHelper2.Matches accepts; for "Method" and a field "Method=EndReceive" that is the
        /// text from index 7, "EndReceive". Null when no field matches.
        /// </summary>
        internal static string FindValue(string name, string[] fields) {
            name = PathAndCryptoSupport.JoinPaths<string, string>(name, "=", 818, 789);
            for (int h = 0; h < fields.Length; h++) {
                string field = fields[h];
                if (TextHelper2.Matches<string, string>(field, name, 627, 587)) {
                    return OpmlReader.SliceFrom<string>(field, EncodeStream.GetStringLength<string>(name, 221, 234), 33, 47);
                }
            }
            return null;
        }
    }

    internal sealed class ChunkReader : ResponseReader2 {
        private SegmentList.CharHolder delimiters;
        internal ChunkReader(Stream a) : base(a) {
            delimiters = new SegmentList.CharHolder();
            delimiters.Chars = ConfigKeys5.ConvertToChars<string>("|", 363, 262);
            isFirstCall = true;
        }

        internal ArrayList ReadChunks() {
            ArrayList chunks = new ArrayList();

            while (true) {
                string line = LineReader.ReadLine();
                if (line == null) {
                    break;
                }
                string[] fields = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(line, delimiters.Chars, 'ª', 137);
                string method = ResponseReader2.FindValue("Method", fields);
                // Only one failed Connect or BeginConnect line, one carrying an Exception field,
                // is passed over; a second ends reading, so chunks recorded after it are left out.
                bool failedConnect = (TextHelper2.Matches<string, string>(method, "Connect", 391, 432) ||
                     TextHelper2.Matches<string, string>(method, "BeginConnect", 376, 335)) &&
                    ResponseReader2.FindValue("Exception", fields) != null;
                if (failedConnect) {
                    if (!isFirstCall) {
                        break;
                    }
                    isFirstCall = false;
                }
                string size = ResponseReader2.FindValue("DataChunkSize", fields);
                // Lines without DataChunkSize add no chunk. The kind is 1 for EndReceive and 2 for
                // any other method.
                if (size != null) {
                    byte[] data = new byte[NumberParser.ParseIntValue<string>(size, 529, 576)];
                    MelmeTro.XmlOps.Put.ReadBlock<Stream>(BaseStream, data, 0, data.Length, '˞', 'ʐ');
                    ItemSequenceEncoder.SeekStream<Stream>(BaseStream, 2L, SeekOrigin.Current, 885, 851);
                    chunks.Add(
                        new DataChunk(TextHelper2.Matches<string, string>("EndReceive", method, 841, 894) ? 1 : 2, data));
                }
            }

            return chunks;
        }
    }
}
