namespace HttpOpsl {
internal sealed class StringEncoder : Asn1Tagged {
    public StringEncoder() {
    }
}
} // namespace HttpOpsl
