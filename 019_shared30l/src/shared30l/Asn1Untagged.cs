namespace shared30l {
  /// <summary>
  /// This class implements an ASN object of any type
  /// </summary>
  internal sealed class Asn1Untagged : Asn1Object {
    /// <summary>
    /// Tag checking is off so any type decodes, and the tag read afterwards records what was found.
    /// </summary>
    public Asn1Untagged() {
      ValidateTag = false;
    }

    public override void DecodeFrom(AsnStream stream) {
      base.DecodeFrom(stream);
      ReadTag(stream);
    }
  }
}
