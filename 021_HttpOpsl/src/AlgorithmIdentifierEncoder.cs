namespace HttpOpsl {
internal sealed class AlgorithmIdentifierEncoder : AsnElement {
    internal CertificateUtils nameEncoder = new CertificateUtils();
    internal NameSequenceCodec timeEncoder = new NameSequenceCodec();
    internal SubjectPublicKeyInfo keyEncoder = new SubjectPublicKeyInfo();
    internal SetOfAttributeValuesEncoder parametersEncoder = new SetOfAttributeValuesEncoder();
    
    public AlgorithmIdentifierEncoder() {
        th = 48;
        parametersEncoder.th = 160;
    }
    public override void Encode(BerReader output) {
        BerReader content = new BerReader();
        this.nameEncoder.T(content);
        this.timeEncoder.Encode(content);
        this.keyEncoder.Encode(content);
        this.parametersEncoder.Encode(content);
        content.SetLength(this.th);
        output.WriteEncodedChunk(content.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.nameEncoder.x(data, offset);
        if (this.nameEncoder.a) {
            offset = this.timeEncoder.x(data, offset);
            if (this.timeEncoder.a) {
                offset = this.keyEncoder.x(data, offset);
                if (this.keyEncoder.a) {
                    offset = this.parametersEncoder.x(data, offset);
                    if (this.parametersEncoder.a) {
                        offset = this.j(data, offset);
                        result = offset;
                        return result;
                    }
                }
            }
        }
        result = offset;
        return result;
    }
    internal sealed class AlgorithmHolder {
        internal string Value;
        internal AlgorithmHolder() {
        }
    }
}
} // namespace HttpOpsl
