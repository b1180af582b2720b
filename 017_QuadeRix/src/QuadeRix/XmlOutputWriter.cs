/*
 * Feeds XML text from one of several sources into the inherited parser and writes each parsed
 * node's captured text back out, so a document passes through with its input and output
 * redirectable. GetSignatureAlgorithm picks the source: an input stream with data waiting, a
 * progress target, a file named in elementBuffer or writerState.inputPath, or the in-memory
 * contentText. Every reading path goes through WriteChars, which counts characters, hands them to
 * AppendChars and, on the finishing call, runs FinishDocument. Parser callbacks map each node to a
 * numeric kind and pass it through DispatchNode, HandleNode and WriteNodeText to WriteRaw.
 * WriteRaw sends the text to outputTarget, the progress target, an output file or the
 * writerState.u buffer, and to an optional listener.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal class XmlOutputWriter : XmlCryptoAlgorithms
    {
        /// <summary>
        /// Returns the property of type whose name is the string passed as name, looked up with
        /// Type.GetProperty; a name that is not a string reaches GetProperty as null.
        /// </summary>
        internal static System.Reflection.PropertyInfo FindProperty<T0, T1>(T1 type, T0 name, int key1, char key2) where T0 : class where T1 : System.Type { return type.GetProperty(name as string); }

        /// <summary>
        /// Holds a file name. GetSignatureAlgorithm parses that file before the other name-based
        /// sources, and WriteInputCopy prefers it to writerState.inputPath as the copy destination.
        /// A non-empty value also turns input copying on whatever isStrict says.
        /// </summary>
        private TextBuffer2 elementBuffer;
        /// <summary>
        /// In-memory XML that GetSignatureAlgorithm parses as its last choice; WriteInputCopy also
        /// appends input here when it does not write the copy to a file.
        /// </summary>
        private TextBuffer2 contentText;
        /// <summary>
        /// Slot number handed to the listener with every written chunk and again when a document
        /// finishes; ResetParser sets it to -1.
        /// </summary>
        private int processorIndex;
        /// <summary>
        /// Characters passed to the parser in the current document. Zero marks the document start,
        /// which is where WriteChars looks for a byte order mark; ReleaseOutput puts it back to
        /// zero.
        /// </summary>
        private long charCount;
        private IIntWriter listener;
        /// <summary>
        /// Read by GetSignatureAlgorithm only when it reports data available.
        /// </summary>
        protected internal StreamWrapper inputTarget;
        /// <summary>
        /// When set, WriteRaw sends all output here and bypasses the progress target, the output
        /// file and the listener.
        /// </summary>
        protected internal StreamWrapper outputTarget;
        /// <summary>
        /// Holds the input and output path names, the output and input-copy file streams, the u
        /// buffer of written text, and the K and append flags that WriteRaw consults.
        /// </summary>
        private WriterStates.WriterState writerState;
        /// <summary>
        /// Filter mode read by XmlStackWriter.IsFiltered: 0, 1 or 2.
        /// </summary>
        internal int mode;

        public XmlOutputWriter(object owner, object context) : base(owner, context)
        {
            elementBuffer = new TextBuffer2();
            writerState.inputPath = new TextBuffer2();
            writerState.outputPath = new TextBuffer2();
            contentText = new TextBuffer2();
            writerState.u = new TextBuffer2();
            inputTarget = null;
            outputTarget = null;
            writerState.outputFile = null;
            writerState.logFile = null;
            // The buffers are allocated before ResetParser runs. A ConnectionException from the
            // reset is ignored so construction still completes.
            try
            {
                ResetParser();
            }
            catch (ConnectionException)
            {
            }
        }

        public void SetInputTarget(StreamWrapper stream)
        {
            inputTarget = stream;
        }

        public void SetOutputTarget(StreamWrapper stream)
        {
            outputTarget = stream;
        }

        /// <summary>
        /// Decodes the stream with the encoding that GetTextEncoding returns for the session's
        /// GetSigningCertificate value and pushes it through in 4096-character blocks, copying each
        /// block with WriteInputCopy before parsing it. I/O failures surface as a
        /// ConnectionException carrying CodeReadError.
        /// </summary>
        private void ParseStream(StreamWrapper stream)
        {
            try
            {
                TextReader reader = new StreamReader((Stream)stream, MelmeTro.FeedOps.Sql.GetTextEncoding<string>(((SessionBase)this).GetSigningCertificate(), 'γ', 1012));
                char[] buffer = new char[4096];
                int read;
                while ((read = reader.ReadBlock(buffer, 0, buffer.Length)) > 0)
                {
                    // new string(buffer, 0, read) takes only the characters filled by this read,
                    // because a short final block leaves older characters after position read.
                    WriteInputCopy(new string(buffer, 0, read), false);
                    WriteChars(buffer, read, false);
                }
                // The empty calls with finish set close the input copy and end the document after
                // the last block.
                WriteInputCopy("", true);
                WriteChars(buffer, 0, true);
            }
            catch (IOException ex)
            {
                throw new ConnectionException(ex, SessionBase.CodeReadError, ConnectionException.GetExceptionText(ex));
            }
        }

        public string GetFirstBuffer()
        {
            return writerState.inputPath.GetText();
        }

        public string GetSecondBuffer()
        {
            return writerState.outputPath.GetText();
        }

        public string GetSigningCertificate()
        {
            return contentText.GetText();
        }

        public string GetTertiaryBuffer()
        {
            return writerState.u.GetText();
        }

        public string GetElementText()
        {
            return elementBuffer.GetText();
        }

        /// <summary>
        /// Returns processorIndex, the listener slot that SetDepth sets.
        /// </summary>
        public int GenerateKeyParameters()
        {
            return processorIndex;
        }

        /// <summary>
        /// Reports isEnabled. When it is false, WriteRaw writes nowhere but still notifies the
        /// listener.
        /// </summary>
        public bool IsOpen()
        {
            return base.isEnabled;
        }

        /// <summary>
        /// Reports writerState.K. WriteRaw uses this flag to decide whether text sent to a stream
        /// or file is also kept in writerState.u.
        /// </summary>
        public bool IsOverwriteAllowed()
        {
            return writerState.K;
        }

        /// <summary>
        /// Reports isStrict, which makes WriteInputCopy copy input even when elementBuffer is
        /// empty.
        /// </summary>
        public bool IsBuffering()
        {
            return isStrict;
        }

        public bool IsAppendMode()
        {
            return writerState.append;
        }

        public long GetCharCount()
        {
            return charCount;
        }

        public void SetFirstBuffer(string value)
        {
            writerState.inputPath.Set(value);
        }

        public void SetSecondBuffer(string value)
        {
            writerState.outputPath.Set(value);
        }

        public void SetContentText(string value)
        {
            contentText.Set(value);
        }

        public void SetTertiaryBuffer(string value)
        {
            writerState.u.Set(value);
        }

        public void SetElementBuffer(string value)
        {
            elementBuffer.Set(value);
        }

        public void SetDepth(int value)
        {
            processorIndex = value;
        }

        public void SetIsOpen(bool value)
        {
            base.isEnabled = value;
        }

        public void SetOverwriteAllowed(bool value)
        {
            writerState.K = value;
        }

        public void SetBuffering(bool value)
        {
            isStrict = value;
        }

        public void SetAppendMode(bool value)
        {
            writerState.append = value;
        }

        public void SetListener(IIntWriter value)
        {
            listener = value;
        }

        /// <summary>
        /// Copies text to the input copy, then parses it. The length passed on is the value that
        /// AddSignedElementId on the SessionBase view returns for text, and finish ends the
        /// document after this chunk.
        /// </summary>
        public void WriteEntry(string text, bool finish)
        {
            WriteInputCopy(text, finish);
            ParseText(text, ((SessionBase)this).AddSignedElementId(text), finish);
        }

        /// <summary>
        /// Parses from the first usable source in a fixed order: inputTarget with data available,
        /// then an unresolved progress target that reads from its event, then the file in
        /// elementBuffer, then the file in writerState.inputPath, and last contentText. When none
        /// applies, nothing is parsed.
        /// </summary>
        public void GetSignatureAlgorithm()
        {
            if (inputTarget != null)
            {
                // -1 stands for unknown. An IOException from GetAvailable leaves it there, so the
                // stream is skipped just as when nothing is waiting, and the later sources are
                // tried.
                int available = -1;
                try
                {
                    available = inputTarget.GetAvailable();
                }
                catch (IOException)
                {
                }
                if (available > 0)
                {
                    ParseStream(inputTarget);
                    return;
                }
            }
            IStreamPosition source = (IStreamPosition)GetTarget();
            // ReadFromTarget marks the target resolved once it has drained it, so a second call
            // moves on to the other sources.
            if (source != null && source.GetReadFromProgressEvent() && !source.GetIsResolved())
            {
                ReadFromTarget();
            }
            else if (elementBuffer.GetLength() > 0)
            {
                ParseFile(elementBuffer.GetText());
            }
            else if (writerState.inputPath.GetLength() > 0)
            {
                ParseFile(writerState.inputPath.GetText());
            }
            else if (contentText.GetLength() > 0)
            {
                // The in-memory text is parsed in one call with finish set.
                ParseText(contentText.GetText(), contentText.GetLength(), true);
            }
        }

        /// <summary>
        /// Copies only the input side of other: input stream, element file name, input path and
        /// content text. Output target, flags, listener and slot stay as they were.
        /// </summary>
        public void CopyFrom(XmlOutputWriter other)
        {
            SetInputTarget(other.inputTarget);
            SetElementBuffer(other.GetElementText());
            SetFirstBuffer(other.GetFirstBuffer());
            SetContentText(other.GetSigningCertificate());
        }

        public override void ResetParser()
        {
            base.ResetParser();
            ((XmlParser)this).SetCapturing(true);
            ((XmlParser)this).SetPreserveWhitespace(true);
            // Restores the per-run state: slot -1, output enabled, K cleared, character count at
            // document start, no listener and no target. Path and text buffers are not cleared
            // here.
            processorIndex = -1;
            base.isEnabled = true;
            writerState.K = false;
            charCount = 0L;
            listener = null;
            target = null;
        }

        /// <summary>
        /// Converts text to characters with ConvertToChars and parses the first length of them.
        /// </summary>
        private void ParseText(string text, int length, bool finish)
        {
            WriteChars(ConfigKeys5.ConvertToChars<string>(text, 683, 710), length, finish);
        }

        /// <summary>
        /// Reads the named file through a buffered file stream, with a reader built from the
        /// session's GetSigningCertificate value, and parses it in 10000-character blocks. Unlike
        /// ParseStream, it makes no input copy.
        /// </summary>
        private void ParseFile(string fileName)
        {
            TextReader reader = null;
            try
            {
                try
                {
                    reader = NetworkHelper.CreateTextReaderEncoded((StreamWrapper)(Stream)new BufferedReadStream2((Stream)(StreamWrapper)new FileReadStream(fileName)), ((SessionBase)this).GetSigningCertificate());
                    char[] buffer = new char[10000];
                    int read;
                    while ((read = reader.ReadBlock(buffer, 0, buffer.Length)) > 0)
                    {
                        WriteChars(buffer, read, false);
                        // Raises any parser error recorded for this block before the next block is
                        // read.
                        ThrowPendingErrors();
                    }
                    WriteChars(buffer, 0, true);
                }
                catch (IOException ex)
                {
                    // An I/O failure becomes a ConnectionException with CodeRecordError whose
                    // message joins "Could not parse XML file: " with the I/O error text.
                    throw new ConnectionException(ex, SessionBase.CodeRecordError, PathAndCryptoSupport.JoinPaths<string, string>("Could not parse XML file: ", ConnectionException.GetExceptionText(ex), 315, 284));
                }
            }
            finally
            {
                // The reader goes to ConsumeReader in finally whether parsing succeeds or throws.
                // I/O errors there are ignored so they do not replace an exception already in
                // flight.
                if (reader != null)
                {
                    try
                    {
                        MelmeTro.help.mft.pg_RSBset_rst.ConsumeReader<TextReader>(reader, 989, 1000);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Pulls text from the progress target until it signals completion. Each round requests
        /// text with WriteText("") and ReportPercent(-1, 1, done), then copies and parses whatever
        /// GetText returns. The loop ends once done[0] is true after a report, so the text read in
        /// that last round is still parsed.
        /// </summary>
        private void ReadFromTarget()
        {
            IStreamPosition source = (IStreamPosition)GetTarget();
            if (source != null)
            {
                bool[] done = new bool[2];
                done[0] = false;
                while (!done[0])
                {
                    source.WriteText("");
                    source.ReportPercent(-1, 1, done);
                    string text = source.GetText();
                    WriteInputCopy(text, false);
                    ParseText(text, ((SessionBase)this).AddSignedElementId(text), false);
                }
                // Marking the target resolved keeps GetSignatureAlgorithm from reading it again.
                // The empty finishing calls then close the input copy and end the document.
                source.SetIsResolved(true);
                WriteInputCopy("", true);
                ParseText("", 0, true);
            }
        }

        /// <summary>
        /// Copies raw input text only while isStrict is set or elementBuffer names a file. The
        /// destination name is elementBuffer, falling back to writerState.inputPath. When
        /// AddSignedElementId on the SessionBase view returns a positive value for that name, the
        /// text is ASCII-encoded into writerState.logFile, opened on first use; otherwise it is
        /// appended to contentText.
        /// </summary>
        private void WriteInputCopy(string text, bool finish)
        {
            if (!isStrict && elementBuffer.GetLength() <= 0)
            {
                return;
            }
            string fileName = elementBuffer.GetLength() > 0 ? elementBuffer.GetText() : writerState.inputPath.GetText();
            if (((SessionBase)this).AddSignedElementId(fileName) > 0)
            {
                try
                {
                    if (writerState.logFile == null)
                    {
                        writerState.logFile = (StreamWrapper)new FileWriteStream(fileName);
                    }
                    writerState.logFile.Write(EncodingHelper.EncodeAsciiText(text));
                    writerState.logFile.Close();
                    // On the finishing call the copy stream is flushed and dropped, so the next
                    // document opens the file again.
                    if (finish && writerState.logFile != null)
                    {
                        try
                        {
                            writerState.logFile.Flush();
                        }
                        catch (Exception)
                        {
                        }
                        writerState.logFile = null;
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the copy stream is flushed, with further errors ignored, and
                    // dropped. A ConnectionException with code 607 then names the file and the
                    // cause.
                    try
                    {
                        writerState.logFile.Flush();
                    }
                    catch (Exception)
                    {
                    }
                    writerState.logFile = null;
                    throw new ConnectionException(607, FormatWithTwoArgs("Failed to write XML to file \"{0}\": {1}.", fileName, ConnectionException.GetExceptionText(ex)));
                }
            }
            else
            {
                contentText.Append(text);
            }
        }

        /// <summary>
        /// Each parser callback maps its node to a kind code for DispatchNode: 0 character data, 1
        /// element start, 2 element end, 3 comment, 4 whitespace, 5 CDATA, 6 document type, 7
        /// declaration. The namespace, prefix-end, processing-instruction and result callbacks
        /// write nothing.
        /// </summary>
        public override void OnCharacterData(string data)
        {
            DispatchNode(0, GetCapturedText(), data, null, null);
        }

        public override void OnNamespace(string prefix, string uri)
        {
        }

        public override void OnPrefixEnd(string prefix)
        {
        }

        public override void OnWhitespace(string data)
        {
            DispatchNode(4, GetCapturedText(), data, null, null);
        }

        public override void OnPiData(string target, TextBuffer3 data)
        {
        }

        public override void OnElementStart(string name, string value, string extra, bool flag)
        {
            DispatchNode(1, GetCapturedText(), name, value, extra);
        }

        public override void OnElementEnd(string name, string value, string extra, bool flag)
        {
            DispatchNode(2, GetCapturedText(), name, value, extra);
        }

        public override void OnCdata(string data)
        {
            DispatchNode(5, GetCapturedText(), data, null, null);
        }

        public override void OnCommentText(string data)
        {
            DispatchNode(3, GetCapturedText(), data, null, null);
        }

        public override void OnDocType(string name, string value)
        {
            DispatchNode(6, GetCapturedText(), name, value, null);
        }

        public override void OnDeclaration(string data)
        {
            DispatchNode(7, GetCapturedText(), data, null, null);
        }

        public override void OnResult(int code, string message)
        {
        }

        /// <summary>
        /// Hook for subclasses that decide which nodes reach HandleNode; XmlStackWriter overrides
        /// it to track element scopes and filter nodes.
        /// </summary>
        protected internal virtual void DispatchNode(int kind, string text, string name, string value, string extra)
        {
            HandleNode(kind, text, name, value, extra);
        }

        /// <summary>
        /// Only the captured text is written; the name, value and extra arguments are left for
        /// overrides.
        /// </summary>
        protected internal virtual void HandleNode(int kind, string text, string name, string value, string extra)
        {
            WriteNodeText(kind, text);
        }

        protected internal virtual void WriteChars(char[] chars, int length, bool finish)
        {
            int start = 0;
            if (charCount == 0L && length > 0 && chars[0] == '\uFEFF')
            {
                start++;
                length--;
            }
            charCount += length;
            AppendChars(chars, start, length);
            // FinishDocument resets charCount through ReleaseOutput, so the next document is
            // checked for a mark again.
            if (finish)
            {
                FinishDocument();
            }
        }

        /// <summary>
        /// The kind is ignored here; every node's text goes out unchanged through WriteRaw.
        /// </summary>
        protected internal virtual void WriteNodeText(int kind, string text)
        {
            WriteRaw(text);
        }

        /// <summary>
        /// Completes parsing and releases the output file. A progress target that writes to its
        /// event is then told output is done (done[0] true) and marked uninitialized, so later
        /// WriteRaw calls skip it. Finally the listener clears its slot.
        /// </summary>
        protected internal virtual void FinishDocument()
        {
            Complete();
            this.ReleaseOutput();
            IStreamPosition source = (IStreamPosition)GetTarget();
            if (source != null && source.GetWriteToProgressEvent() && source.GetIsInitialized())
            {
                bool[] done = new bool[2];
                done[0] = true;
                source.AppendText("");
                source.ReportPercent(-1, 2, done);
                source.SetIsInitialized(false);
            }
            if (listener != null)
            {
                listener.ClearProcessorInput(processorIndex);
            }
        }

        /// <summary>
        /// Flushes and forgets the output file, ignoring flush errors, and resets charCount. The
        /// next WriteRaw with an output path reopens the file and repeats the existence check.
        /// </summary>
        protected internal void ReleaseOutput()
        {
            if (writerState.outputFile != null)
            {
                try
                {
                    writerState.outputFile.Flush();
                }
                catch (Exception)
                {
                }
                writerState.outputFile = null;
            }
            charCount = 0L;
        }

        /// <summary>
        /// Routes one piece of output text. With isEnabled false nothing is written, but the
        /// listener is still told. Otherwise outputTarget, when set, takes the text alone. Without
        /// it, the text goes to a progress target that writes to its event, and then either to the
        /// output file or, when no path is set, to writerState.u.
        /// </summary>
        protected internal void WriteRaw(string text)
        {
            if (base.isEnabled)
            {
                if (outputTarget != null)
                {
                    try
                    {
                        outputTarget.Write(EncodingHelper.EncodeAsciiText(text));
                        outputTarget.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new ConnectionException(607, FormatWithOneArg("Failed to write XML to output stream \"{0}\".", ConnectionException.GetExceptionText(ex)));
                    }
                    // K keeps a copy in writerState.u alongside the stream. The return that
                    // follows skips the progress target, the output file and the listener.
                    if (writerState.K)
                    {
                        writerState.u.Append(text);
                    }
                    return;
                }
                IStreamPosition source = GetTarget() as IStreamPosition;
                if (source != null && source.GetWriteToProgressEvent() && source.GetIsInitialized())
                {
                    bool[] done = new bool[2];
                    done[0] = false;
                    source.AppendText(text);
                    source.ReportPercent(-1, 2, done);
                }
                if (writerState.outputPath.GetLength() > 0)
                {
                    // The existence check runs only before the file is first opened for this
                    // document and is skipped in append mode. For example, an existing path with
                    // append off fails with code 111 on the first write.
                    if (writerState.outputFile == null && !this.IsAppendMode() && new FileWrapper(writerState.outputPath.GetText()).Exists())
                    {
                        throw new ConnectionException(111, "OutputFile already exists and Overwrite is False.");
                    }
                    try
                    {
                        if (writerState.outputFile == null)
                        {
                            writerState.outputFile = (StreamWrapper)new FileWriteStream(writerState.outputPath.GetText());
                        }
                        writerState.outputFile.Write(EncodingHelper.EncodeAsciiText(text));
                        writerState.outputFile.Close();
                    }
                    catch (Exception ex)
                    {
                        // The file is released before the error is thrown, so a later write starts
                        // with a fresh open.
                        this.ReleaseOutput();
                        throw new ConnectionException(607, FormatWithTwoArgs("Failed to write XML to file \"{0}\": {1}.", writerState.outputPath.GetText(), ConnectionException.GetExceptionText(ex)));
                    }
                    if (writerState.K)
                    {
                        writerState.u.Append(text);
                    }
                }
                else
                {
                    // With no output path the text is always collected in u, whatever K says.
                    writerState.u.Append(text);
                }
            }
            // The listener gets each chunk under processorIndex even when output is disabled.
            if (listener != null)
            {
                listener.SetProcessorInput(processorIndex, text);
            }
        }
    }
}
