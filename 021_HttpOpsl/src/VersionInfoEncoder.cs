using System;

namespace HttpOpsl {
internal sealed class VersionInfoEncoder : AsnElement {
    internal AsnVersion firstEncoder = new AsnVersion();
    internal AsnVersion secondEncoder = new AsnVersion();
    internal AsnVersion thirdEncoder = new AsnVersion();
    
    public VersionInfoEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader content = new BerReader();
        this.firstEncoder.T(content);
        this.secondEncoder.T(content);
        this.thirdEncoder.T(content);
        content.SetLength(this.th);
        output.WriteEncodedChunk(content.EncodeChunk());
    }
    protected internal override int Decode(byte[] data, int offset) {
        int result;
        
        offset = this.firstEncoder.x(data, offset);
        if (this.firstEncoder.a) {
            offset = this.secondEncoder.x(data, offset);
            if (this.secondEncoder.a) {
                offset = this.thirdEncoder.x(data, offset);
                if (this.thirdEncoder.a) {
                    offset = this.j(data, offset);
                    result = offset;
                    return result;
                }
            }
        }
        result = offset;
        return result;
    }
    internal sealed class LookupTableHolder {
        internal ushort[] LookupTable;
        internal LookupTableHolder() {
        }
    }
    internal static void LockObject<T0>(T0 a, char b, short c) {
        System.Threading.Monitor.Enter((object)a);
    }
    internal static void PulseWaiters<T0>(T0 a, char b, short c) {
        System.Threading.Monitor.PulseAll((object)a);
    }
    internal static void DisposeObject<T0>(T0 a, int b, char c) {
        System.GC.SuppressFinalize((object)a);
    }
    internal static void DeleteCertificates(System.IntPtr a, short b, int c) {
        nsoftware.Sys.Internal.Public.CertLib.DeleteCertificatesFromStore(a);
    }
}
} // namespace HttpOpsl
