/*
 * Models one MIME attachment part. Header values are kept in text buffers, and the content is held
 * in two temp-backed streams: sourceStream holds the transfer-encoded form and state.owner holds
 * the decoded form. EncodeContent and DecodeContent convert between them lazily, only when the
 * needed side is empty. BeginPart must run before any content call, because it creates both
 * streams in the given directory. For output, the code builds a header block once and caches it,
 * then emits the encoded content either in bulk through WriteAttachmentData or byte by byte
 * through ReadNextByte. ComputeDigest hashes the part according to the stored transform URI.
 */
namespace QuadeRix {
    internal sealed class MimeAttachment : EdiNodeBase {
        /// <summary>
        /// Transform URIs stored in state.footer. GetTransformMode and SetTransformMode map them to
        /// and from the three Mode constants below.
        /// </summary>
        public const string ContentSignatureTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Signature-Transform";

        public const string CompleteSignatureTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete-Signature-Transform";

        public const string CiphertextTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform";

        /// <summary>
        /// The Mode values are transform modes only. They are separate from contentMode, which the
        /// encoding code compares against the literal 2.
        /// </summary>
        public const int ModeContentSignature = 0;

        public const int ModeCompleteSignature = 1;

        public const int ModeCiphertext = 2;

        public const string ContentOnlyTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only";

        public const string CompleteTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete";

        /// <summary>
        /// The two content types IsXmlContentType accepts, compared ignoring case, before
        /// ComputeDigest canonicalizes the content.
        /// </summary>
        public const string TextXmlType = "text/xml";

        public const string ApplicationXmlType = "application/xml";

        private TextBuffer2 contentDescription;

        private TextBuffer2 contentType;

        private TextBuffer2 contentName;

        /// <summary>
        /// Starts at -1 and is usually filled from the parsed entity. Only the value 2 changes
        /// behaviour: it selects the BASE64 header and the MultiFormatCodec path.
        /// </summary>
        private int contentMode;

        private TextBuffer2 digestAlgorithm;

        /// <summary>
        /// Holds the transfer-encoded content. It is created by BeginPart and may be swapped for a
        /// fresh stream by DecryptStream when streaming is set.
        /// </summary>
        private TempBackedStream sourceStream;

        /// <summary>
        /// When set, this file is the preferred source for WriteBody, EncodeContent and
        /// non-streaming DecryptStream, ahead of state.owner.
        /// </summary>
        private StreamWrapper pendingFile;

        private StreamWrapper attachmentFile;

        private bool buffered;

        private bool streaming;

        private TextBuffer2 fileName;

        /// <summary>
        /// Cached serialized header block. It is built only while it is empty, so header changes
        /// made after the first build are not reflected in its bytes.
        /// </summary>
        private TextBuffer2 headerBytes;

        /// <summary>
        /// Index of the next byte ReadNextByte returns, counted across the header block followed by
        /// the encoded content.
        /// </summary>
        private long readPosition;

        private StreamWrapper readStream;

        private TextBuffer2 description;

        /// <summary>
        /// Shared holder for much of the part's state: key is the disposition, label the content
        /// location, y the filename header, header the content-type parameters, footer the
        /// transform URI, items the work directory, and owner the decoded stream. isDirty marks
        /// that BeginPart has run, isOpen is the compressed flag and isValid enables
        /// ClosePendingFile.
        /// </summary>
        private SefDocument.ParseState state;

        public MimeAttachment() {
            state = new SefDocument.ParseState();
            contentDescription = new TextBuffer2();
            state.key = new TextBuffer2();
            base.Agency = new TextBuffer2();
            state.label = new TextBuffer2();
            contentType = new TextBuffer2();
            contentName = new TextBuffer2();
            state.y = new TextBuffer2();
            state.header = new TextBuffer2();
            contentMode = -1;
            digestAlgorithm = new TextBuffer2();
            state.footer = new TextBuffer2();
            state.isOpen = false;
            state.items = new TextBuffer2();
            sourceStream = null;
            state.owner = null;
            pendingFile = null;
            state.isValid = true;
            attachmentFile = null;
            base.IsOpen = false;
            buffered = true;
            streaming = false;
            fileName = new TextBuffer2();
            headerBytes = new TextBuffer2();
            readPosition = 0L;
            readStream = null;
            description = new TextBuffer2();
            state.isDirty = false;
            // New parts default to the content-signature transform and a sha256 digest. Both can
            // be replaced later through their setters.
            SetTransformMode(0);
            digestAlgorithm.Set("sha256");
        }

        /// <summary>
        /// Stores the file name only. Its effect is in BeginPart, which opens the decoded stream
        /// from this name instead of a temp file.
        /// </summary>
        public MimeAttachment(string fileName) : this() {
            this.fileName.Set(fileName);
        }

        public MimeAttachment(string fileName, string contentType) : this(fileName) {
            SetContentType(contentType);
        }

        public MimeAttachment(string fileName, string contentType, string description) : this(fileName, contentType) {
            this.description.Set(description);
        }

        /// <summary>
        /// Only the first call has any effect, because isDirty guards it. Later calls keep the
        /// original directory and streams. The directory is remembered in state.items so that
        /// EncryptStream and DecryptStream can create further temp streams beside it.
        /// </summary>
        public void BeginPart(string directory) {
            if (!state.isDirty) {
                state.isDirty = true;
                state.items.Set(directory);
                sourceStream = new TempBackedStream(state.items.GetText(), "");
                // With a file name set, the decoded stream is built from that name. Otherwise it
                // is a temp stream in the directory, like sourceStream.
                if (fileName.GetLength() > 0) {
                    state.owner = new TempBackedStream(EdiHelpers.FormatAsString<object>(fileName, '\u009e', 216));
                } else {
                    state.owner = new TempBackedStream(state.items.GetText(), "");
                }
            }
        }

        public StreamWrapper GetAttachmentFile() {
            return attachmentFile;
        }

        public void SetAttachmentFile(StreamWrapper file) {
            attachmentFile = file;
        }

        public void CopyContentDescription(TextBuffer2 target) {
            target.bo(contentDescription);
        }

        public void SetContentDescription(string value) {
            contentDescription.Set(value);
        }

        public void CopyDisposition(TextBuffer2 target) {
            target.bo(state.key);
        }

        public string GetDisposition() {
            return state.key.GetText();
        }

        public void SetDisposition(string value) {
            state.key.Set(value);
        }

        public void CopyContentLocation(TextBuffer2 target) {
            target.bo(state.label);
        }

        public string GetLookupText() {
            return state.label.GetText();
        }

        public void SetContentLocation(string value) {
            state.label.Set(value);
        }

        public void CopyContentId(TextBuffer2 target) {
            target.bo(base.Agency);
        }

        public string GetContentId() {
            return base.Agency.GetText();
        }

        public void SetContentId(string value) {
            base.Agency.Set(value);
        }

        public void CopyContentType(TextBuffer2 target) {
            target.bo(contentType);
        }

        public string GetContentType() {
            return contentType.GetText();
        }

        public void SetContentType(string value) {
            contentType.Set(value);
        }

        /// <summary>
        /// Copies the encoded stream as it stands. Unlike WriteAttachmentData, it neither encodes
        /// nor rewinds first.
        /// </summary>
        public void WriteContentTo(TextBuffer2 output) {
            sourceStream.CopyTo(output);
        }

        public void SetFileName(string value) {
            fileName.Set(value);
        }

        public string GetFileName() {
            return fileName.GetText();
        }

        /// <summary>
        /// A pending file takes precedence over the decoded stream. IOExceptions from the decoded
        /// stream are rewrapped as ConnectionException, so callers see one exception type for I/O
        /// failures.
        /// </summary>
        public void WriteBody(TextBuffer2 output) {
            if (pendingFile != null) {
                XmlSecurityHelper.CopyStream(pendingFile, output);
            } else {
                try {
                    state.owner.CopyTo(output);
                } catch (System.IO.IOException ex) {
                    throw new ConnectionException(ex);
                }
            }
        }

        /// <summary>
        /// Collects the whole body in memory by running WriteBody into a fresh buffer, so it
        /// follows the same pending-file precedence.
        /// </summary>
        public byte[] GetDotNetLabelText() {
            TextBuffer2 body = new TextBuffer2();
            WriteBody(body);
            return body.ToArray();
        }

        public void WriteBytes(byte[] data) {
            WriteBytesRange(data, 0, data.Length);
        }

        /// <summary>
        /// Writes go to the decoded stream, and IOExceptions surface as ConnectionException,
        /// matching WriteBody.
        /// </summary>
        public void WriteBytesRange(byte[] data, int offset, int count) {
            try {
                state.owner.WriteRange(data, offset, count);
            } catch (System.IO.IOException ex) {
                throw new ConnectionException(ex);
            }
        }

        /// <summary>
        /// The previous decoded stream is finished before being replaced, so it should not be
        /// reused afterwards.
        /// </summary>
        public void SetOutputStream(TempBackedStream stream) {
            if (state.owner != null) {
                state.owner.Finish();
            }
            state.owner = stream;
        }

        /// <summary>
        /// Decodes lazily. When the decoded stream is empty but encoded bytes exist, they are
        /// decoded first, then the decoded stream is rewound so the returned stream reads from the
        /// start.
        /// </summary>
        public StreamWrapper GetOsMajorVersion() {
            if (state.owner.IsEmpty() && !sourceStream.IsEmpty()) {
                DecodeContent();
            }
            state.owner.Rewind();
            return state.owner.CreateWriter();
        }

        public void WriteSourceBytes(byte[] data) {
            sourceStream.WriteRange(data, 0, data.Length);
        }

        public void SetDescription(string value) {
            description.Set(value);
        }

        public string GetFrameworkLabel() {
            return description.GetText();
        }

        /// <summary>
        /// Appends raw bytes to the encoded side through a new stream from CreateReader, the same
        /// call the encoding code uses to obtain its write target.
        /// </summary>
        public void WriteEncoded(byte[] data, int offset, int count) {
            sourceStream.CreateReader().WriteBlock(data, offset, count);
        }

        /// <summary>
        /// A null or empty argument matches every part. Otherwise both ids pass through the same
        /// angle-bracket handling with "&lt;" and "&gt;" before a case-insensitive comparison.
        /// </summary>
        public bool MatchesContentId(string contentId) {
            if (EncodingHelper.IsNullOrEmpty(contentId)) {
                return true;
            }
            string ownId = base.Agency.GetText();
            if (!TextHelper2.Matches<string, string>(ownId, "<", 421, 413)) {
                ownId = TransferPump.ReplaceText<string, string, string>("<", ownId, ">", 'ƴ', 'ƿ');
            }
            if (!TextHelper2.Matches<string, string>(contentId, "<", 503, 463)) {
                contentId = TransferPump.ReplaceText<string, string, string>("<", contentId, ">", 'ƺ', 'Ʊ');
            }
            return EncodingHelper.EqualsIgnoreCaseText(ownId, contentId);
        }

        /// <summary>
        /// Writes up to five headers in a fixed order: Description, Disposition, ID, Location,
        /// Type. Each one appears only when its value is non-empty and ends with CRLF.
        /// ComputeDigest hashes this exact output for the complete-signature transform, so
        /// reordering it changes digests.
        /// </summary>
        private void WriteHeaders(TextBuffer2 output) {
            TextBuffer2 descriptionHeader = new TextBuffer2();
            CopyContentDescription(descriptionHeader);
            // The description is line-normalized before the emptiness test, so a value that
            // normalizes to nothing is omitted. The location is normalized only after its test.
            descriptionHeader.Set(MessageParser2.NormalizeLines(descriptionHeader.GetText()));
            if (descriptionHeader.GetLength() > 0) {
                output.Append("Content-Description: ");
                output.b(descriptionHeader.ToArray());
                output.b(EdiConstants2.CrLfBytes);
            }
            TextBuffer2 disposition = new TextBuffer2();
            CopyDisposition(disposition);
            if (disposition.GetLength() > 0) {
                output.Append("Content-Disposition: ");
                output.b(disposition.ToArray());
                output.b(EdiConstants2.CrLfBytes);
            }
            TextBuffer2 id = new TextBuffer2();
            CopyContentId(id);
            if (id.GetLength() > 0) {
                // Unless one of the checks against "<" and ">" holds, the id is wrapped in angle
                // brackets. For example, abc is written as Content-ID: <abc>.
                if (!(id.dE("<") || id.dy(">"))) {
                    TextBuffer2 wrapped = new TextBuffer2();
                    wrapped.Append("<");
                    wrapped.Append(id.GetText());
                    wrapped.Append(">");
                    id.bo(wrapped);
                }
                output.Append("Content-ID: ");
                output.b(id.ToArray());
                output.b(EdiConstants2.CrLfBytes);
            }
            TextBuffer2 location = new TextBuffer2();
            CopyContentLocation(location);
            if (location.GetLength() > 0) {
                location.Set(MessageParser2.NormalizeLines(location.GetText()));
                output.Append("Content-Location: ");
                output.b(location.ToArray());
                output.b(EdiConstants2.CrLfBytes);
            }
            TextBuffer2 type = new TextBuffer2();
            CopyContentType(type);
            if (type.GetLength() > 0) {
                output.Append("Content-Type: ");
                output.b(type.ToArray());
                output.b(EdiConstants2.CrLfBytes);
            }
        }

        public bool IsCompressed() {
            return state.isOpen;
        }

        public void SetCompressed(bool value) {
            state.isOpen = value;
        }

        public void SetDigestAlgorithm(string value) {
            digestAlgorithm.Set(value);
        }

        public void SetTransform(string value) {
            state.footer.Set(value);
        }

        public string GetTransform() {
            return state.footer.GetText();
        }

        /// <summary>
        /// Unknown or empty URIs fall back to ModeContentSignature, which mirrors the default
        /// branch of SetTransformMode.
        /// </summary>
        public int GetTransformMode() {
            int mode;
            if (state.footer.dn(ContentSignatureTransform)) {
                mode = ModeContentSignature;
            } else if (state.footer.dn(CompleteSignatureTransform)) {
                mode = ModeCompleteSignature;
            } else if (state.footer.dn(CiphertextTransform)) {
                mode = ModeCiphertext;
            } else {
                mode = ModeContentSignature;
            }
            return mode;
        }

        /// <summary>
        /// Any mode other than 1 or 2 stores the content-signature URI. For example,
        /// SetTransformMode(7) behaves like SetTransformMode(0).
        /// </summary>
        public void SetTransformMode(int mode) {
            switch (mode) {
                case 0:
                    state.footer.Set(ContentSignatureTransform);
                break;
                case 1:
                    state.footer.Set(CompleteSignatureTransform);
                break;
                case 2:
                    state.footer.Set(CiphertextTransform);
                break;
                default:
                    state.footer.Set(ContentSignatureTransform);
                break;
            }
        }

        /// <summary>
        /// Returns false if creating the hash, hashing the headers or hashing the stream throws,
        /// and true after the digest buffer has received hash.Hash. When useEncoded is true, the
        /// header block is also built and cached as a side effect.
        /// </summary>
        public bool ComputeDigest(TextBuffer2 digest, bool useEncoded) {
            if (useEncoded) {
                BuildHeaders();
            }
            System.Security.Cryptography.HashAlgorithm hash = null;
            try {
                hash = (System.Security.Cryptography.HashAlgorithm)CryptoHelper.CreateHashTransform(digestAlgorithm.GetText());
                // For the complete-signature transform, the header block from WriteHeaders plus a
                // CRLF sequence are hashed before the content. For the other transforms, only the
                // content is hashed.
                if (state.footer.dn(CompleteSignatureTransform)) {
                    TextBuffer2 headers = new TextBuffer2();
                    WriteHeaders(headers);
                    HashComputer.C<System.Security.Cryptography.HashAlgorithm>(hash, headers.ToArray(), 332, 281);
                    HashComputer.C<System.Security.Cryptography.HashAlgorithm>(hash, SessionBase.crLfBytesFull, 712, 669);
                }
            } catch (System.Security.Cryptography.CryptographicException) {
                return false;
            }
            TempBackedStream content;
            // Encoded mode hashes sourceStream and encodes first if it is empty. Decoded mode
            // hashes state.owner, decoding first unless the part is flagged as transformed.
            if (useEncoded) {
                if (sourceStream.IsEmpty()) {
                    EncodeContent();
                }
                content = sourceStream;
            } else {
                if (!IsTransformed()) {
                    DecodeContent();
                }
                content = state.owner;
            }
            content.Rewind();
            StreamWrapper reader = content.CreateWriter();
            // For text/xml or application/xml, the content is read out and passed with the C14N
            // URI to XmlSecurityHelper.DecryptXmlContent. The result is written back and the
            // stream rewound, and that is what gets hashed.
            if (IsXmlContentType(contentType.GetText())) {
                TextBuffer2 xml = new TextBuffer2();
                content.CopyTo(xml);
                string canonical = XmlSecurityHelper.DecryptXmlContent(xml.GetText(), "", "http://www.w3.org/TR/2001/REC-xml-c14n-20010315", "") as string;
                content.WriteBytes(EncodingHelper.EncodeDefault(canonical));
                content.Rewind();
                reader = content.CreateWriter();
            }
            try {
                MelmeTro.PortOps.SetFiles.ComputeStreamHash<System.IO.Stream, System.Security.Cryptography.HashAlgorithm>(hash, (System.IO.Stream)reader, 41, 10);
            } catch (System.Exception) {
                return false;
            }
            digest.P(hash.Hash);
            return true;
        }

        /// <summary>
        /// Copies content type, id and disposition, then scans ExtraHeaders for Content-Location
        /// and Content-Description. When a name repeats, the later header overwrites the earlier
        /// value. contentMode is taken from the entity here, which decides later encoding.
        /// </summary>
        public void LoadFromMessage(MimeEntity entity) {
            contentType.Set(entity.GetContentType());
            base.Agency.Set(entity.GetContentId());
            state.key.Set(entity.GetDispositionType());
            for (int i = 0; i < entity.ExtraHeaders.F(); i++) {
                TextAccumulator2 header = (TextAccumulator2)entity.ExtraHeaders.k(i);
                if (TextHelper2.Matches<string, string>(header.GetFrameworkLabel(), "Content-Location", 186, 141)) {
                    state.label.Set(header.GetBuffer());
                } else if (TextHelper2.Matches<string, string>(header.GetFrameworkLabel(), "Content-Description", 911, 952)) {
                    contentDescription.Set(header.GetBuffer());
                }
            }
            state.header.Set(entity.GetContentTypeParameters());
            contentMode = entity.GetOsMajorVersion();
            contentName.Set(entity.GetFrameworkLabel());
            state.y.Set(entity.GetFileName());
        }

        public void CopyHeaderLocation(TextBuffer2 target) {
            target.bo(state.header);
        }

        public string GetHeaderLocation() {
            return state.header.GetText();
        }

        public void SetContentMode(int mode) {
            contentMode = mode;
        }

        public int GetContentMode() {
            return contentMode;
        }

        /// <summary>
        /// Fills sourceStream from the pending file when one is set, otherwise from the rewound
        /// decoded stream. With contentMode 2 the work is handed to MultiFormatCodec in mode 1.
        /// Otherwise bytes are copied unchanged in 4096-byte chunks until Read returns zero or
        /// less.
        /// </summary>
        private void EncodeContent() {
            StreamWrapper input = GetPendingFile();
            if (input == null) {
                state.owner.Rewind();
                input = state.owner.CreateWriter();
            }
            StreamWrapper output = sourceStream.CreateReader();
            sourceStream.Flush();
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            codec.SetInputStream(input);
            codec.SetOutputStream(output);
            if (contentMode == 2) {
                codec.SetMode(1);
                codec.GetTimeoutValue();
            } else {
                byte[] buffer = new byte[4096];
                while (true) {
                    int read = input.Read(buffer);
                    if (read <= 0) {
                        break;
                    }
                    output.WriteBlock(buffer, 0, read);
                }
            }
        }

        /// <summary>
        /// Reverse of EncodeContent. It always reads from the rewound encoded stream, even when a
        /// pending file is set, and writes into the decoded stream with the same codec-or-copy
        /// choice based on contentMode.
        /// </summary>
        private void DecodeContent() {
            sourceStream.Rewind();
            StreamWrapper input = sourceStream.CreateWriter();
            StreamWrapper output = state.owner.CreateReader();
            state.owner.Flush();
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            codec.SetInputStream(input);
            codec.SetOutputStream(output);
            if (contentMode == 2) {
                codec.SetMode(1);
                codec.GetSyncObject();
            } else {
                byte[] buffer = new byte[4096];
                while (true) {
                    int read = input.Read(buffer);
                    if (read <= 0) {
                        break;
                    }
                    output.WriteBlock(buffer, 0, read);
                }
            }
        }

        /// <summary>
        /// Overwrites the disposition with "attachment" only when a content name or filename is
        /// present. For example, a name of a.xml with no filename appends only the "; name=" part.
        /// With neither present, the existing disposition is kept.
        /// </summary>
        private void BuildDisposition() {
            if (contentName.GetLength() > 0 || state.y.GetLength() > 0) {
                state.key.Set("attachment");
                if (contentName.GetLength() > 0) {
                    state.key.Append(PathAndCryptoSupport.JoinPaths<string, string>("; name=", contentName.GetText(), 398, 425));
                }
                if (state.y.GetLength() > 0) {
                    state.key.Append(PathAndCryptoSupport.JoinPaths<string, string>("; filename=", state.y.GetText(), 1022, 985));
                }
            }
        }

        /// <summary>
        /// Builds the header block once. After the headers it adds Content-Transfer-Encoding
        /// (BASE64 for contentMode 2, binary otherwise) and two CRLFs, where the second one ends
        /// the header section.
        /// </summary>
        private void BuildHeaders() {
            if (headerBytes.GetLength() == 0) {
                BuildDisposition();
                WriteHeaders(headerBytes);
                headerBytes.b(EncodingHelper.EncodeDefault("Content-Transfer-Encoding: "));
                if (contentMode == 2) {
                    headerBytes.b(EncodingHelper.EncodeDefault("BASE64"));
                } else {
                    headerBytes.b(EncodingHelper.EncodeDefault("binary"));
                }
                headerBytes.b(EdiConstants2.CrLfBytes);
                headerBytes.b(EdiConstants2.CrLfBytes);
            }
        }

        /// <summary>
        /// Emits the cached header block, encodes the content if sourceStream is still empty, then
        /// copies it from the start in 4096-byte chunks. sourceStream is finished at the end, so a
        /// second call cannot be assumed to find it usable.
        /// </summary>
        public void WriteAttachmentData(StreamWrapper output) {
            BuildHeaders();
            output.Write(headerBytes.ToArray());
            if (sourceStream.GetLength() <= 0L) {
                EncodeContent();
            }
            byte[] buffer = new byte[4096];
            sourceStream.Rewind();
            StreamWrapper reader = sourceStream.CreateWriter();
            while (true) {
                int read = reader.Read(buffer);
                if (read <= 0) {
                    break;
                }
                output.WriteBlock(buffer, 0, read);
            }
            sourceStream.Finish();
        }

        /// <summary>
        /// Returns one byte per call as an int. For example, with a 100-byte header block, calls 1
        /// to 100 return header bytes. Call 101 encodes the content if needed and opens the reader,
        /// and later calls read content until the reader's ReadByte signals the end. It returns -1
        /// when no content reader was opened.
        /// </summary>
        public int ReadNextByte() {
            BuildHeaders();
            int result;
            // Header bytes are served first; positions 0 to headerBytes.GetLength()-1 come from the built
            // header block, and every later position comes from the encoded content stream.
            if (readPosition >= 0L && readPosition < headerBytes.GetLength()) {
                result = headerBytes.ToArray()[(int)readPosition];
                readPosition++;
            } else {
                if (readPosition == headerBytes.GetLength()) {
                    if (sourceStream.GetLength() <= 0L) {
                        EncodeContent();
                    }
                    sourceStream.Rewind();
                    readStream = sourceStream.CreateWriter();
                }
                readPosition++;
                if (readStream == null) {
                    result = -1;
                } else {
                    result = readStream.ReadByte();
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes first so the decoded stream is current, then transforms it into a new temp
        /// stream in the BeginPart directory. The old stream is finished, and the new stream
        /// becomes the decoded side.
        /// </summary>
        public void EncryptStream(ByteBuffer key, string algorithm) {
            DecodeContent();
            TempBackedStream encrypted = new TempBackedStream(state.items.GetText(), "");
            state.owner.Rewind();
            XmlSecurityHelper.TransformStreams(state.owner.CreateWriter(), encrypted.CreateReader(), algorithm, key);
            state.owner.Finish();
            state.owner = encrypted;
        }

        /// <summary>
        /// In streaming mode, the encoded stream becomes the input: it takes over as state.owner,
        /// and a fresh encoded stream in the BeginPart directory receives the output. Otherwise the
        /// input is the pending file, or the rewound decoded stream when there is none. The output
        /// always lands in sourceStream, and state.owner is finished afterwards.
        /// </summary>
        public void DecryptStream(ByteBuffer key, string algorithm) {
            StreamWrapper input = null;
            if (streaming) {
                state.owner.Finish();
                state.owner = sourceStream;
                sourceStream = new TempBackedStream(state.items.GetText(), "");
            } else {
                input = GetPendingFile();
            }
            if (input == null) {
                state.owner.Rewind();
                input = state.owner.CreateWriter();
            }
            StreamWrapper output = sourceStream.CreateReader();
            XmlSecurityHelper.TransformStreamPair(input, output, algorithm, key);
            state.owner.Finish();
        }

        /// <summary>
        /// The transformed flag lives in the base class's IsOpen. ComputeDigest uses it to skip
        /// decoding.
        /// </summary>
        public bool IsTransformed() {
            return base.IsOpen;
        }

        public void SetTransformed(bool value) {
            base.IsOpen = value;
        }

        public bool GetIsBuffered() {
            return buffered;
        }

        public void SetBuffered(bool value) {
            buffered = value;
        }

        public void SetStreaming(bool value) {
            streaming = value;
        }

        public StreamWrapper GetPendingFile() {
            return pendingFile;
        }

        public void SetPendingFile(StreamWrapper file) {
            pendingFile = file;
        }

        /// <summary>
        /// Does nothing when closing is disabled through SetCloseEnabled(false). An IOException
        /// from Flush is ignored, and the reference is cleared either way, so WriteBody and
        /// EncodeContent fall back to the decoded stream.
        /// </summary>
        public void ClosePendingFile() {
            if (state.isValid && pendingFile != null) {
                try {
                    pendingFile.Flush();
                } catch (System.IO.IOException) {
                }
                pendingFile = null;
            }
        }

        /// <summary>
        /// Built from the content id, ":" and the content type through TransferPump.ReplaceText.
        /// </summary>
        public override string ToString() {
            return TransferPump.ReplaceText<string, string, string>(base.Agency.GetText(), ":", contentType.GetText(), 'ϴ', 'Ͽ');
        }

        /// <summary>
        /// Needs both streams to exist, so it fails if BeginPart never ran. It also closes the
        /// pending file under the same close-enabled rule.
        /// </summary>
        public void CloseAll() {
            sourceStream.Finish();
            state.owner.Finish();
            ClosePendingFile();
        }

        public void CopyContentName(TextBuffer2 target) {
            target.bo(contentName);
        }

        public string GetContentName() {
            return contentName.GetText();
        }

        public void SetContentName(string value) {
            contentName.Set(value);
        }

        public void CopyFileNameHeader(TextBuffer2 target) {
            target.bo(state.y);
        }

        public string GetFileNameHeader() {
            return state.y.GetText();
        }

        public void SetFileNameHeader(string value) {
            state.y.Set(value);
        }

        /// <summary>
        /// Only exact matches ignoring case qualify. A value with parameters such as "text/xml;
        /// charset=utf-8" does not.
        /// </summary>
        public static bool IsXmlContentType(string value) {
            return EncodingHelper.EqualsIgnoreCaseText(value, TextXmlType) || EncodingHelper.EqualsIgnoreCaseText(value, ApplicationXmlType);
        }

        public bool IsCloseEnabled() {
            return state.isValid;
        }

        public void SetCloseEnabled(bool value) {
            state.isValid = value;
        }
    }
}
