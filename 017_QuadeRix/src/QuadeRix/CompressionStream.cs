namespace QuadeRix
{
    /// <summary>
    /// MultiFormatCodec under the member names of the other codec generation its older callers use:
    /// fd the format, L the decoded input, yO runs an operation (1 decode, 2 encode), I the encoded
    /// output and n the hex text of some bytes.
    /// </summary>
    internal sealed class CompressionStream : MultiFormatCodec
    {
        public CompressionStream(object progressSink, object session) : base(progressSink, session)
        {
        }

        internal int fd { get { return GetMode(); } set { SetMode(value); } }
        internal void L(byte[] data) { SetInputBytes(data); }
        internal void yO(int operation) { RunOperation(operation); }
        internal byte[] I() { return GetOutputBytes(); }
        internal static new byte[] n(byte[] data, bool upperCase) { return EncodeBytesToHex(data, upperCase); }
    }
}
