/*
 * Sorts MIME parts into plaintext, armored PGP or detached-signature kinds, and rebuilds a message
 * from them through a shared PgpProcessor. ClassifyMessage looks for armor markers in the decoded
 * text, or reads the first byte of binary data together with the part name. WriteEncodedMessage
 * walks the parts in order. It feeds armored bodies through the processor, checks detached
 * signatures against their matching parts and copies plaintext parts unchanged. ApplyOutputMode
 * and SetHeaders prepare the same processor for signing, encrypting or compressing, and
 * FindHeaderValue reads back the headers they store.
 */
namespace QuadeRix {
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;


internal sealed class PgpMessageTools {
  /// <summary>
  /// These are the values ClassifyMessage returns; ContainsSignature treats any value above zero as
  /// PGP content.
  /// </summary>
  public const int Plaintext2 = 0;

  public const int Armored2 = 1;

  public const int Detached2 = 2;

  private const int TO_SIGN = 0;

  private const int TO_VERIFY = 1;

  private const int VERIFIED = 2;

  /// <summary>
  /// The first part whose file name matches is processed and verified, and the method returns on
  /// that first success. A ConnectionException from one candidate moves on to the next matching
  /// part. The method throws only if some part matched but none verified; with no match it returns
  /// quietly.
  /// </summary>
  private static void VerifyAttachmentSignature(MimeMessage message, PgpProcessor processor, byte[] signatureData, TextBuffer2 signatureName) {
    bool found = false;
    TextBuffer2 targetName = new TextBuffer2();
    PgpUtil.AddBase64(signatureData, signatureData.Length, targetName);
    processor.wj(targetName.GetText());
    targetName.S(signatureName.ToArray(), signatureName.GetLength());
    // Four is the length of the ".sig" suffix that ClassifyMessage requires for Detached2, so for
    // "a.txt.sig" (9 characters) the argument is 5.
    targetName.bt(signatureName.GetLength() - 4);
    int index = 0;
    while (index < message.GetPartCount2()) {
      if (targetName.dv(message.GetPart(index).GetFileName())) {
        found = true;
        try {
          processor.wu((StreamWrapper)null);
          processor.I((string)null);
          processor.F(message.GetPart(index).GetBody());
          processor.SetModeVerify();
          return;
        } catch (ConnectionException) {
        }
      }
      index++;
    }
    processor.wj("");
    if (found) {
      throw new ConnectionException(137, "Cannot find a valid signature of attachment \"" + signatureName.GetText() + "\"." );
    }
  }

  /// <summary>
  /// A part with no file name falls back to its framework label, so later name tests still have
  /// text to work on.
  /// </summary>
  private static void GetPartName(MimeMessage message, int index, TextBuffer2 name) {
    name.Set(message.GetPart(index).GetFileName());
    if (name.GetLength() == 0) {
      name.Append(message.GetPart(index).GetFrameworkLabel());
    }
  }

  /// <summary>
  /// Stops at the first non-plaintext part; a message with no parts returns false.
  /// </summary>
  public static bool ContainsSignature(MimeMessage message) {
    TextBuffer2 name = new TextBuffer2();
    int index = 0;
    while (index < message.GetPartCount2()) {
      name.Reset();
      GetPartName(message, index, name);
      if (ClassifyMessage(message.GetPart(index).GetBody(), name) > 0) {
        return true;
      }
      index++;
    }
    return false;
  }

  /// <summary>
  /// A marker at index zero needs no change, and a non-positive index leaves the text as loaded.
  /// </summary>
  public static void TrimToArmor(byte[] data, TextBuffer2 text) {
    text.P(data);
    int start = text.IndexOf("-----BEGIN PGP MESSAGE-----");
    if (start > 0) {
      text.bg(start);
    }
  }

  /// <summary>
  /// Scans the header entries stored by SetHeaders and returns the first one whose label matches;
  /// it returns an empty string when none matches.
  /// </summary>
  private static string FindHeaderValue(PgpProcessor processor, string headerName) {
    int count = processor.GetSigningCertificate().F();
    TextBuffer2 name = new TextBuffer2();
    name.Set(headerName);
    int index = 0;
    TextAccumulator2 header;
    while (index < count) {
      header = (TextAccumulator2)processor.GetSigningCertificate().k(index);
      if (name.dv(header.GetFrameworkLabel())) {
        return header.GetBuffer();
      }
      index++;
    }
    return "";
  }

  /// <summary>
  /// The processor's earlier inputs are cleared first, so no state from a previous message leaks
  /// into this one.
  /// </summary>
  public static void WriteEncodedMessage(MimeMessage message, PgpProcessor processor, bool decodeAttachments, string value, TextBuffer2 comment, TextBuffer2 output) {
    int partCount = message.GetPartCount2();
    processor.I((string)null);
    processor.AddSignedElementId(null);
    processor.wu((StreamWrapper)null);
    processor.wK((StreamWrapper)null);
    MimeMessage result = new MimeMessage(null, ((SessionBase)message).syncObject);
    result.SetBoundaryText(message.GetBoundaryText());
    result.SetContentType(message.GetContentType());
    int index = 0;
    while (index < partCount) {
      TextBuffer2 headers = new TextBuffer2();
      byte[] body = null;
      int encoding = message.GetPart(index).GetOsMajorVersion();
      headers.Set(message.GetPart(index).GetHeadersText());
      body = message.GetPart(index).GetBody();
      // Without a content type the body is treated as one PGP blob. The method returns inside the
      // first iteration, so only part 0 is used and no MIME wrapper is written.
      if (string.IsNullOrEmpty(message.GetContentType())) {
        TextBuffer2 armored = new TextBuffer2();
        int length = 0;
        // Processing repeats while the trimmed text length differs from the processor's output
        // length, so output that still holds armor is processed again.
        do {
          TrimToArmor(body, armored);
          processor.F(armored.ToArray());
          processor.SetModeEncodeStart();
          body = processor.GetInputMessageBytes();
          length = body.Length;
          TrimToArmor(body, armored);
        } while (armored.GetLength() != length);
        output.P(body);
        comment.Set(FindHeaderValue(processor, "comment"));
        return;
      }
      // Only part 0 counts as the main body. Only it may set the comment, and only attachments
      // have their names changed.
      bool isAttachment = index > 0;
      TextBuffer2 name = new TextBuffer2();
      GetPartName(message, index, name);
      int kind = ClassifyMessage(body, name);
      // If attachments are not decoded, they are copied unchanged and their signatures are not
      // checked.
      if (isAttachment && !decodeAttachments) {
        kind = Plaintext2;
      }
      // Detached signatures are checked but never added to the result.
      if (kind == Detached2) {
        VerifyAttachmentSignature(message, processor, body, name);
      } else {
        if (kind == Armored2) {
          TextBuffer2 text = new TextBuffer2();
          text.P(body);
          int textLength = 0;
          do {
            processor.F(text.ToArray());
            processor.SetModeEncodeStart();
            body = processor.GetInputMessageBytes();
            textLength = body.Length;
            TrimToArmor(body, text);
          } while (text.GetLength() != textLength);
          if (isAttachment == false) {
            comment.Set(FindHeaderValue(processor, "comment"));
          }
        }
        // A plaintext part keeps its original entity. A decoded part is rebuilt from its original
        // headers and encoding, but with the processed body.
        result.GetParts().Add(kind == Plaintext2 ? message.GetPart(index) : new MimeEntity(headers.GetText(), encoding, body));
        if (kind == Armored2 && isAttachment == true) {
          int last = result.GetPartCount2() - 1;
          name.Set(result.GetPartLocation(last));
          // Four is the length of ".pgp" or ".gpg", so a 14-character location gives the argument
          // 10.
          if (name.dy(".pgp") || name.dy(".gpg")) {
            name.bt(name.GetLength() - 4);
          }
          result.GetPart(last).SetFileName(name.GetText());
          name.Set(result.GetPartDisposition(last));
          if (name.dy(".pgp") || name.dy(".gpg")) {
            name.bt(name.GetLength() - 4);
          }
          result.GetPart(last).SetName(name.GetText());
          result.GetPart(last).BuildHeaders();
        }
      }
      index++;
    }
    // The body is read only after WriteToStream, and it follows the standard MIME preamble line.
    result.WriteToStream();
    output.Set("\r\n");
    output.Append("This is a message encoded in MIME format.");
    output.Append("\r\n");
    output.Append("\r\n");
    output.b(result.GetBody());
  }

  /// <summary>
  /// Modes 1, 0 and 2 select signing, encryption (flag is passed to w) and compression. Any other
  /// mode selects no operation, but the input bytes are still copied to output.
  /// </summary>
  public static void ApplyOutputMode(PgpProcessor processor, int mode, bool flag, TextBuffer2 output) {
    processor.j(true);
    processor.AddSignedElementId(null);
    processor.wK((StreamWrapper)null);
    if (mode == 1) {
      processor.SetModeSignStart();
    } else if (mode == 0) {
      processor.w(flag);
      processor.D(false);
      processor.SetModeEncrypt();
    } else if (mode == 2) {
      processor.SetModeCompress();
    }
    output.P(processor.GetInputMessageBytes());
    // This is cleared only after the output has been copied from the processor.
    processor.L((byte[])null);
  }

  public static int ClassifyMessage(byte[] data, TextBuffer2 name) {
    TextBuffer2 text = new TextBuffer2();
    text.Set(EncodingHelper.DecodeBytesToText(data));
    text.b();
    // The begin marker's index is compared with the end marker's. A clear-signed message also
    // counts as Armored2.
    if (text.IndexOf("-----BEGIN PGP MESSAGE-----") < text.IndexOf("-----END PGP MESSAGE-----") || text.dE("-----BEGIN PGP SIGNED MESSAGE-----")) {
      return Armored2;
    }
    // A signature block is Detached2 only for a ".sig" name; otherwise it is handled like an
    // armored message.
    if (text.IndexOf("-----BEGIN PGP SIGNATURE-----") < text.IndexOf("-----END PGP SIGNATURE-----")) {
      if (name.dy(".sig")) {
        return Detached2;
      }
      return Armored2;
    }
    // For binary data the first byte is read as a packet tag; an empty body is treated as
    // plaintext.
    if (data.Length > 0 && PgpUtil.HighBitClear(data[0]) == false) {
      // Type 2 needs a ".sig" name. Types 9, 18, 1 and 3 become Armored2 only when the name suffix
      // test passes. Every other binary case is Plaintext2.
      int packetType = PgpUtil.PacketLengthOf(data[0]);
      if (packetType == 2 && name.dy(".sig")) {
        return Detached2;
      } else if (packetType == 9 || packetType == 18 || packetType == 1 || packetType == 3) {
        if (name.dy(".pgp") || name.dy("gpg")) {
          return Armored2;
        }
      }
      return Plaintext2;
    }
    return Plaintext2;
  }

  /// <summary>
  /// Null or empty values add no header. The entries go into the collection that FindHeaderValue
  /// scans.
  /// </summary>
  public static void SetHeaders(PgpProcessor processor, string comment, string charset) {
    TextAccumulator2 header;
    if (!string.IsNullOrEmpty(comment)) {
      header = new TextAccumulator2("Comment", comment);
      processor.GetSigningCertificate().Add(header);
    }
    if (!string.IsNullOrEmpty(charset)) {
      string value = string.IsNullOrEmpty(charset) ? "UTF-8" : charset;
      header = new TextAccumulator2("Charset", value);
      processor.GetSigningCertificate().Add(header);
    }
  }
}
}
