namespace HttpOpsl {
internal sealed class ContentTypeEncoder : AsnElement {
        internal CharBuffer contentTypeInfo = new CharBuffer();
        internal ChainedStage bodyEncoder = new ChainedStage(160);
    public ContentTypeEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader content = new BerReader();
        this.contentTypeInfo.T(content);
        this.bodyEncoder.WriteTo(content);
        content.SetLength(this.th);
        output.WriteEncodedChunk(content.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.contentTypeInfo.x(data, offset);
        if (this.contentTypeInfo.a) {
			string id = (string)this.contentTypeInfo.h;
			if (id == "1.3.6.1.4.1.311.20.2.3")
			{
                offset = this.bodyEncoder.ChainTo(data, offset, new bD());
                if (!this.bodyEncoder.a) {
                    result = offset;
                    return result;
                }
			}
			else if (id == "1.3.6.1.4.1.311.25.1")
			{
                offset = this.bodyEncoder.ChainTo(data, offset, new Asn1Container());
                if (!this.bodyEncoder.a) {
                    result = offset;
                    return result;
                }
			}
            offset = this.j(data, offset);
            result = offset;
        } else {
            result = offset;
        }
        return result;
    }
    internal static int GetFeedbackSize<T0>(T0 algorithm, short key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
        return algorithm.FeedbackSize;
    }
}
} // namespace HttpOpsl
