namespace HttpOpsl {
internal sealed class ThreeFieldEncoder : AsnElement {
    internal Asn1Tagged firstFieldEncoder = new Asn1Tagged();
    internal Asn1Tagged secondFieldEncoder = new Asn1Tagged();
    internal Asn1Tagged thirdFieldEncoder = new Asn1Tagged();
    
    public ThreeFieldEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader content = new BerReader();
        this.firstFieldEncoder.T(content);
        this.secondFieldEncoder.T(content);
        this.thirdFieldEncoder.T(content);
        content.SetLength(this.th);
        output.WriteEncodedChunk(content.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.firstFieldEncoder.x(data, offset);
        if (this.firstFieldEncoder.a) {
            offset = this.secondFieldEncoder.x(data, offset);
            if (this.secondFieldEncoder.a) {
                offset = this.thirdFieldEncoder.x(data, offset);
                if (this.thirdFieldEncoder.a) {
                    offset = this.j(data, offset);
                    result = offset;
                    return result;
                }
            }
        }
        result = offset;
        return result;
    }
}
} // namespace HttpOpsl
