/*
 * Parses a MIME message from a file, a byte array or a seekable stream into a list of MimeEntity
 * parts, and writes such a list back out as a multipart message with boundaries and headers.
 * Parsing and writing both go through ExecuteActionCore, which takes a busy flag under syncRoot,
 * dispatches on an action number and records that number in state.Offset. EncodePartContent later
 * uses that number to reopen the same source and decode one part by its stored offset and length.
 * ParseMimeStream hands each header block to ReadPartHeaders through the shared state.Bytes
 * buffer. WriteMessage builds header blocks with BuildHeaderBlock and encodes bodies with
 * WritePartContent. Options are held in fields and FrameState flags, set either through the
 * Get/Set methods or by name through ApplyConfigProperty.
 */
using System;
using System.Collections;
using System.IO;

namespace HttpOpsl
{
    /// <summary>
    /// Holds one message's root part (state.Handler) and its child parts (state.Queue), plus a
    /// codec whose streams are swapped in for each decode or encode run. All methods work on the
    /// shared FrameState, so call order matters. A parse must run before EncodePartContent. The
    /// root part's Data must name the file before actions 1 and 3, and must hold the bytes before
    /// action 2.
    /// </summary>
    internal sealed class MimeMessage : TimedSession
    {

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        public MimeMessage(object Session, object cs) : base(cs)
        {
            _partInfoClass = null;
            hostAddress = "";
            if (Session is MimeEventHandler)
            {
                state.Index = (MimeEventHandler) Session;
            }
            commonInit();
        }

        /// <summary>
        /// The common initialization function.
        /// </summary>
        private void commonInit()
        {
            // Restores every default of a new instance. state.Length is the busy flag of
            // ExecuteActionCore and state.Offset the last finished action, so both start at zero,
            // meaning idle with nothing parsed.
            _partInfoClass = new TransferCodec(null, new Object());
            state.Length = 0;
            state.Offset = 0;
            this.boundaryPrefix = "boundary";
            // Default limit of 100 parts for ParseMimeStream; SetMaxParts also accepts -1 for no
            // limit.
            state.Mark = 100;
            state.Complete = false;
            isLogged = false;
            allowBlankLineBeforeHeaders = false;
            // An empty state.Bytes tells ParseMimeStream to read the top header block from the
            // input rather than use pending header bytes.
            state.Bytes = (byte[]) ConfigurableBase.EmptyBytes;
            state.Extra = (byte[]) ConfigurableBase.EmptyBytes;
            totalLength = 0;
            progress = 0;
            state.Done = false;
            ignoreInvalidQPEncoding = false;
            // With this flag true, WriteMessage emits a line break between the root headers and
            // the first delimiter.
            state.Failed = true;
            tempFilePath = "";
            state.Queue = new BracketList();
            state.Parent = null;
            targetStream = null;
            requireVersionHeader = false;
            state.Ready = false;
            state.Timeout = false;
            state.Closed = false;
            // The root part is created last; ResetRootPart replaces it the same way.
            state.Handler = CreateRootPart();
        }

        /// <summary>
        /// Property implementation for if part headers should not be RFC2047 folded.
        /// </summary>
        public void SetDontFoldHeaders(bool value)
        {
            // state.Done is read by BuildHeaderBlock. When it is false, each header goes through
            // valueStore.P; when it is true, name and value are joined as they are.
            state.Done = value;
        }

        /// <summary>
        /// Property implementation for if part headers should not be RFC2047 folded.
        /// </summary>
        public bool GetThreadUICulture()
        {
            // GetThreadUICulture returns this same DontFoldHeaders flag. ApplyConfigProperty reads
            // it for DontFoldHeaders, and in negated form for FoldHeaders.
            bool result = state.Done;
            return result;
        }

        /// <summary>
        /// Property implementation for the automatic Japanese charset handling.
        /// </summary>
        public bool GetAutoJapaneseCharset()
        {
            // state.Ready is read and written only through this pair and ApplyConfigProperty in
            // this class.
            bool result = state.Ready;
            return result;
        }

        /// <summary>
        /// Property implementation for the automatic Japanese charset handling.
        /// </summary>
        public void SetAutoJapaneseCharset(bool value)
        {
            state.Ready = value;
        }

        /// <summary>
        /// Property implementation for if a missing closing boundary is tolerated.
        /// </summary>
        public bool ThrowPendingErrors()
        {
            // A true value lets ParseMimeStream keep a final part whose delimiter is never found,
            // instead of throwing 282. ApplyConfigProperty exposes it as AllowMissingBoundary.
            bool result = state.Timeout;
            return result;
        }

        /// <summary>
        /// Property implementation for if a missing closing boundary is tolerated.
        /// </summary>
        public void SetUseManagedFallback(bool value)
        {
            state.Timeout = value;
        }

        /// <summary>
        /// Property implementation for if filenames should be sanitized when writing out the files.
        /// </summary>
        public bool IsMasterThread()
        {
            // IsMasterThread returns the SanitizeFilename flag kept in state.Closed.
            bool result = state.Closed;
            return result;
        }

        /// <summary>
        /// Property implementation for if filenames should be sanitized when writing out the files.
        /// </summary>
        public void SetSanitizeFilename(bool value)
        {
            state.Closed = value;
        }

        /// <summary>
        /// Handles named options through a chain of branches, tried top to bottom, each guarded by
        /// data.l with one option name. In every branch the data.R() test chooses between two
        /// paths: return the current value as a string, or store a new value and return an empty
        /// string. Boolean and numeric values are rendered through Mgf1Generator.E. A name matched
        /// by no branch falls through to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ParameterSet data)
        {
            if (data.l("TempFilePath"))
            {
                if (data.R())
                {
                    return GetTempFilePath();
                }
                else
                {
                    // SetTempFilePath turns a null into an empty string.
                    SetTempFilePath(data.l());
                    return "";
                }
            }
            else if (data.l("MaxParts"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", GetMaxParts(), 815, 'ͪ') as string;
                }
                else
                {
                    // Going through SetMaxParts rather than the field means that lowering the
                    // limit also truncates parts already parsed.
                    SetMaxParts(data.X());
                    return "";
                }
            }
            else if (data.l("IncludeHeaders"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", isLogged, 363, 'Į') as string;
                }
                else
                {
                    // IncludeHeaders is stored in isLogged, which WriteMessage checks before
                    // writing the root header block.
                    isLogged = data.k();
                    return "";
                }
            }
            else if (data.l("RequireVersionHeader"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", requireVersionHeader, 681, 'ˬ') as string;
                }
                else
                {
                    // When set, ParseMimeStream rejects a message whose MIME-Version header is
                    // missing or does not compare equal to 1.0.
                    requireVersionHeader = data.k();
                    return "";
                }
            }
            else if (data.l("DontFoldHeaders"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", GetThreadUICulture(), 532, 'ɑ') as string;
                }
                else
                {
                    SetDontFoldHeaders(data.k());
                    return "";
                }
            }
            else if (data.l("FoldHeaders"))
            {
                if (data.R())
                {
                    // FoldHeaders is the inverse view of the same state.Done flag. Reading
                    // FoldHeaders returns the negated value, and setting it stores the negation.
                    return Mgf1Generator.E<object, object>("", !GetThreadUICulture(), 717, 'ʈ') as string;
                }
                else
                {
                    SetDontFoldHeaders(!data.k());
                    return "";
                }
            }
            else if (data.l("DontQuoteBoundary"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", GetDontQuoteBoundary(), 813, 'ͨ') as string;
                }
                else
                {
                    SetDontQuoteBoundary(data.k());
                    return "";
                }
            }
            else if (data.l("AllowBlankLineBeforeHeaders"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", GetAllowBlankLineBeforeHeaders(), 643, 'ˆ') as string;
                }
                else
                {
                    SetAllowBlankLineBeforeHeaders(data.k());
                    return "";
                }
            }
            else if (data.l("IgnoreInvalidQPEncoding"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", ignoreInvalidQPEncoding, 662, '˓') as string;
                }
                else
                {
                    // Passed to the quoted-printable decoder in EncodePartContent.
                    ignoreInvalidQPEncoding = data.k();
                    return "";
                }
            }
            else if (data.l("AutoJapaneseCharset"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", GetAutoJapaneseCharset(), 638, 'Ȼ') as string;
                }
                else
                {
                    SetAutoJapaneseCharset(data.k());
                    return "";
                }
            }
            else if (data.l("AllowMissingBoundary"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", ThrowPendingErrors(), 983, 'Β') as string;
                }
                else
                {
                    // AllowMissingBoundary maps to SetUseManagedFallback and ThrowPendingErrors,
                    // both backed by state.Timeout.
                    SetUseManagedFallback(data.k());
                    return "";
                }
            }
            else if (data.l("SanitizeFilename"))
            {
                if (data.R())
                {
                    return Mgf1Generator.E<object, object>("", IsMasterThread(), 76, '\t') as string;
                }
                else
                {
                    // SanitizeFilename is stored in state.Closed via SetSanitizeFilename.
                    SetSanitizeFilename(data.k());
                    return "";
                }
            }
            else if (data.l("AlternateCharsetNames"))
            {
                if (data.R())
                {
                    return hostAddress;
                }
                else
                {
                    // AlternateCharsetNames is kept raw in hostAddress. ReadPartHeaders splits it
                    // on semicolons and maps each part's charset through it.
                    hostAddress = data.p();
                    return "";
                }
            }
            else
                return base.ApplyConfigProperty(data);
        }

        /// <summary>
        /// Property implementation of the maximum number of parts to be parsed.
        /// </summary>
        public void SetMaxParts(int Value)
        {
            // The limit is stored before any trimming. A value of -1 means no limit, so it never
            // truncates. Lowering the limit below the number of parsed parts drops the surplus:
            // with 10 parts and a value of 4, the list is cut at index 4 by TruncateFrom. A value
            // of 0 empties a non-empty list.
            state.Mark = Value;
            if (state.Queue.GetCount() > Value && Value != -1)
            {
                state.Queue.TruncateFrom(Value);
            }
        }

        /// <summary>
        /// Property implementation of the maximum number of parts to be parsed.
        /// </summary>
        public int GetMaxParts()
        {
            int result = state.Mark;
            return result;
        }

        /// <summary>
        /// Clears the parts and recreates the top level MIME part.
        /// </summary>
        public void ResetRootPart()
        {
            // ExecuteActionCore calls this before every parse, so a repeated parse starts with no
            // parts and a fresh root. It saves the old root's Data first and copies it into the
            // new root afterwards.
            Sha224Hash.ClearCollection<ArrayList>(state.Queue, 'ʽ', 'ʯ');
            state.Handler = CreateRootPart();
        }

        /// <summary>
        /// Property implementation for the input stream to parse.
        /// </summary>
        public void SetSeekableStream(StreamAdapter Value)
        {
            // The stream must report IsReady before it is accepted. Both a false result and an
            // IOException from the check end in error 290; the IOException case keeps the cause.
            try
            {
                if (!Value.IsReady())
                {
                    throw new HttpOpsException(290, "InputStream must have seeking enabled.");
                }
            }
            catch (IOException e)
            {
                throw new HttpOpsException((Exception) e, 290, "InputStream must have seeking enabled.");
            }

            // Storing the stream then runs action 6 at once, so setting this property parses the
            // message. ExecuteActionCore leaves state.Parent open for action 6, so
            // EncodePartContent can read parts from it later.
            state.Parent = Value;
            ExecuteAction(6);
        }

        /// <summary>
        /// Property implementation for the filename of a temporary file to use when required.
        /// </summary>
        public void SetTempFilePath(string Value)
        {
            tempFilePath = CertificateCodec.NullToEmptyString(Value);
        }

        /// <summary>
        /// Property implementation for the filename of a temporary file to use when required.
        /// </summary>
        public string GetTempFilePath()
        {
            System.IConvertible result = tempFilePath;
            return (object) result as string;
        }

        /// <summary>
        /// Property implementation for the MIME boundary.
        /// </summary>
        public string GetRootBoundary()
        {
            // The boundary lives on the root part, not in this class. An empty value makes
            // ParseMimeStream treat the body as one part, and makes BuildHeaderBlock generate a
            // boundary before writing.
            System.IComparable<string> result = state.Handler.GetBoundary();
            return (object) result as string;
        }

        /// <summary>
        /// Property implementation for the MIME boundary.
        /// </summary>
        public void SetRootBoundary(string Value)
        {
            state.Handler.SetBoundary(Value);
        }

        /// <summary>
        /// Property implementation for the content type of the top level MIME part.
        /// </summary>
        public void SetRootContentType(string Value)
        {
            // The content type is replaced only when CharsetComparer.y does not report a match
            // with the root's current GetOsMajorVersion value. BuildHeaderBlock checks that same
            // value when it fills in multipart/mixed.
            if (CharsetComparer.y<string, string>(Value, state.Handler.GetOsMajorVersion(), 'ŀ', 259))
            {
                return;
            }
            state.Handler.SetContentType(Value);
        }

        /// <summary>
        /// Property implementation for the content type header of the top level MIME part.
        /// </summary>
        public void SetRootTransferEncoding(string Value)
        {
            // Same guard as SetRootContentType, here against GetContentTypeHeader; a differing
            // value is handed to ParseContentType.
            if (CharsetComparer.y<string, string>(Value, state.Handler.GetContentTypeHeader(), 'Ώ', 972))
            {
                return;
            }
            state.Handler.ParseContentType(Value);
        }

        /// <summary>
        /// Property implementation for the name of the top level MIME part.
        /// </summary>
        public string GetRootName()
        {
            System.IEquatable<string> result = state.Handler.GetVersionTag();
            return (string) result;
        }

        /// <summary>
        /// Parses the given header text into the top level MIME part.
        /// </summary>
        public void SetRootLocation(string Value)
        {
            state.Handler.ParseHeaderText(Value);
        }

        /// <summary>
        /// Property implementation for if the boundary should not be quoted between double quotation marks.
        /// </summary>
        public bool GetDontQuoteBoundary()
        {
            bool result = state.Complete;
            return result;
        }

        /// <summary>
        /// Property implementation for if the boundary should not be quoted between double quotation marks.
        /// </summary>
        public void SetDontQuoteBoundary(bool value)
        {
            state.Complete = value;
        }

        /// <summary>
        /// Property implementation for if a blank line is allowed before the headers of a part.
        /// </summary>
        public bool GetAllowBlankLineBeforeHeaders()
        {
            bool result = allowBlankLineBeforeHeaders;
            return result;
        }

        /// <summary>
        /// Property implementation for if a blank line is allowed before the headers of a part.
        /// </summary>
        public void SetAllowBlankLineBeforeHeaders(bool value)
        {
            allowBlankLineBeforeHeaders = value;
        }

        /// <summary>
        /// Gets the MIMEParts collection object.
        /// </summary>
        public BracketList GetParts()
        {
            // Returns the live list rather than a copy, so changes made by the caller affect
            // writing and SetMaxParts.
            ArrayList result = state.Queue;
            return (BracketList) result;
        }

        /// <summary>
        /// Gets the MIMEPart based on the index.
        /// </summary>
        public MimeEntity GetPart(int Index)
        {
            // Valid indexes run from 0 to the part count minus one. Any other index, including
            // every index on an empty list, throws 202.
            if (Index < 0 || Index >= state.Queue.GetCount())
            {
                throw new HttpOpsException(202, "MIMEPart index was outside the bounds of the array.");
            }

            return (MimeEntity) state.Queue.GetItem(Index);
        }

        /// <summary>
        /// Decodes the content of a parsed part into a temporary file or into memory.
        /// </summary>
        public void EncodePartContent(MimeEntity Part, bool WasInMemory)
        {
            // Decodes one parsed part by reopening the input of the last finished action, which
            // ExecuteActionCore leaves in state.Offset, and reading only the DataLength bytes that
            // start at Part.DataOffset. With WasInMemory true, the decoded data goes to a file at
            // tempFilePath and the part's attachment name is pointed at it. Otherwise it goes to a
            // memory buffer and becomes Part.Data. The codec's input and output streams are set
            // for this call only and cleared in the finally block.
            object source=null;
            int pos=0;
            bool isSeekableStream=true;
            // 64 KB copy buffer, used only when the part's encoding index matches none of the
            // decoders.
            byte[] buffer=new byte[65536];
            int length;

            try
            {
                // 1 means the last parse read a file, 2 a byte array and 6 a caller's stream. For
                // any other value, such as after a write or a reset, no case matches and source
                // stays null.
                switch(state.Offset)
                {
                    case 1:
                        //--- DataFile
                        try
                        {                        
                            //--- If String format, Decode it back to the original file name...
                            if (FileReadStream.GetStringLength<string>(valueStore.f(), 448, 'Ǒ') > 0)
                            {
                                // state.Extra still holds the root Data saved by the parse, which
                                // is the file name as bytes. It is turned back into text with the
                                // same charset choice ExecuteActionCore made for action 1.
                                source=CertificateCodec.DecodeWithCharset(state.Extra, valueStore.f());
                            }
                            else
                            {
                                source=CertificateCodec.DecodeUtf8(state.Extra);
                            }
                            source=new StreamWrapper(new FileBackedStream((string) source));
                        }
                        catch (IOException e)
                        {
                            throw new HttpOpsException(303, NamespaceScopes.JoinStrings<string, string, string>("Could not open file \"", CertificateCodec.DecodeUtf8(state.Handler.Data), "\".", 247, 161));
                        }
                        break;
                    case 2:
                        //--- DataString
                        source=new BytesStream((byte[]) state.Extra);
                        break;
                    case 6:
                        //--- DataStream
                        source=state.Parent;
                        try
                        {		
                            // pos records the length reported by the caller's stream for the seek
                            // in the finally block. If this call fails, pos stays 0.
                            pos=(int) state.Parent.GetLength32();
                        }
                        catch (IOException e)
                        {
                        }
                        // The flag passed to LimitedStream is false only for the caller's stream.
                        isSeekableStream=false;
                        break;
                }

                // The limited stream exposes just this part's data range, so the decoders below
                // stop at its end.
                this._partInfoClass.inputStream=new LimitedStream(source as StreamAdapter, Part.DataOffset, Part.DataLength, isSeekableStream);
            
                object tempFile=null;
                if (WasInMemory)
                {
                    try
                    {
                        // The temporary file is created at tempFilePath; a failure surfaces as
                        // error 306.
                        tempFile=FileHandle.FromPath(tempFilePath);
                        this._partInfoClass.outputStream=new StreamProxy(new FileWriteStream((FileHandle) tempFile));
                    }
                    catch (IOException e)
                    {
                        throw new HttpOpsException(306, "Could not create temporary file.");
                    }
                }
                else
                {
                    this._partInfoClass.outputStream=new StreamBuffer();
                }

                try
                {
                    // Encoding index 1 is quoted-printable, honouring IgnoreInvalidQPEncoding, 2
                    // is base64 and 5 is uuencode. Every other index is copied byte for byte.
                    switch(Part.GetEncodingIndex())
                    {
                        case 1:
                            this._partInfoClass.DecodeQuotedPrintableCore(ignoreInvalidQPEncoding);
                            break;
                        case 2:
                            this._partInfoClass.DecodeBase64();
                            break;
                        case 5:
                            // AttachCurrentThread is called on the codec only before uuencode
                            // decoding.
                            this._partInfoClass.AttachCurrentThread();
                            this._partInfoClass.DecodeUuencode();
                            break;
                        default:
                            while((length=this._partInfoClass.inputStream.ReadInto(buffer))>0)
                            {    
                                this._partInfoClass.outputStream.WriteRange(buffer, 0, length);
                            }
                            break;
                    }
                }
                catch (IOException e)
                {
                    throw new HttpOpsException(304, "Could not write to file.");
                }

                //--- Clean up.
                if (WasInMemory)
                {
                    // The part now points at the temporary file. WritePartContent prefers this
                    // file over Part.Data when the part has no stream set.
                    Part.SetAttachmentName(((FileHandle) tempFile).GetPath());
                }
                else
                {
                    // The buffered result becomes the part's bytes.
                    Part.Data=((StreamBuffer) this._partInfoClass.outputStream).ToByteArray();
                }
            }					
            finally
            {
                // The input is closed except when it wraps the caller's stream from action 6,
                // which stays open.
                if (this._partInfoClass.inputStream != null && state.Offset != 6)
                {
                    try
                    {
                        this._partInfoClass.inputStream.CloseStream();
                    }
                    catch (IOException e)
                    {
                    }
                }

                if (this._partInfoClass.outputStream != null)
                {
                    try
                    {
                        this._partInfoClass.outputStream.CloseStream();
                    }
                    catch (IOException e)
                    {
                    }
                }

                // For action 6, the caller's stream is then moved with SeekTo, using the length
                // recorded before decoding.
                if ((6 == state.Offset) && state.Parent != null)
                {
                    try
                    {
                        state.Parent.SeekTo(state.Parent.GetLength32() - pos);
                    }
                    catch (IOException e)
                    {
                    }
                }

                // Clearing both streams leaves the shared codec idle for the next encode or
                // decode.
                this._partInfoClass.inputStream=null;
                this._partInfoClass.outputStream=null;
            }
        }

        /// <summary>
        /// Get the MIMEPartOffset of a MIMEPart based on the index.
        /// </summary>
        public int GetPartLength(int Index)
        {
            // Part size as reported by MimeEntity.GetLength; WriteMessage sums these values for
            // progress.
            int temp = GetPart(Index).GetLength();
            return temp;
        }

        /// <summary>
        /// The internal function that reads the MIME parts.
        /// </summary>
        internal void ParseMimeStream(StreamAdapter input, long length)
        {
            // Splits the input into the root header block, an optional preamble and the child
            // parts, recording for each part only its header fields and the offset and length of
            // its body. The ThrottledStream receives the total length and the range 0 to 100, the
            // same kind of start and end pair that WritePartContent passes for its progress share.
            // The DelimitedStream on top of it starts with a blank line (CRLF CRLF) as its
            // delimiter.
            ThrottledStream compoundStreamInput = new ThrottledStream(input, length, 0, 100, this, syncRoot);

            StreamAdapter inStream = new DelimitedStream(compoundStreamInput, ConfigurableBase.DoubleCrLfBytes);
            string localBoundary;

            //--- If nothing is pending, read the top header block.
            if (state.Bytes.Length == 0)
            {
                // state.Bytes is empty after commonInit, and also when ExecuteActionCore stored an
                // empty root name. Otherwise those pending bytes stand in for the root header
                // block and nothing is read here. A CRLF is appended so the last header line ends
                // like the others.
                ByteBuffer sb = new ByteBuffer();
                sb.SetAll(((DelimitedStream) inStream).ReadAllBytes());
                sb.AppendAll(ConfigurableBase.CrLfBytes);
                state.Bytes = (byte[]) sb.ToArray();
            }

            // ReadPartHeaders reads state.Bytes rather than the stream, so the bytes must be in
            // place before this call.
            this.ReadPartHeaders(state.Handler);

            //--- If requiring non RFC compliance, check that we have a MIME-Version header
            if (requireVersionHeader)
            {
                BracketList headers = (BracketList) state.Handler.GetHeaderList();
                string version = "";
                int i;
                // Only the first header that matches MIME-Version is checked; if none matches,
                // version stays empty.
                for (i=0;i < headers.GetCount();i++)
                {
                    if (((TextHolder) headers.ElementAt(i)).Contains("MIME-Version"))
                    {
                        // Parenthesized comments are removed before DecodeOrTrim and the
                        // comparison, so a value such as "1.0 (note)" loses its comment first.
                        version=(string) ByteBuffer.DecodeOrTrim<string>(RegexHelper.g(((TextHolder) headers.ElementAt(i)).GetStored(), "(\\([^\\)]*\\))", ""), 569, 574);
                        break;
                    }
                }
                if (!CharsetComparer.y<string, string>(version, "1.0", 'Þ', 157))
                {
                    throw new HttpOpsException(281, "Unknown MIME Version.");
                }
            }

            //--- Set the Index of the first MIME, so we can calc lengths and offsets
            state.Handler.DataOffset = ((DelimitedStream) inStream).GetPosition();

            // If no boundary is given, then we're done, because we've already written
            // the only MIMEPart into the top-level MIMEPart.
            if (FileReadStream.GetStringLength<string>(this.GetRootBoundary(), 678, 'ʷ') == 0)
            {
                // Without a boundary, all the rest of the input is the root part's body. For a
                // 1000-byte input whose headers end at position 120, DataLength is 880, and the
                // root itself becomes the only entry in the part list.
                state.Handler.DataLength = length - state.Handler.DataOffset;
                SequencePipeline.AddUnique<object, ArrayList>(state.Queue, state.Handler, 682, 'ʉ');
            }
            else
            {
                ((DelimitedStream) inStream).SetStopAtBoundary(true);

                //--- Read up to the first boundary.
                ((DelimitedStream) inStream).SetDelimiter(CertificateCodec.EncodeUtf8(FeedbackTransformBase.JoinParts<string, string>("--", this.GetRootBoundary(), 'ˢ', 765)));
                ((DelimitedStream) inStream).ReadString(valueStore);

                //--- Length of the first part ends before the boundary.
                state.Handler.DataLength=((DelimitedStream) inStream).GetPosition() - state.Handler.DataOffset - (FileReadStream.GetStringLength<string>(this.GetRootBoundary(), 565, 'Ȥ') + 2);

                // Just before this, the root's DataLength was set to the preamble: the bytes
                // between its headers and the first delimiter, minus the delimiter, whose length
                // is the boundary length plus 2 for the leading dashes. localBoundary is that same
                // delimiter text, for example --abc for boundary abc.
                localBoundary=FeedbackTransformBase.JoinParts<string, string>("--", this.GetRootBoundary(), 'ͦ', 889);

                // Each child body ends this many bytes before the read position. That is two more
                // than the delimiter text, so the line break before the delimiter is not counted
                // in the part: for boundary abc, 5 + 2 = 7 bytes are subtracted.
                int localNewBoundaryLength=FileReadStream.GetStringLength<string>(localBoundary, 736, '˱') + 2;

                // Parsing stops at state.Mark parts unless the limit is -1. With the default of
                // 100, a 150-part message keeps the first 100 and the rest is not read.
                while (state.Mark == -1 || state.Queue.GetCount() < state.Mark)
                {
                    //--- Read the next header block.
                    ((DelimitedStream) inStream).SetStopAtBoundary(false);
                    ((DelimitedStream) inStream).SetDelimiter(ConfigurableBase.DoubleCrLfBytes);
                    // After a delimiter, the bytes up to the next blank line are either -- for the
                    // closing delimiter, or a line break followed by the part's headers.
                    object peekCheck=((DelimitedStream) inStream).ReadAllBytes();

                    // With AllowBlankLineBeforeHeaders on, an empty read counts as an extra blank
                    // line, and the next block is read instead. If that block is neither empty nor
                    // a closing --, a CRLF is put in front when it is missing, so the block takes
                    // the same header path as a normal block below.
                    if ((((byte[]) peekCheck).Length == 0 && GetAllowBlankLineBeforeHeaders()))
                    {
                        peekCheck=((DelimitedStream) inStream).ReadAllBytes();
                        if (((byte[]) peekCheck).Length > 0 && !ByteBuffer.StartsWith((byte[]) peekCheck, CertificateCodec.EncodeUtf8("--")))
                        {
                            if (!ByteBuffer.StartsWith((byte[]) peekCheck, ConfigurableBase.CrLfBytes))
                            {
                                object peekCheck2=new ByteBuffer(ConfigurableBase.CrLfBytes);
                                ((ByteBuffer) peekCheck2).AppendAll((byte[]) peekCheck);
                                peekCheck=((ByteBuffer) peekCheck2).ToArray();
                            }
                        }
                    }

                    //--- A closing boundary ends the message.
                    if (ByteBuffer.StartsWith((byte[]) peekCheck, CertificateCodec.EncodeUtf8("--")))
                    {
                        // A block starting with -- right after the delimiter means the closing
                        // form --abc--, so no more parts follow.
                        break;
                    }

                    MimeEntity NewPart=CreateChildPart();

                    // The leading CRLF, which ends the delimiter line, is dropped and one is
                    // appended, mirroring the root header handling. The result becomes the pending
                    // header bytes. A block without a leading CRLF gives the part no headers.
                    if (ByteBuffer.StartsWith((byte[]) peekCheck, ConfigurableBase.CrLfBytes))
                    {
                        ByteBuffer headerBuffer=new ByteBuffer();
                        headerBuffer.Assign((byte[]) peekCheck, 2, ((byte[]) peekCheck).Length - 2);
                        headerBuffer.AppendAll(ConfigurableBase.CrLfBytes);
                        state.Bytes=(byte[]) headerBuffer.ToArray();
                    }
                    else
                    {
                        state.Bytes=(byte[]) ConfigurableBase.EmptyBytes;
                    }

                    this.ReadPartHeaders(NewPart);

                    // The body starts where the header block ended.
                    NewPart.DataOffset=((DelimitedStream) inStream).GetPosition();
                    ((DelimitedStream) inStream).SetStopAtBoundary(true);

                    ((DelimitedStream) inStream).SetDelimiter(CertificateCodec.EncodeAsciiOrLatin1(localBoundary));
                    // The search now uses the bare delimiter with boundary stopping on. A false
                    // result means the input ran out before another delimiter was found.
                    if (!((DelimitedStream) inStream).ReadUntilBoundary())
                    {
                        if (!ThrowPendingErrors())
                        {
                            throw new HttpOpsException(282, "No MIME-boundary found.");
                        }
                        //--- The boundary is missing, keep what was read as the last part.
                        NewPart.DataLength=((DelimitedStream) inStream).GetPosition() - NewPart.DataOffset;
                        // Without the closing delimiter, all the remaining bytes read count as the
                        // body, with nothing subtracted.
                        AddPart(NewPart);
                        break;
                    }

                    NewPart.DataLength=((DelimitedStream) inStream).GetPosition() - NewPart.DataOffset - localNewBoundaryLength;
                    AddPart(NewPart);
                }
            }

            //--- Rewind the input stream by the bytes read.
            try
            {
                // The input is moved back by the total bytes read through the delimited stream.
                // This matters for action 6, where the caller's stream stays open. Any IOException
                // here becomes an HttpOpsException.
                input.SeekTo(-((DelimitedStream) inStream).GetTotalRead());
            }
            catch (IOException e)
            {
                throw new HttpOpsException((Exception) e);
            }
        }

        /// <summary>
        /// Creates the top level MIME part.
        /// </summary>
        protected internal MimeEntity CreateRootPart()
        {
            return new MimeEntity(false, this);
        }

        /// <summary>
        /// Root and child parts are built identically; only their place in state.Handler or
        /// state.Queue tells them apart.
        /// </summary>
        protected internal MimeEntity CreateChildPart()
        {
            return new MimeEntity(false, this);
        }

        /// <summary>
        /// Builds the header block of the specified part.
        /// </summary>
        private string BuildHeaderBlock(MimeEntity Part)
        {
            // Produces the header lines of one part as text, each line ending in CRLF but with no
            // blank line ending the block; WriteMessage adds that line. For the root part it also
            // fills in missing values: a boundary, a multipart/mixed content type and a
            // MIME-Version: 1.0 header. These values are set on the part itself, so they stay
            // after writing.
            string retValue;
            BracketList Headers;

            if (Part == state.Handler && FileReadStream.GetStringLength<string>(this.GetRootBoundary(), 40, '9') == 0)
            {
                // The generated boundary is boundaryPrefix followed by text built from the next
                // value of the shared static Random. It is stored on the root part, so later
                // writes reuse it.
                SetRootBoundary(FeedbackTransformBase.JoinParts<string, string>(boundaryPrefix, CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.TransformBytes(1, CertificateCodec.EncodeInt32(FileWriteStream.Y<Random>(random, 'ɻ', 547)))), 'Ǽ', 483));
            }
            if (Part == state.Handler && CharsetComparer.y<string, string>(Part.GetOsMajorVersion(), "", '͑', 786))
            {
                Part.SetContentType("multipart/mixed");
            }

            TextBuilder2 xs=new TextBuilder2();
            Headers=(BracketList) Part.GetHeaderList();

            if (Part == state.Handler)
            {
                // The MIME-Version header is inserted at index 0, so it is written first, and only
                // when the root does not already have one.
                ArrayList localHeaders=Part.GetHeaderList();

                // Standard MIME-Version
                if (!HttpHeaderParser.HasHeader((object) localHeaders as BracketList, "MIME-Version"))
                {
                    ((BracketList) localHeaders).InsertItem((object) new TextHolder("MIME-Version", "1.0"), 0);
                }
            }

            for (int i = 0; i < Headers.GetCount();i++)
            {
                object v = FeedbackTransformBase.JoinParts<string, string>(((TextHolder) Headers.ElementAt(i)).GetText(), ": ", '<', 35);
                // With folding allowed (state.Done false), name and value go through valueStore.P;
                // otherwise they are joined unchanged on one line.
                if (!state.Done)
                {
                    xs.Append(valueStore.P((string) v, ((TextHolder) Headers.ElementAt(i)).GetStored(), 70));
                }
                else
                {
                    xs.Append(FeedbackTransformBase.JoinParts<string, string>((string) v, ((TextHolder) Headers.ElementAt(i)).GetStored(), 's', 108));
                }
                xs.Append("\r\n");
            }

            retValue=(string) xs.ToText();

            return retValue;
        }

        /// <summary>
        /// Reads the pending header block into the specified part.
        /// </summary>
        private void ReadPartHeaders(MimeEntity Part)
        {
            // Parse the header block and decode the header values.
            IEquatable<string> headerText=valueStore.j(state.Bytes);
            // Turns the pending state.Bytes into header entries, reports each entry through
            // NotifyHeader, loads the entries into the part and applies the alternate charset map.
            // It never reads the stream, so callers set state.Bytes just before calling it.
            ArrayList ContentTypeHeaders=new BracketList();
            HttpHeaderParser.ParseBlock((BracketList) ContentTypeHeaders, (string) headerText);

            for (int i=0;i < ((BracketList) ContentTypeHeaders).GetCount();i++)
            {
                object h=(TextHolder) ((BracketList) ContentTypeHeaders).ElementAt(i);
                ((TextHolder) h).SetText(valueStore.v(((TextHolder) h).GetStored()));
            }

            // The root part reports headers with index -1. For a child, the index is the queue
            // count before that part is added.
            int max=state.Queue.GetCount();
            // For example, when two children are already queued, the next part's headers are
            // reported with index 2.
            if (Part == state.Handler)
            {
                max=-1;
            }

            for (int i=0;i < ((BracketList) ContentTypeHeaders).GetCount();i++)
            {
                object h=(TextHolder) ((BracketList) ContentTypeHeaders).ElementAt(i);
                // Values are passed to the handler as UTF-8 bytes.
                NotifyHeader(max, ((TextHolder) h).GetText(), CertificateCodec.EncodeUtf8(((TextHolder) h).GetStored()));
            }

            // The last argument tells LoadHeaderFields whether this part is the root part.
            Part.LoadHeaderFields((BracketList) ContentTypeHeaders, true, state.Handler == Part);

            // Map the charset through the alternate charset names.
            if ((FileReadStream.GetStringLength<string>(hostAddress, 441, 'ƨ') > 0) && (FileReadStream.GetStringLength<string>(Part.Charset, 185, '¨') > 0) && (PacketBuffer.ContainsText<string, string>(NodeContext.NormalizeCase<string>(hostAddress, '˄', 'ʪ'), FeedbackTransformBase.JoinParts<string, string>(NodeContext.NormalizeCase<string>(Part.Charset, 'f', '\u0008'), ":", 'ż', 355), 846, '̒')))
            {
                // hostAddress holds semicolon-separated name:alias entries. The part's charset and
                // each entry both pass through NormalizeCase before the prefix test. A match
                // replaces the charset with the text after the colon: with the entry x-a:utf-8 and
                // charset x-a, the result is utf-8. The loop does not stop at a match, and later
                // tests use the new charset, so the entries a:b;b:c turn charset a into c.
                object TempStrings=CertificateCodec.SplitStringTrimmed(hostAddress, ";", true);
                for (int i=0;i < ((System.Array) TempStrings).Length;i++)
                {
                    if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>((string) ((System.Array) TempStrings).GetValue(i), '³', 'Ý'), FeedbackTransformBase.JoinParts<string, string>(NodeContext.NormalizeCase<string>(Part.Charset, 'ʦ', 'ˈ'), ":", 'ɤ', 635), 'ˀ', 724))
                    {
                        Part.Charset=((string) ((System.Array) TempStrings).GetValue(i)).Substring(Part.Charset.Length + 1);

                    }
                }
            }
        }

        /// <summary>
        /// Writes the contents of the part at the given index.
        /// </summary>
        private void WritePart(StreamAdapter output, int index)
        {
            // GetPart checks the index and throws 202 when it is out of range.
            this.WritePartContent(output, GetPart(index));
        }

        /// <summary>
        /// Writes the encoded contents of the specified part.
        /// </summary>
        private void WritePartContent(StreamAdapter output, MimeEntity part)
        {
            // Encodes one part's body into output and advances progress by the part's share of
            // totalLength. The source is the part's own stream if one is set, else the attachment
            // file, else Part.Data. The share is length*100/totalLength. With parts of 300 and 700
            // bytes, totalLength is 1001, so the first part gets 29, the second 69, and progress
            // ends at 98. Because totalLength starts at 1, the division is defined even when every
            // part is empty.
            StreamAdapter Source;

            try
            {
                if(part.GetStream() != null)
                {
                    Source=part.GetStream();
                }
                else if (FileReadStream.GetStringLength<string>(part.GetAttachmentName(), 459, 'ǚ') > 0)
                {
                    // The file is opened only when the part has no stream set; a failure to open
                    // it is error 4.
                    try { Source=new StreamWrapper(new FileBackedStream(part.GetAttachmentName())); }
                    catch(IOException e) 
                    { throw new HttpOpsException(4, NamespaceScopes.JoinStrings<string, string, string>("Could not open file \"", part.GetAttachmentName(), "\" for read.", 259, 341)); }
                }
                else
                {
                    Source=new BytesStream(part.Data);
                }

                int length=part.GetLength();
                int percentage=(int) (length*100/totalLength);

                // The throttled stream reports progress between the running total and that total
                // plus this part's share.
                this._partInfoClass.inputStream=new ThrottledStream(Source, length, progress, progress + percentage, this, syncRoot);
                this._partInfoClass.outputStream=output;

                progress=progress + percentage;

                try
                {
                    // Index 1 is written as quoted-printable and 2 as base64. Every other index is
                    // copied unencoded in 20000-byte chunks.
                    switch(part.GetEncodingIndex())
                    {
                        case 1:
                            this._partInfoClass.EncodeQuotedPrintable();
                            break;
                        case 2:
                            this._partInfoClass.EncodeBase64Strict();
                            break;
                        default:
                            byte[] buffer=new byte[20000];
                            int length2;

                            while((length2=this._partInfoClass.inputStream.ReadInto(buffer))>0)
                            {
                                this._partInfoClass.outputStream.WriteRange(buffer, 0, length2);
                            }
                            break;
                    }
                }
                catch (IOException e)
                {
                    throw new HttpOpsException(304, "Could not write to file.");
                }
            }	
            finally
            {
                // Only the input is closed here. The output is closed by ExecuteActionCore after
                // the whole message is written.
                if (this._partInfoClass.inputStream != null)
                {
                    try
                    {
                        this._partInfoClass.inputStream.CloseStream();
                    }
                    catch (IOException e)
                    {
                    }
                }

                this._partInfoClass.inputStream=null;
                this._partInfoClass.outputStream=null;
            }
        }

        /// <summary>
        /// Writes the whole array through the ranged overload.
        /// </summary>
        private static void WriteBytes(StreamAdapter s, byte[] value)
        {
            WriteBytes(s, value, 0, value.Length);
        }

        /// <summary>
        /// Any exception from writing, not only IOException, becomes error 304 with the cause
        /// attached.
        /// </summary>
        private static void WriteBytes(StreamAdapter s, byte[] value, int index, int count)
        {
            try
            {
                s.WriteRange(value, index, count);
            }
            catch (Exception e)
            {
                throw new HttpOpsException(e, 304, "Could not write to file.");
            }
        }

        /// <summary>
        /// Writes the MIME parts to the output stream.
        /// </summary>
        private void WriteMessage(StreamAdapter s)
        {
            // Writes, in order: the root header block if IncludeHeaders is on; then, for a
            // non-empty part list, an optional CRLF and the first delimiter; then, for each part,
            // a CRLF, its header block, a blank line, the encoded body, a CRLF and the delimiter
            // again. The last delimiter is followed by --CRLF to close it. With boundary abc and
            // one part, the output runs --abc, CRLF, headers, CRLF, body, CRLF, --abc--CRLF. The
            // root headers are built even when they are not written, so a boundary exists before
            // it is used.
            object tempHeader=BuildHeaderBlock(state.Handler);

            //Write headers for root header block
            if (isLogged)
            {
                WriteBytes(s, CertificateCodec.EncodeAsciiOrLatin1((string) tempHeader));
            }

            // With no parts, only the root headers, if enabled, are written.
            if (state.Queue.GetCount() > 0)
            {
                if (state.Failed)
                {
                    WriteBytes(s, ConfigurableBase.CrLfBytes);
                }

                byte[] boundary=CertificateCodec.EncodeAsciiOrLatin1(FeedbackTransformBase.JoinParts<string, string>("--", this.GetRootBoundary(), 'Ȅ', 539));

                WriteBytes(s, boundary);

                progress=0;

                // totalLength is the sum of the part lengths plus one. progress restarts at zero
                // for every write.
                totalLength=1;

                for (int i=0;i < state.Queue.GetCount();i++)
                {
                    totalLength=totalLength + GetPartLength(i);
                }

                for (int i=0;i < state.Queue.GetCount();i++)
                {
                    WriteBytes(s, ConfigurableBase.CrLfBytes);

                    WriteBytes(s, CertificateCodec.EncodeAsciiOrLatin1(BuildHeaderBlock(GetPart(i))));
                    WriteBytes(s, ConfigurableBase.CrLfBytes);

                    WritePart(s, i);
                    WriteBytes(s, ConfigurableBase.CrLfBytes);
                    WriteBytes(s, boundary);
                }
                WriteBytes(s, CertificateCodec.EncodeAsciiOrLatin1("--\r\n"));
            }
        }

        /// <summary>
        /// Outer parse handler.
        /// </summary>
        public void ExecuteAction(int action)
        {
            // Public entry point; all the work happens in ExecuteActionCore.
            ExecuteActionCore(action);
        }

        /// <summary>
        /// The inner handler, that does the parsing and writing.
        /// </summary>
        private void ExecuteActionCore(int action)
        {
            // Runs one action. 1 parses a file named by the root part's Data, 2 parses the bytes
            // in that Data, and 6 parses the stream in state.Parent. 3 writes to the file named by
            // Data, 4 writes into memory and stores the result in Data, and 7 writes to
            // targetStream. 5 only resets the parts. Any other number does nothing, but it is
            // still recorded.
            StreamAdapter inner=null;
            StreamAdapter output=null;
            string fileName;

            //--- Quick check to insure, that we are not allowed to parse while we are already parsing...
            lock (syncRoot)
            {
                // state.Length is the busy flag. It holds the running action and is checked and
                // set under syncRoot, so a second call made while one is running gets error 284.
                // The finally block resets it to 0 even when the action fails.
                if (state.Length != 0)
                {
                    throw new HttpOpsException(284, "Busy performing current action.");
                }
                state.Length=action;
            }

            // Setup the locals variables for ALL methods...
            inner=null;
            output=null;

            try
            {
                switch(action)
                {
                    case 1:
                        // For the three parse actions, the root's Data is saved in state.Extra
                        // because ResetRootPart replaces the root. It is restored into the new
                        // root afterwards and later read by EncodePartContent. The root's name
                        // becomes the pending header bytes that ParseMimeStream uses when they are
                        // not empty. It is encoded with valueStore.f() as the charset when that
                        // value is not empty, and as UTF-8 otherwise.
                        state.Extra=(byte[]) state.Handler.Data;        

                        if (FileReadStream.GetStringLength<string>(valueStore.f(), 343, 'ņ') > 0)
                        {
                            state.Bytes=(byte[]) CertificateCodec.EncodeStringWithCharset(GetRootName(), valueStore.f());
                            fileName=CertificateCodec.DecodeWithCharset(state.Extra, valueStore.f());
                        }
                        else
                        {
                            state.Bytes=(byte[]) CertificateCodec.EncodeUtf8(GetRootName());
                            fileName=CertificateCodec.DecodeUtf8(state.Extra);
                        }

                        inner=new StreamWrapper(new FileBackedStream(fileName));

                        //--- Make sure if this guy calls Parse twice, we use the original as the templet.
                        ResetRootPart();
                        state.Handler.Data=state.Extra;
                        // The file's size, taken from FileHandle, bounds the parse.
                        ParseMimeStream(inner, (new FileHandle(fileName)).GetSize());
                        break;
                    case 2:
                        state.Extra=(byte[]) state.Handler.Data;
                        if (FileReadStream.GetStringLength<string>(valueStore.f(), 473, 'ǈ') > 0)
                        {
                            state.Bytes=(byte[]) CertificateCodec.EncodeStringWithCharset(GetRootName(), valueStore.f());
                        }
                        else
                        {
                            state.Bytes=(byte[]) CertificateCodec.EncodeUtf8(GetRootName());
                        }

                        // The stream is built over the root's current Data before the reset.
                        inner=new BytesStream(state.Handler.Data);
                        //--- Make sure if this guy calls Parse twice, we use the original as the templet.
                        ResetRootPart();
                        state.Handler.Data=state.Extra;
                        ParseMimeStream(inner, state.Extra.Length);	
                        break;
                    case 6:
                        state.Extra=(byte[]) state.Handler.Data;
                        if (FileReadStream.GetStringLength<string>(valueStore.f(), 1002, 'ϻ') > 0)
                        {
                            state.Bytes = (byte[]) CertificateCodec.EncodeStringWithCharset(GetRootName(), valueStore.f());
                        }
                        else
                        {
                            state.Bytes = (byte[]) CertificateCodec.EncodeUtf8(GetRootName());
                        }
                        // The caller's stream is parsed in place and, being action 6, is not
                        // closed in the finally block.
                        inner=state.Parent;
                        //--- Make sure if this guy calls Parse twice, we use the original as the templet.
                        ResetRootPart();
                        state.Handler.Data = state.Extra;
                        ParseMimeStream(inner, inner.GetLength32());
                        break;
                    case 3:
                        // The root's Data, read as UTF-8, is the output file name.
                        output = new StreamProxy(new FileWriteStream(CertificateCodec.DecodeUtf8(state.Handler.Data)));
                        WriteMessage(output);
                        break;
                    case 4:
                        output=new StreamBuffer();
                        WriteMessage(output);
                        // The written message replaces the root part's Data.
                        state.Handler.Data=((StreamBuffer) output).ToByteArray();
                        break;
                    case 7:
                        output=targetStream;
                        WriteMessage(output);
                        break;
                    case 5:
                        ResetRootPart();
                        break;
                }
            }
            catch (IOException e)
            {
                // Any IOException from these actions, whether reading or writing, is reported as
                // error 303.
                throw new HttpOpsException(303, "Could not open file.");
            }
            finally
            {
                if ((inner != null) && (6 != action))
                {
                    try
                    {
                        inner.CloseStream();
                    }
                    catch (IOException e)
                    {
                    }
                }
                if (output != null)
                {
                    try
                    {
                        output.CloseStream();
                    }
                    catch (IOException e)
                    {
                    }
                }
                inner=null;
                output=null;

                // The finished action number is kept in state.Offset for EncodePartContent, even
                // when the action threw.
                state.Offset=action;
                state.Length=0;
            }
        }

        /// <summary>
        /// Forwarded to the MimeEventHandler stored by the constructor, through its P member; with
        /// no handler, nothing happens.
        /// </summary>
        public void NotifyHeader(int Index, string Key, byte[] Value)
        {
            if (state.Index != null)
            {
                state.Index.P(Index, Key, Value);
            }
        }

        /// <summary>
        /// Same pattern as NotifyHeader, through the handler's IY member.
        /// </summary>
        public void NotifyPartComplete(int value)
        {
            if (state.Index != null)
            {
                state.Index.IY(value);
            }
        }

        /// <summary>
        /// Adds a MIMEPart to the MIMEParts collection object.
        /// </summary>
        public void AddPart(MimeEntity part)
        {
            // Parts are added through SequencePipeline.AddUnique, as ParseMimeStream also does for
            // a root-only message.
            SequencePipeline.AddUnique<object, ArrayList>(state.Queue, part, 536, 'Ȼ');
        }

        /// <summary>
        /// Shared by all instances; BuildHeaderBlock draws from it when generating a boundary.
        /// </summary>
        private static Random random=new Random();

        /// <summary>
        /// Codec whose inputStream and outputStream are assigned for a single decode or encode and
        /// set back to null afterwards.
        /// </summary>
        private TransferCodec _partInfoClass;

        /// <summary>
        /// Leading text of generated boundaries; commonInit sets it to "boundary".
        /// </summary>
        private string boundaryPrefix;

        private bool allowBlankLineBeforeHeaders;

        /// <summary>
        /// Sum of the part lengths plus one during WriteMessage; the divisor for each part's
        /// progress share.
        /// </summary>
        private long totalLength;

        /// <summary>
        /// Running progress total across the parts of one write.
        /// </summary>
        private int progress;

        private bool ignoreInvalidQPEncoding;

        /// <summary>
        /// Location of the file that EncodePartContent writes when WasInMemory is true.
        /// </summary>
        private string tempFilePath;

        /// <summary>
        /// Output target for action 7.
        /// </summary>
        private StreamAdapter targetStream;

        private bool requireVersionHeader;

        /// <summary>
        /// Shared flags and buffers. Length is the running action, Offset the last action, Mark the
        /// part limit, Handler the root part, Queue the child parts, Bytes the pending header
        /// block, Extra the saved root Data, Parent the input stream and Index the event handler.
        /// </summary>
        private HtmlAttribute.FrameState state;
    }
}
