/*
 * Encodes and decodes an ASN.1 SEQUENCE of Digest, then Parameters, then an optional INTEGER
 * Recipients, in the same way ContentInfoData treats its optional part. DecodeFrom marks
 * Recipients present only when the next byte is 2, the INTEGER tag, and EncodeTo writes it only
 * when that mark is set. DecodeString is a thin wrapper over Encoding.GetString.
 */
namespace FenreNix {
    internal sealed class ContentInfoEnveloped: AsnElement
    {
        internal CertificateStore4 Digest=new CertificateStore4();
        internal DigestPacket Parameters=new DigestPacket();
        internal IntegerElement Recipients=new IntegerElement();
        public ContentInfoEnveloped()
        {
            Tag=48;
        }
        public override void EncodeTo(BerCodec output)
        {
            BerCodec writer=new BerCodec();
            Digest.EncodeTo(writer);
            Parameters.EncodeTo(writer);
            if (Recipients.IsDefiniteLength()) {
                Recipients.EncodeTo(writer);
            }
            writer.SetCounter(Tag);
            output.WriteChunk(writer.ToEncodedBytes(),writer.GetIsPrimary(),writer.GetWrittenCount(),writer.GetUseIndefinite());
        }
        public override void DecodeFrom(BerCodec input)
        {
            BerCodec reader=(BerCodec) input.CloneReader();
            CheckExactTag(reader);
            Digest.DecodeFrom(reader);
            Parameters.DecodeFrom(reader);
            // Any other byte leaves Recipients marked absent, so a later EncodeTo leaves it out as
            // well.
            if (reader.TryReadByte()==2) {
                Recipients.SetDefiniteLength(true);
                Recipients.DecodeFrom(reader);
            } else {
                Recipients.SetDefiniteLength(false);
            }
            reader.ConsumeEndOfContents();
        }
        internal static string DecodeString<T0>(T0 encoding,byte[] bytes,int index,int count, char check1,short check2) where T0:System.Text.Encoding
        {
            return encoding.GetString(bytes,index,count);
        }
    }
}
