using System;
using System.Data;

namespace AS2Connector34y
{
	/// <summary>
	/// Parses MIME messages from a file, a byte array or the Sink stream into a list of parts, and
	/// writes the current part list back out with boundaries. The part tracked in state.Header is
	/// the top-level message; parts holds its children. Only one action may run at a time per
	/// instance, guarded by SyncRoot.
	/// </summary>
	internal class MimeBuilder:ExpectSession
	{
		private int currentAction;
		private int lastAction;
		private string boundaryPrefix;
		private bool dontQuoteBoundary;
		private bool includeHeaders;
		private bool allowBlankLineBeforeHeaders;
		private int progressOffset;
		private bool dontFoldHeaders;
		private bool ignoreInvalidQPEncoding;
		private string tempFilePath;
		private SegmentArrayList parts;
		private EdiStream outputTarget;
		private bool requireVersionHeader;
		private bool autoJapaneseCharset;
		private bool sanitizeFilename;
		private SchemaConverter.StreamState state;
		/// <summary>
		/// sender receives per-header callbacks and progress only if it is a MimePartListener; any
		/// other sender is ignored.
		/// </summary>
		public MimeBuilder(object sender, object msgEvents) : base(msgEvents)
		{
			state = new SchemaConverter.StreamState();

			Channel = new MultiFormatCodec(null, new object());

			currentAction = 0;
			lastAction = 0;
			boundaryPrefix = "boundary";

			// Default part limit is 100; -1 means no limit.
			state.Count = 100;
			dontQuoteBoundary = false;
			includeHeaders = false;
			allowBlankLineBeforeHeaders = false;

			state.Buffer = ComponentBase.EmptyBytes;

			state.Checksum = ComponentBase.EmptyBytes;

			state.Position = 0L;
			progressOffset = 0;
			dontFoldHeaders = false;
			ignoreInvalidQPEncoding = false;

			// By default a CRLF is written between the top-level headers and the first boundary.
			state.IsComplete = true;

			tempFilePath = "";
			parts = new SegmentArrayList();

			state.Header = null;


			Sink = null;
			outputTarget = null;

			state.Trailer = null;

			requireVersionHeader = false;
			autoJapaneseCharset = false;

			state.IsEnd = false;
			sanitizeFilename = false;
			if (sender is MimePartListener)
			{
				state.Trailer = ((MimePartListener)sender);
			}
			// The top-level part must exist before any header or boundary accessor is used.
			state.Header = CreatePart();
		}


        public void SetDontFoldHeaders(bool value)
        {
            dontFoldHeaders = value;
        }

        public bool PopMasterThread()
        {
            return dontFoldHeaders;
        }

        public bool IsCustomEventQueue()
        {
            return autoJapaneseCharset;
        }

        public void SetAutoJapaneseCharset(bool value)
        {
            autoJapaneseCharset = value;
        }

        public bool GetUICulture()
        {
            return state.IsEnd;
        }

        public void SetAllowMissingBoundary(bool value)
        {
            state.IsEnd = value;
        }

        public bool AttachCurrentThread()
        {
            return sanitizeFilename;
        }

        public void SetSanitizeFilename(bool value)
        {
            sanitizeFilename = value;
        }

		/// <summary>
		/// Handles named options. A query returns the current value as text; a set returns "".
		/// FoldHeaders is the negation of DontFoldHeaders, and both share one field. Unknown names
		/// go to the base class.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader parameter)
		{
			if (parameter.Matches("TempFilePath"))
			{
				if (parameter.IsQuery())
				{
					return GetAbsoluteTimeout();
				}
				GetConfigValue(parameter.GetValue());
			}
			else if (parameter.Matches("MaxParts"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<int, string>("", GetBufferSize(), '͒', 886);
				}
				SetMaxParts(parameter.GetIntValue());
			}
			else if (parameter.Matches("IncludeHeaders"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", includeHeaders, 'Ȋ', 558);
				}
				includeHeaders = parameter.GetBoolValue();
			}
			else if (parameter.Matches("RequireVersionHeader"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", requireVersionHeader, 'Ƙ', 444);
				}
				requireVersionHeader = parameter.GetBoolValue();
			}
			else if (parameter.Matches("DontFoldHeaders"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", PopMasterThread(), 'Ȕ', 560);
				}
				SetDontFoldHeaders(parameter.GetBoolValue());
			}
			else if (parameter.Matches("FoldHeaders"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", !PopMasterThread(), '¡', 133);
				}
				SetDontFoldHeaders(!parameter.GetBoolValue());
			}
			else if (parameter.Matches("DontQuoteBoundary"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", GetDontQuoteBoundary(), 'ϲ', 982);
				}
				SetDontQuoteBoundary(parameter.GetBoolValue());
			}
			else if (parameter.Matches("AllowBlankLineBeforeHeaders"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", GetText(), 'Ó', 247);
				}
				SetAllowBlankLineBeforeHeaders(parameter.GetBoolValue());
			}
			else if (parameter.Matches("IgnoreInvalidQPEncoding"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", ignoreInvalidQPEncoding, 'F', 98);
				}
				ignoreInvalidQPEncoding = parameter.GetBoolValue();
			}
			else if (parameter.Matches("AutoJapaneseCharset"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", IsCustomEventQueue(), '̖', 818);
				}
				SetAutoJapaneseCharset(parameter.GetBoolValue());
			}
			else if (parameter.Matches("AllowMissingBoundary"))
			{
				if (parameter.IsQuery())
				{
					return RandomAccessFile.JoinStrings<bool, string>("", GetUICulture(), 'ʛ', 703);
				}
				SetAllowMissingBoundary(parameter.GetBoolValue());
			}
			else if (parameter.Matches("SanitizeFilename"))
			{
				if (parameter.IsQuery())
				{
					return "" + AttachCurrentThread();
				}
				SetSanitizeFilename(parameter.GetBoolValue());
			}
			else
			{
				return base.ApplyConfig(parameter);
			}
			return "";
		}

		/// <summary>
		/// Lowering the limit below the current count drops the extra parts at once; -1 removes the
		/// limit and keeps every part.
		/// </summary>
		public void SetMaxParts(int maxParts)
		{
			state.Count = maxParts;
			if (parts.CountItems() > maxParts && maxParts != -1)
			{
				parts.Truncate(maxParts);
			}
		}

		public int GetBufferSize()
		{
			return state.Count;
		}

        /// <summary>
        /// Clears every part and replaces the top-level part, so its headers, boundary and data are
        /// all lost.
        /// </summary>
        public void GetCulture()
        {
            XmlNode.ClearList<SegmentArrayList>(parts, 848, 772);
            state.Header = CreatePart();
        }

        public void IsOpen3()
        {
            PerformAction(1);
        }

        public void LoadFromBytes()
        {
            PerformAction(2);
        }

        public void WriteToMemory()
        {
            PerformAction(4);
        }

        public void WriteToStream(EdiStream target)
        {
            outputTarget=target;
            PerformAction(7);
        }

        public void ResetState()
        {
            PerformAction(5);
        }

        public void GetConfigValue(string value)
        {
            tempFilePath=CertificateCodec.NullToEmpty(value);
        }

        public string GetAbsoluteTimeout()
        {
            return tempFilePath;
        }

        public string GetBoundaryString()
        {
            return (string)state.Header.GetCharsetName();
        }

        public void SetText(string boundary)
        {
            state.Header.SetBoundary(boundary);
        }

        /// <summary>
        /// Setting the same content type again is a no-op.
        /// </summary>
        public void SetCurrentPartType(string contentType)
        {
            if(ConnectorBase.AreEqual<string, string>(contentType, state.Header.GetContentType(), 186, '\u0083'))
            {
                return;
            }
            state.Header.SetContentType(contentType);
        }

        public void SetCurrentPartId(string value)
        {
            if(ConnectorBase.AreEqual<string, string>(value, state.Header.ContentTypeHeader(), 541, 'Ȥ'))
            {
                return;
            }
            state.Header.ParseContentType(value);
        }

        /// <summary>
        /// After a load from a file or from memory, the top-level body is decoded from the source
        /// on request; any other last action returns the stored data as is. A decode failure yields
        /// an empty array instead of an exception.
        /// </summary>
        public byte[] GetContentBytes()
        {
            if(lastAction!=2&&lastAction!=1)
            {
                return state.Header.Data;
            }
            try
            {
                SavePart(state.Header, false);
                return state.Header.Data;
            }
            catch(ConnectorException2)
            {
                return ComponentBase.EmptyBytes;
            }
        }

        public void SetContentBytes(byte[] data)
        {
            // Null is stored as an empty array so later writers never see null.
            state.Header.Data=data!=null?data:ComponentBase.EmptyBytes;
        }

        public string GetException()
        {
            return (string)state.Header.HeaderText();
        }

        public void SetContentString(string headers)
        {
            state.Header.ParseHeaders(headers);
        }

        public bool GetDontQuoteBoundary()
        {
            return dontQuoteBoundary;
        }

        public void SetDontQuoteBoundary(bool value)
        {
            dontQuoteBoundary = value;
        }

        public bool GetText()
        {
            return allowBlankLineBeforeHeaders;
        }

        public void SetAllowBlankLineBeforeHeaders(bool value)
        {
            allowBlankLineBeforeHeaders = value;
        }

        public SegmentArrayList GetParts()
        {
            return parts;
        }

        /// <summary>
        /// Throws error 202 for an index outside 0 to count-1.
        /// </summary>
        public MimePart GetPart(int index)
        {
            if(index<0||index>=parts.CountItems())
            {
                throw new ConnectorException2(202, "MIMEPart index was outside the bounds of the array.");
            }
            return (MimePart)parts.Get(index);
        }

        /// <summary>
        /// Decodes one part's body from the source of the last load action, using its saved start
        /// position and length, into memory or into the temporary file path. The source depends on
        /// lastAction, so this must run after a load and before another action replaces it.
        /// </summary>
        public void SavePart(MimePart part, bool toFile)
        {
            EdiStream source=null;
            int sinkLength=0;
            try
            {
                bool closeSource=true;
                switch(lastAction)
                {
                    case 1:
                        try
                        {
                            source=(EdiStream)new BufferedStream(new FileBackedStream(CertificateCodec.BytesToString(state.Checksum)));
                        }
                        catch(System.IO.IOException e)
                        {
                            throw new ConnectorException2(303, "Could not open file \"" + CertificateCodec.BytesToString(state.Header.Data) + "\".");
                        }
                        break;

                    case 2:
                        // Reads from state.Checksum, the bytes saved at load time, because
                        // Header.Data may since have been changed.
                        source=new MemoryByteStream(state.Checksum);
                        break;

                    case 6:
                        source=Sink;
                        try
                        {
                            sinkLength=Sink.ComputeLength();
                        }
                        catch(System.IO.IOException e)
                        {}
                        // The Sink stream belongs to the caller and is not closed; its position is
                        // restored in the finally block.
                        closeSource=false;
                        break;

                }

                // Limits reading to this part's byte range so the decoders stop at the part
                // boundary.
                Channel.inputStream=new LengthLimitedStream(source, part.ScanPosition, part.DataLength, closeSource);
                SafeFile tempFile=null;
                if(toFile)
                {
                    try
                    {
                        tempFile=SafeFile.FromPath(tempFilePath);
                        Channel.outputStream=(EdiStream)new WrapperStream(new LocalFileWriter(tempFile));
                    }
                    catch(System.IO.IOException e)
                    {
                        throw new ConnectorException2(306, "Could not create temporary file.");
                    }

                }
                else
                {
                    Channel.outputStream=new StreamBuffer();
                }
                try
                {
                    switch(part.GetEncodingIndex())
                    {
                        case 1:
                            Channel.DecodeQuotedPrintableLines(ignoreInvalidQPEncoding);
                            break;

                        case 2:
                            Channel.DecodeBase64();
                            break;

                        default:
                            // Parts with no recognised encoding are copied through unchanged in 64
                            // KB blocks.
                            byte[] bytes=new byte[65536];
                            int read;
                            while((read=Channel.inputStream.FillBuffer(bytes))>0)
                            {
                                Channel.outputStream.WriteBytes(bytes, 0, read);
                            }
                            break;

                    }
                }
                catch(System.IO.IOException e)
                {
                    throw new ConnectorException2(304, "Could not write to file.");
                }
                if(toFile)
                {
                    part.AttachFile(tempFile.Path());
                }
                else
                {
                    part.Data=((StreamBuffer)Channel.outputStream).ToByteArray();
                }
            }
            finally
            {
                if(Channel.inputStream!=null&&6!=lastAction)
                {
                    try
                    {
                        Channel.inputStream.Close();
                    }
                    catch(System.IO.IOException e)
                    {}

                }
                if(Channel.outputStream!=null)
                {
                    try
                    {
                        Channel.outputStream.Close();
                    }
                    catch(System.IO.IOException e)
                    {}

                }
                // Moves the Sink back by the length measured before decoding, relative to its
                // current length, so the caller's stream can be read again.
                if(6==lastAction)
                {
                    if(Sink!=null)
                    {
                        try
                        {
                            Sink.Seek(Sink.ComputeLength()-sinkLength);
                        }
                        catch(System.IO.IOException e)
                        {}

                    }

                }
                Channel.inputStream=null;
                Channel.outputStream=null;
            }
        }

        public byte[] GetPartBytes(int index)
        {
            MimePart part=GetPart(index);
            // Slices the raw still-encoded bytes from the top-level data; this assumes Data holds
            // the message bytes, as after a memory load.
            return CertificateCodec.SliceBytes(state.Header.Data, (int)part.ScanPosition, (int)part.DataLength);
        }

        public int GetPartSize(int index)
        {
            return GetPart(index).ContentLength();
        }

        public int GetPartCount()
        {
            return parts.CountItems();
        }

        /// <summary>
        /// Reads the top-level headers up to the first blank line, then splits the body on "--"
        /// plus boundary into child parts, recording each part's byte offset and length in the
        /// input instead of copying data. A message with no boundary becomes a single part covering
        /// the rest of the input.
        /// </summary>
        internal void BuildMessage(EdiStream input, long length)
        {
            ProgressStream progress=new ProgressStream(input, length, 0, 100, this, SyncRoot);
            BoundaryReadStream reader=new BoundaryReadStream(progress, ComponentBase.DoubleCrLfBytes);
            // Header bytes already supplied through the top-level header text are parsed instead
            // of the stream; the stream is then read only for the body.
            if(state.Buffer.Length==0)
            {
                ByteBuffer headerBuffer=new ByteBuffer();
                headerBuffer.AssignAll(reader.ReadAllBytes());
                // A trailing CRLF is added so the last header line ends properly for the header
                // parser.
                headerBuffer.Append(ComponentBase.CrLfBytes);
                state.Buffer=headerBuffer.ToArray();
            }
            ParseHeaderBuffer(state.Header);
            if(requireVersionHeader)
            {
                SegmentArrayList headers=state.Header.GetHeaders();
                string version="";
                for(int index=0;index<headers.CountItems();index++)
                {
                    NameValue header=(NameValue)headers.GetAt(index);
                    if(header.MatchesName("MIME-Version"))
                    {
                        version=header.GetCharsetName();
                        // Comments in parentheses are removed before comparing, so "1.0
                        // (generated)" is accepted as 1.0.
                        version=EdiElementNode2.NormalizeDirectory<string>(AttributeMatcher.ReplacePattern(version, "(\\([^\\)]*\\))", ""), 232, 253);
                        break;
                    }
                }
                if(!ConnectorBase.AreEqual<string, string>(version, "1.0", 121, '@'))
                {
                    throw new ConnectorException2(281, "Unknown MIME Version.");
                }
            }
            state.Header.ScanPosition=reader.GetPosition();
            if(HashDeriveBytes.GetStringLength<string>(GetBoundaryString(), 'ƙ', 'Ɗ')==0)
            {
                state.Header.DataLength=length-state.Header.ScanPosition;
                nsoftware.Sys.Internal.Public.AdapterInfo.AppendItem<MimePart, SegmentArrayList>(parts, state.Header, 255, 140);
            }
            else
            {
                reader.SetBoundaryCheck(true);
                reader.SetBoundary(CertificateCodec.EncodeDefault("--"+GetBoundaryString()));
                reader.ReadAsString(TextBuffer);
                // The preamble length leaves out the "--" plus boundary marker, for example 2 plus
                // 10 characters for a 10-character boundary.
                state.Header.DataLength=reader.GetPosition()-state.Header.ScanPosition-(HashDeriveBytes.GetStringLength<string>(GetBoundaryString(), 'Ε', 'Ά')+2);
                string boundary="--"+GetBoundaryString();
                // Boundary length plus 2 for the CRLF before it, subtracted from each part's end
                // position to get its body length.
                int boundaryLength=HashDeriveBytes.GetStringLength<string>(boundary, 'Ų', 'š')+2;
                while(state.Count==-1||parts.CountItems()<state.Count)
                {
                    reader.SetBoundaryCheck(false);
                    reader.SetBoundary(ComponentBase.DoubleCrLfBytes);
                    byte[] data=reader.ReadAllBytes();
                    // With AllowBlankLineBeforeHeaders, an empty header block is read again; a
                    // CRLF is prefixed when missing so the block takes the same path as a normal
                    // header block below.
                    if(data.Length==0 && GetText())
                    {
                        data=reader.ReadAllBytes();
                        if(data.Length>0&&!ByteBuffer.StartsWith(data, CertificateCodec.EncodeDefault("--")))
                        {
                            if(!ByteBuffer.StartsWith(data, ComponentBase.CrLfBytes))
                            {
                                ByteBuffer prefixed=new ByteBuffer(ComponentBase.CrLfBytes);
                                prefixed.Append(data);
                                data=prefixed.ToArray();
                            }
                        }
                    }
                    // A block starting with "--" is the closing delimiter "--boundary--", which
                    // ends the message.
                    if(ByteBuffer.StartsWith(data, CertificateCodec.EncodeDefault("--")))
                    {
                        break;
                    }
                    MimePart part=CreateChildPart();
                    // The header block starts with the CRLF left after the boundary line; that
                    // CRLF is dropped before parsing. A block without it means the part has no
                    // headers.
                    if(ByteBuffer.StartsWith(data, ComponentBase.CrLfBytes))
                    {
                        ByteBuffer headerBuffer=new ByteBuffer();
                        headerBuffer.Assign(data, 2, data.Length-2);
                        headerBuffer.Append(ComponentBase.CrLfBytes);
                        state.Buffer=headerBuffer.ToArray();
                    }
                    else
                    {
                        state.Buffer=ComponentBase.EmptyBytes;
                    }
                    ParseHeaderBuffer(part);
                    part.ScanPosition=reader.GetPosition();
                    reader.SetBoundaryCheck(true);
                    reader.SetBoundary(CertificateCodec.EncodeLatin(boundary));
                    // With no closing boundary, AllowMissingBoundary keeps the rest as the last
                    // part; otherwise error 282 is raised.
                    if(!reader.DrainToEnd())
                    {
                        if(GetUICulture())
                        {
                            part.DataLength=reader.GetPosition()-part.ScanPosition;
                            AddPart(part);
                            break;
                        }
                        throw new ConnectorException2(282, "No MIME-boundary found.");
                    }
                    part.DataLength=reader.GetPosition()-part.ScanPosition-boundaryLength;
                    AddPart(part);
                }
            }
            try
            {
                // Steps the input back by the bytes the boundary reader buffered past the message,
                // so the stream ends right after the parsed data.
                input.Seek(-reader.GetBytesRead());
            }
            catch(System.IO.IOException e)
            {
                throw new ConnectorException2(e);
            }
        }

        protected internal virtual MimePart CreatePart()
        {
            return new MimePart(false, this);
        }

        protected internal virtual MimePart CreateChildPart()
        {
            return new MimePart(false, this);
        }

        internal void SetBoundary(string value)
        {
            boundaryPrefix=value;
        }

        /// <summary>
        /// Builds CRLF-terminated header lines for a part. For the top-level part it first creates
        /// a random boundary if none is set, defaults the type to multipart/mixed, and inserts
        /// MIME-Version: 1.0 at the front if absent; these calls change the part's headers.
        /// </summary>
        private string BuildHeaderBlock(MimePart part)
        {
            if(part==state.Header)
            {
                if(HashDeriveBytes.GetStringLength<string>(GetBoundaryString(), '̻', '̨')==0)
                {
                    SetText(boundaryPrefix+CertificateCodec.DecodeLatin(CertificateCodec.TransformWithFlag(1, CertificateCodec.IntToBigEndianBytes(RandomUtility.NextInt<Random>(random, 391, 431)))));
                }
            }
            if(part==state.Header&&ConnectorBase.AreEqual<string, string>(part.GetContentType(), "", 350, 'ŧ'))
            {
                part.SetContentType("multipart/mixed");
            }
            TextBuffer text=new TextBuffer();
            SegmentArrayList headers=part.GetHeaders();
            if(part==state.Header)
            {
                SegmentArrayList mainHeaders=part.GetHeaders();
                if(!MimeHeaders.ContainsName(mainHeaders, "MIME-Version"))
                {
                    mainHeaders.InsertAt(new NameValue("MIME-Version", "1.0"), 0);
                }
            }
            for(int index=0;index<headers.CountItems();index++)
            {
                NameValue header=(NameValue)headers.GetAt(index);
                string name=header.GetName()+": ";
                if(!dontFoldHeaders)
                {
                    // Folds long header values at about 70 characters unless DontFoldHeaders is
                    // set.
                    text.AppendText(TextBuffer.FoldHeader(name, header.GetCharsetName(), 70));
                }
                else
                {
                    text.AppendText(name+header.GetCharsetName());
                }
                text.AppendText("\r\n");
            }
            return (string)text.ToText();
        }

        private void ParseHeaderBuffer(MimePart part)
        {
            // Header bytes come from state.Buffer, which the caller fills just before each call.
            string headerText=TextBuffer.DecodeHeaders(state.Buffer);
            SegmentArrayList headers=new SegmentArrayList();
            MimeHeaders.ParseInto(headers, headerText);
            for(int index=0;index<headers.CountItems();index++)
            {
                NameValue header=(NameValue)headers.GetAt(index);
                header.SetValue(TextBuffer.DecodeWord(header.GetCharsetName()));
            }
            // Callbacks receive -1 for top-level headers, otherwise the count of parts already
            // added, because the new part is appended only after its headers are parsed.
            int partIndex=parts.CountItems();
            if(part==state.Header)
            {
                partIndex=-1;
            }
            for(int index=0;index<headers.CountItems();index++)
            {
                NameValue header=(NameValue)headers.GetAt(index);
                NotifyPartWritten(partIndex, header.GetName(), CertificateCodec.EncodeDefault(header.GetCharsetName()));
            }
            part.MergeHeaders(headers, true, part==state.Header);
        }

        private void WritePartAt(EdiStream output, int index)
        {
            WritePartContent(output, GetPart(index));
        }

        /// <summary>
        /// Encodes one part's body onto the output and moves the progress window forward by the
        /// part's share of the total.
        /// </summary>
        private void WritePartContent(EdiStream output, MimePart part)
        {
            try
            {
                EdiStream source;
                if(part.GetContentSource()!=null)
                {
                    source=part.GetContentSource();
                }
                else if(HashDeriveBytes.GetStringLength<string>(part.SourceFile(), 'ƺ', 'Ʃ')>0)
                {
                    try
                    {
                        source=(EdiStream)new BufferedStream(new FileBackedStream(part.SourceFile()));
                    }
                    catch(System.IO.IOException e)
                    {
                        throw new ConnectorException2(4, "Could not open file \""+part.SourceFile()+"\" for read.");
                    }
                }
                else
                {
                    source=new MemoryByteStream(part.Data);
                }
                int length=part.ContentLength();
                // Share of 100% for this part, for example a 300-byte part in a 1000-byte total
                // takes 30. The total starts at 1, so empty parts never divide by zero.
                int share=(int)(length*100L/state.Position);
                Channel.inputStream=new ProgressStream(source, length, progressOffset, progressOffset+share, this, SyncRoot);
                // The output belongs to WriteMessage and is not closed here; only the input is
                // closed.
                Channel.outputStream=output;
                progressOffset=progressOffset+share;
                try
                {
                    switch(part.GetEncodingIndex())
                    {
                        case 1:
                            Channel.EncodeQuotedPrintable();
                            break;

                        case 2:
                            Channel.EncodeBase64();
                            break;

                        default:
                            byte[] bytes=new byte[20000];
                            int read;
                            while((read=Channel.inputStream.FillBuffer(bytes))>0)
                            {
                                Channel.outputStream.WriteBytes(bytes, 0, read);
                            }
                            break;

                    }
                }
                catch(System.IO.IOException e)
                {
                    throw new ConnectorException2(304, "Could not write to file.");
                }
            }
            finally
            {
                if(Channel.inputStream!=null)
                {
                    try
                    {
                        Channel.inputStream.Close();
                    }
                    catch(System.IO.IOException e)
                    {}

                }
                Channel.inputStream=null;
                Channel.outputStream=null;
            }
        }

        internal void SetAddHeaderSeparator(bool value)
        {
            state.IsComplete=value;
        }

        private static void WriteAll(EdiStream output, byte[] data)
        {
            WriteRange(output, data, 0, data.Length);
        }

        private static void WriteRange(EdiStream output, byte[] data, int offset, int count)
        {
            try
            {
                output.WriteBytes(data, offset, count);
            }
            catch(Exception e)
            {
                throw new ConnectorException2(e, 304, "Could not write to file.");
            }
        }

        /// <summary>
        /// Writes the optional headers, then each part as CRLF, headers, CRLF, body, CRLF and
        /// boundary, and ends with "--" CRLF after the last boundary. With no parts nothing follows
        /// the headers.
        /// </summary>
        private void WriteMessage(EdiStream output)
        {
            string headerText=BuildHeaderBlock(state.Header);
            if(includeHeaders)
            {
                WriteAll(output, CertificateCodec.EncodeLatin(headerText));
            }
            if(parts.CountItems()>0)
            {
                if(state.IsComplete)
                {
                    WriteAll(output, ComponentBase.CrLfBytes);
                }
                byte[] boundary=CertificateCodec.EncodeLatin("--"+GetBoundaryString());
                WriteAll(output, boundary);
                progressOffset=0;
                // Total size starts at 1 so the percentage division in WritePartContent cannot
                // divide by zero.
                state.Position=1L;
                for(int index=0;index<parts.CountItems();index++)
                {
                    state.Position=state.Position+GetPartSize(index);
                }
                for(int index=0;index<parts.CountItems();index++)
                {
                    MimePart part=GetPart(index);
                    WriteAll(output, ComponentBase.CrLfBytes);
                    WriteAll(output, CertificateCodec.EncodeLatin(BuildHeaderBlock(part)));
                    WriteAll(output, ComponentBase.CrLfBytes);
                    WritePartAt(output, index);
                    WriteAll(output, ComponentBase.CrLfBytes);
                    WriteAll(output, boundary);
                }
                WriteAll(output, CertificateCodec.EncodeLatin("--\r\n"));
            }
        }

        public void PerformAction(int action)
        {
            RunAction(action);
        }

        /// <summary>
        /// Actions: 1 loads a file, 2 loads memory, 6 loads the Sink, 3 writes a file, 4 writes to
        /// memory, 7 writes to a given stream, 5 resets. A second action while one runs throws
        /// error 284, and lastAction records the last action even when it fails.
        /// </summary>
        private void RunAction(int action)
        {
            EdiStream input=null;
            EdiStream output=null;
            lock(SyncRoot)
            {
                if(currentAction!=0)
                {
                    throw new ConnectorException2(284, "Busy performing current action.");
                }
                currentAction=action;
            }
            try
            {
                switch(action)
                {
                    case 1:
                        // Header.Data holds the file name for a load; it is saved in Checksum
                        // because GetCulture below replaces the top-level part.
                        state.Checksum=state.Header.Data;
                        // The top-level header text is encoded with the configured charset when
                        // there is one, so BuildMessage parses these header bytes instead of
                        // reading them from the stream.
                        if(HashDeriveBytes.GetStringLength<string>(TextBuffer.GetCharset(), '̑', '̂')>0)
                        {
                            state.Buffer=CertificateCodec.EncodeWithEncoding(GetException(), TextBuffer.GetCharset());
                        }
                        else
                        {
                            state.Buffer=CertificateCodec.EncodeDefault(GetException());
                        }
                        string fileName=CertificateCodec.BytesToString(state.Checksum);
                        input=(EdiStream)new BufferedStream(new FileBackedStream(fileName));
                        GetCulture();
                        state.Header.Data=state.Checksum;
                        BuildMessage(input, new SafeFile(fileName).Length());
                        break;

                    case 2:
                        state.Checksum=state.Header.Data;
                        if(HashDeriveBytes.GetStringLength<string>(TextBuffer.GetCharset(), 'ĉ', 'Ě')>0)
                        {
                            state.Buffer=CertificateCodec.EncodeWithEncoding(GetException(), TextBuffer.GetCharset());
                        }
                        else
                        {
                            state.Buffer=CertificateCodec.EncodeDefault(GetException());
                        }
                        input=new MemoryByteStream(state.Header.Data);
                        GetCulture();
                        state.Header.Data=state.Checksum;
                        BuildMessage(input, state.Checksum.Length);
                        break;

                    case 6:
                        state.Checksum=state.Header.Data;
                        if(HashDeriveBytes.GetStringLength<string>(TextBuffer.GetCharset(), 'Ɉ', 'ɛ')>0)
                        {
                            state.Buffer=CertificateCodec.EncodeWithEncoding(GetException(), TextBuffer.GetCharset());
                        }
                        else
                        {
                            state.Buffer=CertificateCodec.EncodeDefault(GetException());
                        }
                        input=Sink;
                        GetCulture();
                        state.Header.Data=state.Checksum;
                        BuildMessage(input, input.ComputeLength());
                        break;

                    case 3:
                        output=(EdiStream)new WrapperStream(new LocalFileWriter(CertificateCodec.BytesToString(state.Header.Data)));
                        WriteMessage(output);
                        break;

                    case 4:
                        output=new StreamBuffer();
                        WriteMessage(output);
                        state.Header.Data=((StreamBuffer)output).ToByteArray();
                        break;

                    case 7:
                        output=outputTarget;
                        WriteMessage(output);
                        break;

                    case 5:
                        GetCulture();
                        break;

                }
            }
            catch(System.IO.IOException e)
            {
                throw new ConnectorException2(303, "Could not open file.");
            }
            finally
            {
                // The caller's Sink is left open after loading from it.
                if(input!=null&&6 != action)
                {
                    try
                    {
                        input.Close();
                    }
                    catch(System.IO.IOException e)
                    {}
                }
                if(output!=null)
                {
                    try
                    {
                        output.Close();
                    }
                    catch(System.IO.IOException e)
                    {}
                }
                input=null;
                output=null;
                lastAction=action;
                currentAction=0;
            }
        }

        /// <summary>
        /// Passes each parsed header to the listener, if any.
        /// </summary>
        public virtual void NotifyPartWritten(int partIndex, string name, byte[] value)
        {
            if(state.Trailer!=null)
            {
                state.Trailer.OnItemData(partIndex, name, value);
            }
        }

        public virtual void NotifyProgress(int percent)
        {
            if(state.Trailer!=null)
            {
                state.Trailer.OnItemRemoved(percent);
            }
        }

        public virtual void AddPart(MimePart part)
        {
            nsoftware.Sys.Internal.Public.AdapterInfo.AppendItem<MimePart, SegmentArrayList>(parts, part, 305, 322);
        }

        private static Random random = new Random();

    }

	internal sealed class FlatMimeBuilder : MimeBuilder
    {
        internal static char[] separators;
        public FlatMimeBuilder(object sender) : base(null, sender) 
		{
        }

        protected internal override MimePart CreateChildPart()
        {
            return new MimeAttachment(false, this);
        }
    }

	/// <summary>
	/// A stream based on a request object
	/// </summary>
	public class HttpRequestStream : System.IO.Stream
	{
        private ContentTypeAttribute.RequestBuffer requestBuffer;

        /// <summary>
        /// Initializes a new instance of the HttpRequestStream class. 
        /// </summary>
        /// <param name="request">Request object</param>
        public HttpRequestStream(System.Web.HttpRequest request)
        {
            this.requestBuffer = new ContentTypeAttribute.RequestBuffer();
            this.requestBuffer.bufferBytes = null;
            this.requestBuffer.bufferOffset = -1;

            // Reads the private "_wr" field of HttpRequest by reflection to reach the underlying
            // HttpWorkerRequest; if the field is absent or of another type, the "as" cast leaves
            // the worker request null.
            System.Web.HttpWorkerRequest wr =
                LicenseChecker.GetFieldValue<object, System.Reflection.FieldInfo>(nsoftware.Sys.Internal.Public.NSSystem.FindField(typeof(System.Web.HttpRequest), "_wr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 1005, 1011), request, '®', 231) as System.Web.HttpWorkerRequest;

            this.requestBuffer.httpRequest = wr;

            // The preloaded body is whatever the worker request has already buffered; when nothing
            // is preloaded the offset stays -1 and reads go straight to the worker request.
            this.requestBuffer.bufferBytes = MessageUtility.GetRequestBody(this.requestBuffer.httpRequest, 390, 'ƿ') as byte[];

            if (this.requestBuffer.bufferBytes != null)
            {
                this.requestBuffer.bufferOffset = 0;
            }
        }

        /// <summary>
        /// Copies from the preloaded body first and advances the caller's offset and count by
        /// reference, so Read can fetch only the remainder from the request. Returns the number of
        /// bytes taken from the preloaded body, or 0 when none is held.
        /// </summary>
        private int ReadPreloaded(byte[] buffer, ref int offset, ref int count)
        {
            if (this.requestBuffer.bufferBytes == null)
            {
                return 0;
            }

            try
            {
                // The preloaded body is fetched again on every call, and a failure here drops it
                // to null.
                this.requestBuffer.bufferBytes = MessageUtility.GetRequestBody(this.requestBuffer.httpRequest, 586, 'ɳ') as byte[];
            }
            catch (Exception ex)
            {
                this.requestBuffer.bufferBytes = null;
            }

            // A non-empty preloaded body starts at offset 0 only when no offset is set yet.
            if (this.requestBuffer.bufferOffset < 0 && this.requestBuffer.bufferBytes != null && this.requestBuffer.bufferBytes.Length > 0)
            {
                this.requestBuffer.bufferOffset = 0;
            }

            // Bytes still unread in the preloaded body, for example a length of 100 with an offset
            // of 30 leaves 70.
            int i = -this.requestBuffer.bufferOffset + this.requestBuffer.bufferBytes.Length;

            // When the caller wants fewer bytes than remain, only part of the preloaded body is
            // copied and it is kept for the next call.
            if (count < i)
            {
                RecordDefinition.CopyArray(this.requestBuffer.bufferBytes, this.requestBuffer.bufferOffset, buffer, offset, count, 357, 256);

                offset = offset + count;
                this.requestBuffer.bufferOffset = this.requestBuffer.bufferOffset + count;

                int copied = count;
                count = count - count;

                return copied;
            }

            // Otherwise the whole remainder is copied and the preloaded body is released, so later
            // reads come only from the request.
            RecordDefinition.CopyArray(this.requestBuffer.bufferBytes, this.requestBuffer.bufferOffset, buffer, offset, i, 199, 162);

            offset = offset + i;
            count = count - i;

            this.requestBuffer.bufferOffset = -1;
            this.requestBuffer.bufferBytes = null;

            return i;
        }

        /// <summary>
        /// Returns the sum of preloaded bytes and bytes read from the request; a count left at zero
        /// by ReadPreloaded skips the request read.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int i = this.ReadPreloaded(buffer, ref offset, ref count);

            //read as much as unread count of stream
            int j = 0;
            if (count > 0)
            {
                // A separate buffer of the remaining count is used so the request read lands after
                // the preloaded bytes already placed at the front of the caller's buffer.
                byte[] bytes = new byte[count];

                j = ObjectList.ReadRequestBody(this.requestBuffer.httpRequest, bytes, count, 56, ';');

                if (j > 0)
                {
                    RecordDefinition.CopyArray(bytes, 0, buffer, offset, j, 176, 213);
                }
            }

            return i + j;
        }

        /// <summary>
        /// Gets a flag indicating whether this stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a flag indicating whether this stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a flag indicating whether this stream supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long length)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
