/*
 * Moves MIME part bodies into and out of the connector. MimePartReader is a write-only stream that
 * stages one part's body in 64 KiB chunks, can copy the raw bytes to a second file, decodes base64
 * or quoted-printable content, and passes the result to a caller's stream, a uniquely named file
 * or an in-memory buffer, chosen from the part headers. SignedPartStream is a read-only stream
 * that wraps content in a multipart body: it emits an opening boundary, passes the content
 * through, then appends a PKCS#7 signature part built by its static helpers.
 * QuotedPrintableDecoder is the incremental decoder MimePartReader uses, carrying incomplete
 * escapes from one chunk to the next.
 */
using System;
using System.IO;
using System.Collections;
using System.Net.Mail;
using System.Net.Security;

using MelmeTro;

namespace AS2Connector34y
{    
    /// <summary>
    /// Sink for one part body; every write lands in the staging buffer and only FlushBuffer moves
    /// bytes onward, so callers must Flush or Close before the destination is complete.
    /// </summary>
    internal sealed class MimePartReader : EdiStream
    {
        /// <summary>
        /// Shared per-part state as used here: y is the staging buffer, W the destination, M the
        /// optional raw copy, H the base64 decoder and B the output file path.
        /// </summary>
        Rc2ParametersEncoder.KeyState state = new Rc2ParametersEncoder.KeyState();
        /// <summary>
        /// Count of valid bytes in the staging buffer; it is reset to 0 after each flush.
        /// </summary>
        private int position;
        /// <summary>
        /// Set only when quoted-printable decoding was requested and the header asks for it; base64
        /// takes precedence through state.H.
        /// </summary>
        private QuotedPrintableDecoder quotedPrintableDecoder = null;
        /// <summary>
        /// Stays empty unless Close finds an in-memory StreamBuffer destination.
        /// </summary>
        private byte[] decodedBody = new byte[0];
        
        /// <summary>
        /// Order matters: headers are parsed first, then decoding, content type and file name are
        /// fixed, then the destination and copy are opened, and any ConnectorException2 raised from
        /// the copy or notification step undoes the opened writers and the created file before it
        /// propagates.
        /// </summary>
        public MimePartReader(string outputDirectory, string headers, bool decodeQuotedPrintable, string copyPath, EdiStream target, ContextBase context)
        {
            SegmentArrayList headerList = null;
            bool noFileName = false, fileNameChanged = false, pathChanged = false;
            string extension = null;

            state.M = null;
            state.W = null;
            position = 0;
            // A staging buffer of 65536 bytes means each decoder call sees at most 64 KiB.
            state.y = new byte[65536];
            NameText = "";
            state.B = "";
            DisplayText = "";
            state.H = null;
            quotedPrintableDecoder = null;

            decodedBody = new byte[0];
            headerList = new SegmentArrayList();
            MimeHeaders.ParseInto(headerList, headers);

            string transferEncoding = GetTaskCommand.TransformString<string>(SmimeMessage.JoinHeaders(headerList, "Content-Transfer-Encoding"), '\u00B3', '\u008A');

            // Base64 decoding is chosen regardless of decodeQuotedPrintable; any other transfer
            // encoding leaves both decoders null, so bytes pass through as written.
            if (ConnectorBase.AreEqual<string, string>(transferEncoding, "base64", 756, '\u02CD'))
            {
                state.H = new Base64Decoder();
            }
            else if (decodeQuotedPrintable && ConnectorBase.AreEqual<string, string>(transferEncoding, "quoted-printable", 642, '\u02BB'))
            {
                quotedPrintableDecoder = new QuotedPrintableDecoder();
            }

            // NameText keeps the Content-Type value; it drives the default extension, the
            // certificate-exchange test and GetContentType.
            NameText = GetTaskCommand.TransformString<string>(SmimeMessage.JoinHeaders(headerList, "Content-Type"), '\u001C', '%');

            string fileName = GetFileNameFromDisposition(SmimeMessage.JoinHeaders(headerList, "Content-Disposition"));

            // noFileName is judged before sanitizing, and fileNameChanged only when a name was
            // present, so a missing name is never reported as changed.
            noFileName = CertificateCodec.IsNullOrEmpty(fileName);
            string originalFileName = fileName;
            fileName = SanitizeFileName(fileName);
            if (!noFileName)
            {
                fileNameChanged = !ConnectorBase.AreEqual<string, string>(originalFileName, fileName, 210, '\u00EB');
            }

            // The output directory is created only for a non-empty path; an empty path later
            // selects the in-memory destination.
            if (HashDeriveBytes.GetStringLength<string>(outputDirectory, '\u0133', '\u0120') > 0)
            {
                new SafeFile(outputDirectory).TryCreateDirectory();
            }

            extension = "";

            string basePath = "";

            // The tests run in order x12, edifact, xml with .edi as the fallback; this default
            // extension only survives when the part has no file name, because a named file
            // replaces it below.
            if (StringIndexer.b<string, string>(NameText, "x12", 1009, 982) > -1)
            {
                extension = ".x12";
            }
            else if (StringIndexer.b<string, string>(NameText, "edifact", 366, 329) > -1)
            {
                extension = ".edifact";
            }
            else if (StringIndexer.b<string, string>(NameText, "xml", 390, 417) > -1)
            {
                extension = ".xml";
            }
            else
            {
                extension = ".edi";
            }

            // With a file name, the name is split at the dot position into a base joined to the
            // output directory and an extension taken from the dot on; a name without a dot gets
            // no extension.
            if (fileName != null && !ConnectorBase.AreEqual<string, string>(fileName, "", 448, '\u01F9'))
            {
                int dot = StringIndexer.b<string, string>(fileName, ".", 407, 432);
                if (dot != -1)
                {
                    basePath = As2FileTransfer.CombinePaths<string, string>(outputDirectory, CertificateCodec.SliceString(fileName, 0, dot), 421, '\u01CC');
                    extension = CertificateCodec.SkipChars(fileName, dot);
                }
                else
                {
                    basePath = As2FileTransfer.CombinePaths<string, string>(outputDirectory, fileName, 977, '\u03B8');
                    extension = "";
                }
            }
            else
            {
                // Without a file name, the base is the current time text from HttpDate.FormatNow
                // inside the output directory, with the content-type extension.
                basePath = As2FileTransfer.CombinePaths<string, string>(outputDirectory, HttpDate.FormatNow(""), 136, '\u00E1');
            }

            DisplayText = fileName;
            // A certificate-exchange part clears the output directory, target and context, so its
            // body always goes to an in-memory StreamBuffer, no file is created, no notification
            // is sent and GetFileName returns an empty string.
            if (StringIndexer.b<string, string>(GetTaskCommand.TransformString<string>(NameText, '\u03F3', '\u03CA'), "application/ediint-cert-exchange+xml", 423, 384) > -1)
            {
                DisplayText = "";
                outputDirectory = "";
                context = null;
                target = null;
            }

            // Destination precedence: an explicit target wins, then an empty output directory
            // selects memory, otherwise a file at a unique path is opened.
            if (target != null)
            {
                state.W = target;
            }
            else if (ConnectorBase.AreEqual<string, string>(outputDirectory, "", 818, '\u030B'))
            {
                state.W = new StreamBuffer();
            }
            else
            {
                try
                {
                    // pathChanged is true when the plain base plus extension was taken and a
                    // -duplicate-N name had to be used instead.
                    state.B = GetUniquePath(basePath, extension);
                    state.W = new LocalFileWriter(state.B);
                    pathChanged = !ConnectorBase.AreEqual<string, string>(state.B, ContextHelper.JoinStrings<string, string>(basePath, extension, '\u00EB', '\u00A2'), 799, '\u0326');
                }
                catch (Exception ex)
                {
                    // Any failure picking or opening the output file is rethrown as error 304 with
                    // the inner message.
                    throw new ConnectorException2(304, ConnectorException2.GetMessage(ex));
                }
            }

            try
            {
                // The copy file receives the raw bytes before decoding, see FlushBuffer.
                if (HashDeriveBytes.GetStringLength<string>(copyPath, '\u0122', '\u0131') > 0)
                {
                    try
                    {
                        state.M = new LocalFileWriter(copyPath, false);
                    }
                    catch (Exception ex)
                    {
                        throw new ConnectorException2(304, ConnectorException2.GetMessage(ex));
                    }
                }

                // The context hears the final display name, content type and the three naming
                // flags only when it is a qP.
                if (context != null && context is qP)
                {
                    ((qP) context).NoOpNotifyFull(DisplayText, NameText, noFileName, fileNameChanged, pathChanged);
                }
            }
            catch (ConnectorException2 error)
            {
                // Cleanup closes both writers while ignoring IOException, deletes the output file
                // if one was created, then rethrows the original error.
                try
                {
                    state.W.Close();
                }
                catch (System.IO.IOException ) { }
                try
                {
                    if (state.M != null)
                    {
                        state.M.Close();
                    }
                }
                catch (System.IO.IOException ) { }

                try 
                {
                    if (!CertificateCodec.IsNullOrEmpty(state.B))
                    {
                        SafeFile file = new SafeFile(state.B);
                        if (file.Exists())
                        {
                            file.TryDelete();
                        }
                    }
                }
                catch (System.Exception ) { } 
                throw error;
            }
        }

        /// <summary>
        /// Stores the low byte of value; a full buffer is flushed first, so the buffer never
        /// overruns.
        /// </summary>
        public override void Write(int value)
        {
            if (position >= state.y.Length)
            {
                this.FlushBuffer();
            }
            byte[] buffer = state.y;
            buffer[position++] = (byte)value;
        }
        public override void Write(byte[] data)
        {
            WriteBytes(data, 0, data.Length);
        }
        /// <summary>
        /// Copies in pieces that fit the remaining buffer space; for example with 65000 bytes
        /// buffered and count 1000, 536 bytes fill the buffer, it is flushed, then the last 464
        /// bytes start a new chunk.
        /// </summary>
        public override void WriteBytes(byte[] data, int offset, int count)
        {
            int written = 0;   
            while (written < count)
            {
                if (position >= state.y.Length)
                {
                    this.FlushBuffer();
                }
                int chunk = MelmeTro.As2connectorOps.CheckLicense.MinOf(state.y.Length - position, count - written, '\u03CE', 1018);

                TimeUtilities.CopyArray(data, offset, state.y, position, chunk);
                position += chunk;
                offset += chunk;
                written += chunk;
            }
        }

        /// <summary>
        /// Sends the staged bytes on, then empties the buffer; it is called when the buffer is full
        /// and from Flush.
        /// </summary>
        private void FlushBuffer()
        {
            // The copy writer gets the still-encoded bytes, so it mirrors the part body exactly as
            // received.
            if (state.M != null)
            {
                state.M.WriteBytes(state.y, 0, position);
            }

            if (state.H != null)
            {
                // Decoders are fed one chunk at a time; the quoted-printable decoder holds back a
                // split escape until the next chunk.
                state.W.Write(state.H.Decode(state.y, 0, position));
            }
            else if (quotedPrintableDecoder != null)
            {
                state.W.Write(quotedPrintableDecoder.DecodeQuotedPrintable(state.y, 0, position));
            }
            else
            {
                state.W.WriteBytes(state.y, 0, position);
            }

            position = 0;
        }

        /// <summary>
        /// Pushes any staged bytes through the decoders before flushing the copy and destination
        /// writers.
        /// </summary>
        public override void Flush()
        {
            this.FlushBuffer();
            if (state.M != null)
            {
                state.M.Flush();
            }
            state.W.Flush();
        }

        public override void Close()
        {
            // A failing flush is swallowed so both writers are still closed.
            try 
            {
                this.Flush();
            }
            catch (System.Exception ) { }

            // The in-memory contents are captured before the destination is closed, so
            // GetDecodedBody is only meaningful after Close.
            if (state.W is StreamBuffer)
            {
                this.decodedBody = ((StreamBuffer) state.W).ToByteArray();
            }

            if (state.M != null)
            {
                state.M.Close();
            }
            state.W.Close();
        }

        public byte[] GetDecodedBody()
        {
            return decodedBody;
        }

        public string GetContentType()
        {
            return NameText;
        }

        public string GetFileName()
        {
            return DisplayText;
        }

        /// <summary>
        /// Empty when the body went to a target stream or to memory, since state.B is only set for
        /// a file destination.
        /// </summary>
        public string GetOutputPath()
        {
            return state.B;
        }

        /// <summary>
        /// Returns null when there is no filename parameter or its value is not a string.
        /// </summary>
        private string GetFileNameFromDisposition(string disposition)
        {
            // A separator result above 0 drops everything up to and including it, so only the
            // parameters are parsed; 0 or -1 leaves the whole value.
            int separator = StringIndexer.b<string, string>(disposition, ";", 343, 368);
            if (separator > 0)
            {
                disposition = CertificateCodec.SkipChars(disposition, separator + 1);
            }
            System.Collections.ArrayList parameters = HeaderParameter.ParseList(disposition);
            object value = HeaderParameter.FindValue(parameters as SegmentArrayList, "filename");
            return value as string;
        }

        /// <summary>
        /// Tries base plus extension, then base-duplicate-1 up to base-duplicate-1000, for example
        /// out/report.x12, then out/report-duplicate-1.x12; a candidate is taken only when it does
        /// not exist and TryCreateNew succeeds.
        /// </summary>
        private string GetUniquePath(string basePath, string extension)
        {
            string path = ContextHelper.JoinStrings<string, string>(basePath, extension, '\u0278', '\u0231');
            SafeFile file = new SafeFile(path);

            if (!file.Exists() && file.TryCreateNew())
            {
                return path;
            }
            int attempt;
            for (attempt = 1; attempt <= 1000; attempt++)
            {
                path = (string) BlobHolder.JoinStrings(new object[] { basePath, "-duplicate-", attempt, extension }, 805, '\u0335');
                file = new SafeFile(path);

                if (!file.Exists() && file.TryCreateNew())
                {
                    break;
                }
            }

            return path;
        }

        /// <summary>
        /// The larger of the results for backslash and slash marks the last separator and P is
        /// applied from the index after it; then each of ? &lt; &gt; : * | and the double quote is
        /// passed to L with an empty replacement. The constructor compares the result with the
        /// input to set fileNameChanged.
        /// </summary>
        private string SanitizeFileName(string value)
        {
            HeaderEntry buffer = new HeaderEntry();
            buffer.L(value);
            int backslash = buffer.cF('\\');
            int slash = buffer.cF('/');
            int last = backslash > slash ? backslash : slash;
            if (last >= 0)
            {
                buffer.P(last + 1);
            }
            buffer.L("?", "");
            buffer.L("<", "");
            buffer.L(">", "");
            buffer.L(":", "");
            buffer.L("*", "");
            buffer.L("|", "");
            buffer.L("\"", "");

            object result = buffer.b();
            return result as string;
        }
    }

    /// <summary>
    /// Source stream that yields the opening boundary, the wrapped content and then a signature
    /// part with the closing boundary, building each segment lazily in ReadNextChunk.
    /// </summary>
    internal sealed class SignedPartStream : EdiStream
    {
        /// <summary>
        /// stage walks 0 for the opening boundary, 1 for content, 3 for the signature trailer and 4
        /// for end of stream.
        /// </summary>
        private int digestAlgorithm = 0, position = 0, stage = 0;
        private bool binary, includeCertificates;
        private byte[] buffer;
        private string boundary;
        private Certificate secondCertificate;
        /// <summary>
        /// As used here: S is the wrapped input, g the count of valid bytes in buffer and B the
        /// signing certificate.
        /// </summary>
        private HmacSha256.StreamState state = new HmacSha256.StreamState();

        /// <summary>
        /// IsComplete holds signedAttributes and IsValid holds includeChain; Sign reads both back
        /// when building the signature.
        /// </summary>
        internal SignedPartStream(InputStream input, string boundary, bool binary, bool signedAttributes, bool includeCertificates, bool includeChain, int digestAlgorithm, Certificate signingCertificate, Certificate secondCertificate)
        {
            state.S = null;
            this.digestAlgorithm = 0;
            IsValid = true;
            state.g = 0;
            buffer = null;
            position = 0;
            this.boundary = "";
            stage = 0;
            state.B = null;
            this.secondCertificate = null;

            state.S = input;
            this.boundary = boundary;
            this.binary = binary;
            IsComplete = signedAttributes;
            this.includeCertificates = includeCertificates;
            IsValid = includeChain;

            this.digestAlgorithm = digestAlgorithm;
            state.B = signingCertificate;
            this.secondCertificate = secondCertificate;
        }

        /// <summary>
        /// Refills only when the current segment is used up and returns -1 once a refill yields no
        /// bytes.
        /// </summary>
        public override int ReadByte()
        {
            if (position >= state.g)
            {
                ReadNextChunk();
                if (state.g == 0)
                {
                    return -1;
                }
            }
            return buffer[position++];
        }

        public override int FillBuffer(byte[] data)
        {
            return ReadBytes(data, 0, data.Length);
        }

        /// <summary>
        /// Keeps copying across segment boundaries until count is met; at the end it returns a
        /// short count, or 0 rather than -1 when nothing was left.
        /// </summary>
        public override int ReadBytes(byte[] data, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                if (position >= state.g)
                {
                    ReadNextChunk();
                }
                if (state.g <= 0)
                {
                    break;
                }
                int chunk = MelmeTro.As2connectorOps.CheckLicense.MinOf(count - total, state.g - position, '\u0168', 348);
                TimeUtilities.CopyArray(buffer, position, data, offset + total, chunk);
                total += chunk;
                position += chunk;
            }
            return total;
        }

        /// <summary>
        /// Counts the bytes left in the current segment plus what the input reports, never below 0.
        /// </summary>
        public override int ComputeLength()
        {
            int remaining = state.g - position + state.S.ComputeLength();
            return remaining > 0 ? remaining : 0;
        }

        public override void Close()
        {
            state.S.Close();
        }

        /// <summary>
        /// Prepares the next segment; leaving g at 0 signals end of stream to the readers.
        /// </summary>
        private void ReadNextChunk()
        {
            position = 0;
            state.g = 0;
            if (stage == 0)
            {
                buffer = CertificateCodec.EncodeDefault("--" + boundary + "\r\n");
                state.g = buffer.Length;
                stage = 1;
                return;
            }
            if (stage == 1)
            {
                // Content is read 64 KiB at a time; when the input yields nothing the stage
                // becomes 3 and falls through in the same call, so the trailer is ready without an
                // empty round.
                buffer = new byte[65536];
                state.g = state.S.FillBuffer(buffer);
                if (state.g > 0)
                {
                    return;
                }
                stage = 3;
            }
            if (stage == 3)
            {
                // Trailer layout: CRLF, boundary, headers for smime.p7s, a blank line, the
                // signature, a blank line and the closing boundary ending in --.
                ByteBuffer part = new ByteBuffer();
                part.Append(ComponentBase.CrLfBytes);
                part.AppendString("--" + boundary);
                part.Append(ComponentBase.CrLfBytes);
                part.AppendString("Content-Type: application/pkcs7-signature;  \tname=\"smime.p7s\"\r\n");
                part.AppendString("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
                if (binary)
                {
                    part.AppendString("Content-Transfer-Encoding: binary\r\n\r\n");
                }
                else
                {
                    part.AppendString("Content-Transfer-Encoding: base64\r\n\r\n");
                }
                // x() on the input is called only after the content has been read to its end, and
                // only when a digest algorithm is set.
                object digest = null;
                if (digestAlgorithm != 0)
                {
                    digest = state.S.x();
                }
                byte[] signature = Sign(digest as byte[]);
                // Binary mode appends raw signature bytes; otherwise the TransformRange result is
                // appended, matching the base64 header written above.
                part.Append(binary ? signature : CertificateCodec.TransformRange(signature, 0, signature.Length, true));
                part.Append(ComponentBase.DoubleCrLfBytes);
                part.AppendString("--" + boundary + "--");
                part.Append(ComponentBase.CrLfBytes);
                buffer = part.ToArray();
                state.g = buffer.Length;
                // Stage 4 matches no branch, so the next ReadNextChunk leaves g at 0 and reading
                // ends.
                stage = 4;
            }
        }

        public byte[] Sign(byte[] data)
        {
            return CreateSignedData(data, state.B, digestAlgorithm, IsComplete, includeCertificates, IsValid, secondCertificate);
        }

        /// <summary>
        /// Builds one or two signer infos over the same data, puts them into a signed-data
        /// structure with optional certificates, and wraps that in a ContentInfo whose W result is
        /// the returned bytes.
        /// </summary>
        public static byte[] CreateSignedData(byte[] data, Certificate certificate, int digestAlgorithm, bool signedAttributes, bool includeCertificates, bool includeChain, Certificate secondCertificate)
        {
            try {
                X509Certificate3 parsedCertificate = ParseCertificate(certificate);

                X509Certificate3 parsedSecond = secondCertificate == null ? null : ParseCertificate(secondCertificate);

                // An unknown algorithm number raises error 194 before any signing is done.
                DigestAlgorithmIdentifier digestOid = GetDigestOid(digestAlgorithm);

                MimeEnvelope signerInfo = BuildSignerInfo(data, digestOid, signedAttributes, parsedCertificate, certificate);

                MimeEnvelope secondSignerInfo = secondCertificate == null ? null : BuildSignerInfo(data, digestOid, signedAttributes, parsedSecond, secondCertificate);

                PlainEnvelope signedData = new PlainEnvelope();
                signedData.VersionField.u = 1;
                signedData.ContentType.Append(digestOid);
                // The encapsulated content type is the PKCS#7 data OID and its content is an
                // Asn1Null.
                signedData.Payload.Payload.u = "1.2.840.113549.1.7.1";
                signedData.Payload.Content.anb = new Asn1Null();
                signedData.Payload.Content.F(false);
                // The certificate set gets the first signer's certificate and chain, then the
                // second signer's.
                if (includeCertificates)
                {
                    ExtendedCertificateSet certificates = new ExtendedCertificateSet();
                    AddCertificates(certificates, certificate, parsedCertificate, includeChain);
                    if (secondCertificate != null)
                    {
                        AddCertificates(certificates, secondCertificate, parsedSecond, includeChain);
                    }
                    signedData.Signature = certificates;
                }
                signedData.Signature.F(includeCertificates);
                signedData.Trailer.Append(signerInfo);
                if (secondCertificate != null)
                {
                    signedData.Trailer.Append(secondSignerInfo);
                }

                // The outer ContentInfo carries the PKCS#7 signedData OID.
                ContentInfo contentInfo = new ContentInfo();
                contentInfo.Payload.u = "1.2.840.113549.1.7.2";
                contentInfo.Content.anb = signedData;

                return (byte[]) contentInfo.W();
            }
            catch (System.Exception ex)
            {
                // ConnectorException2 passes through unchanged, so codes such as 194 or 10280
                // survive; anything else becomes error 220 with the inner message.
                if (ex is ConnectorException2)
                {
                    throw (ConnectorException2) ex;
                }
                throw new ConnectorException2(220, "Unable to prepare signature: " + ConnectorException2.GetMessage(ex));
            }
        }

        /// <summary>
        /// With signedAttributes, data is placed in the message-digest attribute next to
        /// content-type and signing-time attributes, and the digest of the encoded attributes is
        /// signed instead; without them, data itself goes into the signed digest info.
        /// </summary>
        public static MimeEnvelope BuildSignerInfo(byte[] data, DigestAlgorithmIdentifier digestAlgorithm, bool signedAttributes, X509Certificate3 certificate, Certificate signingCertificate)
        {
            MimeEnvelope signerInfo = new MimeEnvelope();
            if (signedAttributes)
            {
                signerInfo.SignaturePart.F(true);
                CompositeCodec contentTypeAttribute = new CompositeCodec();
                contentTypeAttribute.Header.u = "1.2.840.113549.1.9.3";

                PrimitiveEncoderBase contentTypeValue = new PrimitiveEncoderBase();
                contentTypeValue.u = "1.2.840.113549.1.7.1";
                contentTypeAttribute.Payload.Append(contentTypeValue);
                signerInfo.SignaturePart.Append(contentTypeAttribute);

                CompositeCodec signingTimeAttribute = new CompositeCodec();
                signingTimeAttribute.Header.u = "1.2.840.113549.1.9.5";
                fM signingTime = new fM();
                signingTime.s();
                signingTimeAttribute.Payload.Append(signingTime);
                signerInfo.SignaturePart.Append(signingTimeAttribute);

                CompositeCodec digestAttribute = new CompositeCodec();
                digestAttribute.Header.u = "1.2.840.113549.1.9.4";
                
                DataEncoderBase digestValue = new DataEncoderBase();
                digestValue.ahh = data;
                digestAttribute.Payload.Append(digestValue);
                signerInfo.SignaturePart.Append(digestAttribute);

                byte[] encodedAttributes = (byte[]) signerInfo.SignaturePart.W();
                // The first byte, the tag, is overwritten with 49 (0x31, the DER SET tag) before
                // hashing, so the digest covers the attributes with the SET tag whatever tag they
                // carry inside the signer info.
                encodedAttributes[0] = 49;
                data = ComputeDigest(encodedAttributes, digestAlgorithm.u.u);
            }
            // The digest info pairs the algorithm with the value to sign; its encoding is passed
            // to Q together with the signing certificate's RSA exponent and modulus, and Q's
            // result is stored as the signature bytes.
            RandomNameEnvelope digestInfo = new RandomNameEnvelope();
            digestInfo.Header.u = digestAlgorithm.u;
            digestInfo.Table.ahh = data;
            object signature = KeyUnwrapper.Q(digestInfo.W(), signingCertificate.GetRsaExponent(), signingCertificate.GetRsaModulus(), true);

            signerInfo.Preamble.u = 1;
            signerInfo.Identifier.p = certificate.TbsCertificate.P;
            signerInfo.Identifier.y = certificate.TbsCertificate.v;
            signerInfo.Boundary = digestAlgorithm;
            // The signature algorithm is recorded as the rsaEncryption OID.
            signerInfo.DataPart.u.u = "1.2.840.113549.1.1.1";
            signerInfo.Trailer.ahh = signature as byte[];
            return signerInfo;
        }

        /// <summary>
        /// Maps 1 to SHA-1, 2 to MD5, 4 to SHA-256, 5 to SHA-384, 6 to SHA-512 and 3 to SHA-224;
        /// any other number raises error 194.
        /// </summary>
        public static DigestAlgorithmIdentifier GetDigestOid(int algorithm)
        {
            DigestAlgorithmIdentifier identifier = new DigestAlgorithmIdentifier();
            if (algorithm == 1)
            {
                identifier.u.u = "1.3.14.3.2.26";
            }
            else if (algorithm == 2)
            {
                identifier.u.u = "1.2.840.113549.2.5";
            }
            else if (algorithm == 4)
            {
                identifier.u.u = "2.16.840.1.101.3.4.2.1";
            }
            else if (algorithm == 5)
            {
                identifier.u.u = "2.16.840.1.101.3.4.2.2";
            }
            else if (algorithm == 6)
            {
                identifier.u.u = "2.16.840.1.101.3.4.2.3";
            }
            else if (algorithm == 3)
            {
                identifier.u.u = "2.16.840.1.101.3.4.2.4";
            }
            else
            {
                throw new ConnectorException2(194, "Unrecognized hash algorithm.");
            }
            return identifier;
        }

        /// <summary>
        /// Any parse failure becomes error 10280 with two values from the source certificate in the
        /// message.
        /// </summary>
        public static X509Certificate3 ParseCertificate(Certificate source)
        {
            X509Certificate3 certificate = new X509Certificate3();
            try
            {
                certificate.Q(source.GetItemData());
            }
            catch (System.Exception)
            {
                throw new ConnectorException2(10280, "Unable to parse certificate.(Issuer=" + source.GetThumbprint() + ", SerialNum=" + source.GetSignatureAlgorithm() + ")");
            }
            return certificate;
        }

        public static void AddCertificates(ExtendedCertificateSet certificates, Certificate certificate, X509Certificate3 parsedCertificate, bool includeChain) 
        {
            ExtendedCertificateOrCertificate entry = new ExtendedCertificateOrCertificate();
            entry.CertificateField = parsedCertificate;
            certificates.Append(entry);
            Certificate[] chain = (includeChain ? certificate.GetCertificateChain() : null) as Certificate[];
            if (chain != null) 
            {
                int index;
                // The loop starts at index 1, so chain[0] is not added from the chain; the
                // certificate itself was already appended above.
                for (index = 1; index < chain.Length; index++) 
                {
                    ExtendedCertificateOrCertificate chainEntry = new ExtendedCertificateOrCertificate();
                    chainEntry.CertificateField = ParseCertificate(chain[index]);
                    certificates.Append(chainEntry);
                }
            }
        }

        /// <summary>
        /// Maps the same OIDs that GetDigestOid emits back to hash names; an unknown OID raises
        /// error 220 and a CryptographicException is wrapped in ConnectorException2.
        /// </summary>
        private static byte[] ComputeDigest(byte[] data, string oid)
        {
            string algorithm = "";
            if (ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.2.5", 620, '\u0255'))
            {
                algorithm = "md5";
            }
            else if (ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.26", 668, '\u02A5'))
            {
                algorithm = "sha1";
            }
            else if (ConnectorBase.AreEqual<string, string>(oid, "2.16.840.1.101.3.4.2.1", 288, '\u0119'))
            {
                algorithm = "sha-256";
            }
            else if (ConnectorBase.AreEqual<string, string>(oid, "2.16.840.1.101.3.4.2.2", 197, '\u00FC'))
            {
                algorithm = "sha-384";
            }
            else if (ConnectorBase.AreEqual<string, string>(oid, "2.16.840.1.101.3.4.2.3", 963, '\u03FA'))
            {
                algorithm = "sha-512";
            }
            else if (ConnectorBase.AreEqual<string, string>(oid, "2.16.840.1.101.3.4.2.4", 547, '\u021A'))
            {
                algorithm = "sha-224";
            }
            else
            {
                throw new ConnectorException2(220, "Unable to compute message digest.");
            }
            try
            {
                object digest = HashComputer.ComputeHash2(algorithm, data);
                return digest as byte[];
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                throw new ConnectorException2(ex);
            }
        }
    }

    /// <summary>
    /// Decodes quoted-printable in chunks, keeping the bytes of an escape split at a chunk end for
    /// the next call.
    /// </summary>
    internal sealed class QuotedPrintableDecoder
    {
        /// <summary>
        /// Bytes left undecoded by the previous call, always the start of an incomplete escape.
        /// </summary>
        internal byte[] pending = new byte[0];

        public QuotedPrintableDecoder() { }
       
        public byte[] DecodeQuotedPrintable(byte[] data, int offset, int count)
        {
            // Leftover bytes are put in front of the new chunk so an escape split across calls is
            // decoded whole.
            byte[] input = new byte[pending.Length + count];

            TimeUtilities.CopyArray(pending, 0, input, 0, pending.Length);
            TimeUtilities.CopyArray(data, offset, input, pending.Length, count);

            ByteBuffer output = new ByteBuffer();

            int position = 0;

            byte[] pair = new byte[2];
            while (position < input.Length)
            {
                int next = position;
                int current = input[next++];
                // 61 is '=', the escape introducer.
                if (current == 61)
                {
                    // An escape cut off at the end breaks with position still on the '=', so the
                    // whole escape moves to pending.
                    if (next >= input.Length)
                    {
                        break;
                    }
                    int first = input[next++];

                    // A second '=' must be followed by CR LF and a further byte, which becomes the
                    // first hex digit; fewer than three bytes after it defers to the next call,
                    // and anything but CR LF is a protocol error.
                    if (first == 61)
                    {
                        if (next + 2 >= input.Length)
                        {
                            break;
                        }
                        
                        if (input[next++] == 13 && input[next++] == 10)
                        {
                            first = input[next++];
                        }
                        else
                        {
                            throw new ConnectorException2(1, "Protocol error.");
                        }
                    }

                    pair[0] = (byte) first;
                    if (next >= input.Length) 
                    {
                        break;
                    }
                    pair[1] = input[next++];

                    // '=' followed by CR LF is a soft line break and produces no output.
                    if (pair[0] == 13 && pair[1] == 10) 
                    {
                        position = next;
                        continue;
                    }

                    // Both characters must be 0-9, A-F or a-f, checked as ASCII codes.
                    if (((pair[0] >= 48 && pair[0] <= 57) || (pair[0] >= 65 && pair[0] <= 70) || (pair[0] >= 97 && pair[0] <= 102))
                        && ((pair[1] >= 48 && pair[1] <= 57) || (pair[1] >= 65 && pair[1] <= 70) || (pair[1] >= 97 && pair[1] <= 102)))
                    {
                        // Letters subtract 87 (lower case) or 55 (upper case) and digits 48; for
                        // example =4A gives 4 in the high nibble and 10 in the low nibble, so 74
                        // is output.
                        int decoded = (byte) (((pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48)) << 4) & 240);
                        decoded |= (byte) ((pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48)) & 15);
                        output.AppendInt32(decoded);
                    }
                    else
                    {
                        throw new ConnectorException2(1, "Protocol error.");
                    }
                }
                else
                {
                    // Any byte other than '=' is copied unchanged, including bare CR and LF.
                    output.AppendInt32(current);
                }
                position = next;
            }

            // Whatever follows position is kept for the next call; after a full decode this is an
            // empty array.
            pending = CertificateCodec.SliceBytes(input, position, input.Length - position);
            object result = output.ToArray();
            return (byte[]) result;
        }
    }

}
