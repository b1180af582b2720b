namespace HttpOpsl {
internal sealed class OptionalFieldsEncoder : AsnElement {
    internal Asn1Tagged primaryEncoder = new Asn1Tagged();
    internal Asn1Tagged secondaryEncoder = new Asn1Tagged();
    
    public OptionalFieldsEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader content = new BerReader();
        this.primaryEncoder.T(content);
        this.secondaryEncoder.T(content);
        content.SetLength(this.th);
        output.WriteEncodedChunk(content.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.primaryEncoder.x(data, offset);
        if (this.primaryEncoder.a) {
            offset = this.secondaryEncoder.x(data, offset);
            if (this.secondaryEncoder.a) {
                offset = this.j(data, offset);
                result = offset;
                return result;
            }
        }
        result = offset;
        return result;
    }
    internal static System.Threading.SynchronizationContext CurrentSyncContext(short a, short b) {
        
        return System.Threading.SynchronizationContext.Current;
    }
}
} // namespace HttpOpsl
