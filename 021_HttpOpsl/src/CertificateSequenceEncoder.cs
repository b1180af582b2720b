using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace HttpOpsl {
internal sealed class CertificateSequenceEncoder : AsnElement {
    internal CertificateUtils versionEncoder = new CertificateUtils();
    internal Asn1Tagged serialEncoder = new Asn1Tagged();
    internal Asn1Tagged issuerEncoder = new Asn1Tagged();
    internal Asn1Tagged validityEncoder = new Asn1Tagged();
    internal Asn1Tagged subjectEncoder = new Asn1Tagged();
    internal Asn1Tagged publicKeyEncoder = new Asn1Tagged();
    internal Asn1Tagged extensionsEncoder = new Asn1Tagged();
    internal Asn1Tagged signatureEncoder = new Asn1Tagged();
    internal Asn1Tagged issuerUidEncoder = new Asn1Tagged();
    internal OtherPrimeInfosEncoder otherPrimeInfos = new OtherPrimeInfosEncoder();
    private KeyDerivation.FlagHolder trailingHandled = new KeyDerivation.FlagHolder();
    
    public CertificateSequenceEncoder() {
        trailingHandled.Enabled = false;
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader t = new BerReader();
        this.versionEncoder.T(t);
        this.serialEncoder.T(t);
        this.issuerEncoder.T(t);
        this.validityEncoder.T(t);
        this.subjectEncoder.T(t);
        this.publicKeyEncoder.T(t);
        this.extensionsEncoder.T(t);
        this.signatureEncoder.T(t);
        this.issuerUidEncoder.T(t);
        if (this.otherPrimeInfos.G()) {
            this.otherPrimeInfos.G(48);
            this.otherPrimeInfos.T(t);
        }
        t.SetLength(this.th);
        output.WriteEncodedChunk(t.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.versionEncoder.x(data, offset);
        if (this.versionEncoder.a) {
            offset = this.serialEncoder.x(data, offset);
            if (this.serialEncoder.a) {
                offset = this.issuerEncoder.x(data, offset);
                if (this.issuerEncoder.a) {
                    offset = this.validityEncoder.x(data, offset);
                    if (this.validityEncoder.a) {
                        offset = this.subjectEncoder.x(data, offset);
                        if (this.subjectEncoder.a) {
                            offset = this.publicKeyEncoder.x(data, offset);
                            if (this.publicKeyEncoder.a) {
                                offset = this.extensionsEncoder.x(data, offset);
                                if (this.extensionsEncoder.a) {
                                    offset = this.signatureEncoder.x(data, offset);
                                    if (this.signatureEncoder.a) {
                                        offset = this.issuerUidEncoder.x(data, offset);
                                        if (this.issuerUidEncoder.a) {
                                            if (!this.trailingHandled.Enabled) {
                                                if (!(offset < data.Length)) {
                                                    result = this.j(data, offset);
                                                    return result;
                                                }
                                                this.DetectOtherPrimeInfos(data, offset);
                                            }
                                            if (this.otherPrimeInfos.G()) {
                                                offset = this.otherPrimeInfos.x(data, offset);
                                            }
                                            offset = this.j(data, offset);
                                            result = offset;
                                            return result;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        result = offset;
        return result;
    }
    private void DetectOtherPrimeInfos(byte[] data, int offset) {
        if (base.k(data, offset) == 48) {
            this.otherPrimeInfos.h(true);
        }
        this.trailingHandled.Enabled = true;
    }
    internal static void WriteMessage<T0, T1>(T0 writer, T1 message, short key1, short key2) where T0 : System.IO.TextWriter where T1 : class {
        writer.WriteLine((string)(object)message);
    }
    internal static string DecodeString<T0>(T0 encoding, byte[] bytes, int index, int count, short key1, short key2) where T0 : System.Text.Encoding {
        return encoding.GetString(bytes, index, count);
    }
    [StructLayout(LayoutKind.Auto)]
    internal struct EncodedPair {
        internal EcFieldParams Header;
        internal AffinePoint Body;
    }
}
} // namespace HttpOpsl
