namespace HttpOpsl {
internal sealed class CompositeEncoder : AsnElement {
    internal AlgorithmIdentifierEncoder algorithmEncoder = new AlgorithmIdentifierEncoder();
    internal SignatureAlgorithmCodec contentEncoder = new SignatureAlgorithmCodec();
    internal MathUtilities signatureValueEncoder = new MathUtilities();
    
    public CompositeEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader shed = new BerReader();
        this.algorithmEncoder.T(shed);
        this.contentEncoder.Encode(shed);
        this.signatureValueEncoder.T(shed);
        shed.SetLength(this.th);
        output.WriteEncodedChunk(shed.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.algorithmEncoder.x(data, offset);
        if (this.algorithmEncoder.a) {
            offset = this.contentEncoder.x(data, offset);
            if (this.contentEncoder.a) {
                offset = this.signatureValueEncoder.x(data, offset);
                if (this.signatureValueEncoder.a) {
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
