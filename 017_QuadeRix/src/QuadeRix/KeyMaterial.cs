namespace QuadeRix {
    /// <summary>
    /// User ID Packet (Tag 13).
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.11.  User ID Packet <br/>
    /// The body is the UTF-8 text of the user id, for example "Name (comment) &lt;mail@host&gt;".
    /// </summary>
    internal sealed class KeyMaterial : KeyInfo2 {
        private string userId;

        public KeyMaterial() : base() {
            userId = "";
            BeginTag(13);
        }

        public string b() {
            Parse();
            return userId;
        }

        public void y(string value) {
            userId = value != null ? value : "";
            BeginEncode();
        }

        protected internal override void WriteBody(TextBuffer2 output) {
            output.Append(System.Text.Encoding.UTF8.GetBytes(userId), System.Text.Encoding.UTF8.GetByteCount(userId));
        }

        protected internal override void ParseBody() {
            TextBuffer2 data = new TextBuffer2();
            ReadInto(data, -1);
            userId = System.Text.Encoding.UTF8.GetString(data.ToArray(), 0, data.GetLength());
        }

        public override string ToString() {
            base.ToString();
            Builder.Append("\r\n\tuser id: ");
            Builder.Append(b());
            string ret = Builder.GetText();
            return ret;
        }
    }
}
