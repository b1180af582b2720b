using System;
using System.Linq;
using System.Data;
using System.IO;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Web;
using System.Threading;
using System.Text.RegularExpressions;

namespace SFTPConnector10U
{
    internal partial class MimeEncoder2 : ChannelSession
    {
        /// <summary>
        /// Zero when idle; otherwise the action code currently running, which blocks a second
        /// concurrent action.
        /// </summary>
        private int actionInProgress;
        /// <summary>
        /// Action code of the last finished run; WritePartToFile uses it to know where part offsets
        /// point (1 = file, 2 = buffer, 6 = stream).
        /// </summary>
        private int lastAction;
        private long totalDataSize;
        private int progressPosition;
        private string tempFilePath;
        private ChainedStream sourceStream;
        private bool autoJapaneseCharset;
        private bool sanitizeFilename;
        /// <summary>
        /// Holds most settings under reused names: Retries is the part limit, IsClosed means do not
        /// fold headers, IsActive means do not quote the boundary, IsLoaded allows a blank line
        /// before headers, IsDirty ignores bad quoted-printable, IsRunning allows a missing
        /// boundary, IsReady writes the root headers, Options is the root part, Error is the event
        /// sink.
        /// </summary>
        private MelmeTro.SftpconnectorOps.SftpUpload.TransferState state;
        private static System.Random random = new System.Random();

        public MimeEncoder2(object sink, object ownerObject) : base(ownerObject)
        {
            state = new MelmeTro.SftpconnectorOps.SftpUpload.TransferState();
            state.Connection = new Base64Codec(null, new object());
            actionInProgress = 0;
            lastAction = 0;
            state.Label = "boundary";
            // Default part limit is 100; -1 means unlimited.
            state.Retries = 100;
            state.IsActive = false;
            state.IsReady = false;
            state.IsLoaded = false;
            state.Payload = SftpConnectionBase.EmptyBytes;
            state.Buffer = SftpConnectionBase.EmptyBytes;
            totalDataSize = 0L;
            progressPosition = 0;
            state.IsClosed = false;
            state.IsDirty = false;
            emitHeaders = true;
            tempFilePath = "";
            parts = new ObjectList();
            state.Options = null;
            sourceStream = null;
            state.Handler = null;
            state.Error = null;
            requireVersionHeader = false;
            autoJapaneseCharset = false;
            state.IsRunning = false;
            sanitizeFilename = false;
            // A sink that is not an IByteSink is ignored, so no header or progress events are
            // raised.
            if (sink is IByteSink)
            {
                state.Error = (IByteSink)sink;
            }
            // Must run last, after the fields the root part may read are initialized.
            state.Options = CreateRootPart();
        }

        #region "Options"

        public void SetDontFoldHeaders(bool val)
        {
            state.IsClosed = val;
        }

        public bool GetLabel()
        {
            return state.IsClosed;
        }

        public bool Reset()
        {
            return autoJapaneseCharset;
        }

        public void SetAutoJapaneseCharset(bool val)
        {
            autoJapaneseCharset = val;
        }

        public bool IsAllowMissingBoundary()
        {
            return state.IsRunning;
        }

        public void SetAllowMissingBoundary(bool val)
        {
            state.IsRunning = val;
        }

        public bool IsSanitizeFilename()
        {
            return sanitizeFilename;
        }

        public void SetSanitizeFilename(bool val)
        {
            sanitizeFilename = val;
        }

        #endregion
        #region "ApplySetting"

        /// <summary>
        /// Reads or writes one named setting; getters return the value as text, setters return an
        /// empty string, and unknown names go to the base class.
        /// </summary>
        protected internal override string ApplyConfig(ConfigEntry d)
        {
            if (d.EQ("TempFilePath"))
            {
                if (d.IsGetter())
                {
                    return GetTempFilePath();
                }
                SetTempFilePath(d.CastString());
            } else if (d.EQ("MaxParts")) {
                if (d.IsGetter())
                {
                    return GetUseMasterThread().ToString();
                }
                SetMaxParts(d.CastInt());
            } else if (d.EQ("IncludeHeaders")) {
                if (d.IsGetter())
                {
                    return state.IsReady.ToString();
                }
                state.IsReady = d.CastBoolean();
            } else if (d.EQ("RequireVersionHeader")) {
                if (d.IsGetter())
                {
                    return requireVersionHeader.ToString();
                }
                requireVersionHeader = d.CastBoolean();
            } else if (d.EQ("DontFoldHeaders")) {
                if (d.IsGetter())
                {
                    return GetLabel().ToString();
                }
                SetDontFoldHeaders(d.CastBoolean());
            } else if (d.EQ("FoldHeaders")) {
                if (d.IsGetter())
                {
                    return (!GetLabel()).ToString();
                }
                SetDontFoldHeaders(!d.CastBoolean());
            } else if (d.EQ("DontQuoteBoundary")) {
                if (d.IsGetter())
                {
                    return IsDontQuoteBoundary().ToString();
                }
                SetDontQuoteBoundary(d.CastBoolean());
            } else if (d.EQ("AllowBlankLineBeforeHeaders")) {
                if (d.IsGetter())
                {
                    return IsAllowBlankLineBeforeHeaders().ToString();
                }
                SetAllowBlankLineBeforeHeaders(d.CastBoolean());
            } else if (d.EQ("IgnoreInvalidQPEncoding")) {
                if (d.IsGetter())
                {
                    return state.IsDirty.ToString();
                }
                state.IsDirty = d.CastBoolean();
            } else if (d.EQ("AutoJapaneseCharset")) {
                if (d.IsGetter())
                {
                    return Reset().ToString();
                }
                SetAutoJapaneseCharset(d.CastBoolean());
            } else if (d.EQ("AllowMissingBoundary")) {
                if (d.IsGetter())
                {
                    return IsAllowMissingBoundary().ToString();
                }
                SetAllowMissingBoundary(d.CastBoolean());
            } else if (d.EQ("SanitizeFilename")) {
                if (d.IsGetter())
                {
                    return IsSanitizeFilename().ToString();
                }
                SetSanitizeFilename(d.CastBoolean());
            } else {
                return base.ApplyConfig(d);
            }
            return "";
        }
        #endregion
        #region "Methods"

        /// <summary>
        /// Maximum number of parts allowed
        /// </summary>
        public void SetMaxParts(int val)
        {
            // Lowering the limit drops parts already parsed beyond it; -1 never truncates.
            state.Retries = val;
            if (parts.GetCount() <= val || val == -1)
            {
            } else {
                parts.TruncateAt(val);
            }
            return;
        }

        public int GetUseMasterThread()
        {
            return state.Retries;
        }

        /// <summary>
        /// Clears the parts and starts a new MIME document.
        /// </summary>
        public void UpdateElapsed()
        {
            // Also replaces the root part, so root content, headers and boundary set earlier are
            // lost unless saved first.
            parts.Clear();
            state.Options = CreateRootPart();
        }

        public void EncodeFromFile()
        {
            RunAction(1);
        }

        public void EncodeFromStream()
        {
            RunAction(2);
        }

        public void EncodeToMemory()
        {
            RunAction(4);
        }

        public void SetCustomSource(ChainedStream b)
        {
            state.Handler = b;
            // Writes the document to the given stream; the stream is not flushed by the caller but
            // is flushed in the action's finally block.
            RunAction(7);
        }

        public void GetSynchronizeEvents()
        {
            RunAction(5);
        }

        /// <summary>
        /// The temporary file used for decoded parts.
        /// </summary>
        public void SetTempFilePath(string val)
        {
            tempFilePath = PemCodec.NullToEmptyString(val);
        }

        public string GetTempFilePath()
        {
            return tempFilePath;
        }

        public string GetRecordFile()
        {
            return state.Options.GetBoundary();
        }

        public void SetHeaderValue(string val)
        {
            state.Options.SetBoundary(val);
        }

        /// <summary>
        /// Set the Content type for the part to add
        /// </summary>
        public void SetContentType(string val)
        {
            // Only set when changed, so an equal value does not reset the parsed content type.
            if (!(val == state.Options.GetContentType()))
            {
                state.Options.SetContentType(val);
            }
            return;
        }

        public void SetLabel(string val)
        {
            if (!(val == state.Options.GetTypeParameters()))
            {
                state.Options.ParseTypeParameters(val);
            }
            return;
        }

        public byte[] GetContentBytes()
        {
            // After a parse from file or buffer the root content holds the source path or bytes,
            // so the root body is decoded into memory first; a failure yields an empty array.
            if ((lastAction == 2) || (lastAction == 1))
            {
                try
                {
                    WritePartToFile(state.Options, false);
                    return state.Options.Content;
                } catch (SftpException2) {
                    return SftpConnectionBase.EmptyBytes;
                }
            }
            return state.Options.Content;
        }

        public void SetContentBytes(byte[] val)
        {
            state.Options.Content = val != null ? val : SftpConnectionBase.EmptyBytes;
            return;
        }

        public string GetContentValue()
        {
            return state.Options.GetHeaderText();
        }

        public void SetDescription(string val)
        {
            state.Options.LoadHeadersFrom(val);
        }

        public bool IsDontQuoteBoundary()
        {
            return state.IsActive;
        }

        public void SetDontQuoteBoundary(bool val)
        {
            state.IsActive = val;
        }

        /// <summary>
        /// Indicates whether or not to allow blank line before headers
        /// </summary>
        public bool IsAllowBlankLineBeforeHeaders()
        {
            return state.IsLoaded;
        }

        public void SetAllowBlankLineBeforeHeaders(bool val)
        {
            state.IsLoaded = val;
            return;
        }


        /// <summary>
        /// A collection of MIME parts.
        /// </summary>
        public ObjectList GetPartsList()
        {
            return parts;
        }

        /// <summary>
        /// An individual MIME part by index.
        /// </summary>
        public MimePart GetPart(int index)
        {
            if (index < 0 || index >= parts.GetCount())
            {
                throw new SftpException2(202, "MIMEPart index was outside the bounds of the array.");
            }
            return (MimePart)parts.GetElementAt(index);
        }

        /// <summary>
        /// Decodes a part into a temporary file or into memory.
        /// </summary>
        public void WritePartToFile(MimePart mpart, bool bFile)
        {
            // Reopens the parsed source and copies one part's byte range through the part's
            // transfer decoding, either into a temp file or into the part's Content.
            ChainedStream inStream = null;
            int iPartSize = 0;
            try
            {
                bool closeInput = true;
                switch (lastAction)
                {
                case 1:
                    try
                    {
                        // After a file parse, Buffer holds the UTF-8 path of the source file.
                        inStream = new WrappedStream(new FileBackedStream(PemCodec.BytesToUtf8Text(state.Buffer)));
                    } catch (System.IO.IOException) {
                        throw new SftpException2(303, "Could not open file \"" + PemCodec.BytesToUtf8Text(state.Options.Content) + "\".");
                    }
                    break;
                case 2:
                    inStream = new ByteArrayStream(state.Buffer);
                    break;
                case 6:
                    inStream = sourceStream;
                    try
                    {
                        // Remembered so the shared stream can be returned to its position
                        // afterwards; stays 0 if the size cannot be read.
                        iPartSize = sourceStream.GetSize();
                    } catch (System.IO.IOException) {
                    }
                    // A caller-supplied stream is not owned here and must stay open.
                    closeInput = false;
                    break;
                }
                // Limits reading to the part body, e.g. StartOffset 120 and ContentLength 300
                // reads bytes 120 to 419.
                state.Connection.InputStream = new RangeStream(inStream, mpart.StartOffset, mpart.ContentLength, closeInput);
                RemoteFile outFile = null;
                if (bFile)
                {
                    try
                    {
                        outFile = RemoteFile.FromPath(tempFilePath);
                        state.Connection.OutputStream = new DelegatingStream(new Credentials(outFile));
                    } catch (System.IO.IOException) {
                        throw new SftpException2(306, "Could not create temporary file.");
                    }
                } else {
                    state.Connection.OutputStream = new StreamBuffer();
                }
                try
                {
                    switch (mpart.GetEncodingId())
                    {
                    case 1:
                        state.Connection.DecodeQuotedPrintable(state.IsDirty);
                        break;
                    case 2:
                        state.Connection.DecodeBase64();
                        break;
                    default:
                        // Parts that are neither quoted-printable nor base64 are copied as raw
                        // bytes.
                        byte[] d = new byte[65536];
                        int iRead = 0;
                        while ((iRead = state.Connection.InputStream.Read(d)) > 0)
                        {
                            state.Connection.OutputStream.WriteBlock(d, 0, iRead);
                        }
                        break;
                    }
                } catch (System.IO.IOException) {
                    throw new SftpException2(304, "Could not write to file.");
                }
                if (bFile)
                {
                    mpart.SetAttachmentFile(outFile.GetPath());
                } else {
                    mpart.Content = ((StreamBuffer)state.Connection.OutputStream).ToArray2();
                }
            } finally {
                // The caller's stream is not flushed or closed here.
                if (state.Connection.InputStream != null && 6 != lastAction)
                {
                    try
                    {
                        state.Connection.InputStream.Flush();
                    } catch (System.IO.IOException) {
                    }
                }
                if (state.Connection.OutputStream != null)
                {
                    try
                    {
                        state.Connection.OutputStream.Flush();
                    } catch (System.IO.IOException) {
                    }
                }
                if (6 == lastAction)
                {
                    if (sourceStream != null)
                    {
                        try
                        {
                            // Seeks relative to the end by the size recorded before decoding,
                            // restoring the stream for later reads.
                            sourceStream.Seek(sourceStream.GetSize() - iPartSize);
                        } catch (System.IO.IOException) {
                        }
                    }
                }
                // Cleared so the shared codec does not keep streams from this call.
                state.Connection.InputStream = null;
                state.Connection.OutputStream = null;
            }
        }

        /// <summary>
        /// Binary content of the MIME part
        /// </summary>
        public byte[] GetPartContent(int index)
        {
            MimePart mpart = GetPart(index);
            // Offsets are cast to int, so this slice only works for content under 2 GB held in the
            // root Content.
            return PemCodec.Slice(state.Options.Content, (int)mpart.StartOffset, (int)mpart.ContentLength);
        }

        /// <summary>
        /// Content Length of the specified MIME part
        /// </summary>
        public int GetPartSize(int index)
        {
            int actPartLength = GetPart(index).GetContentSize();
            return actPartLength;
        }

        /// <summary>
        /// Get the number of parts in the MIME document.
        /// </summary>
        public int GetPartCount()
        {
            return parts.GetCount();
        }

        #endregion
        #region "Internal Methods"

        /// <summary>
        /// Splits the source stream into its MIME parts.
        /// </summary>
        internal void ProcessSourceStream(ChainedStream fout, long totalSize)
        {
            // Progress over the whole source maps to 0..100 percent.
            ChainedStream fCountStream = new ProgressStream(fout, totalSize, 0, 100, this, SyncRoot);
            // First reads up to the blank line that ends the top-level headers.
            BoundaryStream countOut = new BoundaryStream((ProgressStream)fCountStream, SftpConnectionBase.DoubleCrLfBytes);
            // If caller-supplied header text was empty, the headers come from the source itself,
            // with a trailing CRLF so the last header line is complete.
            if (state.Payload.Length == 0)
            {
                ByteBuffer actTail = new ByteBuffer();
                actTail.SetBytes(countOut.ReadBytes());
                actTail.Append(SftpConnectionBase.CrLfBytes);
                state.Payload = actTail.ToArray();
            }
            ParsePartHeaders(state.Options);

            // generate version MIME header
            if (requireVersionHeader)
            {
                ObjectList hdrs = state.Options.GetHeaders();
                string verString = "";
                for (int i = 0; i < hdrs.GetCount(); ++i)
                {
                    NameValuePair header = (NameValuePair)hdrs.GetItemAt(i);
                    if (header.MatchesName("MIME-Version"))
                    {
                        verString = header.GetValue();
                        // Removes comments in parentheses, so "1.0 (generated)" compares as "1.0".
                        verString = Regex.Replace(verString, "(\\([^\\)]*\\))", "").Trim();
                        break;
                    }
                }
                // Check to verify Valid MimeVersion
                if (!(verString == "1.0"))
                {
                    throw new SftpException2(281, "Unknown MIME Version.");
                }
            }
            // The root body begins right after the header block.
            state.Options.StartOffset = countOut.GetPosition();

            // Will output the parts from here.
            if (GetRecordFile().Length == 0)
            {
                state.Options.ContentLength = totalSize - state.Options.StartOffset;
                parts.Add(state.Options);
            } else {
                countOut.SetAtEnd(true);
                countOut.ResetBoundary(PemCodec.EncodeUtf8("--" + GetRecordFile()));
                countOut.ReadString(Store);
                // Preamble length excludes the boundary text and its two leading dashes.
                state.Options.ContentLength = countOut.GetPosition() - state.Options.StartOffset - (GetRecordFile().Length + 2);
                string boundary = "--" + GetRecordFile();
                // Two extra bytes for the CRLF that precedes each boundary and belongs to it, not
                // to the body.
                int boundaryLength = boundary.Length + 2;
                // Stops at the part limit even if more parts follow; remaining data is not parsed.
                while (state.Retries == -1 || parts.GetCount() < state.Retries)
                {
                    countOut.SetAtEnd(false);
                    countOut.ResetBoundary(SftpConnectionBase.DoubleCrLfBytes);
                    byte[] lastHeader = countOut.ReadBytes();
                    // With the option on, one empty header block is skipped and the next block
                    // read instead.
                    if (lastHeader.Length == 0 && IsAllowBlankLineBeforeHeaders())
                    {
                        lastHeader = countOut.ReadBytes();
                        if (lastHeader.Length > 0 && !ByteBuffer.StartsWithBytes(lastHeader, PemCodec.EncodeUtf8("--")))
                        {
                            if (!ByteBuffer.StartsWithBytes(lastHeader, SftpConnectionBase.CrLfBytes))
                            {
                                ByteBuffer tmp = new ByteBuffer(SftpConnectionBase.CrLfBytes);
                                tmp.Append(lastHeader);
                                lastHeader = tmp.ToArray();
                            }
                        }
                    }

                    // A block starting with "--" follows the closing boundary "--xyz--", so the
                    // document ends.
                    if (ByteBuffer.StartsWithBytes(lastHeader, PemCodec.EncodeUtf8("--")))
                    {
                        break;
                    }
                    MimePart part = CreatePart();
                    // The block still begins with the CRLF that ended the boundary line; it is
                    // stripped and a CRLF appended to terminate the last header.
                    if (ByteBuffer.StartsWithBytes(lastHeader, SftpConnectionBase.CrLfBytes))
                    {
                        ByteBuffer boundarydata = new ByteBuffer();
                        boundarydata.SetRange(lastHeader, 2, lastHeader.Length - 2);
                        boundarydata.Append(SftpConnectionBase.CrLfBytes);
                        state.Payload = boundarydata.ToArray();
                    } else {
                        state.Payload = SftpConnectionBase.EmptyBytes;
                    }

                    // Parse add MIME Headers
                    ParsePartHeaders(part);
                    part.StartOffset = countOut.GetPosition();
                    countOut.SetAtEnd(true);

                    countOut.ResetBoundary(PemCodec.EncodeAsciiOrLatin1(boundary));
                    // Source ended without a further boundary; allowed only with
                    // AllowMissingBoundary, the rest becomes the last part.
                    if (!countOut.ReachedBoundary())
                    {
                        if (!IsAllowMissingBoundary())
                        {
                            throw new SftpException2(282, "No MIME-boundary found.");
                        }
                        part.ContentLength = countOut.GetPosition() - part.StartOffset;
                        AddPart(part);
                        break;
                    }
                    part.ContentLength = countOut.GetPosition() - part.StartOffset - boundaryLength;
                    AddPart(part);
                }
            }
            try
            {
                // Rewinds the source by everything read, so it is back at its start for later
                // decoding.
                fout.Seek(-countOut.GetBytesRead());
            } catch (System.IO.IOException sex) {
                throw new SftpException2(sex);
            }
        }

        /// <summary>
        /// Overridable factories for the root and for body parts.
        /// </summary>
        protected internal virtual MimePart CreateRootPart()
        {
            MimePart mpart = new MimePart(false, this);
            return mpart;
        }

        protected internal virtual MimePart CreatePart()
        {
            MimePart mpart = new MimePart(false, this);
            return mpart;
        }

        internal void SetBoundary(string val)
        {
            state.Label = val;
            return;
        }

        private string GenerateHeaders(MimePart mpart)
        {
            if (mpart == state.Options)
            {
                if (GetRecordFile().Length == 0)
                {
                    // A new boundary is the label plus random bytes, made only when the root has
                    // none yet.
                    SetHeaderValue(state.Label + PemCodec.BytesToAsciiText(PemCodec.IntToBytes(1, PemCodec.Int32ToBytes(random.Next()))));
                }
            }
            if ((mpart == state.Options) && mpart.GetContentType() == "")
            {
                mpart.SetContentType("multipart/mixed");
            }
            TextBuffer mimeData = new TextBuffer();
            ObjectList headers = mpart.GetHeaders();

            if (mpart == state.Options)
            {
                // Make sure that the version header is there if MIMEPart.
                ObjectList mpartHeaders = mpart.GetHeaders();
                if (!HeaderCollection.ContainsName(mpartHeaders, "MIME-Version"))
                {
                    // Version header is forced to be first on the root.
                    mpartHeaders.Insert(new NameValuePair("MIME-Version", "1.0"), 0);
                }
            }
            for (int i = 0; i < headers.GetCount(); ++i)
            {
                NameValuePair header = (NameValuePair)headers.GetItemAt(i);
                string val = header.GetName() + ": ";
                if (!state.IsClosed)
                {
                    // Long header values are folded at 70 characters unless DontFoldHeaders is
                    // set.
                    mimeData.Append(HeaderFormatter.FoldHeader(val, header.GetValue(), 70));
                } else {
                    mimeData.Append(val + header.GetValue());
                }
                mimeData.Append("\r\n");
            }
            string strMime = mimeData.ToText();
            return strMime;
        }

        /// <summary>
        /// Parses the header text in Payload into the part and reports each header; root headers
        /// are reported with index -1, body parts with the index the part will get.
        /// </summary>
        private void ParsePartHeaders(MimePart mpart)
        {
            string containingType = HeaderFormatter.DecodeHeaderBytes(state.Payload);
            ObjectList headerList = new ObjectList();
            HeaderCollection.ParseHeaders(headerList, containingType);
            for (int i = 0; i < headerList.GetCount(); ++i)
            {
                NameValuePair header = (NameValuePair)headerList.GetItemAt(i);
                header.SetValue(HeaderFormatter.DecodeValue(header.GetValue()));
            }

            int max = parts.GetCount();
            if (mpart == state.Options)
            {
                max = -1;
            }
            for (int i = 0; i < headerList.GetCount(); ++i)
            {
                NameValuePair header = (NameValuePair)headerList.GetItemAt(i);
                NotifyPartHeader(max, header.GetName(), PemCodec.EncodeUtf8(header.GetValue()));
            }
            mpart.ProcessEntities(headerList, true, mpart == state.Options);
        }

        // Write the part to disk
        private void WritePartAt(ChainedStream fout, int index)
        {
            WritePart(fout, GetPart(index));
        }

        // Write the part to disk
        private void WritePart(ChainedStream fout, MimePart mpart)
        {
            try
            {
                ChainedStream fInfo;
                if (mpart.GetDataSource() != null)
                {
                    fInfo = mpart.GetDataSource();
                } else if (mpart.GetFilePath().Length > 0) {
                    try
                    {
                        fInfo = new WrappedStream(new FileBackedStream(mpart.GetFilePath()));
                    } catch (System.IO.IOException) {
                        throw new SftpException2(4, "Could not open file \"" + mpart.GetFilePath() + "\" for read.");
                    }
                } else {
                    fInfo = new ByteArrayStream(mpart.Content);
                }
                int thisPartLength = mpart.GetContentSize();
                // totalDataSize starts at 1 so this never divides by zero for empty parts; integer
                // rounding keeps the sum at or below 100.
                int percent = (int)((long)thisPartLength * 100 / totalDataSize);
                // Each part advances progress over its own share, e.g. a part of 50 in 200 total
                // moves 25 points.
                state.Connection.InputStream = new ProgressStream(fInfo, thisPartLength, progressPosition, progressPosition + percent, this, SyncRoot);
                state.Connection.OutputStream = fout;
                progressPosition = progressPosition + percent;
                try
                {
                    switch (mpart.GetEncodingId())
                    {
                    case 1:
                        state.Connection.EncodeQuotedPrintable();
                        break;
                    case 2:
                        state.Connection.EncodeBase64();
                        break;
                    default:
                        byte[] d = new byte[20000];
                        int iRead = 0;
                        while ((iRead = state.Connection.InputStream.Read(d)) > 0)
                        {
                            state.Connection.OutputStream.WriteBlock(d, 0, iRead);
                        }
                        break;
                    }
                } catch (System.IO.IOException) {
                    throw new SftpException2(304, "Could not write to file.");
                }
            } finally {
                if (state.Connection.InputStream != null)
                {
                    try
                    {
                        state.Connection.InputStream.Flush();
                    } catch (System.IO.IOException) {
                    }
                }
                state.Connection.InputStream = null;
                state.Connection.OutputStream = null;
            }
        }

        internal void SetEmitHeaders(bool bSize)
        {
            emitHeaders = bSize;
        }

        // Low level write to file functions
        private static void WriteData(ChainedStream fOut, byte[] d)
        {
            WriteData(fOut, d, 0, d.Length);
        }

        private static void WriteData(ChainedStream fOut, byte[] d, int offset, int length)
        {
            try
            {
                fOut.WriteBlock(d, offset, length);
            } catch (System.Exception thrown) {
                throw new SftpException2(thrown, 304, "Could not write to file.");
            }
        }

        /// <summary>
        /// Writes the whole MIME document with all its parts.
        /// </summary>
        private void WriteDocument(ChainedStream fout)
        {
            // Built even when not written, since it also assigns the boundary and default type
            // used below.
            string strMimeHeader = GenerateHeaders(state.Options);
            if (state.IsReady)
            {
                WriteData(fout, PemCodec.EncodeAsciiOrLatin1(strMimeHeader));
            }

            // if there are no parts there is no need for any of this..
            if (parts.GetCount() > 0)
            {
                // Blank line that ends the root header block.
                if (emitHeaders)
                {
                    WriteData(fout, SftpConnectionBase.CrLfBytes);
                }

                byte[] internalBoundary = PemCodec.EncodeAsciiOrLatin1("--" + GetRecordFile());
                WriteData(fout, internalBoundary);

                progressPosition = 0;
                totalDataSize = 1L;
                {
                    int iPart = 0;
                    for (int iPartCnt = parts.GetCount(); iPart < iPartCnt; ++iPart)
                    {
                        totalDataSize += GetPartSize(iPart);
                    }
                }
                {
                    int iPart = 0;
                    for (int iPartCnt = parts.GetCount(); iPart < iPartCnt; ++iPart)
                    {
                        MimePart mpart = GetPart(iPart);
                        WriteData(fout, SftpConnectionBase.CrLfBytes);
                        WriteData(fout, PemCodec.EncodeAsciiOrLatin1(GenerateHeaders(mpart)));
                        WriteData(fout, SftpConnectionBase.CrLfBytes);

                        WritePartAt(fout, iPart);

                        // CRLF before each boundary, matching the two bytes stripped when parsing.
                        WriteData(fout, SftpConnectionBase.CrLfBytes);
                        WriteData(fout, internalBoundary);
                    }
                }
                // final terminating boundary
                WriteData(fout, PemCodec.EncodeAsciiOrLatin1("--\r\n"));
            }
        }

        public void RunAction(int action)
        {
            RunActionCore(action);
        }

        /// <summary>
        /// Runs one action at a time; a second call while one runs throws 284. Codes: 1 file, 2
        /// buffer, 6 stream parse; 3 file, 4 memory, 7 stream write; 5 reset.
        /// </summary>
        private void RunActionCore(int action)
        {
            object syncRoot = SyncRoot;
            Monitor.Enter(syncRoot);
            try
            {
                if (actionInProgress != 0)
                {
                    throw new SftpException2(284, "Busy performing current action.");
                }
                actionInProgress = action;
            } finally {
                Monitor.Exit(syncRoot);
            }
            ChainedStream fin = null;
            ChainedStream fout = null;
            try
            {
                switch (action)
                {
                case 1:
                {
                    // Root Content holds the input (path or bytes) and GetContentValue the header
                    // text; both are saved before UpdateElapsed replaces the root.
                    state.Buffer = state.Options.Content;
                    if (HeaderFormatter.GetCharset().Length > 0)
                    {
                        state.Payload = PemCodec.EncodeText(GetContentValue(), HeaderFormatter.GetCharset());
                    } else {
                        state.Payload = PemCodec.EncodeUtf8(GetContentValue());
                    }
                    string sourcePath = PemCodec.BytesToUtf8Text(state.Buffer);
                    fin = new WrappedStream(new FileBackedStream(sourcePath));

                    UpdateElapsed();

                    // The new root keeps the input so later part decoding can reopen it.
                    state.Options.Content = state.Buffer;
                    ProcessSourceStream(fin, new RemoteFile(sourcePath).Size());
                    break;
                }
                case 2:
                {
                    state.Buffer = state.Options.Content;
                    if (HeaderFormatter.GetCharset().Length > 0)
                    {
                        state.Payload = PemCodec.EncodeText(GetContentValue(), HeaderFormatter.GetCharset());
                    } else {
                        state.Payload = PemCodec.EncodeUtf8(GetContentValue());
                    }
                    fin = new ByteArrayStream(state.Options.Content);
                    UpdateElapsed();
                    state.Options.Content = state.Buffer;
                    ProcessSourceStream(fin, state.Buffer.Length);
                    break;
                }
                case 6:
                {
                    state.Buffer = state.Options.Content;
                    if (HeaderFormatter.GetCharset().Length > 0)
                    {
                        state.Payload = PemCodec.EncodeText(GetContentValue(), HeaderFormatter.GetCharset());
                    } else {
                        state.Payload = PemCodec.EncodeUtf8(GetContentValue());
                    }
                    fin = sourceStream;

                    UpdateElapsed();

                    state.Options.Content = state.Buffer;
                    ProcessSourceStream(fin, fin.GetSize());
                    break;
                }
                // ToFile
                case 3:
                {
                    fout = new DelegatingStream(new Credentials(PemCodec.BytesToUtf8Text(state.Options.Content)));
                    WriteDocument(fout);
                    break;
                }
                // ToMemory
                case 4:
                {
                    fout = new StreamBuffer();
                    WriteDocument(fout);
                    // Written document replaces the root content.
                    state.Options.Content = ((StreamBuffer)fout).ToArray2();
                    break;
                }
                case 7:
                {
                    fout = state.Handler;
                    WriteDocument(fout);
                    break;
                }
                case 5:
                {
                    UpdateElapsed();
                    break;
                }
                }
            } catch (System.IO.IOException) {
                throw new SftpException2(303, "Could not open file.");
            } finally {
                // A caller-supplied stream is left open.
                if (fin != null && 6 != action)
                {
                    try
                    {
                        fin.Flush();
                    } catch (System.IO.IOException) {
                    }
                }
                if (fout != null)
                {
                    try
                    {
                        fout.Flush();
                    } catch (System.IO.IOException) {
                    }
                }
                // Always reset, even on failure, so the encoder is not left busy.
                lastAction = action;
                actionInProgress = 0;
            }
        }

        public virtual void NotifyPartHeader(int percentDone, string message, byte[] messageBytes)
        {
            if (state.Error != null)
            {
                state.Error.OnDataSent(percentDone, message, messageBytes);
            }
        }

        public virtual void NotifyProgress(int percentDone)
        {
            if (state.Error != null)
            {
                state.Error.OnStatus(percentDone);
            }
        }

        // Adds a body part to the message.
        public virtual void AddPart(MimePart mpart)
        {
            parts.Add(mpart);
        }

        #endregion
    }

}
