namespace QuadeRix {
    /// <summary>
    /// Literal Data Packet (Tag 11).
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.9.  Literal Data Packet <br/>
    /// The body is the data format ('b' binary, 't' text, 'u' UTF-8), the length and bytes of the
    /// file name, a 4-byte date and the data. Held in memory the data is part of the body; read
    /// from a source or written to a sink it streams after the header through CompressedPacketBase.
    /// </summary>
    internal partial class LiteralDataPacket : CompressedPacketBase {
        private int format;
        private string fileName;
        private long fileTime;
        private TextBuffer2 data;
        /// <summary>How much of the in-memory data FillBuffer has handed out.</summary>
        private int served;

        public LiteralDataPacket() : base() {
            data = new TextBuffer2();
            format = 'b';
            fileName = "";
            fileTime = PgpUtil.GetUnixTimeSeconds();
            served = 0;
            BeginTag(11);
        }

        public override int GetCompressionId() {
            return 0;
        }

        public void o(int value) {
            format = value;
            BeginEncode();
        }

        public string b() {
            ((PgpPacket)this).Parse();
            return fileName;
        }

        public void L(string value) {
            fileName = value != null ? value : "";
            BeginEncode();
        }

        public byte[] v() {
            ((PgpPacket)this).Parse();
            return data.ToArray();
        }

        public int y() {
            ((PgpPacket)this).Parse();
            return data.GetLength();
        }

        public void A(byte[] value, int length) {
            data.Assign(value, length);
            served = 0;
            BeginEncode();
        }

        /// <summary>The length of the header that comes before the data: format, name and date.</summary>
        internal static int HeaderLength(int nameLength) {
            return 1 + 1 + nameLength + 4;
        }

        protected internal override void FillBuffer() {
            ReadPos = 0;
            WritePos = 0;
            if (base.ToByteArray()) {
                int read = ReadFromSource(Buffer5, Buffer5.Length);
                if (read > 0) {
                    WritePos = read;
                }
                return;
            }
            ((PgpPacket)this).Parse();
            int chunk = PgpUtil.MinOf(Buffer5.Length, data.GetLength() - served);
            if (chunk > 0) {
                PgpUtil.CopyBytes(data.ToArray(), served, Buffer5, 0, chunk);
                served += chunk;
                WritePos = chunk;
            }
        }

        protected internal override void FlushBuffer() {
            if (WritePos > 0) {
                Feed(Buffer5, WritePos);
            }
            WritePos = 0;
        }

        protected internal override void WriteBody(TextBuffer2 output) {
            byte[] name = System.Text.Encoding.UTF8.GetBytes(fileName);
            int nameLength = PgpUtil.MinOf(name.Length, 255);
            PgpPacket.WriteLength(output, format, 1);
            PgpPacket.WriteLength(output, nameLength, 1);
            output.Append(name, nameLength);
            PgpPacket.WriteTimestamp(output, fileTime);
            if (!base.HasSink()) {
                output.Append(data.ToArray(), data.GetLength());
            }
        }

        protected internal override void ParseBody() {
            format = ReadLength(1);
            int nameLength = ReadLength(1);
            TextBuffer2 name = new TextBuffer2();
            ReadInto(name, nameLength);
            fileName = System.Text.Encoding.UTF8.GetString(name.ToArray(), 0, name.GetLength());
            fileTime = ReadTimestamp();
            data.Clear();
            ReadInto(data, -1);
            served = 0;
        }

        public override string ToString() {
            base.ToString();
            Builder.Append("\r\n\tformat: ");
            Builder.Append(((char)format).ToString());
            Builder.Append("\r\n\tfile name: ");
            Builder.Append(b());
            Builder.Append("\r\n\tdate: ");
            PgpUtil.AppendFormattedDate(fileTime, "dd-MMM-yyyy HH:mm:ss", Builder);
            string ret = Builder.GetText();
            return ret;
        }
    }
}
