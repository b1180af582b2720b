namespace HttpOpsl {
internal sealed class ObjectIdentifierEncoder : Asn1Container {
    public ObjectIdentifierEncoder() {
    }
}
} // namespace HttpOpsl
