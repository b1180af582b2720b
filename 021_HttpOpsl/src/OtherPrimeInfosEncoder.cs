using System;

namespace HttpOpsl {
internal sealed class OtherPrimeInfosEncoder : Asn1Collection {
    public OtherPrimeInfosEncoder() {
        th = 48;
    }
    public override void Encode(BerReader output) {
        BerReader content = new BerReader();
        for (int i = 0; i < this.x.G(); i++) {
            if (!(this.x.N(i) is VersionInfoEncoder)) {
                throw new HttpOpsException(222, "Type validation error in OtherPrimeInfos.");
            }
            ((VersionInfoEncoder)this.x.N(i)).T(content);
        }
        content.SetLength(this.th);
        output.WriteEncodedChunk(content.EncodeChunk());
    }
    protected internal override AsnElement CreateChild() {
        return new VersionInfoEncoder();
    }
    internal static System.Version GetEnvironmentVersion(char key1, int key2) {
        return System.Environment.Version;
    }
    internal static bool AreEqual<T0, T1>(T0 first, T1 second, short key1, int key2) where T0 : class where T1 : class {
        return (string)(object)first == (string)(object)second;
    }
}
} // namespace HttpOpsl
