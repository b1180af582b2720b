/*
 * Takes an inbound message body written in arbitrary chunks and buffers it 64 KiB at a time. Each
 * time that buffer is emptied, the raw bytes go to an optional copy file, and the base64- or
 * quoted-printable-decoded bytes (or the bytes unchanged) go to one output. The constructor does
 * all setup from the header text: it picks the decoder from Content-Transfer-Encoding, records
 * Content-Type, derives a file name from Content-Disposition and chooses the output, which is the
 * caller's stream, a new uniquely named file in the directory, or an in-memory buffer. Close must
 * run to push the last buffered bytes. Flush calls Close and then, for the in-memory case, copies
 * the decoded body into messageInfo so GetBodyBytes can return it.
 */
namespace SFTPConnector10U
{
   using System;
   using MelmeTro.SftpconnectorOps;

   /// <summary>Receives an inbound message body and stores it, decoded, in a file or in memory.</summary>
   internal sealed class EdiintMessageStream : ChainedStream
   {
        /// <summary>Holds the content type, the file names and the decoded data of the message.</summary>
        private Adler32Checksum.ChecksumState messageInfo = new Adler32Checksum.ChecksumState();

        /// <summary>Receives the decoded content.</summary>
        private ChainedStream decodedStream = null;

        /// <summary>Represents the number of bytes waiting in the input buffer.</summary>
        private int pendingCount = 0;

        /// <summary>Holds the bytes written but not yet decoded.</summary>
        private byte[] inputBuffer = new byte[65536];

        /// <summary>Decodes base64 content, if the message uses it.</summary>
        private Base64Decoder base64Decoder = null;

        /// <summary>Decodes quoted-printable content, if the message uses it.</summary>
        private QuotedPrintableDecoder quotedPrintableDecoder = null;

        public EdiintMessageStream(string directory, string headers, bool decodeQuotedPrintable, string rawFile, ChainedStream target, IReporter reporter)
        {
            // Every field is reset first, so the body and the two path fields read as empty unless
            // a later step sets them.
            base.Cipher = null;
            this.decodedStream = null;
            this.messageInfo.name = "";
            this.messageInfo.description = "";
            this.messageInfo.path = "";
            this.base64Decoder = null;
            this.quotedPrintableDecoder = null;
            this.messageInfo.data = new byte[0];
            // The headers have to be parsed (Content-Transfer-Encoding at the very least)
            ObjectList headerList = new ObjectList();
            HeaderCollection.ParseHeaders(headerList, headers);
            string transferEncoding = SetOfAttributeEntries.ReadEnvironmentVariable<string>(SmimeMessage.ExtractHeaderValue(headerList, "Content-Transfer-Encoding"), 292, 336);
            // Only base64, and quoted-printable when decodeQuotedPrintable is set, pick a decoder;
            // any other or missing encoding leaves both decoders null, and WriteBuffered passes
            // the bytes through unchanged.
            if (CodeLengthEncoder.AreStringsEqual<string, string>(transferEncoding, "base64", 'Ȓ', 550))
            {
                this.base64Decoder = new Base64Decoder();
            }
            else if (decodeQuotedPrintable && CodeLengthEncoder.AreStringsEqual<string, string>(transferEncoding, "quoted-printable", '͕', 865))
            {
                this.quotedPrintableDecoder = new QuotedPrintableDecoder();
            }

            string contentType = SetOfAttributeEntries.ReadEnvironmentVariable<string>(SmimeMessage.ExtractHeaderValue(headerList, "Content-Type"), 1020, 904);
            this.messageInfo.name = contentType;
            bool noFileName = false;
            bool fileNameChanged = false;
            bool fileRenamed = false;
            // noFileName is taken before sanitizing, and fileNameChanged compares the name before
            // and after SanitizeFileName; both are used only for the IExtendedReporter call below.
            string fileName = this.ParseDispositionFileName(SmimeMessage.ExtractHeaderValue(headerList, "Content-Disposition"));
            noFileName = PemCodec.IsNullOrEmpty(fileName);
            string originalName = fileName;
            fileName = SanitizeFileName(fileName);
            if (!noFileName)
            {
                fileNameChanged = !CodeLengthEncoder.AreStringsEqual<string, string>(originalName, fileName, 'ϱ', 965);
            }

            // The directory is created only when a non-empty one is given; an empty directory
            // means no output file.
            if (HttpFileReceiver.GetStringLength<string>(directory, 219, '\u008E') > 0)
            {
                new RemoteFile(directory).CreateDirectories();
            }

            string extension = "";
            string basePath = "";
            // The default extension comes from substrings of the Content-Type tested in this
            // order, so application/edi-x12 gives .x12 and a type matching none of them gives
            // .edi.
            if (TextSearchHelper.FindTextIndex<string, string>(this.messageInfo.name, "x12", 239, 133) > -1)
            {
                extension = ".x12";
            }
            else if (TextSearchHelper.FindTextIndex<string, string>(this.messageInfo.name, "edifact", 667, 753) > -1)
            {
                extension = ".edifact";
            }
            else if (TextSearchHelper.FindTextIndex<string, string>(this.messageInfo.name, "xml", 56, 82) > -1)
            {
                extension = ".xml";
            }
            else
            {
                extension = ".edi";
            }

            // A file name from the header overrides that extension: order.x12 gives the directory
            // combined with order plus extension .x12, while a name without a dot, such as order,
            // gives no extension at all.
            if (fileName != null && !CodeLengthEncoder.AreStringsEqual<string, string>(fileName, "", 'ý', 201))
            {
                int dot;
                if ((dot = TextSearchHelper.FindTextIndex<string, string>(fileName, ".", 28, 118)) != -1)
                {
                    basePath = ProfileOperation.CombinePaths<string, string>(directory, PemCodec.Substring(fileName, 0, dot), 'Ü', 153);
                    extension = PemCodec.SubstringFrom(fileName, dot);
                }
                else
                {
                    basePath = ProfileOperation.CombinePaths<string, string>(directory, fileName, '³', 246);
                    extension = "";
                }
            }
            else
            {
                // With no file name, the base name comes from HttpDateTime.FormatDefault and the
                // content-type extension is kept.
                basePath = ProfileOperation.CombinePaths<string, string>(directory, HttpDateTime.FormatDefault(""), 'á', 164);
            }

            this.messageInfo.path = fileName;
            // A certificate-exchange message never reaches a file, a caller stream or the
            // reporter: clearing directory and target here sends the body into the in-memory
            // buffer below, and GetContentId then returns an empty string.
            if (TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(this.messageInfo.name, 926, 1002), "application/ediint-cert-exchange+xml", 24, 114) > -1)
            {
                this.messageInfo.path = "";
                directory = "";
                reporter = null;
                target = null;
            }

            // Output choice in priority order: the caller's target, then a new file in the
            // directory, then an in-memory StreamBuffer, which is the only case where Flush fills
            // messageInfo.data.
            if (target != null)
            {
                this.decodedStream = target;
            }
            else if (!CodeLengthEncoder.AreStringsEqual<string, string>(directory, "", 'ƒ', 422))
            {
                try
                {
                    // GetUniqueFileName creates the file it picks; fileRenamed is true when that
                    // path differs from basePath plus extension, e.g.
                    // directory/order-duplicate-1.x12 instead of directory/order.x12.
                    this.messageInfo.description = this.GetUniqueFileName(basePath, extension);
                    this.decodedStream = new Credentials(this.messageInfo.description);
                    fileRenamed = !CodeLengthEncoder.AreStringsEqual<string, string>(this.messageInfo.description, StringJoiner.JoinStrings<string, string>(basePath, extension, 676, '˖'), 'ǉ', 509);
                } catch (Exception error)
                {
                    throw new SftpException2(304, SftpException2.i(error));
                }
            }
            else
            {
                this.decodedStream = new StreamBuffer();
            }

            try
            {
                // The raw copy, kept in base.Cipher when rawFile is non-empty, receives the bytes
                // before any decoding.
                if (HttpFileReceiver.GetStringLength<string>(rawFile, 35, 'v') > 0)
                {
                    try
                    {
                        base.Cipher = new Credentials(rawFile, false);
                    } catch (Exception error)
                    {
                        throw new SftpException2(304, SftpException2.i(error));
                    }
                }

                if (reporter != null && reporter is IExtendedReporter)
                {
                    ((IExtendedReporter)reporter).ReportFlags(this.messageInfo.path, this.messageInfo.name, noFileName, fileNameChanged, fileRenamed);
                }
            } catch (SftpException2 failure)
            {
                // The output stream is already open at this point, so both streams are flushed
                // with I/O errors ignored, and TryCreate is called on the output file if it
                // exists, before the caught exception is rethrown.
                try
                {
                    this.decodedStream.Flush();
                } catch (System.IO.IOException)
                {
                }

                try
                {
                    if (base.Cipher != null)
                    {
                        base.Cipher.Flush();
                    }
                } catch (System.IO.IOException)
                {
                }

                try
                {
                    if (PemCodec.IsNullOrEmpty(this.messageInfo.description) == false)
                    {
                        RemoteFile file = new RemoteFile(this.messageInfo.description);
                        if (file.Exists())
                        {
                            file.TryCreate();
                        }
                    }
                } catch (Exception)
                {
                }

                throw failure;
            }
        }

        public override void Write(int b)
        {
            // The buffer is emptied before a byte is stored, not after, so it can sit completely
            // full until the next write or Close.
            if (pendingCount >= inputBuffer.Length)
            {
                WriteBuffered();
            }

            byte[] buffer = inputBuffer;
            int index;
            pendingCount = (index = pendingCount) + 1;
            buffer[index] = (byte)b;
        }

        public override void Write(byte[] b)
        {
            WriteBlock(b, 0, b.Length);
        }

        public override void WriteBlock(byte[] b, int c, int k)
        {
            // Copies in pieces no larger than the free space left, emptying the buffer whenever it
            // is full; with 40000 bytes pending, a 100000-byte block goes in as 25536, 65536 and
            // 8928 bytes, with two flushes in between.
            int total = 0;
            while (total < k)
            {
                if (pendingCount >= inputBuffer.Length)
                {
                    WriteBuffered();
                }

                int count = MelmeTro.SftpconnectorOps.Util.GetMinimum(inputBuffer.Length - pendingCount, k - total, 819, 'ͳ');
                NetworkHelpers.CopyArray(b, c, inputBuffer, pendingCount, count);
                pendingCount += count;
                c += count;
                total += count;
            }
        }

        /// <summary>Writes the buffered bytes to the raw copy as they are and to the output decoded.</summary>
        private void WriteBuffered()
        {
            if (base.Cipher != null)
            {
                base.Cipher.WriteBlock(inputBuffer, 0, pendingCount);
            }

            // Each flush hands the decoder one chunk, and the quoted-printable decoder carries an
            // escape split across chunks over to its next call.
            if (base64Decoder != null)
            {
                decodedStream.Write(base64Decoder.DecodeBytes(inputBuffer, 0, pendingCount));
            }
            else if (quotedPrintableDecoder != null)
            {
                decodedStream.Write(quotedPrintableDecoder.Decode(inputBuffer, 0, pendingCount));
            }
            else
            {
                decodedStream.WriteBlock(inputBuffer, 0, pendingCount);
            }

            // Resetting the count is what empties the buffer for the next writes.
            pendingCount = 0;
        }

        public override void Close()
        {
            // Pushes the last partial chunk through before the streams are closed.
            WriteBuffered();
            if (base.Cipher != null)
            {
                base.Cipher.Close();
            }

            decodedStream.Close();
        }

        public override void Flush()
        {
            // Flush closes the streams first, ignoring any error, so it ends the message as well
            // as flushing it.
            try
            {
                Close();
            }
            catch (Exception)
            {
            }

            // Only the in-memory output is copied into messageInfo.data; with a file or caller
            // stream, GetBodyBytes keeps returning the empty array set in the constructor.
            if (decodedStream is StreamBuffer)
            {
                this.messageInfo.data = (byte[])((StreamBuffer)decodedStream).ToArray2();
            }

            if (base.Cipher != null)
            {
                base.Cipher.Flush();
            }

            decodedStream.Flush();
        }

        public byte[] GetBodyBytes()
        {
            return this.messageInfo.data as byte[];
        }

        public string GetContentType()
        {
            return this.messageInfo.name as string;
        }

        public string GetContentId()
        {
            return (string)this.messageInfo.path;
        }

        public string GetFileName()
        {
            // Returns the output file path chosen by GetUniqueFileName, or an empty string when
            // the output is a caller stream or memory.
            return this.messageInfo.description as string;
        }

        /// <summary>Used to fetch filename from Content-Disposition header</summary>
        private string ParseDispositionFileName(string b)
        {
            // Drops the text up to the ';' and reads filename from the remaining name=value pairs,
            // so "attachment; filename=order.x12" gives order.x12; a ';' at index 0 is not
            // stripped because the test is separator > 0.
            int separator = TextSearchHelper.FindTextIndex<string, string>(b, ";", 233, 131);
            if (separator > 0)
            {
                b = PemCodec.SubstringFrom(b, separator + 1);
            }

            System.Collections.ArrayList values = CookiePair.ParseCookieHeader(b);
            return CookiePair.GetCookieValue((ObjectList)values, "filename") as string;
        }

        private string GetUniqueFileName(string b, string c)
        {
            // Returns the first candidate that does not exist and on which TryCreateFile succeeds,
            // trying b+c, then b-duplicate-1+c up to b-duplicate-1000+c; a taken in/order.x12
            // leads to in/order-duplicate-1.x12, and if all 1001 fail, the last name tried is
            // returned.
            string name = StringJoiner.JoinStrings<string, string>(b, c, 853, '̧');
            RemoteFile file = new RemoteFile(name);
            if (!(file.Exists() || !file.TryCreateFile()))
            {
                return name;
            }

            int n = 1;
            while (n <= 1000)
            {
                name = SftpConnectorException.JoinToString(new object[4] { b, "-duplicate-", n, c }, 534, 606);
                file = new RemoteFile(name);
                if (!(file.Exists() || !file.TryCreateFile()))
                {
                    break;
                }

                n++;
            }

            return name;
        }

        private string SanitizeFileName(string b)
        {
            Connection name = new Connection();
            name.M(b);
            int backslash = name.r('\\');
            int slash = name.r('/');
            int last = backslash > slash ? backslash : slash;
            if (last >= 0)
            {
                name.w(last + 1);
            }

            name.H("?", "");
            name.H("<", "");
            name.H(">", "");
            name.H(":", "");
            name.H("*", "");
            name.H("|", "");
            name.H("\"", "");
            return name.H() as string;
        }

        internal static System.Security.Cryptography.HashAlgorithm GetHashAlgorithm<T0>(T0 b, char keyA, char keyB) where T0 : class
        {
            return System.Security.Cryptography.HashAlgorithm.Create((string)(object)b);
        }

        internal static System.Net.IPHostEntry ResolveHost<T0>(T0 b, int keyA, short keyB) where T0 : class
        {
            return System.Net.Dns.Resolve((string)(object)b);
        }
   }
}
