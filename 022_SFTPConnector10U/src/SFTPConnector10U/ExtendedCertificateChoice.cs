/*
 * Holds one of two alternatives, a CertificateList or an ExtendedCertificateData, and picks
 * between them by the first tag byte during decoding. Decode may be called repeatedly on growing
 * input: once an alternative is chosen, choiceSelected keeps it, and later calls keep decoding
 * into the same object. After each call, the header length, content length and completeness of the
 * chosen alternative are copied onto this element.
 */
namespace SFTPConnector10U {
internal sealed class ExtendedCertificateChoice : TextSearchHelper {
  internal CertificateList Certificate;
  internal ExtendedCertificateData ExtendedCertificate;
  /// <summary>
  /// Stays true after the first tag byte has been read, so later Decode calls skip tag detection
  /// and do not reset the chosen alternative.
  /// </summary>
  private FormatBase.FlagBox choiceSelected;
  public ExtendedCertificateChoice() {
    choiceSelected = new FormatBase.FlagBox();
    Certificate = null;
    ExtendedCertificate = null;
    bool selected = false;
    this.choiceSelected.Value = selected;
  }

  /// <summary>
  /// Error 226 is thrown when neither alternative is set; if both are set, only Certificate is
  /// written.
  /// </summary>
  public override void WriteTo(Asn1Reader writer) {
    bool d = Certificate != null || ExtendedCertificate != null;
    if ( !d ) {
      throw new SftpException2(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");
    }
    if ( Certificate != null ) {
      Certificate.WriteTo(writer);
    } else {
      d = ExtendedCertificate == null;
      if ( !d ) {
        ExtendedCertificate.WriteTo(writer);
      }
    }
  }

  /// <summary>
  /// Returns the offset after the bytes consumed. If the element is already complete, or no byte is
  /// left to read the tag, the offset comes back unchanged.
  /// </summary>
  public override int Decode(byte[] data, int offset) {
    int result;
    bool d = !this.IsComplete;
    if ( !d ) {
      result = offset;
    } else {
      d = this.choiceSelected.Value;
      if ( !d ) {
        Certificate = null;
        ExtendedCertificate = null;
        d = offset < data.Length;
        if ( !d ) {
          result = offset;
          goto Done;
        }
        // Tag 160 (0xA0, context-specific constructed [0]) selects the extended form; the new
        // object is given that tag in place of its default 48.
        d = !(this.ReadByteAt(data, offset) == 160);
        if ( !d ) {
          ExtendedCertificate = new ExtendedCertificateData();
          ExtendedCertificate.Tag = 160;
          this.choiceSelected.Value = true;
        } else {
          // Tag 48 (0x30, SEQUENCE) selects CertificateList; any other first byte is rejected with
          // error 222.
          d = !(this.ReadByteAt(data, offset) == 48);
          if ( !d ) {
            Certificate = new CertificateList();
            this.choiceSelected.Value = true;
          } else {
            throw new SftpException2(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
          }
        }
      }
      d = ExtendedCertificate == null;
      if ( !d ) {
        offset = ExtendedCertificate.Decode(data, offset);
        HeaderLength = ExtendedCertificate.HeaderLength;
        this.ContentLength = ExtendedCertificate.ContentLength;
        this.IsComplete = ExtendedCertificate.IsComplete;
      } else {
        d = Certificate == null;
        if ( !d ) {
          offset = Certificate.Decode(data, offset);
          HeaderLength = Certificate.HeaderLength;
          this.ContentLength = Certificate.ContentLength;
          this.IsComplete = Certificate.IsComplete;
        }
      }
      result = offset;
    }
Done:
    return result;
  }
}
}
