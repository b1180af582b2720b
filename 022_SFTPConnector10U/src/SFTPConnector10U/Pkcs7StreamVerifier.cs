/*
 * Verifies a PKCS#7 signature while the signed content streams through, and also forwards that
 * content to an output writer. When the header names a multipart boundary, ReadDecoded runs a step
 * counter over the MIME parts. It hashes and forwards the first part, headers included, and
 * collects the signature part. Otherwise each chunk is base64-decoded if the first one looked
 * textual, then parsed by a ContentTypeSelector that holds this object as its IBufferWriter, so
 * decoded content can reach Write, which batches it into the hashes and the output.
 * FinishVerification must come after the last chunk: it flushes the batch, finalizes the hashes,
 * checks a signer through Verify and fills the values the getters return.
 */
using System;
using System.Net;
using System.Security.Cryptography;

namespace SFTPConnector10U {
  internal sealed class Pkcs7StreamVerifier : IBufferWriter {

    /// <summary>
    /// CMS decoder. In non-multipart mode it is fed the streamed bytes; in multipart mode it only
    /// gets the collected signature block in FinishVerification.
    /// </summary>
    private ContentTypeSelector contentInfo;
    /// <summary>
    /// Bytes that contentInfo.Decode has not consumed yet; ReadDecoded puts them in front of the
    /// next chunk.
    /// </summary>
    private byte[] pending;
    /// <summary>
    /// "--" plus the boundary parameter as UTF-8; a non-empty value switches ReadDecoded into
    /// multipart mode.
    /// </summary>
    private byte[] boundaryMarker;

    //For calculating message digest
    private HashAlgorithm md5;
    /// <summary>
    /// Each hash, md5 included, stays null unless the constructor creates it; UpdateDigests skips
    /// null ones and FinalizeDigest turns them into null digests.
    /// </summary>
    private HashAlgorithm sha1;
    private HashAlgorithm sha256;
    private HashAlgorithm sha384;
    private HashAlgorithm sha512;
    private HashAlgorithm sha224;

    /// <summary>
    /// Multipart position: 0 seeks the first boundary, 1 the first part's headers, 2 its body, 3
    /// the second part's headers, 4 the signature bytes; 5 means the signature has been captured.
    /// </summary>
    private int step;
    /// <summary>
    /// Created only when the first non-multipart chunk looks textual; from then on every chunk is
    /// base64-decoded before parsing.
    /// </summary>
    private Base64Decoder base64Decoder;
    private bool normalizeLineEndings;
    private IReporter reporter;

    private IByteStreamWriter output;
    private byte[] digest;
    private byte[] signatureBytes;
    private Certificate signerCertificate;
    private ObjectList certificates;
    /// <summary>
    /// Keeps unprocessed multipart bytes between calls, so a boundary or separator split across two
    /// chunks is still found.
    /// </summary>
    private ByteBuffer lineBuffer;
    /// <summary>
    /// Certificates from the signed data that follow the one matching the signer; exposed through
    /// GetAttributes.
    /// </summary>
    private ObjectList foundCertificates;
    private bool firstChunk;
    /// <summary>
    /// Count of valid bytes at the start of bufferData, the 65536-byte staging area used by Write
    /// and emptied by FinishVerification.
    /// </summary>
    private int bufferedCount;
    private byte[] bufferData;
    private string digestAlgorithm;
    private string capabilities;

    /// <summary>
    /// Only micalg and boundary are read from the header. A CryptographicException while creating
    /// hashes becomes SftpException2 with code 220.
    /// </summary>
    internal Pkcs7StreamVerifier(IReporter reporter, IByteStreamWriter output, ObjectList certificates, string header) {
      this.output = null;
      contentInfo = null;
      pending = new byte[0];
      digest = new byte[0];
      signatureBytes = new byte[0];
      boundaryMarker = new byte[0];
      signerCertificate = null;
      this.certificates = null;

      md5 = null;
      sha1 = null;
      sha256 = null;
      sha384 = null;
      sha512 = null;
      sha224 = null;

      lineBuffer = new ByteBuffer();
      step = 0;
      foundCertificates = new ObjectList();
      firstChunk = true;
      base64Decoder = null;
      bufferedCount = 0;
      bufferData = new byte[65536];
      digestAlgorithm = "";
      capabilities = "";
      normalizeLineEndings = false;

      this.reporter = null;
      this.reporter = reporter;
      this.output = output;
      this.certificates = certificates;
      // Passing this lets the decoder hand content back through the IBufferWriter methods, such as
      // Write.
      contentInfo = new ContentTypeSelector(this);

      try {
        //Detect multipart/signed, and set content-type and boundary if it is.
        string[] contentType = new string[1];
        contentType[0] = "";
        string[] boundary = new string[1];
        boundary[0] = "";

        ParseContentType(header, contentType, boundary);
        if (boundary[0] != null && boundary[0].Length > 0) {
          this.boundaryMarker = PemCodec.EncodeUtf8("--" + boundary[0]);
        }

        // micalg picks a single hash. A missing or unrecognised value creates all six, because the
        // signed data's own algorithm is only known after parsing; Verify then takes the matching
        // result.
        if (PemCodec.EqualsIgnoreCase(contentType[0], "sha1") ||
            PemCodec.EqualsIgnoreCase(contentType[0], "sha-1")) {
          sha1 = CryptoHelper.CreateHashAlgorithm("sha1");
        } else if (PemCodec.EqualsIgnoreCase(contentType[0], "md5")) {
          md5 = CryptoHelper.CreateHashAlgorithm("md5");
        } else if (PemCodec.EqualsIgnoreCase(contentType[0], "sha-256") ||
                   PemCodec.EqualsIgnoreCase(contentType[0], "sha256")) {
          sha256 = CryptoHelper.CreateHashAlgorithm("sha-256");
        } else if (PemCodec.EqualsIgnoreCase(contentType[0], "sha-384") ||
                   PemCodec.EqualsIgnoreCase(contentType[0], "sha384")) {
          sha384 = CryptoHelper.CreateHashAlgorithm("sha-384");
        } else if (PemCodec.EqualsIgnoreCase(contentType[0], "sha-512") ||
                   PemCodec.EqualsIgnoreCase(contentType[0], "sha512")) {
          sha512 = CryptoHelper.CreateHashAlgorithm("sha-512");
        } else if (PemCodec.EqualsIgnoreCase(contentType[0], "sha-224") ||
                   PemCodec.EqualsIgnoreCase(contentType[0], "sha224")) {
          sha224 = CryptoHelper.CreateHashAlgorithm("sha-224");
        } else {
          sha1 = CryptoHelper.CreateHashAlgorithm("sha1");
          md5 = CryptoHelper.CreateHashAlgorithm("md5");
          sha256 = CryptoHelper.CreateHashAlgorithm("sha-256");
          sha384 = CryptoHelper.CreateHashAlgorithm("sha-384");
          sha512 = CryptoHelper.CreateHashAlgorithm("sha-512");
          sha224 = CryptoHelper.CreateHashAlgorithm("sha-224");
        }
      }
      catch (CryptographicException e) {
        throw new SftpException2(220, e.Message);
      }
    }

    /// <summary>
    /// Empty until FinishVerification succeeds; after that, the content digest for the signer's
    /// digest algorithm.
    /// </summary>
    public byte[] GetComputedDigest() {
      return digest;
    }

    public Certificate GetSignerCertificate() {
      return signerCertificate;
    }

    /// <summary>
    /// Verify reads this list during FinishVerification, so it must be set before that call to
    /// affect certificate lookup.
    /// </summary>
    public void SetCertificates(ObjectList certificates) {
      this.certificates = certificates;
    }

    /// <summary>
    /// Filled only while Verify scans certificates embedded in the signed data.
    /// </summary>
    public ObjectList GetAttributes() {
      return foundCertificates;
    }

    public string GetDigestAlgorithm() {
      return digestAlgorithm;
    }

    /// <summary>
    /// Returns the comma-separated names parsed from the signer's capabilities attribute, or an
    /// empty string if there was none.
    /// </summary>
    public string GetSignerName() {
      return capabilities;
    }

    /// <summary>
    /// Applies only to body bytes emitted in multipart step 2, and so only to chunks read after it
    /// is set.
    /// </summary>
    public void SetNormalizeLineEndings(bool value) {
      normalizeLineEndings = value;
    }

    /// <summary>
    /// In multipart mode this returns 0 every time, and all bytes are kept in lineBuffer. Otherwise
    /// it returns how many bytes of pending plus this chunk the decoder consumed. The if-blocks
    /// fall through, so one large chunk can move through several steps in a single call.
    /// </summary>
    public int ReadDecoded(byte[] buffer, int offset, int count) {
      try {
        if (boundaryMarker.Length > 0) {
          int index = 0;
          int end = offset + count;

          if (step == 0) {
            lineBuffer.AppendRange(buffer, offset, end);
            offset = end;
            index = lineBuffer.IndexOf(boundaryMarker);
            if (index < 0) return 0;
            // Drops everything up to and including the marker plus 2 bytes, the line break after
            // it, so the first part's headers come next.
            lineBuffer.RemoveRange(0, index + boundaryMarker.Length + 2);
            step = 1;
          }
          if (step == 1) {
            lineBuffer.AppendRange(buffer, offset, end);
            offset = end;
            // Waits until the whole header block of the first part, up to the blank-line
            // separator, has arrived.
            index = lineBuffer.IndexOf(SftpConnectionBase.DoubleCrLfBytes);
            if (index < 0) return 0;
            byte[] part = lineBuffer.GetRange(0, index + SftpConnectionBase.DoubleCrLfBytes.Length);
            lineBuffer.RemoveRange(0, index + SftpConnectionBase.DoubleCrLfBytes.Length);
            // The first part's headers and separator go into the digests and the output, because
            // they belong to the signed entity.
            UpdateDigests(part);
            output.VerifyChunk(part, 0, part.Length);
            step = 2;
          }
          if (step == 2) {
            lineBuffer.AppendRange(buffer, offset, end);
            offset = end;
            index = lineBuffer.IndexOf(boundaryMarker);
            if (index < 0) {
              // Holds back marker length + 2 bytes in case the boundary is split across chunks.
              // Example: marker "--xyz" (5 bytes) with 100 buffered bytes and no match: 93 are
              // emitted and 7 kept.
              if (lineBuffer.Length() > boundaryMarker.Length + 2) {
                byte[] part = lineBuffer.GetRange(0, lineBuffer.Length() - (boundaryMarker.Length + 2));
                int taken = part.Length;
                if (normalizeLineEndings) {
                  part = NormalizeLineEndings(part);
                }
                UpdateDigests(part);
                lineBuffer.RemoveRange(0, taken);
                output.VerifyChunk(part, 0, part.Length);
              }
              return 0;
            }
            // index - 2 leaves out the line break in front of the boundary. If the marker starts
            // within the first two bytes, nothing is emitted or removed, and step 3 passes over
            // the marker while skipping to the separator.
            if (index > 1) {
              byte[] part = lineBuffer.GetRange(0, index - 2);
              if (normalizeLineEndings) {
                part = NormalizeLineEndings(part);
              }
              UpdateDigests(part);
              lineBuffer.RemoveRange(0, index + boundaryMarker.Length + 2);
              output.VerifyChunk(part, 0, part.Length);
            }
            step = 3;
          }
          if (step == 3) {
            lineBuffer.AppendRange(buffer, offset, end);
            offset = end;
            index = lineBuffer.IndexOf(SftpConnectionBase.DoubleCrLfBytes);
            if (index < 0) return 0;
            // Discards the signature part's headers through the separator, which is counted here
            // as 4 bytes rather than through the array's Length.
            lineBuffer.RemoveRange(0, index + 4);
            step = 4;
          }
          if (step == 4) {
            lineBuffer.AppendRange(buffer, offset, end);
            offset = end;
            index = lineBuffer.IndexOf(boundaryMarker);
            if (index >= 0) {
              // Raw signature text between the headers and the closing boundary;
              // FinishVerification base64-decodes it if it looks textual.
              signatureBytes = lineBuffer.GetRange(0, index);
              step = 5;
            }
          }
          return 0;
        }

        // Only the first chunk decides between base64 and binary input for the whole stream.
        if (firstChunk) {
          if (CmsDecryptStream.IsTextual(buffer, offset, count)) {
            base64Decoder = new Base64Decoder();
          }
          firstChunk = false;
        }
        if (base64Decoder != null) {
          buffer = base64Decoder.DecodeBytes(buffer, offset, count);
          offset = 0;
          count = buffer.Length;
        }
        byte[] combined = new byte[pending.Length + count];
        NetworkHelpers.CopyArray(pending, 0, combined, 0, pending.Length);
        NetworkHelpers.CopyArray(buffer, offset, combined, pending.Length, count);
        // The decoder reports how much it used; the rest is kept in pending. Example: 10 pending +
        // 90 new bytes with 70 consumed leaves 30 pending.
        int consumed = contentInfo.Decode(combined, 0);
        pending = new byte[combined.Length - consumed];
        NetworkHelpers.CopyArray(combined, consumed, pending, 0, combined.Length - consumed);
        return consumed;
      }
      catch (Exception e) {
        // SftpException and SftpSession2 pass through unchanged. SftpException2 codes 447 and 304
        // become ProtocolException with the same code, and anything else is reported as code 196.
        if (e is SftpException) throw (SftpException)e;
        else if (e is SftpSession2) throw (SftpSession2)e;
        else if (e is SftpException2 && ((SftpException2)e).GetCode() == 447) throw new ProtocolException(e, 447, "Missing data.");
        else if (e is SftpException2 && ((SftpException2)e).GetCode() == 304) throw new ProtocolException(e, 304, SftpException2.GetErrorMessage(e));
        else throw new ProtocolException(e, 196, "Signature is not a correct PKCS7 signature.");
      }
    }

    // This is called after all of the data has been fed through ReadDecoded.
    public void FinishVerification() {
      // Order matters: leftover Write data must reach the hashes before FinalizeDigest runs in the
      // Verify call. Each hash is finalized here exactly once.
      try {
        if (bufferedCount > 0) {
          UpdateDigests(bufferData, 0, bufferedCount);
          output.VerifyChunk(bufferData, 0, bufferedCount);
        }
        // In multipart mode the CMS structure is parsed only now, from the collected signature
        // bytes.
        if (boundaryMarker.Length > 0) {
          signatureBytes = DecodeSignature(signatureBytes);
          contentInfo.DecodeOrThrow(signatureBytes);
        }
        // perform signature verification
        VerificationResult result = Verify(contentInfo, reporter, certificates, foundCertificates,
          FinalizeDigest(md5), FinalizeDigest(sha1), FinalizeDigest(sha256),
          FinalizeDigest(sha384), FinalizeDigest(sha512), FinalizeDigest(sha224));
        // These fields change only when Verify succeeds; after a failure the getters keep their
        // earlier values.
        digestAlgorithm = result.DigestAlgorithm;
        digest = result.Digest;
        signerCertificate = result.SignerCertificate;
        capabilities = result.Capabilities;
      }
      catch (Exception e) {
        // SftpException2 keeps its own code and description; other errors are reported as code
        // 196.
        if (e is SftpException2) {
          SftpException2 inpe = (SftpException2)e;
          throw new ProtocolException((Exception)inpe, inpe.GetCode(), inpe.GetDescription());
        }
        throw new ProtocolException(e, 196, SftpException2.GetErrorMessage(e));
      }
    }

    // parse the published data into a set of signatures
    private static VerificationResult Verify(ContentTypeSelector content, IReporter reporter, ObjectList certificates,
      ObjectList foundCertificates, byte[] md5, byte[] sha1, byte[] sha256,
      byte[] sha384, byte[] sha512, byte[] sha224) {
      // Checks the overall structure, then verifies one signer. With a single signer, its result
      // or error is returned directly; with several, the first one that verifies wins.
      VerificationResult signature;

      // Code 447 here means the decoder never saw a complete structure, for example when the
      // stream ended early.
      if (!content.IsComplete) {
        throw new ProtocolException(447, "No more data.");
      }
      if (!(content.ContentType.Content is SignedDataContent2)) {
        throw new ProtocolException(196, "Signature is not a correct PKCS7 signature.");
      }
      SignedDataContent2 signedContent = (SignedDataContent2)content.ContentType.Content;
      if (!(signedContent.SignerInfosField.ChildCount() > 0)) {
        throw new ProtocolException(196, "Message was signed by multiple signers, or none.");
      }
      // Exactly one digest algorithm is required, because the per-signer check always reads child
      // 0.
      if (signedContent.DigestAlgorithms.ChildCount() != 1) {
        throw new ProtocolException(196, "Signed message contained multiple message digests, or else none.");
      }

      if (signedContent.SignerInfosField.ChildCount() == 1) {
        signature = Verify(content, 0, reporter, certificates, foundCertificates,
          md5, sha1, sha256, sha384, sha512, sha224);
      }
      else {
        ProtocolException excepThrown = null;
        for (int i = 0; i < signedContent.SignerInfosField.ChildCount(); i++) {
          try {
            return Verify(content, i, reporter, certificates, foundCertificates,
              md5, sha1, sha256, sha384, sha512, sha224);
          }
          catch (ProtocolException e) {
            // Only the first signer's error is kept, so if every signer fails, that error is
            // thrown.
            if (i == 0) excepThrown = e;
          }
        }
        throw excepThrown;
      }
      return signature;
    }

    /// <summary>
    /// Verifies one SignerInfo: finds its certificate, chooses the content digest, checks any
    /// authenticated attributes, then compares the digest recovered from the signature with the
    /// expected value. Every failure leaves as a ProtocolException.
    /// </summary>
    private static VerificationResult Verify(ContentTypeSelector content, int index, IReporter reporter, ObjectList certificates,
      ObjectList foundCertificates, byte[] md5, byte[] sha1, byte[] sha256,
      byte[] sha384, byte[] sha512, byte[] sha224) {
      VerificationResult signature;
      try {
        signature = new VerificationResult();
        SignedDataContent2 signedContent = (SignedDataContent2)content.ContentType.Content;
        DigestAlgorithmIdentifier tde = (DigestAlgorithmIdentifier)signedContent.DigestAlgorithms.GetChild(0);
        SignerInfo si = (SignerInfo)signedContent.SignerInfosField.GetChild(index);

        // The signer's digest algorithm must equal the single algorithm listed in the signed data;
        // ComputeDigest and the digest choice below depend on it.
        bool same = si.IssuerItem.Algorithm.ObjectIdentifier == tde.Algorithm.ObjectIdentifier;
        if (!same) {
          throw new ProtocolException(220, "Mismatch in message digest algorithm information.");
        }

        // Only one signature algorithm identifier is accepted; any other is rejected with code
        // 220.
        same = si.DigestItem.Algorithm.ObjectIdentifier == "1.2.840.113549.1.1.1";
        if (!same) {
          throw new ProtocolException(220, "Message digest was encrypted with unknown algorithm.");
        }

        byte[] serialBytes = si.SidItem.SerialNumber.Content;
        // Hex of the serial read as a positive number. ToString drops leading zeros, so the loop
        // pads to two digits per byte. Example: bytes 00 0A give "A", padded to "000A".
        string issuerSerialNumber = new BigNumber(1, serialBytes).ToString(16).ToUpper();
        for (int n = issuerSerialNumber.Length; n < serialBytes.Length * 2; n++) {
          issuerSerialNumber = "0" + issuerSerialNumber;
        }

        byte[] encryptedDigest = si.SignatureItem.Content;

        // Builds the issuer name as "attr=value" pairs joined by ", ", in RDN order. This string
        // is used for reporting, certificate matching and store lookup.
        ObjectList rdns = si.SidItem.Issuer.Rdns.Items;
        string issuerName = "";
        for (int i = 0; i < rdns.GetCount(); i++) {
          RdnSequence2 rdn = (RdnSequence2)rdns.GetElementAt(i);
          ObjectList components = rdn.Items;
          for (int j = 0; j < components.GetCount(); j++) {
            NameComponent component = (NameComponent)components.GetElementAt(j);
            string atr = ((AsnObjectIdentifierElement)component.Encoder).ObjectIdentifier;
            string val;
            // Values with tag 30 are decoded as UTF-16BE; every other tag is read as UTF-8.
            if (component.InnerEncoder.Tag == 30) {
              val = PemCodec.DecodeText(component.InnerEncoder.Content, "UTF-16BE");
            }
            else {
              val = PemCodec.BytesToUtf8Text(component.InnerEncoder.Content);
            }
            // Quotes values that contain a comma, so the joined name cannot be split in the wrong
            // place.
            if (val.IndexOf(",") >= 0) {
              val = "\"" + val + "\"";
            }
            // OIDs that KeyCodec knows are replaced by their attribute names; unknown ones stay as
            // dotted OIDs.
            if (KeyCodec.GetAttributeName(atr) != null) {
              atr = KeyCodec.GetAttributeName(atr);
            }
            issuerName = issuerName + (issuerName.Length > 0 ? ", " : "") + atr + "=" + val;
          }
        }

        // The reporter hears the expected issuer and serial before any certificate lookup, so it
        // gets them even when the lookup fails.
        if (reporter != null) {
          reporter.ReportNote(issuerName, issuerSerialNumber);
        }

        // The first pass looks for a certificate whose issuer name matches exactly and whose
        // GetSignatureAlgorithm value equals the serial hex, ignoring case.
        Certificate cert = null;
        if (certificates != null && certificates.GetCount() > 0) {
          for (int i = 0; i < certificates.GetCount(); i++) {
            cert = (Certificate)certificates.GetElementAt(i);
            if (cert != null && cert.GetIssuerName() == issuerName &&
                cert.GetSignatureAlgorithm().ToUpper() == issuerSerialNumber.ToUpper()) break;
            cert = null;
          }
          //try by subject
          if (cert == null) {
            // The second pass looks for certificates whose friendly name is "*" and asks them to
            // load from a store by issuer and serial. A load failure is reported as code 201 with
            // the expected serial.
            for (int i = 0; i < certificates.GetCount(); i++) {
              cert = (Certificate)certificates.GetElementAt(i);
              if (cert != null && cert.GetFriendlyName() == "*") {
                try {
                  cert.LoadFromStore(issuerName, issuerSerialNumber);
                }
                catch (Exception) {
                  throw new ProtocolException(201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + issuerSerialNumber + ".");
                }
              }
              else cert = null;
            }
          }
          //if no search criteria matched, use the first certificate in the collection.
          if (cert == null) {
            // With a non-empty list, some certificate is always chosen; the serial check below
            // rejects it if it belongs to someone else.
            cert = (Certificate)certificates.GetElementAt(0);
          }
        }

        CertificateList parsedCert = null;
        // An empty or missing product tag leads to the branch that searches the certificates
        // embedded in the signed data.
        byte[] certData = (cert == null) ? SftpConnectionBase.EmptyBytes : cert.GetProductTag();
        if (certData != null && certData.Length != 0) {
          parsedCert = new CertificateList();
          parsedCert.DecodeOrThrow(certData);
          //The cert must match what we found in the signed data itself.
          same = ByteArraysEqual(parsedCert.Certificates.SerialNumber.Content, serialBytes);
          // A supplied certificate must carry the same serial bytes as the SignerInfo, compared
          // byte for byte.
          if (!same) {
            throw new ProtocolException(201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + issuerSerialNumber + ".");
          }
        }
        else {
          // Without a usable supplied certificate, the signed data must carry its own, or
          // verification fails with code 198.
          if (signedContent.CertificateItems.ChildCount() == 0) {
            throw new ProtocolException(198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + issuerSerialNumber + ".");
          }
          for (int i = 0; i < signedContent.CertificateItems.ChildCount(); i++) {
            ExtendedCertificateChoice c = (ExtendedCertificateChoice)signedContent.CertificateItems.GetChild(i);
            AsnElement certIn = null;
            if (c.Certificate != null) {
              certIn = c.Certificate;
            }
            else if (c.ExtendedCertificate != null) {
              certIn = c.ExtendedCertificate.Info.Certificate;
            }
            else {
              throw new ProtocolException(196, "Signed content contained an empty certificate.");
            }
            // The first embedded certificate whose serial matches becomes the signer's.
            // Certificates after it go into foundCertificates, and those before it are not kept.
            if (parsedCert == null) {
              same = ByteArraysEqual(((CertificateList)certIn).Certificates.SerialNumber.Content, serialBytes);
              if (same) {
                parsedCert = (CertificateList)certIn;
                certData = parsedCert.GetValueBytes();
              }
            }
            else {
              foundCertificates.Add(new Certificate(((CertificateList)certIn).GetValueBytes()));
            }
          }
          if (parsedCert == null) {
            throw new ProtocolException(201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + issuerSerialNumber + ".");
          }
        }

        AlgorithmPair publicKey = (AlgorithmPair)parsedCert.Certificates.PublicKeyInfo.PublicKey;
        // Recovers the signed block from the signature value with the certificate's public key
        // components; it is parsed as a digest structure further down.
        byte[] decryptedDigest = CharDecoder.DecryptSignature(encryptedDigest, publicKey.Algorithm.Content, publicKey.Parameters.Content);

        // Picks the content digest made for the signer's algorithm. For an algorithm outside these
        // six, Digest stays unset.
        string tdAlgorithm = tde.Algorithm.ObjectIdentifier;
        if (tdAlgorithm == "1.2.840.113549.2.5") {
          signature.DigestAlgorithm = "md5";
          signature.Digest = md5;
        }
        else if (tdAlgorithm == "1.3.14.3.2.26") {
          signature.DigestAlgorithm = "sha1";
          signature.Digest = sha1;
        }
        else if (tdAlgorithm == "2.16.840.1.101.3.4.2.1") {
          signature.DigestAlgorithm = "sha-256";
          signature.Digest = sha256;
        }
        else if (tdAlgorithm == "2.16.840.1.101.3.4.2.2") {
          signature.DigestAlgorithm = "sha-384";
          signature.Digest = sha384;
        }
        else if (tdAlgorithm == "2.16.840.1.101.3.4.2.3") {
          signature.DigestAlgorithm = "sha-512";
          signature.Digest = sha512;
        }
        else if (tdAlgorithm == "2.16.840.1.101.3.4.2.4") {
          signature.DigestAlgorithm = "sha-224";
          signature.Digest = sha224;
        }
        // actualDigest is the hash of the streamed content; computedDigest is the value that the
        // signature itself must match.
        byte[] actualDigest = PemCodec.CopyBytes(signature.Digest);
        byte[] computedDigest = null;

        //If there are no authenticated attributes, the message digest is computed on the entire contents of the signed message.
        if (!si.SerialItem.AcceptsInput) {
          computedDigest = actualDigest;
        }
        else {
          //With authenticated attributes present, the digest is computed over the attributes as an explicit SET OF.
          byte[] signerInfoAttribs = si.SerialItem.GetValueBytes();
          // The attributes are re-encoded and their first byte replaced before hashing; the value
          // is changed in place.
          signerInfoAttribs[0] = 0x31;
          computedDigest = ComputeDigest(signerInfoAttribs, tde.Algorithm.ObjectIdentifier);

          // Exactly one value of the message-digest attribute must equal the content hash, which
          // links the signed attributes to the streamed data.
          bool messageDigestAttribFound = false;
          for (int i = 0; i < si.SerialItem.ChildCount(); i++) {
            CipherFactory attribute = (CipherFactory)si.SerialItem.GetChild(i);
            if (((AsnObjectIdentifierElement)attribute.AttributeType).ObjectIdentifier == "1.2.840.113549.1.9.4") {
              AttributeValueSet attrValueSets = (AttributeValueSet)attribute.AttributeValues;
              if (attrValueSets.ChildCount() != 1) {
                throw new ProtocolException(196, "Could not find Message Digest in authenticatedAttributes.");
              }
              AsnElement attrValues = (AsnElement)attrValueSets.GetChild(0);
              AsnOctetStringElement messageDigestAttrVal = new AsnOctetStringElement();
              messageDigestAttrVal.DecodeOrThrow(attrValues.GetValueBytes());
              same = ByteArraysEqual(messageDigestAttrVal.Content, actualDigest);
              if (!same) {
                throw new ProtocolException(196, "Message digest mismatch in signature.");
              }
              messageDigestAttribFound = true;
            }
            else if (((AsnObjectIdentifierElement)attribute.AttributeType).ObjectIdentifier == "1.2.840.113549.1.9.15") {
              // This attribute is optional; only its first value is read, through
              // ParseCapabilities.
              AttributeValueSet attrValueSets = (AttributeValueSet)attribute.AttributeValues;
              if (attrValueSets.ChildCount() >= 1) {
                AsnElement attrValues = (AsnElement)attrValueSets.GetChild(0);
                signature.Capabilities = ParseCapabilities(attrValues.Content);
              }
            }
          }
          // Signed attributes without a message-digest attribute are rejected, because they would
          // not bind the content.
          if (!messageDigestAttribFound) {
            throw new ProtocolException(196, "Unable to find message digest in signature.");
          }
        }

        // The decoded block's DirectoryField holds the digest the signer actually signed.
        RsaKeyEncoder digestInfo = new RsaKeyEncoder();
        digestInfo.DecodeOrThrow(decryptedDigest);
        byte[] signedDigest = digestInfo.DirectoryField.Content;

        // The final check: the digest taken from the signature must equal computedDigest byte for
        // byte.
        bool similar = ByteArraysEqual(computedDigest, signedDigest);
        if (!similar) {
          throw new ProtocolException(196, "Signature is not valid!");
        }

        // Built from certData, which is either the supplied certificate's bytes or the matching
        // embedded certificate's encoding.
        signature.SignerCertificate = new Certificate(certData);
      }
      catch (Exception e) {
        // Same error mapping as in FinishVerification, so the outer Verify only ever sees
        // ProtocolException.
        if (e is SftpException2) {
          SftpException2 inpe = (SftpException2)e;
          throw new ProtocolException((Exception)inpe, inpe.GetCode(), inpe.GetDescription());
        }
        throw new ProtocolException(e, 196, SftpException2.GetErrorMessage(e));
      }
      return signature;
    }

    // collect the distinct algorithm names listed in the capabilities attribute
    private static string ParseCapabilities(byte[] data) {
      // Reads consecutive top-level elements, maps the first OID in each to a name, and keeps
      // names in first-seen order without duplicates. Example: names a, b, a give "a,b".
      ObjectList names = new ObjectList();
      while (data.Length > 0) {
        Asn1Reader reader = new Asn1Reader(data);
        reader.ReadHeader();
        // Stops at the first element whose tag lacks bit 16 or whose declared length runs past the
        // remaining data; anything already collected is kept.
        if ((reader.GetTag() & 16) != 16) break;
        if (reader.GetPosition() + reader.Length > data.Length) break;

        // Splits off one whole element (header plus body) and continues with the rest, so the loop
        // ends when data is used up.
        byte[] element = new byte[reader.GetPosition() + reader.Length];
        byte[] rest = new byte[data.Length - element.Length];
        NetworkHelpers.CopyArray(data, 0, element, 0, element.Length);
        NetworkHelpers.CopyArray(data, element.Length, rest, 0, rest.Length);
        data = rest;

        reader = new Asn1Reader(element);
        reader.EnterSequence();
        string name = KeyCodec.GetAlgorithmName(reader.ReadOid());
        bool found = false;
        for (int i = 0; i < names.GetCount(); i++) {
          if (object.Equals(names.GetElementAt(i), name)) {
            found = true;
            break;
          }
        }
        if (!found) {
          names.Add(name);
        }
      }

      string result = "";
      for (int i = 0; i < names.GetCount(); i++) {
        if (i == 0) result = result + names.GetElementAt(i);
        else result = result + "," + names.GetElementAt(i);
      }
      return result;
    }

    /// <summary>
    /// Batches content in bufferData. When the batch would reach the buffer size, the batch and the
    /// new bytes are hashed and forwarded together. Example: 65000 buffered + 600 new gives 65600 ≥
    /// 65536, so all 65600 are flushed.
    /// </summary>
    public void Write(byte[] buffer, int offset, int count) {
      if (!(bufferedCount + count < bufferData.Length)) {
        byte[] combined = new byte[bufferedCount + count];
        NetworkHelpers.CopyArray(bufferData, 0, combined, 0, bufferedCount);
        NetworkHelpers.CopyArray(buffer, offset, combined, bufferedCount, count);
        UpdateDigests(combined, 0, combined.Length);
        output.VerifyChunk(combined, 0, combined.Length);
        bufferedCount = 0;
      }
      else {
        NetworkHelpers.CopyArray(buffer, offset, bufferData, bufferedCount, count);
        bufferedCount = bufferedCount + count;
      }
    }

    // Parse the micalg and boundary parameters out of the Content-Type header
    private void ParseContentType(string header, string[] contentType, string[] boundary) {
      // Scans Content-Type fields in order and stops once both values are found. A value found in
      // an earlier field is not overwritten by a later one. Parameters after the first ';' are
      // parsed as name=value pairs.
      boundary[0] = "";
      contentType[0] = "";
      ObjectList headers = new ObjectList();
      HeaderCollection.ParseHeaders(headers, header);

      for (int nCount = 0; nCount < headers.GetCount(); nCount++) {
        NameValuePair field = (NameValuePair)headers.GetItemAt(nCount);
        if (field.MatchesName("Content-Type")) {
          // A field whose value starts with ';' (index 0) or has no ';' gives no parameters.
          if (!(contentType[0].Length > 0 && boundary[0].Length > 0)) {
            string line = field.GetValue();
            int paramCount = line.IndexOf(';');
            if (paramCount > 0) {
              ObjectList paramList = CookiePair.ParseCookieHeader(PemCodec.SubstringFrom(line, paramCount + 1).Trim());
              if (!(contentType[0].Length > 0)) {
                contentType[0] = CookiePair.GetCookieValue(paramList, "micalg");
              }
              if (!(boundary[0].Length > 0)) {
                boundary[0] = CookiePair.GetCookieValue(paramList, "boundary");
              }
            }
          }
          // got all values already?
          if (contentType[0].Length > 0 && boundary[0].Length > 0)
            break;
        }
      }
    }

    /// <summary>
    /// Two nulls count as equal; a null and a non-null array do not.
    /// </summary>
    public static bool ByteArraysEqual(byte[] first, byte[] second) {
      if (first == null && second == null) return true;
      if (first == null || second == null) return false;
      if (first.Length != second.Length) return false;
      for (int i = 0; i < first.Length; i++) {
        if (first[i] != second[i]) return false;
      }
      return true;
    }

    /// <summary>
    /// Maps the six supported digest OIDs to hash names; any other OID is rejected with
    /// SftpException2 code 220 before hashing.
    /// </summary>
    private static byte[] ComputeDigest(byte[] data, string algorithm) {
      string name = "";
      if (algorithm == "1.2.840.113549.2.5") {
        name = "md5";
      }
      else if (algorithm == "1.3.14.3.2.26") {
        name = "sha1";
      }
      else if (algorithm == "2.16.840.1.101.3.4.2.1") {
        name = "sha-256";
      }
      else if (algorithm == "2.16.840.1.101.3.4.2.2") {
        name = "sha-384";
      }
      else if (algorithm == "2.16.840.1.101.3.4.2.3") {
        name = "sha-512";
      }
      else if (algorithm == "2.16.840.1.101.3.4.2.4") {
        name = "sha-224";
      }
      else {
        throw new SftpException2(220, "Unable to compute message digest.");
      }
      try {
        return HashDigest.ComputeHash2(name, data);
      }
      catch (CryptographicException e) {
        throw new SftpException2(e);
      }
    }

    // base64-decode the signature block if it looks like text
    private static byte[] DecodeSignature(byte[] data) {
      // Looks at no more than the first 5000 bytes. If every one is printable (43 to 122) or a
      // space, tab, CR or LF, the block is base64-decoded; otherwise a copy is returned as binary.
      int limit = 5000;
      if (data.Length < 5000) limit = data.Length;
      for (int i = 0; i < limit; i++) {
        // Example: a byte of 200 is above 122, so the block is treated as binary.
        bool textual = (data[i] >= 43 || data[i] == 32 || data[i] == 13 || data[i] == 10 || data[i] == 9) && !(data[i] > 122);
        if (!textual) {
          return PemCodec.CopyBytes(data);
        }
      }
      return PemCodec.DecodeBase64Text(data);
    }

    /// <summary>
    /// Convenience form that hashes the whole array.
    /// </summary>
    private void UpdateDigests(byte[] buff) {
      UpdateDigests(buff, 0, buff.Length);
    }

    // update the digests of the signed content
    private void UpdateDigests(byte[] buff, int offset, int length) {
      // Every created hash gets the same bytes, so whichever algorithm Verify picks has seen all
      // of the content.
      try {
        //Update all non-null message-digest algorithms whether or not they will be used
        if (md5 != null) md5.TransformBlock(buff, offset, length, buff, 0);
        if (sha1 != null) sha1.TransformBlock(buff, offset, length, buff, 0);
        if (sha256 != null) sha256.TransformBlock(buff, offset, length, buff, 0);
        if (sha384 != null) sha384.TransformBlock(buff, offset, length, buff, 0);
        if (sha512 != null) sha512.TransformBlock(buff, offset, length, buff, 0);
        if (sha224 != null) sha224.TransformBlock(buff, offset, length, buff, 0);
      }
      catch (Exception) {
        throw new SftpException2(220, "Unable to calculate message digest.");
      }
    }

    /// <summary>
    /// Null input gives a null digest, which is how unused algorithms reach Verify. The empty final
    /// block closes the hash, so each one is used only once.
    /// </summary>
    private byte[] FinalizeDigest(HashAlgorithm hAlg) {
      if (hAlg == null) return null;
      try {
        byte[] empty = new byte[0];
        hAlg.TransformFinalBlock(empty, 0, 0);
      }
      catch (Exception) {
        throw new SftpException2(220, "Unable to calculate message digest.");
      }
      return CryptoHelper.GetHashValue(hAlg);
    }

    // turn bare line feeds into <CRLF>
    private static byte[] NormalizeLineEndings(byte[] data) {
      // First each LF becomes CRLF, which turns existing CRLF into CR CR LF; the second pass folds
      // those back. Example: "a\r\nb\nc" → "a\r\r\nb\r\nc" → "a\r\nb\r\nc".
      if (data == null || data.Length == 0) return data;
      ByteBuffer xS = new ByteBuffer();
      xS.SetBytes(data);
      xS.Replace(SftpConnectionBase.LineFeedBytes, SftpConnectionBase.CrLfBytes);
      byte[] doubledCR = { 13, 13, 10 };
      xS.Replace(doubledCR, SftpConnectionBase.CrLfBytes);
      return xS.ToArray();
    }

    /// <summary>
    /// Sets the process-wide ServicePointManager protocol choice, which affects connections made
    /// after the call.
    /// </summary>
    internal static void ConfigureSecurityProtocol(SecurityProtocolType protocol, int seed, char key) {
      ServicePointManager.SecurityProtocol = protocol;
    }

    /// <summary>
    /// Returns the UTC offset that the given zone reports for time.
    /// </summary>
    internal static TimeSpan GetTimeZoneOffset<T0>(T0 zone, DateTime time, int seed, char key) where T0 : TimeZone {
      return zone.GetUtcOffset(time);
    }
  }
}
