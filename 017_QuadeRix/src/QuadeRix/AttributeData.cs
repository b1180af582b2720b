namespace QuadeRix {
    /// <summary>
    /// User Attribute Packet (Tag 17).
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.12.  User Attribute Packet <br/>
    /// The body is a list of attribute subpackets (an image, for example). It is kept as read, and
    /// hashed as it is when a certification is made.
    /// </summary>
    internal sealed class AttributeData : KeyInfo2 {
        private TextBuffer2 subpackets;

        public AttributeData() : base() {
            subpackets = new TextBuffer2();
            BeginTag(17);
        }

        protected internal override void WriteBody(TextBuffer2 output) {
            output.Append(subpackets.ToArray(), subpackets.GetLength());
        }

        protected internal override void ParseBody() {
            subpackets.Clear();
            ReadInto(subpackets, -1);
        }
    }
}
