/*
 * Decodes one MIME part as it is written and stores the result. The constructor reads the part's
 * headers and picks a base64 decoder, a quoted-printable decoder or plain passthrough. It also
 * derives a cleaned file name and extension and chooses where the output goes: the caller's
 * stream, a newly reserved unique file in the cache folder, or an in-memory buffer. Write and
 * WriteBlock fill a 65536-byte buffer, and each time it fills, and once more on Close,
 * ProcessBuffer copies the raw bytes to the optional raw-copy file and sends them through the
 * decoder to the destination. Flush closes everything and, for in-memory output, captures the
 * decoded bytes that GetDecodedBytes returns.
 */
namespace QuadeRix {
    /// <summary>
    /// Handle the message on a fly.
    /// </summary>
    internal sealed class MimeDecodingStream : StreamWrapper {
        /// <summary>
        /// Receives an exact, undecoded copy of every buffered block before decoding; null when no
        /// raw-copy path was given.
        /// </summary>
        private FileWriteStream rawCopyStream;

        /// <summary>
        /// Number of bytes currently held in streamState.Buffer; ProcessBuffer resets it to zero.
        /// </summary>
        private int bufferPosition;

        /// <summary>
        /// Cleaned file name from Content-Disposition, or empty for a certificate-exchange part.
        /// </summary>
        private string fileName;

        /// <summary>
        /// At most one of the two decoders is created; when both are null the bytes pass through
        /// unchanged.
        /// </summary>
        private Base64Decoder base64Decoder;

        private QuotedPrintableDecoder quotedPrintableDecoder;

        /// <summary>
        /// Stays empty until Flush copies the in-memory output into it; a file or caller-supplied
        /// output leaves it empty.
        /// </summary>
        private byte[] decodedBytes;

        private MimeDecodingStreamData.State streamState;

        /// <summary>
        /// Initializes a new instance of the MimeDecodingStream class with the specified path and options.
        /// </summary>
        /// 
        /// <param name="cacheFolder">The path to the cache folder.</param>
        /// <param name="headers">MIME headers of the part.</param>
        /// <param name="decodeQuotedPrintable">Specifies whether quoted-printable content is decoded.</param>
        /// <param name="rawCopyPath">Path of the file that receives the undecoded data, or empty.</param>
        /// <param name="output">Output stream, or null.</param>
        /// <param name="listener">Receives details about the stored file.</param>
        /// 
        /// <exception cref="ConnectionException" />
        public MimeDecodingStream(string cacheFolder, string headers, bool decodeQuotedPrintable, string rawCopyPath, StreamWrapper output, IFileErrorSink listener) {
            streamState = new MimeDecodingStreamData.State();
            rawCopyStream = null;
            streamState.Output = null;
            bufferPosition = 0;
            streamState.Buffer = new byte[65536];
            streamState.ContentType = "";
            upperName = "";
            fileName = "";
            base64Decoder = null;
            quotedPrintableDecoder = null;
            decodedBytes = new byte[0];
            ElementList headerList = new ElementList();
            MessageParser2.ParseLines(headerList, headers);
            // The encoding chooses the decoder: base64 always decodes, quoted-printable decodes
            // only when decodeQuotedPrintable is set, and any other value leaves both decoders
            // null.
            string transferEncoding = TransferEventsBase.EncodeValue<string>(SmimeMessage.FindHeaderValue(headerList, "Content-Transfer-Encoding"), 'Ş', 325);
            if (TextHelper2.Matches<string, string>(transferEncoding, "base64", 914, 933)) {
                base64Decoder = new Base64Decoder();
            } else {
                if (decodeQuotedPrintable && TextHelper2.Matches<string, string>(transferEncoding, "quoted-printable", 291, 276)) {
                    quotedPrintableDecoder = new QuotedPrintableDecoder();
                }
            }
            streamState.ContentType = TransferEventsBase.EncodeValue<string>(SmimeMessage.FindHeaderValue(headerList, "Content-Type"), '}', 102);
            bool noFileName = false; bool renamed = false; bool pathChanged = false;
            // noFileName records that Content-Disposition gave no filename; renamed records that
            // CleanFileName changed a given name and is never set when there was none.
            string name = ExtractFileName(SmimeMessage.FindHeaderValue(headerList, "Content-Disposition"));
            noFileName = EncodingHelper.IsNullOrEmpty(name);

            string originalName = name; name = CleanFileName(name);
            if (!noFileName) {
                renamed = !TextHelper2.Matches<string, string>(originalName, name, 638, 585);
            }
            // A non-empty cache folder is created up front so the output file can be reserved
            // inside it.
            if (EncodeStream.GetStringLength<string>(cacheFolder, 20, 35) > 0) {
                FileWrapper folder = new FileWrapper(cacheFolder);
                folder.TryCreateDirectory();
            }
            string extension = ""; string basePath = "";
            // The default extension comes from the content type, tested in this order, so a type
            // containing both "x12" and "xml" gets ".x12" and a type matching none of the three
            // gets ".edi".
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(streamState.ContentType, "x12", 836, 812) > -1) {
                extension = ".x12";
            } else {
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(streamState.ContentType, "edifact", 314, 338) > -1) {
                    extension = ".edifact";
                } else {
                    if (ConnectionHandlerBase2.FindTextIndex<string, string>(streamState.ContentType, "xml", 195, 171) > -1) {
                        extension = ".xml";
                    } else {
                        extension = ".edi";
                    }
                }
            }
            // With a name, the text before the dot index becomes the base and the text from the
            // dot on replaces the default extension, so "order.xml" gives cacheFolder + "order"
            // and ".xml"; a name with no dot keeps its whole text and gets no extension.
            if (name != null && !TextHelper2.Matches<string, string>(name, "", 734, 745)) {
                int dot = 0;
                if ((dot = ConnectionHandlerBase2.FindTextIndex<string, string>(name, ".", 521, 609)) != -1) {
                    basePath = PathAndCryptoSupport.JoinPaths<string, string>(cacheFolder, EncodingHelper.Substring(name, 0, dot), 385, 425);
                    extension = EncodingHelper.SubstringFrom(name, dot);
                } else {
                    basePath = PathAndCryptoSupport.JoinPaths<string, string>(cacheFolder, name, 441, 401); extension = "";
                }
            } else {
                // Without a name the base is cacheFolder followed by DateTimeHelper.FormatDate's
                // result, and the content-type extension is kept.
                basePath = PathAndCryptoSupport.JoinPaths<string, string>(cacheFolder, DateTimeHelper.FormatDate(""), 529, 569);
            }
            fileName = name;
            // A certificate-exchange part is kept only in memory: clearing cacheFolder and output
            // forces the MemoryBufferStream branch below, and clearing fileName and listener
            // leaves no name and sends no listener report.
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(streamState.ContentType, 'b', 121), "application/ediint-cert-exchange+xml", 330, 290) > -1) {
                fileName = ""; cacheFolder = ""; listener = null; output = null;
            }
            // Destination priority is the caller's stream, then a unique file in the cache folder,
            // then memory; pathChanged is true when GetUniquePath returned something other than
            // the plain base + extension.
            if (output != null) {
                streamState.Output = output;
            } else {
                if (!TextHelper2.Matches<string, string>(cacheFolder, "", 781, 826)) {
                    try {
                        upperName = GetUniquePath(basePath, extension);
                        streamState.Output = new FileWriteStream(upperName);
                        pathChanged = !TextHelper2.Matches<string, string>(upperName, PathAndCryptoSupport.JoinPaths<string, string>(basePath, extension, 435, 404), 530, 549);
                    } catch (System.Exception error) {
                        // Any failure while reserving or opening the output file is reported as
                        // ConnectionException code 304 with the underlying message.
                        throw new ConnectionException(304, ConnectionException.GetExceptionText(error));
                    }
                } else {
                    streamState.Output = new MemoryBufferStream();
                }
            }
            try {
                if (EncodeStream.GetStringLength<string>(rawCopyPath, 106, 93) > 0) {
                    try {
                        rawCopyStream = new FileWriteStream(rawCopyPath, false);
                    } catch (System.Exception error) {
                        throw new ConnectionException(304, ConnectionException.GetExceptionText(error));
                    }
                }
                // Only listeners that also implement IExtendedRecorder are told the name, content
                // type and the three flags.
                if (listener != null && listener is IExtendedRecorder) {
                    ((IExtendedRecorder)listener).WriteFlags(fileName, streamState.ContentType, noFileName, renamed, pathChanged);
                }
            } catch (ConnectionException failure) {
                // When opening the raw copy or the listener report throws ConnectionException, the
                // outputs are flushed and any file at upperName is deleted before rethrowing, so
                // no stored file is left behind; errors during this cleanup are ignored.
                try {
                    streamState.Output.Flush();
                } catch (System.IO.IOException) {
                }
                try {
                    if (rawCopyStream != null) {
                        rawCopyStream.Flush();
                    }
                } catch (System.IO.IOException) {
                }
                try {
                    if (!EncodingHelper.IsNullOrEmpty(upperName)) {
                        FileWrapper file = new FileWrapper(upperName);
                        if (file.Exists()) {
                            file.TryRemove();
                        }
                    }
                } catch (System.Exception) {
                }
                throw failure;
            }
        }

        /// <summary>
        /// A full buffer is processed before the byte is stored, so bufferPosition never runs past
        /// the buffer.
        /// </summary>
        public override void Write(int value) {
            if (bufferPosition >= streamState.Buffer.Length) {
                ProcessBuffer();
            }
            streamState.Buffer[bufferPosition++] = (byte)value;
        }

        public override void Write(byte[] data) {
            WriteBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Copies in chunks no larger than the free buffer space; e.g. 100000 bytes into an empty
        /// 65536-byte buffer go as 65536, one ProcessBuffer call, then 34464.
        /// </summary>
        public override void WriteBlock(byte[] data, int offset, int count) {
            int written = 0;
            for (; written < count; ) {
                if (bufferPosition >= streamState.Buffer.Length) {
                    ProcessBuffer();
                }
                int chunk = MathHelper.ComputeMinimum(streamState.Buffer.Length - bufferPosition, count - written, 425, 431);
                UtilityHelpers.CopyArray(data, offset, streamState.Buffer, bufferPosition, chunk);
                bufferPosition += chunk; offset += chunk; written += chunk;
            }
        }

        /// <summary>
        /// Handles exactly bufferPosition bytes: the raw copy sees them undecoded, then the
        /// destination receives the decoder's output or the bytes themselves. The decoders get
        /// arbitrary 65536-byte cuts of the stream, so they must carry partial sequences across
        /// calls, as QuotedPrintableDecoder does with its pending bytes.
        /// </summary>
        private void ProcessBuffer() {
            if (rawCopyStream != null) {
                rawCopyStream.WriteBlock(streamState.Buffer, 0, bufferPosition);
            }
            if (base64Decoder != null) {
                streamState.Output.Write(base64Decoder.Decode(streamState.Buffer, 0, bufferPosition));
            } else {
                if (quotedPrintableDecoder != null) {
                    streamState.Output.Write(quotedPrintableDecoder.Decode(streamState.Buffer, 0, bufferPosition));
                } else {
                    streamState.Output.WriteBlock(streamState.Buffer, 0, bufferPosition);
                }
            }
            bufferPosition = 0;
        }

        /// <summary>
        /// The last partial buffer is processed before both streams close; without this the tail of
        /// the part would be lost.
        /// </summary>
        public override void Close() {
            ProcessBuffer();
            if (rawCopyStream != null) {
                rawCopyStream.Close();
            }
            streamState.Output.Close();
        }

        /// <summary>
        /// Flush is the terminating call: it runs Close and ignores its exceptions, then takes the
        /// in-memory output for GetDecodedBytes before flushing the streams.
        /// </summary>
        public override void Flush() {
            try {
                Close();
            } catch (System.Exception) {
            }
            if (streamState.Output is MemoryBufferStream) {
                decodedBytes = ((MemoryBufferStream)streamState.Output).ToArray2();
            }
            if (rawCopyStream != null) {
                rawCopyStream.Flush();
            }
            streamState.Output.Flush();
        }

        public byte[] GetDecodedBytes() {
            return decodedBytes;
        }

        public string GetContentType() {
            return streamState.ContentType;
        }

        public string GetFileName() {
            return fileName;
        }

        /// <summary>
        /// Path of the file created for the part, or empty when output went to the caller's stream
        /// or to memory.
        /// </summary>
        public string GetOutputPath() {
            return upperName;
        }

        /// <summary>
        /// Extracts file name from Content-Disposition.
        /// </summary>
        /// 
        /// <param name="contentDisposition">S/MIME Content-Disposition.</param>
        /// 
        /// <returns>File name or empty string if nothing found.</returns>
        private string ExtractFileName(string contentDisposition) {
            // Only text after a ';' at an index greater than zero is parsed as parameters, so
            // "attachment; filename=a.edi" yields "a.edi"; a value that starts with ';' or has
            // none is parsed whole.
            int separator = ConnectionHandlerBase2.FindTextIndex<string, string>(contentDisposition, ";", 53, 93);
            if (separator > 0) {
                contentDisposition = EncodingHelper.SubstringFrom(contentDisposition, separator + 1);
            }
            ElementList parameters = ParamEntry.ParseList(contentDisposition) as ElementList;
            string name = ParamEntry.FindValue(parameters, "filename");
            return name;
        }

        /// <summary>
        /// Generates unique fully qualified path by the source file name that doesn't exists.
        /// </summary>
        /// 
        /// <param name="path">File's path.</param>
        /// <param name="name">File's name.</param>
        /// 
        /// <returns>Unique path.</returns>
        private string GetUniquePath(string path, string name) {
            // A candidate is accepted only if it does not exist and TryCreateNewFile succeeds,
            // which reserves it before FileWriteStream opens it. Otherwise up to 1000 names are
            // tried, joined from base, "-duplicate-", the attempt number and the extension, e.g.
            // base "order" and ".xml" first try "order-duplicate-1.xml".
            string candidate = PathAndCryptoSupport.JoinPaths<string, string>(path, name, 691, 660);
            FileWrapper file = new FileWrapper(candidate);
            if (!file.Exists() && file.TryCreateNewFile()) {
                return candidate;
            }
            for (int attempt = 1; attempt <= 1000; attempt++) {
                candidate = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { path, "-duplicate-", attempt, name }, 254, '½');
                file = new FileWrapper(candidate);
                if (!file.Exists() && file.TryCreateNewFile()) {
                    break;
                }
            }
            return candidate;
        }

        /// <summary>
        /// Cleans file name.
        /// </summary>
        /// 
        /// <param name="name">File name that needs to be cleaned.</param>
        /// 
        /// <returns>File name without invalid characters.</returns>
        private string CleanFileName(string name) {
            TextBuffer2 text = new TextBuffer2();
            text.Set(name); int backslash = text.dk('\\');
            int slash = text.dk('/'); int last = backslash > slash ? backslash : slash;
            if (last >= 0) {
                text.db(last + 1);
            }
            // Removing these characters, or cutting at a separator above, is what the
            // constructor's renamed flag detects as a change.
            text.NX("?", ""); text.NX("<", ""); text.NX(">", "");
            text.NX(":", ""); text.NX("*", ""); text.NX("|", "");
            text.NX("\"", "");
            return text.GetText();
        }
    }
}
