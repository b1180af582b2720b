/*
 * Receives AS4 requests inside the current ASP.NET HTTP context and writes the replies.
 * ReadRequest takes the body stream and headers from HttpContext unless SetRequestStream or
 * SetHeaderList supplied them, then calls ReadMessage. ReceiveRequest adds ParseMessage.
 * ParseState orders the steps: at 1 or above ReadRequest does nothing, below 2 FlushResponse reads
 * and parses first, 2 marks a received pull, and 4 marks an acknowledged request. A reply is
 * either a bare 200 from SendAck or a full SOAP message from SendReplySafely. The event overrides
 * pass on to an As4Connection owner.
 */
using System;
using System.Collections.Specialized;
using System.Web;
namespace QuadeRix
{
    internal sealed class AS4Server : EbmsMessageHandler
    {
        #region Fields (2) 

        /// <summary>
        /// Set only when the owner is an As4Connection. While it is null, the forwarding overrides
        /// do nothing.
        /// </summary>
        private As4Connection connection;
        /// <summary>
        /// The ServiceAction created in the constructor is reused for every request. ProcessReceipt
        /// clears and refills this same object.
        /// </summary>
        private MelmeTro.PortOps.GetMessageInfo.StateHolder state;

        #endregion Fields 

        #region Constructors (1) 

        public AS4Server(object owner, object context)
            : base("AS4Server", owner, context)
        {
            state = new MelmeTro.PortOps.GetMessageInfo.StateHolder();
            state.processState = new ServiceAction();
            connection = null;
            if (owner is As4Connection)
            {
                connection = (As4Connection)owner;
            }
        }

        #endregion Constructors 

        #region Methods (23) 

        public void ReadRequest()
        {
            // A request that has already been read is not read again, and nothing is logged.
            if (ParseState >= 1)
            {
                return;
            }
            StartLogging();
            Log(1, "Reading request.");
            object context = ContextProvider.GetCurrentContext('½', 'Ù');
            // The request stream is taken from HttpContext only when none was supplied through
            // SetRequestStream.
            if (inputStream == null)
            {
                Log(2, "Getting request stream from HTTP context.");
                if ((context as HttpContext) == null)
                {
                    throw new ConnectionException(704, "There is not a current HTTP Context.");
                }
                object request = HttpServiceAccessor.GetRequest(context as HttpContext, 412, 481) as HttpRequest;
                if (request == null)
                {
                    throw new ConnectionException(704, "There is no valid HTTP session from which to read a request.");
                }
                try
                {
                    // Buffered mode casts the request's input stream to a StreamWrapper. Otherwise
                    // an adapter wraps the HttpRequest. A failure in either becomes 703.
                    if (BufferRequest)
                    {
                        inputStream = (StreamWrapper)RequestCaster.GetInputStream(request as HttpRequest, 788, 804);
                    }
                    else
                    {
                        inputStream = new RequestStreamAdapter(request as HttpRequest);
                    }
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(ex, 703, ConnectionException.GetExceptionText(ex));
                }
            }
            // Headers are read from the context only while the list is empty, so a non-empty list
            // from SetHeaderList is used as given.
            if (requestHeaders.GetCount() <= 0)
            {
                try
                {
                    Log(2, "Reading request headers from HTTP context.");
                    // The context is checked again because a supplied stream skips the first check
                    // but the headers may still be needed.
                    if (context as HttpContext == null)
                    {
                        throw new ConnectionException(704, "There is not a current HTTP Context.");
                    }
                    object request = HttpServiceAccessor.GetRequest(context as HttpContext, 607, 546) as HttpRequest;
                    NameValueCollection headers = MelmeTro.api.profile_rsd.GetHeaders(request as HttpRequest, 343, 375) as NameValueCollection;
                    // Each header name is added with its value as one entry in requestHeaders.
                    foreach (string name in PgpEncryptionProcessor.GetAllKeys(headers, 'ʯ', 720) as string[])
                    {
                        object value = SignedDataStructParser.GetCollectionValue(headers, name, '7', 125) as string;
                        SessionHandler.CollectState(requestHeaders, new TextAccumulator2(name, value as string), 7, 98);
                    }
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(ex, 703, ConnectionException.GetExceptionText(ex));
                }
            }
            ReadMessage();
            Log(1, "Finished reading request.");
        }

        public void SendAck()
        {
            // Because the finally below sets ParseState to 4 even when writing fails, at most one
            // acknowledgement is attempted per request.
            if (ParseState >= 4)
            {
                Log(2, "Request was already acknowledged, no Ack will be sent.");
                return;
            }
            // Mode 0 writes nothing and leaves ParseState unchanged. ProcessingMode values other
            // than 0, 1 and 2 skip the log line but still write the acknowledgement.
            if (ProcessingMode == 0)
            {
                return;
            }
            else if (ProcessingMode == 2)
            {
                Log(1, "200 OK returned to client (no receipt requested).");
            }
            else if (ProcessingMode == 1)
            {
                Log(1, "200 OK returned to client.\r\nAsynchronous receipt to sender requested.");
            }
            try
            {
                WriteAckResponse();
            }
            finally
            {
                ParseState = 4;
                logger.ClearPath();
            }
        }

        /// <summary>
        /// Reads and parses the request if that has not happened yet, then validates the receipt
        /// against processState.
        /// </summary>
        public void FlushResponse()
        {
            if (ParseState < 2)
            {
                ReceiveRequest();
            }
            ValidateReceipt(state.processState);
        }

        public void SetRequestStream(StreamWrapper stream)
        {
            inputStream = stream;
        }

        public ElementList GetHeaderList()
        {
            return (ElementList)requestHeaders;
        }

        public void SetHeaderList(ElementList list)
        {
            requestHeaders = list;
        }

        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            return base.ApplyConfigProperty(option) as string;
        }

        private void SendResponse()
        {
            this.OriginalMessageId = "";
            // ParseState 2 is captured as the pull marker before it is reset to 0.
            bool pullRequested = ParseState == 2;
            ParseState = 0;
            bool hasPayload = false;
            // Example: with three payloads where only the second is modified, the loop sets
            // hasPayload at i = 1 and stops. Null or unmodified payloads leave it false.
            if (Payloads != null)
            {
                for (int i = 0; i < Payloads.GetCount(); ++i)
                {
                    if (((Payloads.GetItem(i)) as EdiAttachment).IsModified())
                    {
                        hasPayload = true;
                        break;
                    }
                }
            }
            // A pull with nothing to return adds EBMS:0006 EmptyMessagePartitionChannel,
            // referencing the pull request's id, but only when bit 1 of GetMessageType() (a pull
            // request was read) is set.
            if (pullRequested && !hasPayload && (1 == (1 & GetMessageType())))
            {
                // With an empty Mpc the message reads "The MPC  is empty!".
                object error = new ErrorDetail("EBMS:0006", 0, "The MPC " + this.Mpc + " is empty!", "EmptyMessagePartitionChannel");
                (error as ErrorDetail).SetReference(GetPullMessageId());
                SessionHandler.CollectState(Errors, error as ErrorDetail, 177, 212);
            }
            string signature = "";
            string action = "";
            // Receipt values go into the reply only in mode 0 with an incomplete receipt.
            // Otherwise both stay empty.
            if (this.ProcessingMode == 0 && Receipt != null && !Receipt.IsComplete2())
            {
                signature = Receipt.GetOsMajorVersion();
                action = Receipt.GetAction();
            }
            // The current MessageId is passed where AS4Client passes an empty string.
            SessionBase message = BuildSoapMessage(MessageId, signature, action, "", hasPayload);
            try
            {
                // The whole reply is encoded into memory, with no streaming option, so its byte
                // length is known for Content-Length.
                TextBuffer2 headers = new TextBuffer2();
                (message as SoapSecurityEncoder).WriteHeaders(headers);
                MemoryBufferStream body = new MemoryBufferStream();
                (message as SoapSecurityEncoder).SetOutputStream(body);
                (message as SoapSecurityEncoder).Encode();
                if (ProcessingMode == 1)
                {
                    SaveOriginalMessage((message as SoapSecurityEncoder).GetRootPartText());
                }
                // The headers are formatted into one string, which WriteHttpResponse parses back
                // into name and value pairs.
                WriteHttpResponse(EdiHelpers.FormatAsString(headers, 'ž', 312), body.ToArray2());
            }
            catch (Exception ex)
            {
                string text = "Could not send response: " + ConnectionException.GetExceptionText(ex);
                Log(0, text);
                throw new ConnectionException(1206, text);
            }
            finally
            {
                if (!(message as SoapSecurityEncoder == null))
                    (message as SoapSecurityEncoder).ResetSecurityState();
            }
        }

        protected internal override void ClearReceivedState()
        {
            base.ClearReceivedState();
            // Besides the base state, this clears the shared ServiceAction and the pull id and
            // timestamp.
            if (state.processState != null)
            {
                state.processState.Clear();
            }
            this.PullMessageId = "";
            this.PullTimestamp = "";
        }

        /// <summary>
        /// Clears the shared ServiceAction and sets its action from the parser's text range for the
        /// node. It returns that same instance, so GetMessageInfo callers see it change on the next
        /// clear.
        /// </summary>
        protected internal override ServiceAction ProcessReceipt(XmlParser parser, XmlNode node)
        {
            state.processState.Clear();
            state.processState.SetAction(parser.GetTextRange(node.endOffset, node.version));
            object result = state.processState;
            return result as ServiceAction;
        }

        protected internal override void ResetState()
        {
            base.ResetState();
            if (state.processState != null)
            {
                state.processState.Clear();
            }
        }

        /// <summary>
        /// The base runs before forwarding here, whereas ExecuteQuery and BeginQuery forward first.
        /// </summary>
        public override void CancelQuery(string id, string reason)
        {
            base.CancelQuery(id, reason);
            if (connection != null)
                connection.OnRecordChanged(id, reason);
        }

        public override void ExecuteQuery(string id, string statement, string parameters, string options)
        {
            if (connection != null)
                connection.OnCertificateChanged(id, statement, parameters, options);
            base.ExecuteQuery(id, statement, parameters, options);
        }

        public override void BeginQuery(string id, string statement, string options)
        {
            if (connection != null)
                connection.OnPayloadChanged(id, statement, options);
            base.BeginQuery(id, statement, options);
        }

        /// <summary>
        /// The base class is not called, so without an As4Connection owner the option is dropped.
        /// </summary>
        public override void SetOption(int option, string value)
        {
            if (connection != null)
                connection.OnEntryChanged(option, value);
        }

        public override void BindParameters(string name, string[] values, string type, bool[] flags)
        {
            if (connection != null)
                connection.OnSegmentsChanged(name, values, type, flags);
        }

        public ServiceAction GetMessageInfo()
        {
            object result = state.processState;
            return result as ServiceAction;
        }

        /// <summary>
        /// Returns the text held in the request headers slot, the same slot SetPayload writes.
        /// </summary>
        public string GetRawBody()
        {
            return GetRequestHeaders() as string;
        }

        public void SetPayload(string headers)
        {
            SetRequestHeaders(headers);
        }

        /// <summary>
        /// The logger path is cleared even when SendResponse throws, as SendAck does.
        /// </summary>
        public void SendReplySafely()
        {
            try
            {
                SendResponse();
            }
            finally
            {
                logger.ClearPath();
            }
        }

        /// <summary>
        /// Missing context or response throws 721 outside the try. Inside, the parsed headers are
        /// written first, then Content-Length from the body size (for example 1024 bytes gives
        /// "1024"), then the body is written and flushed. A ConnectionException is rethrown as is,
        /// and other exceptions are wrapped as 771 and thrown after the catch.
        /// </summary>
        protected internal void WriteHttpResponse(string headers, byte[] body)
        {
            ConnectionException pending = null;
            object context = ContextProvider.GetCurrentContext('͋', '̯');
            if (context as HttpContext == null)
            {
                throw new ConnectionException(721, "There is no HTTP environment in which to send a response.");
            }
            object response = ArchiveComponent2.e<HttpContext>(context as HttpContext, 797, 790);
            if (response as HttpResponse == null)
            {
                throw new ConnectionException(721, "There is no HTTP session in which to send a response.");
            }
            try
            {
                MessageParser2 parser = new MessageParser2();
                parser.SetText(headers);
                parser.Parse();
                for (int i = 0; i < parser.Count(); ++i)
                {
                    AtanFunction.W(response as HttpResponse, parser.GetName(i), parser.GetValue(i), 704, 'ʩ');
                }
                AtanFunction.W(response as HttpResponse, "Content-Length", "" + body.Length, 971, '\u03A2');
                (response as HttpResponse).BinaryWrite(body);
                (response as HttpResponse).Flush();
                // The body is already flushed at this point, so a failure to finish the request is
                // only logged.
                try
                {
                    ArchiveWriter3.FinishRequest(ConnectorAssembly.S(context as HttpContext, 538, 'ȿ') as HttpApplication, 589, 574);
                }
                catch (Exception closeError)
                {
                    Log(0, "Error in closing response: " + ExceptionMessageReader.GetExceptionMessage(closeError, 847, 796));
                }
            }
            catch (Exception ex)
            {
                Log(0, ConnectionException.GetExceptionText(ex));
                if (ex is ConnectionException)
                {
                    pending = (ConnectionException)ex;
                }
                else
                {
                    string text = "Cannot send response: " + ConnectionException.GetExceptionText(ex);
                    pending = new ConnectionException(ex, 771, text);
                }
            }
            if (pending != null)
            {
                throw pending;
            }
        }

        /// <summary>
        /// Sends status 200 with either the six-character body "200 OK" and Content-Length 6, or an
        /// empty body with length 0 when UseStatusCodeOnly is set. The 721 checks sit outside the
        /// try, and any later failure becomes 771. A failure to finish the request is only logged.
        /// </summary>
        protected internal void WriteAckResponse()
        {
            object context = ContextProvider.GetCurrentContext('ƪ', 'ǎ');
            if (context as HttpContext == null)
            {
                throw new ConnectionException(721, "There is no HTTP environment in which to send a response.");
            }
            object response = ArchiveComponent2.e<HttpContext>(context as HttpContext, 912, 923);
            if (response as HttpResponse == null)
            {
                throw new ConnectionException(721, "There is no HTTP session in which to send a response.");
            }
            try
            {
                As2Sender.SetStatusCode(response as HttpResponse, 200, 612, 'ɼ');
                if (!UseStatusCodeOnly)
                {
                    AtanFunction.W(response as HttpResponse, "Content-Length", "6", 1020, 'Ε');
                    (response as HttpResponse).Write("200 OK");
                }
                else
                {
                    AtanFunction.W(response as HttpResponse, "Content-Length", "0", 584, 'ȡ');
                }
                (response as HttpResponse).Flush();
                try
                {
                    ArchiveWriter3.FinishRequest(ConnectorAssembly.S(context as HttpContext, 422, 'ƃ') as HttpApplication, 753, 642);
                }
                catch (Exception closeError)
                {
                    Log(0, "Error in closing response: " + closeError.Message);
                }
            }
            catch (Exception ex)
            {
                throw new ConnectionException(771, ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// ReadRequest returns early when the request has already been read, but ParseMessage still
        /// runs on every call.
        /// </summary>
        public void ReceiveRequest()
        {
            ReadRequest();
            ParseMessage();
        }

        #endregion Methods 
    } // End Class
} // End Namespace
