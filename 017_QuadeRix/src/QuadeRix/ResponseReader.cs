/*
 * Sends requests through its ISoapClientEngine base, decodes the returned bytes and feeds the text
 * to a JsonParser2. It relays protocol events to the owner when the owner implements
 * IQueryWriter2. Input can also come from a string (WriteText) or a file (WriteFile), and all
 * three paths meet in Parse. The parser is handed this object, whose explicit IOutputSink members
 * forward to the same owner. ApplyConfigProperty maps named options onto parser settings and two
 * local flags. pendingText is checked after every parse and can turn a parse into a
 * ConnectionException.
 */
namespace QuadeRix
{
    internal class ResponseReader : ISoapClientEngine, IOutputSink
    {
        private JsonParser2 parser;
        /// <summary>
        /// This is null when the owner does not implement IQueryWriter2; every forwarding method
        /// checks it, and events are then dropped.
        /// </summary>
        private IQueryWriter2 listener;
        private string pendingText;
        /// <summary>
        /// Read and set through IsBuffering and SetBuffering. When true, HandleResponse rejects a
        /// reply whose content type lacks "json".
        /// </summary>
        private bool requireJsonContentType;
        /// <summary>
        /// When enabled, WriteText continues the current parse instead of resetting the parser, so
        /// a document can be written in pieces. Files and server replies always start a fresh
        /// parse.
        /// </summary>
        private PdfDocument.PdfFlags streamingInput;

        public ResponseReader(object owner, object state) : base(owner, state)
        {
            streamingInput = new PdfDocument.PdfFlags();
            requireJsonContentType = false;
            streamingInput.enabled = false;
            listener = owner as IQueryWriter2;
            // The parser takes the base's syncObject, so it is created after the base constructor
            // and before Initialize, which resets it.
            parser = new JsonParser2(this, syncObject);
            try
            {
                // A ConnectionException from Initialize is swallowed, so construction completes
                // even when this setup fails.
                Initialize();
            }
            catch (ConnectionException)
            {
            }
        }

        public override void DisposeManaged(bool disposing)
        {
            if (parser != null)
            {
                parser.Dispose();
            }

            base.DisposeManaged(disposing);
        }

        public bool IsBuffering()
        {
            return requireJsonContentType;
        }

        public void SetBuffering(bool value)
        {
            requireJsonContentType = value;
        }

        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            // For each option, IsValueRequest() chooses between reading and writing. A read returns the current
            // value as text; a write changes the value and returns an empty string.
            if (option.Is("CacheContent"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", parser.HasCapture(), 685, 672);
                }

                parser.SetPrintEnabled(option.AsBool());
            }
            else if (option.Is("RequireJSONContentType"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", IsBuffering(), 104, 101);
                }

                SetBuffering(option.AsBool());
            }
            else if (option.Is("ReturnRawString"))
            {
                if (option.IsValueRequest())
                {
                    // This option is inverted relative to the parser. Writing true calls
                    // SetRawMode(false), and reading reports !IsRawMode(), so a true written here
                    // reads back as true.
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", !parser.IsRawMode(), 212, 217);
                }

                parser.SetRawMode(!option.AsBool());
            }
            else if (option.Is("AttachedFile"))
            {
                if (option.IsValueRequest())
                {
                    return GetLocalFilePath();
                }

                SetLocalFilePath(option.AsString());
            }
            else if (option.Is("IgnoreExtraChars"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", parser.IsTrimming(), 718, 707);
                }

                parser.BoolToString(option.AsBool());
            }
            else if (option.Is("SupportStreamingInput"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", streamingInput.enabled, 872, 869);
                }

                streamingInput.enabled = option.AsBool();
            }
            else if (option.Is("FireEventsOnBrackets"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", parser.GetSyncObject(), 670, 659);
                }

                parser.SetEmitting(option.AsBool());
            }
            else if (option.Is("FireCharactersByXText"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", parser.IsInValue(), 114, 127);
                }

                parser.SetInValue(option.AsBool());
            }
            else if (option.Is("XPathZeroBased"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", parser.GetSignatureAlgorithm(), 432, 445);
                }

                parser.SetAbsoluteRoot(option.AsBool());
            }
            else
            {
                // Unrecognized names go to the base, and its reply is returned as is. A handled
                // write falls through to the empty string below.
                return base.ApplyConfigProperty(option);
            }

            return "";
        }

        /// <summary>
        /// Sets the start offset to -1, clears pendingText and the post data, runs request action 4
        /// and passes "text/xml" to Qd, in that order, and only then resets the parser.
        /// </summary>
        public void Initialize()
        {
            SetStartOffset(-1L);
            pendingText = "";
            SetRequestPostData(SessionBase.emptyBytes);
            RunRequestAction(4);
            Qd("text/xml");
            parser.Reset();
        }

        public void WriteText(string text)
        {
            Parse(text, !streamingInput.enabled);
        }

        public void WriteFile(string path)
        {
            ByteBuffer5 content = new ByteBuffer5();
            FileReadStream stream = null;
            try
            {
                stream = new FileReadStream(path);
                // The file is read in 16 KB chunks into a growing buffer until ReadBlock returns
                // 0, and is then decoded as a whole.
                byte[] chunk = new byte[16384];
                int read;
                while ((read = stream.ReadBlock(chunk, 0, chunk.Length)) > 0)
                {
                    content.AppendRange(chunk, 0, read);
                }
            }
            catch (System.IO.IOException)
            {
                // Only an IOException while opening or reading becomes a ConnectionException
                // carrying CodeReadError and the path. Errors while flushing or closing are
                // ignored.
                throw new ConnectionException(SessionBase.CodeReadError, TransferPump.ReplaceText<string, string,
                    string>("Can't read file \"", path, "\".", '̟', '̔'));
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Flush();
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }

            byte[] bytes = content.ToArray();
            // A leading UTF-8 byte order mark is skipped by decoding from offset 3. Either way,
            // the value from GetSigningCertificate is passed as the charset argument and the
            // parser is reset.
            if (ByteBuffer5.StartsWith(bytes, Utf8Bom))
            {
                Parse(EncodingHelper.DecodeTextWithCharset(bytes, Utf8Bom.Length, bytes.Length - Utf8Bom.Length,
                    GetSigningCertificate()), true);
            }
            else
            {
                Parse(EncodingHelper.DecodeWithCharset(bytes, GetSigningCertificate()), true);
            }
        }

        public override void DoGet(string text)
        {
            HandleResponse(1, text);
        }

        public override void DoPost(string text)
        {
            HandleResponse(2, text);
        }

        public override void DoPut(string text)
        {
            HandleResponse(5, text);
        }

        public bool CheckOption(string path)
        {
            return parser.AddSignedElementId(path);
        }

        /// <summary>
        /// DoGet, DoPost and DoPut share this path with request actions 1, 2 and 5. The URL is set,
        /// the request runs, the content type is checked when required, and the received bytes are
        /// decoded and parsed from a fresh state.
        /// </summary>
        private void HandleResponse(int code, string text)
        {
            SetTargetUrl(text);
            RunRequestAction(code);
            if (IsBuffering())
            {
                // A content type such as application/json; charset=utf-8 passes because it
                // contains "json". text/html fails with error 10232 before any parsing.
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(GetReturnedContentType(), "json", 877, 773) < 0)
                {
                    string message = TransferPump.ReplaceText<string, string, string>(
                        "Server returned unexpected content type \"", GetReturnedContentType(), "\".", 'ϐ', 'ϛ');
                    throw new ConnectionException(10232, message);
                }
            }

            Parse(timeoutWaiter.DecodeBytes(GetReceivedBytes()), true);
        }

        private void Parse(string text, bool reset)
        {
            if (reset)
            {
                parser.Reset();
            }

            parser.WriteString(text);
            // After each write, a non-empty pendingText is offered to the parser. If
            // AddSignedElementId accepts it, the parser is moved to that path and its
            // GetSelectedTypeName text is thrown as a ConnectionException with code 0.
            if (EncodeStream.GetStringLength<string>(pendingText, 774, 817) > 0)
            {
                if (parser.AddSignedElementId(pendingText))
                {
                    parser.ValidatePath(pendingText);
                    throw new ConnectionException(0, parser.GetSelectedTypeName());
                }
            }
        }

        public bool IsComplete()
        {
            return parser.GenerateKeyParameters();
        }

        public void SetIgnoreWhitespace(bool value)
        {
            parser.SetBuildDom(value);
        }

        public ElementList GetAttributes()
        {
            return (ElementList)parser.HasValidHeader();
        }

        public string GetCurrentName()
        {
            return parser.GetSelectedText();
        }

        public string GetTagName()
        {
            return parser.GetParentText();
        }

        public string GetCurrentValue()
        {
            return parser.GetCurrentPath();
        }

        public void SetCurrentValue(string path)
        {
            parser.ValidatePath(path);
        }

        public string GetLabel()
        {
            return parser.GetSelectedValue();
        }

        public string GetErrorMessage()
        {
            return parser.GetSelectedTypeName();
        }

        public string GetPendingText()
        {
            return pendingText;
        }

        public void SetPendingText(string text)
        {
            pendingText = text;
        }

        public override void OnError(int code, string text)
        {
            if (listener != null)
            {
                listener.OnHeaderReceived(code, text);
            }
        }

        public override void OnMessageReceived(string name, int code, string text, string extra)
        {
            if (listener != null)
            {
                listener.OnLogMessage(name, code, text);
            }
        }

        public override void OnClosed(int code, string text)
        {
            if (listener != null)
            {
                listener.OnProgress(code, text);
            }
        }

        public override void OnResult(int code, string text)
        {
            if (listener != null)
            {
                listener.OnWarning(code, text);
            }
        }

        public override void OnHeader(string name, string value)
        {
            // OnHeader and OnSetCookie forward only while lastError is null; the other events are
            // forwarded regardless of it.
            if (listener != null && lastError == null)
            {
                listener.OnInfo(name, value);
            }
        }

        public override void OnRedirect(string name, bool[] flags)
        {
            if (listener != null)
            {
                listener.OnFlagsChanged(name, flags);
            }
        }

        public override void OnSetCookie(string first, string second, string third,
            string fourth, string fifth, bool flag)
        {
            if (listener != null && lastError == null)
            {
                listener.OnAuthenticationRequired(first, second, third, fourth, fifth, flag);
            }
        }

        public override void OnStatus(string name, int code, string text)
        {
            if (listener != null)
            {
                listener.OnStatusUpdate(name, code, text);
            }
        }

        public void ForwardBinary(byte[] data)
        {
            if (listener != null)
            {
                listener.OnDataReceived(data);
            }
        }

        public void ForwardText(string text)
        {
            if (listener != null)
            {
                listener.OnMessage(text);
            }
        }

        public void ForwardComment(string text)
        {
            if (listener != null)
            {
                listener.OnClosed(text);
            }
        }

        public void ForwardCdata(string text)
        {
            if (listener != null)
            {
                listener.OnSessionEnded(text);
            }
        }

        /// <summary>
        /// These are the three bytes of the UTF-8 byte order mark, matched by WriteFile at the
        /// start of the file content.
        /// </summary>
        private static byte[] Utf8Bom = new byte[] { 0xef, 0xbb, 0xbf };
        /// <summary>
        /// Each explicit IOutputSink member calls one of this class's forwarding methods. Output
        /// arriving through any of them therefore reaches the listener only when the owner
        /// implements IQueryWriter2.
        /// </summary>
        void IOutputSink.uf(byte[] text) { ForwardBinary(text); }
        void IOutputSink.QO(string path) { ForwardText(path); }
        void IOutputSink.O(int code, string description) { OnResult(code, description); }
        void IOutputSink.Qi(string text) { ForwardComment(text); }
        void IOutputSink.QY(string text) { ForwardCdata(text); }
    }
}
