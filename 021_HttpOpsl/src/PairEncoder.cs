namespace HttpOpsl {
internal sealed class PairEncoder : AsnElement {
    internal Asn1Tagged leftEncoder = new Asn1Tagged();
    internal Asn1Tagged rightEncoder = new Asn1Tagged();
    
    public PairEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader shed = new BerReader();
        this.leftEncoder.T(shed);
        this.rightEncoder.T(shed);
        shed.SetLength(this.th);
        output.WriteEncodedChunk(shed.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.leftEncoder.x(data, offset);
        if (this.leftEncoder.a) {
            offset = this.rightEncoder.x(data, offset);
            if (this.rightEncoder.a) {
                offset = this.j(data, offset);
                result = offset;
                return result;
            }
        }
        result = offset;
        return result;
    }
    internal static bool IsValidIdentifier(char c, short key1, short key2) {
        return char.IsUpper(c);
    }
}
} // namespace HttpOpsl
