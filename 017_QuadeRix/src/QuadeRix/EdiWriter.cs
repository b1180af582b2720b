/*
 * Writes EDI output as nested interchange, group and transaction levels, with the open level kept
 * in state.Depth, from LevelNone up to LevelTransaction. Callers open an interchange with
 * GetConfigValue, may open a group with StartGroup, then call StartTransaction and fill segments
 * through StartSegment, StartElement, WriteComponentString, FindLoop or WriteField. Every start or
 * end call first writes the pending currentSegment through WriteSegment. End calls build trailer
 * segments whose first field holds a count kept in state. Output goes to a given stream, a file,
 * or a memory buffer that OpenOutput opens lazily, and written bytes are reported to the optional
 * IAckWriter handler.
 */
using System;
using System.IO;
using System.Data;
using System.Runtime.CompilerServices;
using MelmeTro;

namespace QuadeRix
{
    internal class EdiWriter : SchemaDefinition, IDetailSink
    {
        /// <summary>
        /// Nesting depths stored in state.Depth. CloseLevels and the End methods step down through
        /// these values, so their order matters.
        /// </summary>
        private const int LevelNone = 0;
        private const int LevelInterchange = 1;
        private const int LevelGroup = 2;
        private const int LevelTransaction = 3;
        /// <summary>
        /// Values kept in base.columnNumber. SetFileWriteMode turns anything outside 0..2 into
        /// WriteModeCreate.
        /// </summary>
        private const int WriteModeCreate = 0;
        private const int WriteModeOverwrite = 1;
        private const int WriteModeAppend = 2;

        /// <summary>
        /// Target path for OpenOutput. When it is empty, output goes to a MemoryBufferStream
        /// instead.
        /// </summary>
        private TextBuffer2 fileName;
        /// <summary>
        /// Set once the UNA header has been written, so a header goes out only once per stream or
        /// file. SetFileName, SetOutput and ResetState clear it.
        /// </summary>
        private bool unaWritten;
        /// <summary>
        /// True between StartElement and EndElement. EndElement advances state.Line only while this
        /// is set.
        /// </summary>
        private bool elementOpen;
        /// <summary>
        /// Segment being filled. It is written and cleared by the next WriteSegment, which also
        /// runs at the start of every start and end call.
        /// </summary>
        private Segment currentSegment;
        /// <summary>
        /// Header segments are kept so that ClosePendingSegment can recognise them by reference,
        /// and so that the End methods can build the matching trailer from them.
        /// </summary>
        private Segment groupHeader;
        private Segment transactionHeader;
        /// <summary>
        /// Factory for every header, trailer and body segment. ResetState resets it.
        /// </summary>
        private SegmentBuilder2 segmentBuilder;
        /// <summary>
        /// May be caller-supplied through SetOutput. state.IsEndOfFile decides whether CloseOutput
        /// releases it.
        /// </summary>
        private StreamWrapper output;
        /// <summary>
        /// When true, WriteSegment runs ValidateWith in addition to the field checks.
        /// </summary>
        private bool crossFieldValidation;
        private bool closeStreamAfterInterchange;
        /// <summary>
        /// Shared writer state. Depth is the nesting level. Length counts segments in the open
        /// transaction. Position counts transactions. Mark numbers segments. Line is the element
        /// index. Options is the optional IAckWriter. Reader is the transaction schema. Buffer is
        /// the interchange header.
        /// </summary>
        private EdiConnection.ParseState state;

        /// <summary>
        /// The handler is kept only when it is an IAckWriter; otherwise all OnResult, ReportDetail
        /// and OnDataWritten callbacks are dropped. The defaults are ASCII encoding, UNA enabled,
        /// not transaction-only and no cross-field validation.
        /// </summary>
        public EdiWriter(object handler, object settings)
            : base(settings)
        {
            fileName = new TextBuffer2();
            state.Context = new TextBuffer2();
            state.Cursor = new StringList();
            segmentBuilder = new SegmentBuilder2();
            output = null;
            state.IsEndOfFile = false;
            state.Options = null;
            state.Fallback = new TextBuffer2();
            closeStreamAfterInterchange = false;

            if (handler != null && handler is IAckWriter)
            {
                state.Options = (IAckWriter)handler;
            }

            ResetState();
            state.Fallback.Set("ascii");
            state.IsDirty = true;
            state.IsOpen = false;
            crossFieldValidation = false;
            closeStreamAfterInterchange = false;
        }

        /// <summary>
        /// Any exception from closing the output during disposal is swallowed, so Dispose never
        /// throws.
        /// </summary>
        public override void DisposeManaged(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    CloseOutput();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the flag set by SetColumnStrIncluded, which decides whether WriteSegment also
        /// calls ValidateWith.
        /// </summary>
        public bool GetPrintEnabled()
        {
            bool enabled = crossFieldValidation;
            return enabled;
        }

        public void SetColumnStrIncluded(bool enabled)
        {
            crossFieldValidation = enabled;
        }

        /// <summary>
        /// Returns the file write mode held in base.columnNumber.
        /// </summary>
        public int GetTimeoutValue()
        {
            int mode = base.columnNumber;
            return mode;
        }

        /// <summary>
        /// The value is stored first and then clamped. For example, 5 or -1 becomes 0
        /// (WriteModeCreate).
        /// </summary>
        public void SetFileWriteMode(int mode)
        {
            base.columnNumber = mode;
            if (base.columnNumber < 0 || base.columnNumber > 2)
            {
                base.columnNumber = 0;
            }
        }

        /// <summary>
        /// Returns the transaction-only flag. When it is set, EndTransaction closes the output
        /// after each transaction instead of returning to the enclosing level.
        /// </summary>
        public bool GetAttachments()
        {
            bool transactionOnly = state.IsOpen;
            return transactionOnly;
        }

        public void SetTransactionOnly(bool transactionOnly)
        {
            this.state.IsOpen = transactionOnly;
        }

        public string GetSyncObject()
        {
            // Encoding name used by WriteText, WriteSuffix and the byte copies passed to
            // OnDataWritten.
            string encoding = (string)state.Fallback.GetText();
            return encoding;
        }

        public void StringToString(string encoding)
        {
            state.Fallback.Set(encoding);
        }

        public string GetSigningCertificate2()
        {
            string name = fileName.GetText() as string;
            return name;
        }

        /// <summary>
        /// Changing the file clears unaWritten, so the next interchange writes the UNA header into
        /// the new file.
        /// </summary>
        public void SetFileName(string name)
        {
            fileName.Set(name);
            unaWritten = false;
        }

        /// <summary>
        /// Returns the segment suffix code: 0 means none, 1 CR, 2 LF, and any other value
        /// SessionBase.NewLine. WriteSuffix and WriteSegment read it.
        /// </summary>
        public int GetCount()
        {
            int suffix = lineNumber;
            return suffix;
        }

        /// <summary>
        /// Ignored while any level is open, so the line ending cannot change in the middle of an
        /// interchange.
        /// </summary>
        public void SetSegmentSuffix(int suffix)
        {
            if (state.Depth == LevelNone)
            {
                lineNumber = suffix;
            }
        }

        /// <summary>
        /// Returns state.IsDirty, which controls whether GetConfigValue emits the UNA header.
        /// </summary>
        public bool GetUseUna()
        {
            bool useUna = state.IsDirty;
            return useUna;
        }

        public void SetInitialized(bool useUna)
        {
            this.state.IsDirty = useUna;
        }

        public void SetUnaWritten(bool written)
        {
            unaWritten = written;
        }

        /// <summary>
        /// A memory output that is still open has not had its bytes captured by CloseOutput yet, so
        /// its bytes are given to state.Context before the collected bytes are read back.
        /// </summary>
        public byte[] GetEncryptionType()
        {
            if (output != null && output is MemoryBufferStream)
            {
                state.Context.P(((MemoryBufferStream)output).ToArray2());
            }
            byte[] data = state.Context.ToArray() as byte[];
            return data;
        }

        public bool GetCloseStreamAfterInterchange()
        {
            bool close = closeStreamAfterInterchange;
            return close;
        }

        public void SetCloseStreamAfterInterchange(bool close)
        {
            closeStreamAfterInterchange = close;
        }

        /// <summary>
        /// Resets all writer state, including the suffix, the write mode, the file name and the
        /// collected bytes. It also drops the output reference.
        /// </summary>
        public void GetCurrentValue()
        {
            ResetState();
        }

        /// <summary>
        /// Writes any pending segment and closes the output without ending the open levels and
        /// without trailers. An IOException is wrapped.
        /// </summary>
        public void GetFlag()
        {
            if (currentSegment != null)
            {
                WriteSegment();
            }

            if (output != null)
            {
                try
                {
                    output.Close();
                }
                catch (IOException ex)
                {
                    throw EdiHelpers.WrapException(ex);
                }
            }
        }

        /// <summary>
        /// Opens an interchange. Levels still open from a previous interchange are ended first, and
        /// OpenOutput then creates the output when none is open.
        /// </summary>
        public void GetConfigValue(string header)
        {
            TextBuffer2 una = new TextBuffer2();
            EdiParserBase handler = (EdiParserBase)GetHandler();
            EdiDelimiters delimiters = new EdiDelimiters();
            ConnectionException error = null;
            CloseLevels(LevelNone);
            try
            {
                OpenOutput();
                // Outside kind 2, a segment that has no delimiter and no suffix could not be split
                // on reading. For example, delimiter '\0' with suffix 0 gives error 1010.
                if (GetKind() != 2)
                {
                    AddSegment(delimiters);
                    if (delimiters.GetLookupText() == 0 && lineNumber == 0)
                    {
                        throw new ConnectionException(1010, "Suffix is required when segment delimiter is empty.");
                    }
                }
                handler.SetBufferText(header);
                // The UNA text is produced by the handler into a separate buffer and written raw,
                // before the interchange header segment.
                if (state.IsDirty && !unaWritten)
                {
                    unaWritten = true;
                    handler.AppendBuffer(una);
                    WriteText(una.GetText());
                }

                state.Depth = LevelInterchange;
                // The header is kept in state.Buffer so that EndInterchange can build the matching
                // trailer from it. startIndex restarts the group count at 0.
                state.Buffer = (Segment)segmentBuilder.CreateSegment();
                handler.ValidateNode(state.Buffer);
                BeginSegment(state.Buffer);
                base.startIndex = 0;
            }
            catch (ConnectionException ex)
            {
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    OnResult(error.ReadErrorCode(), error.Describe());
                }
            }
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Opens a functional group inside the interchange. Any open group or transaction is ended
        /// first, and the pending interchange header is written before the group header starts.
        /// </summary>
        public void StartGroup()
        {
            Object error = null;
            EdiParserBase handler = (EdiParserBase)GetHandler();
            CloseLevels(LevelInterchange);
            try
            {
                OpenOutput();
                if (currentSegment != null)
                {
                    WriteSegment();
                }

                state.Depth = LevelGroup;
                groupHeader = (Segment)segmentBuilder.CreateSegment();
                handler.FinishNode(groupHeader);
                BeginSegment(groupHeader);
                // state.Position now counts transactions in this group for the trailer, and
                // startIndex counts groups in the interchange. For example, two calls leave
                // startIndex at 2.
                state.Position = 0;
                base.startIndex++;
            }
            catch (ConnectionException ex)
            {
                error = ex;
            }
            finally
            {
                if (error as ConnectionException != null)
                {
                    OnResult(((ConnectionException)error).ReadErrorCode(), ((ConnectionException)error).Describe());
                }
            }

            if (error != null)
            {
                throw error as ConnectionException;
            }
        }

        /// <summary>
        /// Opens a transaction set, ending any transaction still open. It looks up the schema by
        /// name; a missing schema is only reported with code 1005, and the transaction continues
        /// without schema checks.
        /// </summary>
        public void StartTransaction(string transactionName)
        {
            ConnectionException error = null;
            EdiParserBase handler = (EdiParserBase)GetHandler();
            CloseLevels(LevelGroup);
            try
            {
                OpenOutput();
                if (currentSegment != null)
                {
                    WriteSegment();
                }

                state.Reader = base.FindLoop(transactionName) as EdiWriter2;
                if (state.Reader == null)
                {
                    TextBuffer2 message;
                    message = new TextBuffer2();
                    message.Append("Could not find schema for transaction set ");
                    message.Append(transactionName);
                    OnResult(1005, message.GetText());
                }

                // The enclosing depth is saved in errorCount so EndTransaction can return to it.
                // For example, a transaction opened directly in an interchange saves 1, and one
                // opened in a group saves 2.
                this.errorCount = state.Depth;
                state.Depth = LevelTransaction;
                transactionHeader = (Segment)segmentBuilder.CreateSegment();
                handler.ApplyRule(state.Reader, transactionName, transactionHeader);
                BeginSegment(transactionHeader);
                // The segment count starts at 1 to include the header itself. Position++ adds this
                // transaction to the group or interchange total.
                state.Length = 1;
                state.Position++;
                state.Cursor.w();
            }
            catch (ConnectionException ex)
            {
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    OnResult(error.ReadErrorCode(), error.Describe());
                }
            }

            if (error != null)
            {
                throw error;
            }
        }

        public void StartSegment(string segmentName)
        {
            StartSegment(segmentName, (string)null, (string)null, false);
        }

        /// <summary>
        /// TA1 may only be started at interchange level. Other segments need an open transaction
        /// unless force is set. Without a schema, the segment text is text when it is non-empty,
        /// and segmentName otherwise.
        /// </summary>
        public void StartSegment(string segmentName, string text, string altText, bool force)
        {
            if (TextHelper2.Matches(segmentName, "TA1", 615, 592))
            {
                if (state.Depth != LevelInterchange)
                {
                    throw EdiHelpers.InvalidData("Can't create a new TA1 segment before creating a interchange first.");
                }
            }
            else if (state.Depth != LevelTransaction && !force)
            {
                throw EdiHelpers.InvalidData("Can't create a new segment before creating a transaction first.");
            }

            if (currentSegment != null)
            {
                WriteSegment();
            }

            // With a schema, the segment name must exist in the transaction definition, or
            // SegmentNotInSchema is thrown. Non-empty text and altText override the loaded values.
            if (state.Reader != null)
            {
                ValidationSegment definition = state.Reader.y(segmentName);
                if (definition == null)
                {
                    throw EdiHelpers.SegmentNotInSchema(segmentName);
                }

                object segment = null;
                segment = segmentBuilder.CreateSegment();
                (segment as Segment).Load((SegmentRef)definition);
                if (!EdiHelpers.IsNullOrEmpty(text))
                {
                    (segment as Segment).SetTextBuffer(text);
                }

                if (!EdiHelpers.IsNullOrEmpty(altText))
                {
                    (segment as Segment).SetAltText(altText);
                }

                BeginSegment(segment as Segment);
            }
            else
            {
                object segment = null;
                segment = segmentBuilder.CreateSegment();
                (segment as Segment).SetTextBuffer(EdiHelpers.IsNullOrEmpty(text) ? segmentName : text);
                if (!EdiHelpers.IsNullOrEmpty(altText))
                {
                    (segment as Segment).SetAltText(altText);
                }

                BeginSegment(segment as Segment);
            }

            // Counts the segment toward the transaction trailer, including a TA1 segment.
            state.Length++;
        }

        public void FlushSegment()
        {
            WriteSegment();
        }

        /// <summary>
        /// Writes the trailer only while a transaction is open. Length++ counts the trailer itself;
        /// for example, a header and three body segments give 1+3+1, so field 0 is 5.
        /// </summary>
        public void EndTransaction()
        {
            WriteSegment();
            if (state.Depth == LevelTransaction)
            {
                state.Length++;
                currentSegment = (Segment)segmentBuilder.CreateSegment();
                EdiParserBase handler = (EdiParserBase)GetHandler();
                handler.ResolveRule(state.Reader, transactionHeader, currentSegment);
                currentSegment.SetFieldNumber(0, state.Length);
                WriteSegment();
            }

            state.Reader = null;
            transactionHeader = null;
            // In transaction-only mode the output is closed at once. Otherwise the depth saved by
            // StartTransaction is restored.
            if (GetAttachments())
            {
                state.Depth = LevelNone;
                CloseOutput();
            }
            else
            {
                state.Depth = errorCount;
            }
        }

        /// <summary>
        /// An open transaction is ended first, which restores depth 2 when it was opened in a
        /// group. If the depth is still not 2, the call throws.
        /// </summary>
        public void EndGroup()
        {
            WriteSegment();
            if (state.Depth == LevelTransaction)
            {
                EndTransaction();
            }

            if (state.Depth != LevelGroup)
            {
                throw EdiHelpers.InvalidData("There is no open functional group");
            }

            currentSegment = (Segment)segmentBuilder.CreateSegment();
            EdiParserBase handler = (EdiParserBase)GetHandler();
            handler.AssignComponent(this.groupHeader, this.currentSegment);
            // Field 0 of the group trailer is state.Position, the number of transactions started
            // or written as raw text since StartGroup.
            this.currentSegment.SetFieldNumber(0, state.Position);
            WriteSegment();
            state.Depth = LevelInterchange;
            groupHeader = null;
        }

        /// <summary>
        /// Closes inner levels first. An open transaction is ended through EndGroup when it was
        /// opened inside a group, so the group trailer is not skipped.
        /// </summary>
        public void EndInterchange()
        {
            WriteSegment();
            if (state.Depth == LevelGroup)
            {
                EndGroup();
            }
            else if (state.Depth == LevelTransaction)
            {
                if (errorCount == LevelGroup)
                {
                    EndGroup();
                }
                else
                {
                    EndTransaction();
                }
            }

            if (state.Depth == LevelInterchange)
            {
                currentSegment = (Segment)segmentBuilder.CreateSegment();
                EdiParserBase handler = (EdiParserBase)GetHandler();
                handler.AssignElement(state.Buffer, currentSegment);
                // The trailer counts groups when any were opened. Otherwise it counts transactions
                // written directly. For example, 0 groups and 2 transactions give 2, and 3 groups
                // give 3.
                currentSegment.SetFieldNumber(0, startIndex == 0 ? state.Position : startIndex);
                WriteSegment();
            }

            // Depth is set to LevelNone before CloseOutput, so its CloseLevels call has nothing
            // left to end.
            state.Depth = LevelNone;
            state.Buffer = null;
            CloseOutput();
        }

        /// <summary>
        /// The index of the element that was just closed is Line - 1, because EndElement has
        /// already advanced Line. WriteField uses previous = true for this. The field is created
        /// when it is missing.
        /// </summary>
        public void SetElementBuffer(string text, bool previous)
        {
            int index = previous ? state.Line - 1 : state.Line;
            NodeBase field = null;
            if (index < currentSegment.GetFieldCount())
            {
                field = currentSegment.GetField(index);
            }

            if (field == null)
            {
                currentSegment.RequireField(index);
                field = currentSegment.GetField(index);
            }

            ((RecordCursor)field).SetBuffer(text);
        }

        /// <summary>
        /// Loops are allowed only inside a transaction. The pending segment is written first so
        /// that, for kind 2, the opening tag follows it.
        /// </summary>
        public void StartLoop(string loopName)
        {
            if (state.Depth != LevelTransaction)
            {
                throw EdiHelpers.InvalidData("Can't start a loop before creating a transaction first.");
            }

            if (currentSegment != null)
            {
                WriteSegment();
            }

            state.Cursor.q(loopName);
            if (GetKind() == 2)
            {
                TextBuffer2 text = new TextBuffer2();
                text.Append("<");
                text.Append(loopName);
                text.Append(" ");
                text.Append("type");
                text.Append("=\"");
                text.Append("Loop");
                text.Append("\">");
                WriteText(text.GetText());
            }
        }

        /// <summary>
        /// Throws when state.Cursor.S() returns 0. The name at position S()-1 is read before
        /// state.Cursor.L() runs, and that name is used for the kind 2 closing tag.
        /// </summary>
        public void EndLoop()
        {
            if (state.Cursor.S() == 0)
            {
                throw EdiHelpers.InvalidData("No loop need to end.");
            }

            if (currentSegment != null)
            {
                WriteSegment();
            }

            Object loopName = state.Cursor.G(state.Cursor.S() - 1);
            state.Cursor.L();
            if (GetKind() == 2)
            {
                TextBuffer2 text = new TextBuffer2();
                text.Append("</");
                text.Append((string)loopName);
                text.Append(">");
                WriteText(text.GetText());
            }
        }

        /// <summary>
        /// Writes one simple element at state.Line and advances Line through EndElement.
        /// </summary>
        public void FindLoop(string value)
        {
            EnsureSegment();
            StartElement();
            currentSegment.SetFieldText(state.Line, value);
            EndElement();
        }

        /// <summary>
        /// Advances Line without setting text, which leaves an empty element position.
        /// </summary>
        public void WriteEmptyElement()
        {
            EnsureSegment();
            StartElement();
            EndElement();
        }

        /// <summary>
        /// Leaves a component position empty, because WriteComponentString pre-increments endIndex.
        /// StartElement sets -1, writing "A" uses 0, NextComponent makes 1, and writing "B" uses 2.
        /// </summary>
        public void NextComponent()
        {
            EnsureSegment();
            endIndex++;
        }

        /// <summary>
        /// An element that is still open is ended first, so Line moves past it. With a schema, a
        /// position the definition lacks raises error 1010. endIndex -1 makes the first component
        /// index 0.
        /// </summary>
        public void StartElement()
        {
            EnsureSegment();
            if (elementOpen)
            {
                EndElement();
            }

            EdiNodeBase element = currentSegment.GetElement(state.Line);
            if (element == null && currentSegment.GetSource() != null)
            {
                TextBuffer2 message;
                message = new TextBuffer2();
                message.Set("Transaction schema does not include a data element at position ");
                message.v(state.Line);
                throw new ConnectionException(1010, message.GetText());
            }

            endIndex = -1;
            elementOpen = true;
        }

        /// <summary>
        /// Calling this twice does not skip an element, because only the first call sees
        /// elementOpen.
        /// </summary>
        public void EndElement()
        {
            EnsureSegment();
            if (elementOpen)
            {
                state.Line++;
                elementOpen = false;
            }
        }

        /// <summary>
        /// Needs a standard that supports repetition and a non-'\0' character in the slot read by
        /// GetRepetitionChar. If the element was already closed, Line is stepped back to it, so the
        /// repeat is added to the same element.
        /// </summary>
        public void StartRepeatingElement()
        {
            EnsureSegment();
            EdiParserBase handler = (EdiParserBase)GetHandler();
            if (handler.AlwaysValid() == false)
            {
                throw new ConnectionException(1010, "The current EDI standard/version does not support repeatable elements.");
            }

            EdiDelimiters delimiters = new EdiDelimiters();
            AddSegment(delimiters);
            if (delimiters.GetSegmentTerminator() == '\0')
            {
                throw new ConnectionException(1010, "A RepeatDelimiter must be set before starting a new document if repeated elements are used.");
            }

            if (!elementOpen)
            {
                state.Line--;
            }

            RecordCursor field = null;
            field = currentSegment.GetField(state.Line) as RecordCursor;
            field.AddEmptyRepeat();
            // Resets the component index, so the next WriteComponentString fills component 0 of
            // the new repeat.
            endIndex = -1;
        }

        public void WriteComponentString(string value)
        {
            EnsureSegment();
            if (elementOpen == false)
            {
                throw new ConnectionException(1010, "StartElement must be called before calling WriteComponentString.");
            }

            // endIndex is pre-incremented, so consecutive calls fill components 0, 1, 2 and so on
            // of the current element or repeat.
            currentSegment.SetComponentText(state.Line, endIndex = endIndex + 1, value);
        }

        /// <summary>
        /// Writes pre-formatted text as a whole transaction and counts it in state.Position. It
        /// needs an output already opened by a start call, and is refused while a transaction is
        /// open.
        /// </summary>
        public void WriteTransactionText(string text)
        {
            WriteSegment();
            if (state.Depth == LevelTransaction)
            {
                throw EdiHelpers.InvalidData("Cannot write a new transaction until the previous one has been closed.");
            }

            state.Reader = null;
            transactionHeader = null;
            WriteText(text);
            state.Position++;
        }

        /// <summary>
        /// A stream given here is kept by OpenOutput, and is released at interchange end only when
        /// closeStreamAfterInterchange is set. unaWritten is cleared so the new stream gets its own
        /// UNA header.
        /// </summary>
        public void SetOutput(StreamWrapper stream)
        {
            output = stream;
            unaWritten = false;
        }

        /// <summary>
        /// Each known property name either returns its current value as text when the option is a
        /// value request, or applies the value and returns "". Unknown names are passed to the base
        /// class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("ElementDelimiter"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetElementDelimiter(), 881, 892);
                }

                SetElementDelimiter(GetSeparator(option));
            }
            else if (option.Is("SegmentDelimiter"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetSegmentDelimiter(), 582, 587);
                }

                // The segment delimiter is parsed with ParseSeparator(option, true) rather than
                // GetSeparator.
                SetSegmentDelimiter(ParseSeparator(option, true));
            }
            else if (option.Is("ComponentDelimiter"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetComponentDelimiter(), 307, 318);
                }

                SetComponentDelimiter(GetSeparator(option));
            }
            else if (option.Is("ReleaseChar"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetReleaseChar(), 377, 372);
                }

                SetReleaseChar(GetSeparator(option));
            }
            else if (option.Is("RepetitionChar"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetRepetitionChar(), 138, 135);
                }

                SetRepetitionChar(GetSeparator(option));
            }
            else if (option.Is("DontUseUNA"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", !this.GetUseUna(), 419, 430);
                }

                // DontUseUNA is the inverse of state.IsDirty, so the value is negated both when it
                // is read and when it is written.
                SetInitialized(!option.AsBool());
            }
            else if (option.Is("EdifactSyntaxVersion"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetSyntaxVersion(), 563, 574);
                }

                SetSyntaxVersion(option.AsInt());
            }
            else if (option.Is("SegmentSuffix"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetCount(), 24, 21);
                }

                SetSegmentSuffix(option.AsInt());
            }
            else if (option.Is("encoding"))
            {
                if (option.IsValueRequest())
                {
                    return GetSyncObject();
                }

                StringToString(option.AsString());
            }
            else if (option.Is("CloseStreamAfterInterchange"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetCloseStreamAfterInterchange(), 410, 407);
                }

                SetCloseStreamAfterInterchange(option.AsBool());
            }
            else if (option.Is("CrossFieldValidationEnabled"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf("", GetPrintEnabled(), 380, 369);
                }

                SetColumnStrIncluded(option.AsBool());
            }
            else if (option.Is("TransactionOnly"))
            {
                if (option.IsValueRequest())
                {
                    // Bool-to-string concatenation yields "True" or "False".
                    return "" + GetAttachments();
                }

                SetTransactionOnly(option.AsBool());
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }

            return "";
        }

        public void WriteField(RecordCursor field, string buffer)
        {
            ValidationSegment definition = currentSegment.GetSource();
            EdiNodeBase schema = field.GetSchema();
            if (schema != null && definition as SegmentRef != null)
            {
                EdiNodeBase element = currentSegment.GetElement(state.Line);
                while (!((ElementBase)element).IsEqualTo((ElementBase)schema))
                {
                    state.Line++;
                    if (state.Line >= (definition as SegmentRef).GetElementCount())
                    {
                        throw EdiHelpers.SegmentNotInSchema(field.GetBuffer());
                    }

                    element = currentSegment.GetElement(state.Line);
                }
            }

            // Fields with content open one element and write it component by component, as a
            // single string when there are no nodes. A repeat count above 1 adds a repeat for each
            // repetition after the first.
            if (field.HasContent())
            {
                int repeats;
                repeats = field.GetFrameworkLabel();
                if (repeats > 1)
                {
                    StartElement();
                    for (int repeat = 0; repeat < repeats; repeat++)
                    {
                        field.SetRepeatIndex(repeat);
                        if (repeat > 0)
                        {
                            StartRepeatingElement();
                        }

                        Object nodes;
                        nodes = field.GetNodes();
                        if (!(nodes is RecordList && (nodes as RecordList).GetCount() > 0))
                        {
                            WriteComponentString(field.GetCurrentAsString());
                        }
                        else
                        {
                            for (int component = 0; component < ((RecordList)nodes).GetCount(); component++)
                            {
                                Object value;
                                value = (nodes as RecordList).GetAt(component);
                                WriteComponentString((value as ValueCursor).GetValue());
                            }
                        }
                    }

                    EndElement();
                }
                else
                {
                    StartElement();
                    Object nodes;
                    nodes = field.GetNodes();
                    if (nodes == null || ((RecordList)nodes).GetCount() <= 0)
                    {
                        WriteComponentString(field.GetCurrentAsString());
                    }
                    else
                    {
                        for (int component = 0; component < ((RecordList)nodes).GetCount(); component++)
                        {
                            Object value;
                            value = (nodes as RecordList).GetAt(component);
                            WriteComponentString(((ValueCursor)value).GetValue());
                        }
                    }

                    EndElement();
                }
            }
            else
            {
                // Fields without content are written as simple elements through FindLoop. For
                // repeats, StartRepeatingElement steps Line back after each FindLoop so the next
                // value goes into the same element.
                int repeats;
                repeats = field.GetFrameworkLabel();
                if (repeats > 1)
                {
                    for (int repeat = 0; repeat < repeats; repeat++)
                    {
                        field.SetRepeatIndex(repeat);
                        if (repeat > 0)
                        {
                            StartRepeatingElement();
                        }

                        FindLoop(field.GetCurrentAsString());
                    }
                }
                else
                {
                    FindLoop(field.GetCurrentAsString());
                }
            }

            // Attaches the caller's buffer to the element that was just closed.
            SetElementBuffer(buffer, true);
        }

        /// <summary>
        /// Flushes a held output and drops it without closing it. IOExceptions during the flush are
        /// ignored.
        /// </summary>
        private void ResetState()
        {
            lineNumber = 0;
            base.columnNumber = 0;
            unaWritten = false;
            errorCount = 0;
            state.Reader = null;
            state.Cursor.w();
            segmentBuilder.Reset();
            fileName.Reset();
            state.Context.Reset();
            SetCount(0);
            ResetCounters();
            if (output != null)
            {
                try
                {
                    this.output.Flush();
                }
                catch (IOException)
                {
                }

                output = null;
            }
        }

        /// <summary>
        /// Per-interchange counters and pending segments. OpenOutput calls this at the start of
        /// each interchange.
        /// </summary>
        private void ResetCounters()
        {
            state.Depth = LevelNone;
            state.Mark = 0;
            state.Length = 0;
            base.startIndex = 0;
            state.Position = 0;
            currentSegment = null;
            groupHeader = null;
            state.Buffer = null;
            transactionHeader = null;
            state.Line = 0;
            endIndex = 0;
            elementOpen = false;
        }

        /// <summary>
        /// Each delimiter getter loads the current set through AddSegment into a fresh
        /// EdiDelimiters and reads one slot. The component delimiter lives in the slot read by
        /// GetElementSeparator.
        /// </summary>
        protected internal char GetComponentDelimiter()
        {
            EdiDelimiters delimiters = new EdiDelimiters();
            AddSegment(delimiters);
            return delimiters.GetElementSeparator();
        }

        /// <summary>
        /// Each delimiter setter is a read-modify-write: it loads the current set, changes one slot
        /// and hands the set back to InsertSegment. The change is silently ignored while any level
        /// is open.
        /// </summary>
        protected internal void SetComponentDelimiter(char delimiter)
        {
            if (state.Depth == LevelNone)
            {
                EdiDelimiters delimiters = new EdiDelimiters();
                AddSegment(delimiters);
                delimiters.SetElementSeparator(delimiter);
                InsertSegment(delimiters);
            }
        }

        /// <summary>
        /// The element delimiter lives in the slot read by GetComponentSeparator, which is the slot
        /// SetElementDelimiter writes.
        /// </summary>
        protected internal char GetElementDelimiter()
        {
            EdiDelimiters delimiters = new EdiDelimiters();
            AddSegment(delimiters);
            return delimiters.GetComponentSeparator();
        }

        protected internal void SetElementDelimiter(char delimiter)
        {
            if (state.Depth == LevelNone)
            {
                EdiDelimiters delimiters = new EdiDelimiters();
                AddSegment(delimiters);
                delimiters.SetComponentSeparator(delimiter);
                InsertSegment(delimiters);
            }
        }

        /// <summary>
        /// The segment delimiter is read by GetLookupText and written by SetReleaseChar.
        /// GetConfigValue checks this slot for '\0'.
        /// </summary>
        protected internal char GetSegmentDelimiter()
        {
            EdiDelimiters delimiters = new EdiDelimiters();
            AddSegment(delimiters);
            return delimiters.GetLookupText();
        }

        protected internal void SetSegmentDelimiter(char delimiter)
        {
            if (state.Depth == LevelNone)
            {
                EdiDelimiters delimiters = new EdiDelimiters();
                AddSegment(delimiters);
                delimiters.SetReleaseChar(delimiter);
                InsertSegment(delimiters);
            }
        }

        /// <summary>
        /// The repetition character is read by GetSegmentTerminator, which is also the slot
        /// StartRepeatingElement checks for '\0'.
        /// </summary>
        protected internal char GetRepetitionChar()
        {
            EdiDelimiters delimiters = new EdiDelimiters();
            AddSegment(delimiters);
            return delimiters.GetSegmentTerminator();
        }

        protected internal void SetRepetitionChar(char delimiter)
        {
            if (state.Depth == LevelNone)
            {
                EdiDelimiters delimiters = new EdiDelimiters();
                AddSegment(delimiters);
                delimiters.SetSegmentTerminator(delimiter);
                InsertSegment(delimiters);
            }
        }

        /// <summary>
        /// The release character is read by GetRepetitionSeparator and written by
        /// SetRepetitionSeparator.
        /// </summary>
        protected internal char GetReleaseChar()
        {
            EdiDelimiters delimiters = new EdiDelimiters();
            AddSegment(delimiters);
            return delimiters.GetRepetitionSeparator();
        }

        protected internal void SetReleaseChar(char delimiter)
        {
            if (state.Depth == LevelNone)
            {
                EdiDelimiters delimiters = new EdiDelimiters();
                AddSegment(delimiters);
                delimiters.SetRepetitionSeparator(delimiter);
                InsertSegment(delimiters);
            }
        }

        /// <summary>
        /// Only kind 1 has an EdifactInterchangeHandler. Other kinds report 0 and ignore
        /// SetSyntaxVersion.
        /// </summary>
        private int GetSyntaxVersion()
        {
            int version;
            if (GetKind() == 1)
            {
                EdifactInterchangeHandler handler = (EdifactInterchangeHandler)GetHandler();
                version = handler.GetLookupText();
            }
            else
            {
                version = 0;
            }

            return version;
        }

        private void SetSyntaxVersion(int version)
        {
            if (GetKind() == 1)
            {
                EdifactInterchangeHandler handler = (EdifactInterchangeHandler)GetHandler();
                handler.SetEncodingLevel(version);
            }
        }

        /// <summary>
        /// Does nothing while a level is open, so every start call can invoke it safely. It opens
        /// output only at the start of an interchange.
        /// </summary>
        private void OpenOutput()
        {
            if (state.Depth != LevelNone)
            {
                return;
            }

            // In create mode, a file name accepted by EdiHelpers.IsWellFormed raises error 306
            // instead of being opened.
            if (fileName.GetLength() > 0 && GetTimeoutValue() == WriteModeCreate && EdiHelpers.IsWellFormed(fileName.GetText()))
            {
                TextBuffer2 message = new TextBuffer2();
                message.Append("File \"");
                message.b(fileName.GetText(), fileName.GetLength());
                message.Append("\" exists and FileWriteMode is not set to overwrite or append.");
                throw new ConnectionException(306, message.GetText());
            }

            ResetCounters();
            state.IsEndOfFile = false;
            if (output == null)
            {
                if (fileName.GetLength() > 0)
                {
                    try
                    {
                        // Append mode appends to the file. Create and overwrite modes open it
                        // without appending.
                        output = new FileWriteStream(fileName.GetText(), GetTimeoutValue() == WriteModeAppend);
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new ConnectionException(306, PathAndCryptoSupport.JoinPaths("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 524, 555));
                    }
                }
                else
                {
                    output = new MemoryBufferStream();
                }

                // state.IsEndOfFile marks an output that CloseOutput must close and release.
                // Outputs created here always are, and a caller's stream is only when
                // closeStreamAfterInterchange is set.
                state.IsEndOfFile = true;
            }
            else
            {
                state.IsEndOfFile = closeStreamAfterInterchange;
            }
        }

        /// <summary>
        /// Ends any open levels first, so their trailers are written before the stream is closed or
        /// flushed. An IOException becomes error 306.
        /// </summary>
        private void CloseOutput()
        {
            CloseLevels(LevelNone);
            try
            {
                if (output != null)
                {
                    // Only released outputs are closed, have their memory bytes captured and the
                    // reference dropped. A kept stream is flushed and reused by the next interchange.
                    if (state.IsEndOfFile)
                    {
                        output.Close();
                        if (output is MemoryBufferStream)
                        {
                            state.Context.P(((MemoryBufferStream)output).ToArray2());
                        }

                        output.Flush();
                        output = null;
                    }
                    else
                    {
                        output.Flush();
                    }
                }
            }
            catch (IOException)
            {
                throw new ConnectionException(306, "Error writing data.");
            }
        }

        /// <summary>
        /// Each CloseCurrentLevel runs an End method that lowers state.Depth, until the depth is no
        /// deeper than level.
        /// </summary>
        private void CloseLevels(int level)
        {
            while (state.Depth > level)
            {
                CloseCurrentLevel();
            }
        }

        /// <summary>
        /// Guard for every element and component call. It throws 1010 when no segment is pending.
        /// </summary>
        private void EnsureSegment()
        {
            if (currentSegment == null)
            {
                throw new ConnectionException(1010, "A new segment must be started before writing elements or components to it.");
            }
        }

        /// <summary>
        /// The pending segment is written first, so the End method starts from an empty
        /// currentSegment.
        /// </summary>
        private void CloseCurrentLevel()
        {
            WriteSegment();
            switch (state.Depth)
            {
                case LevelInterchange:
                    EndInterchange();
                    break;

                case LevelGroup:
                    EndGroup();
                    break;

                case LevelTransaction:
                    EndTransaction();
                    break;
            }
        }

        /// <summary>
        /// Writes the pending segment, if any. The finally block clears it and resets Line and
        /// endIndex even when validation or writing throws, so a segment that fails is dropped
        /// rather than written later.
        /// </summary>
        private void WriteSegment()
        {
            TextBuffer2 buffer = new TextBuffer2();
            string suffix = "";
            EdiXmlConverter converter = null;
            EdiDelimiters delimiters = new EdiDelimiters();
            try
            {
                if (currentSegment != null)
                {
                    ClosePendingSegment();
                    currentSegment.ValidateFields(this);
                    if (GetPrintEnabled())
                    {
                        currentSegment.ValidateWith(this);
                    }

                    // Kind 2 is rendered by the EdiXmlConverter handler with the line suffix
                    // passed in. Other kinds are formatted with the current delimiters.
                    if (GetKind() == 2)
                    {
                        if (lineNumber == 1)
                        {
                            suffix = "\r";
                        }
                        else if (lineNumber == 2)
                        {
                            suffix = "\n";
                        }
                        else if (lineNumber != 0)
                        {
                            suffix = SessionBase.NewLine;
                        }

                        converter = (EdiXmlConverter)GetHandler();
                        converter.SetRunning(base.GetFlag());
                        converter.WriteRecord(currentSegment, suffix, buffer);
                    }
                    else
                    {
                        AddSegment(delimiters);
                        this.currentSegment.Format(delimiters, buffer);
                    }

                    // The buffer's bytes go to the stream. OnDataWritten receives the text
                    // re-encoded with the configured encoding, then WriteSuffix appends the line
                    // ending.
                    output.WriteBlock(buffer.ToArray(), 0, buffer.GetLength());
                    Array data;
                    data = EncodingHelper.EncodeWithCharset(buffer.GetText(), GetSyncObject()) as Array;
                    OnDataWritten(data as byte[]);
                    currentSegment = null;
                    WriteSuffix();
                }
            }
            catch (IOException ex)
            {
                throw EdiHelpers.WrapException(ex);
            }
            finally
            {
                currentSegment = null;
                state.Line = 0;
                endIndex = -1;
            }
        }

        /// <summary>
        /// Only the stored headers get handler.ClosePending before writing. The comparison is by
        /// reference.
        /// </summary>
        private void ClosePendingSegment()
        {
            if (currentSegment == state.Buffer || currentSegment == groupHeader || currentSegment == transactionHeader)
            {
                EdiParserBase handler = (EdiParserBase)GetHandler();
                handler.ClosePending(currentSegment);
            }
        }

        /// <summary>
        /// Makes the segment current with element and component positions reset. state.Mark numbers
        /// segments in the interchange from 0, because it is post-incremented.
        /// </summary>
        private void BeginSegment(Segment segment)
        {
            this.currentSegment = segment;
            endIndex = -1;
            state.Line = 0;
            elementOpen = false;
            Segment started = segment;

            int position;
            position = state.Mark++;
            started.SetPosition(position);
        }

        private void WriteText(string text)
        {
            object data;
            data = EncodingHelper.EncodeWithCharset(text, GetSyncObject());
            WriteBytes(data as byte[], 0, (data as byte[]).Length);
        }

        /// <summary>
        /// Null or empty data writes nothing and adds no suffix. Otherwise the data is written,
        /// reported, and followed by the suffix.
        /// </summary>
        private void WriteBytes(byte[] data, int offset, int count)
        {
            try
            {
                if (data != null && count > 0)
                {
                    output.WriteBlock(data, offset, count);
                    OnDataWritten(data);
                    WriteSuffix();
                }
            }
            catch (IOException ex)
            {
                throw EdiHelpers.WrapException(ex);
            }
        }

        /// <summary>
        /// The line ending comes from lineNumber. For example, 1 writes "\r", 2 writes "\n", 3
        /// writes SessionBase.NewLine, and 0 writes nothing.
        /// </summary>
        private void WriteSuffix()
        {
            TextBuffer2 suffix = new TextBuffer2();
            if (lineNumber == 1)
            {
                suffix.P(EncodingHelper.EncodeWithCharset("\r", GetSyncObject()) as byte[]);
            }
            else if (lineNumber == 2)
            {
                suffix.P(EncodingHelper.EncodeWithCharset("\n", GetSyncObject()) as byte[]);
            }
            else if (lineNumber != 0)
            {
                suffix.P(EncodingHelper.EncodeWithCharset(SessionBase.NewLine, GetSyncObject()) as byte[]);
            }
            else
            {
                return;
            }

            output.Write(suffix.ToArray());
            OnDataWritten(suffix.ToArray());
        }

        /// <summary>
        /// The second string argument is not passed on; third and fourth become ReportDetail's
        /// second and third.
        /// </summary>
        public void ReportError(int code, string name, int index, string first, string second, string third, string fourth, int count)
        {
            ReportDetail(code, name, index, first, third, fourth, count);
        }

        /// <summary>
        /// Messages reach the caller only when the constructor's handler was an IAckWriter.
        /// </summary>
        public override void OnResult(int code, string message)
        {
            if (state.Options != null)
            {
                state.Options.OnMessage(code, message);
            }
        }

        public virtual void ReportDetail(int code, string name, int index, string first, string second, string third, int count)
        {
            if (state.Options != null)
            {
                state.Options.OnFileInfo(code, name, index, first, second, third, count);
            }
        }

        public virtual void OnDataWritten(byte[] data)
        {
            if (state.Options != null)
            {
                state.Options.OnDataReceived(data);
            }
        }
    }
}
