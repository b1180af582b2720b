/*
 * Sends AS4 messages as an HTTP client: user messages, pull requests and receipts. Each send
 * method builds a SOAP message with BuildSoapMessage, posts it through PostRequest and resets the
 * encoder's security state in a finally block. It then loads the HTTP response into the same
 * inputStream and header slots that AS4Server fills from an incoming request, and runs ReadMessage
 * and ParseMessage on it. Last, it raises receive errors against the id of the message that was
 * sent. The event overrides pass their arguments on to target.Buffer when the owner is an
 * ExcelCellRange.
 */
using System;
namespace QuadeRix
{
    internal sealed class AS4Client : EbmsMessageHandler
    {
        #region Fields (1) 

        /// <summary>
        /// Holds the owner only when it is an ExcelCellRange. While Buffer is null, every
        /// forwarding override below does nothing.
        /// </summary>
        private MelmeTro.ExcelOps.Update.UpdateBuffer target;

        #endregion Fields 

        #region Constructors (1) 

        public AS4Client(object owner, object context)
            : base("AS4Client", owner, context)
        {
            // Buffer starts null, so any owner that is not an ExcelCellRange leaves forwarding
            // switched off.
            target.Buffer = null;
            if (owner is ExcelCellRange)
                target.Buffer = (ExcelCellRange)owner;
        }

        #endregion Constructors 

        #region Methods (18) 

        public void SendUserMessage()
        {
            StartLogging();

            // The URL is checked before any state is reset, so a missing URL throws 1211 and
            // leaves OriginalMessageId, Receipt and ParseState as they were.
            if (EncodingHelper.IsNullOrEmpty(GetUrl()))
            {
                Log(0, "URL is required.");
                throw new ConnectionException(1211, "URL is required.");
            }
            this.OriginalMessageId = "";
            this.Receipt.Clear();
            ParseState = 0;
            // The fifth argument is true here, while SendPullRequest and SendReceipt pass false
            // and AS4Server.SendResponse passes whether any payload was modified.
            SessionBase message = BuildSoapMessage("", "", "", "", true);

            try
            {
                // PostRequest turns any failure into a ConnectionException with code 1212, so the
                // inner try covers only SetPayload.
                PostRequest(message as SoapSecurityEncoder);
                try
                {
                    // The sent message's root part text goes to SetPayload only after a successful
                    // post; a failure here is reported as 1206.
                    SetPayload((message as SoapSecurityEncoder).GetRootPartText());
                }
                catch (Exception)
                {
                    Log(0, "Could not build user message.");
                    throw new ConnectionException(1206, "Could not build user message.");
                }
            }
            finally
            {
                // Runs whether the post succeeded or threw, so the encoder's security state is
                // reset on every path.
                if (!(message as SoapSecurityEncoder == null))
                    (message as SoapSecurityEncoder).ResetSecurityState();
            }
            // The response body becomes inputStream and the response headers go through
            // SetRequestHeaders, so ReadMessage and ParseMessage read the reply through the same
            // fields they use for a request.
            inputStream = new ByteArrayStream(GetResponseBody());
            SetRequestHeaders(GetResponseHeaders());
            ReadMessage();
            ParseMessage();
            RaiseReceiveErrors(GetMessageId());
            // Runs only after ParseMessage and RaiseReceiveErrors have returned without throwing.
            VerifyReceipt();
        }

        public void SendPullRequest()
        {
            StartLogging();
            // With no Mpc the element is a bare PullRequest. With an Mpc it carries an mpc
            // attribute; both use the eb3 prefix.
            object pullRequest = EncodingHelper.IsNullOrEmpty(this.Mpc) ? (object)XmlSecurityHelper.FillTemplateOne("<{0}:PullRequest />", "eb3") : XmlSecurityHelper.FillTemplateTwo("<{0}:PullRequest mpc=\"{1}\"/>", "eb3", this.Mpc);
            SessionBase message = BuildSoapMessage("", Receipt.GetOsMajorVersion(), Receipt.GetAction(), pullRequest as string, false);
            try
            {
                PostRequest(message as SoapSecurityEncoder);
            }
            finally
            {
                if (!(message as SoapSecurityEncoder == null))
                    (message as SoapSecurityEncoder).ResetSecurityState();
            }
            // Unlike SendUserMessage, ParseState is reset only after the post, and
            // OriginalMessageId and Receipt are left in place.
            ParseState = 0;
            inputStream = new ByteArrayStream(GetResponseBody());
            SetRequestHeaders(GetResponseHeaders());
            ReadMessage();
            ParseMessage();
            // Errors are matched against the pull message id rather than the id of a sent user
            // message.
            RaiseReceiveErrors(this.GetPullMessageId());
        }

        public void SendReceipt()
        {
            StartLogging();
            // A missing receipt throws 705 before anything is built or posted.
            if (Receipt == null)
            {
                throw new ConnectionException(705, "There is no receipt to send.");
            }
            SessionBase message = BuildSoapMessage("", Receipt.GetOsMajorVersion(), Receipt.GetAction(), "", false);
            try
            {
                PostRequest(message as SoapSecurityEncoder);
            }
            finally
            {
                if (!(message as SoapSecurityEncoder == null))
                    (message as SoapSecurityEncoder).ResetSecurityState();
            }
            ParseState = 0;
            inputStream = new ByteArrayStream(GetResponseBody());
            SetRequestHeaders(GetResponseHeaders());
            ReadMessage();
            ParseMessage();
            // Errors are matched against ReceiptMessageId.
            RaiseReceiveErrors(this.ReceiptMessageId);
        }

        /// <summary>
        /// Writes the encoder's headers into a buffer and stores them as the request headers before
        /// the multipart content is parsed from the POST request head. It then uploads the body and
        /// posts to the URL. Any exception is logged and rethrown as 1212 with the underlying text.
        /// </summary>
        private void PostRequest(SoapSecurityEncoder encoder)
        {
            TextBuffer2 headers = new TextBuffer2();
            try
            {
                encoder.WriteHeaders(headers);
                SetRequestHeaders(headers.GetText());
                encoder.ParseMultipartContent(BuildRequestHead("POST"));
                // Buffered mode encodes the whole message into memory and uploads a copy of the
                // bytes. Otherwise the encoder's own encoded stream is used as the upload.
                if (BufferRequest)
                {
                    MemoryBufferStream body = new MemoryBufferStream();
                    encoder.SetOutputStream(body);
                    encoder.Encode();
                    SetUploadStream(new ByteArrayStream(body.ToArray2()));
                }
                else
                {
                    SetUploadStream(encoder.GetEncodedStream());
                }
                // In ProcessingMode 1 the root part text is saved before posting, as
                // AS4Server.SendResponse does for its replies.
                if (ProcessingMode == 1)
                {
                    SaveOriginalMessage(encoder.GetRootPartText());
                }
                Post(GetUrl());
            }
            catch (Exception ex)
            {
                string text = "Unable to post request: " + ConnectionException.GetExceptionText(ex);
                Log(0, text);
                throw new ConnectionException(1212, text);
            }
        }

        /// <summary>
        /// Handles AuthScheme, User and Password. A query returns the current value through the
        /// helper call, and a set stores the value and returns an empty string. Any other option
        /// name goes to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.IsNamed("AuthScheme"))
            {
                if (option.IsQuery())
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(GetRequestAuthScheme(), "", 443, 438) as string;
                SetRequestAuthScheme(option.GetInt());
            }
            else if (option.IsNamed("User"))
            {
                if (option.IsQuery())
                    return PathAndCryptoSupport.JoinPaths<string, string>(GetRequestUser(), "", 357, 322) as string;
                SetRequestUser(option.GetText());
            }
            else if (option.IsNamed("Password"))
            {
                if (option.IsQuery())
                    return PathAndCryptoSupport.JoinPaths<string, string>(GetRequestPassword(), "", 840, 879) as string;
                SetRequestPassword(option.GetText());
            }
            else
            {
                return base.ApplyConfigProperty(option) as string;
            }
            return "";
        }

        protected internal override void ClearReceivedState()
        {
            base.ClearReceivedState();
        }

        protected internal void ResetState()
        {
            base.ResetState();
        }

        /// <summary>
        /// The base handler runs before forwarding here, whereas ExecuteQuery and BeginQuery
        /// forward first and then call the base.
        /// </summary>
        public override void CancelQuery(string id, string reason)
        {
            base.CancelQuery(id, reason);
            if (target.Buffer != null)
            {
                target.Buffer.OM(id, reason);
            }
        }

        public override void ExecuteQuery(string id, string statement, string parameters, string options)
        {
            if (target.Buffer != null)
            {
                target.Buffer.x(id, statement, parameters, options);
            }
            base.ExecuteQuery(id, statement, parameters, options);
        }

        public override void BeginQuery(string id, string statement, string options)
        {
            if (target.Buffer != null)
            {
                target.Buffer.uM(id, statement, options);
            }
            base.BeginQuery(id, statement, options);
        }

        /// <summary>
        /// The base class is not called, so with no ExcelCellRange owner this event is dropped.
        /// </summary>
        public override void OnError(int code, string text)
        {
            if (target.Buffer != null)
            {
                target.Buffer.Oe(code, text);
            }
        }

        public override void OnClosed(int code, string text)
        {
            if (target.Buffer != null)
            {
                target.Buffer.Og(code, text);
            }
        }

        public override void OnFinished(int code)
        {
            if (target.Buffer != null)
            {
                target.Buffer.BN(code);
            }
        }

        public override void SetOption(int option, string value)
        {
            if (target.Buffer != null)
            {
                target.Buffer.Oh(option, value);
            }
        }

        public override void OnHeader(string name, string value)
        {
            if (target.Buffer != null)
            {
                target.Buffer.Oa(name, value);
            }
        }

        public override void OnSetCookie(string first, string second, string third, string fourth, string fifth, bool flag)
        {
            if (target.Buffer != null)
            {
                target.Buffer.d(first, second, third, fourth, fifth, flag);
            }
        }

        public override void OnTransferStart(int flag)
        {
            if (target.Buffer != null)
            {
                target.Buffer.Bl(flag);
            }
        }

        /// <summary>
        /// The index, offset, length and data are forwarded unchanged.
        /// </summary>
        public override void OnTransfer(int index, long offset, int length, byte[] data)
        {
            if (target.Buffer != null)
            {
                target.Buffer.R(index, offset, length, data);
            }
        }

        #endregion Methods 
    } // End Class
} // End Namespace
