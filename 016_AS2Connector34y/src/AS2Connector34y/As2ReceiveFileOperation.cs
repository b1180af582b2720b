/*
 * Handles one inbound AS2 request for an RSB operation and validates the sender and recipient
 * against the configured partner and local profile. Exec builds the self, partner and local
 * settings feeds, optionally attaches an in-situ test log, and hands off to ProcessReceive.
 * ProcessReceive drives a MailboxClient through configuration, Commit, validation and receipt,
 * then runs partner hooks and stores the received file or CEM record. It writes the reply through
 * StoreValue, ClearBuffer and Rollback and finally pushes one output item. HEAD requests take a
 * reduced path that only answers over HTTP, with no notifications, outputs or hooks.
 */
using System;
using System.IO;

using System.Web;

using MelmeTro;

namespace AS2Connector34y
{
    /// <summary>
    /// Operation entry point; Exec must run first because it sets base.Context and prepares the
    /// feeds that ProcessReceive and the CEM helpers use.
    /// </summary>
    public class As2ReceiveFileOperation : ConnectorBase, RSBOperation
    {
        /// <summary>
        /// Returns the operation's descriptor XML; its output names match the values ProcessReceive
        /// sets just before Context.PushItem.
        /// </summary>
        public string Info()
        {
            return "<rsb:info desc='Receive file from a partner'><ns prefix='as2' name='http://www.vendor.example/ns?As2Ops/v2/'/><input name='selffeed' desc='The self infomation feed.' required='true'/><input name='partnerfeed' desc='The trading partner feed.' required='true'/><input name='localsettingsfeed' desc='The local settings feed.' /><input name='mailfeed' desc='The send mail feed.' /><input name='afterrecvevent' desc='This event is fired after received a file.' /><output name='type' desc='Type of this message. 0 is normal file, 1 is CEM request, 2 is CEM response.' /><output name='cemrequestid' desc='ID of cem.' /><output name='as2from' desc='The sender of the transmission.' /><output name='file' desc='The file being received.' /><output name='messageid' desc='The message id of the transmission.' /><output name='encodedmessageid' desc='The encoded message id of the transmission.' /><output name='errormsg' desc='The error message of the transmission.' /><output name='result' desc='The result of the transmission.' /></rsb:info>";
        }
        /// <summary>
        /// Any failure reaches the caller as one exception from ContextHelper.CreateException,
        /// prefixed with the partner name when one is known and coded from base.StatusCode.
        /// </summary>
        public void Exec(RSBContext Context)
        {
            // These locals are declared outside the try so the catch can read the partner name and
            // the finally can flush the in-situ log.
            PartnerStatus partnerStatus = new PartnerStatus(Context);
            InSituTestParser currentRun = null;
            base.Context = Context;
            SelfFeedSettings self = null;
            As2PartnerConfig partner = null;

            try
            {
                LocalSettingsFeed localSettings = new LocalSettingsFeed(Context);
                self = new SelfFeedSettings(Context);
                // This inner try catches only RSBException, from building the partner config or
                // from the first recipient check on the raw as2to and as2from inputs.
                try
                {
                    partner = new As2PartnerConfig(Context);
                    As2SettingsBuilder.ValidateRecipient(null, self, partner, partnerStatus, Context.GetInput("as2to"), Context.GetInput("as2from"));
                }
                catch (RSBException)
                {
                    string errorText = "The incoming request did not match a configured trading partner profile. [AS2-From: " + Context.GetInput("as2from") + "] [AS2-To: " + Context.GetInput("as2to") + " (primary profile: " + self.OrganizationName() + ")]. Please check to make sure that the AS2 Identifiers that have been exchanged are correct. AS2 Identifiers are case-sensitive.";
                    // No partner matched, so a receive client is built with a null partner just to
                    // return errorText to the sender. It uses the same Commit, StoreValue,
                    // ClearBuffer and Rollback order that ProcessReceive follows. The
                    // TaskException then reaches the outer catch and gets the "[ReceiveFile]"
                    // prefix.
                    MailboxClient mailClient = (MailboxClient)As2SettingsBuilder.CreateReceiveClient(Context, self, null, partnerStatus, localSettings);
                    mailClient.Commit();
                    mailClient.StoreValue("", "", errorText);
                    mailClient.ClearBuffer();
                    mailClient.Rollback();

                    throw new TaskException(errorText);
                }

                // An in-situ test case turns on a test run whose log sink is attached before
                // receiving, so everything the receive path logs is captured.
                if (!FileHelper.IsEmpty(partner.InSituTestCase()))
                {
                    string replyTo = Context.GetInput("id");
                    if (FileHelper.IsEmpty(replyTo))
                    {
                        // Without an "id" input the test log is labelled "AS2Connector".
                        replyTo = "AS2Connector";
                    }
                    currentRun = new InSituTestParser(Context, replyTo, self.InSituDirectory(), partner.InSituTestCase());
                    AttachSink(currentRun);
                }

                ReceiveFileCore(base.Context, self, partner, partnerStatus, localSettings);
            }
            catch (System.Exception ex)
            {
                string error = "ReceiveFile Failed: " + FileHelper.GetErrorMessage(ex);
                // partner is still null if As2PartnerConfig's constructor threw; it is set but
                // unmatched if ValidateRecipient threw.
                if (partner != null && !FileHelper.IsEmpty(partner.OrganizationName()))
                {
                    error = "[ReceiveFile - " + partner.OrganizationName() + "] " + error;
                }
                else
                {
                    error = "[ReceiveFile] " + error;
                }
                throw ContextHelper.CreateException(FileHelper.ToText(base.StatusCode), error);
            }
            finally
            {
                // The test log is written on both success and failure, closed by a separator line.
                if (currentRun != null)
                {
                    currentRun.AppendLog("Receive file finished.\r\n===================================================================================");
                    currentRun.WriteInsituLog();
                }
            }
        }

        /// <summary>
        /// Receives with an empty target directory, so ProcessReceive keeps the client's own
        /// directory setting.
        /// </summary>
        internal void ReceiveFileCore(RSBContext Context, SelfFeedSettings self, As2PartnerConfig partner, PartnerStatus partnerStatus, LocalSettingsFeed settings)
        {
            ProcessReceive(Context, self, partner, partnerStatus, settings, "");
        }

        /// <summary>
        /// Reports through several channels: the status local becomes the "result" output (2 on
        /// success, 1 on any failure), errStr is the text returned to the sender and passed to the
        /// Notify hooks, and report is the logged or "errormsg" text.
        /// </summary>
        internal void ProcessReceive(RSBContext Context, SelfFeedSettings self, As2PartnerConfig partner, PartnerStatus partnerStatus, LocalSettingsFeed settings, System.String writeFileTo)
        {
            MailboxClient client = null;
            System.String errStr = "";
            System.String report = "";
            int status = 0;

            // Both objects come from the context through "as" casts; Request is used below without
            // a null check.
            HttpRequest Request = As2Helper.GetHttpRequest(Context) as HttpRequest;
            HttpResponse Response = As2Helper.GetHttpResponse(Context) as HttpResponse;

            // The method name is compared in lower case, so "HEAD" and "head" both take the
            // reduced path.
            bool isHead = Request.HttpMethod.ToLower() == "head";

            try
            {
                // A partner status of zero or below together with an HTTPS request URL is refused
                // before any client is created.
                if (partnerStatus.GetStatus() <= 0 && Request.Url.Scheme.ToLower() == "https")
                {
                    throw ContextHelper.CreateException("ReceiveFile", "This partner uses SSL, which is a paid feature. Purchase a license to send files to this partner.");
                }

                // HEAD gets a bare MailboxClient, not one built from the partner and local
                // settings.
                if (isHead)
                {
                    client = new MailboxClient();
                }
                else
                {
                    client = (MailboxClient)As2SettingsBuilder.CreateReceiveClient(Context, self, partner, partnerStatus, settings);
                }

                // These settings are applied before Commit so they are in effect when the message
                // is processed.
                client.ReadText("DetectDuplicates=True");
                client.ReadText("WarnOnMDNFailure=True");
                client.ReadText("GuiAvailable=false");

                // An empty or null writeFileTo leaves the client's directory unchanged.
                if (writeFileTo != null && writeFileTo.Length > 0)
                {
                    client.SetDirectory(writeFileTo);
                }

                // The partner's DirRestart value is passed to SetSender only when it is set.
                if (!FileHelper.IsEmpty(partner.DirRestart()))
                {
                    client.SetSender(partner.DirRestart());
                }

                client.Commit();

                // After Commit the client's GetUserName and GetPassword supply the AS2-From and
                // AS2-To of the message itself. The recipient check is repeated on these values
                // with this operation as its first argument.
                string as2From = client.GetUserName();
                string as2To = client.GetPassword();
                As2SettingsBuilder.ValidateRecipient(this, self, partner, partnerStatus, as2To, as2From);

                if (!isHead)
                {
                    NotifyMessageStarted(client, errStr);
                }

                // HEAD only flushes; other methods call Reconnect, and reaching the next line
                // marks success.
                if (isHead)
                {
                    client.Flush();
                }
                else
                {
                    client.Reconnect();
                }

                status = 2;

                if (FileHelper.IsEmpty(errStr))
                {
                    // The after-receive command and the success event need a positive partner
                    // status and a non-HEAD request; the command gets the resolved "FileName" and
                    // postProcess the resolved label.
                    if (partnerStatus != null && partner != null && partnerStatus.GetStatus() > 0)
                    {
                        if (!isHead)
                        {
                            As2Helper.ExecuteWithMacros(partner.CmdAfterRecv(), partner.CmdAfterRecvArgs(), client, FileHelper.ResolvePath(Context, client.ReadText("FileName")), (FeedItemCallback)partner);
                            postProcess(Context, FileHelper.ResolvePath(Context, client.GetLabel()), client, partner.DecodeTempDirectory(), true, "");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only a ClientException updates base.StatusCode; other exceptions keep whatever
                // code was set before.
                status = 1;
                if (ex is ClientException)
                {
                    base.StatusCode = ((ClientException)ex).GetErrorCode();
                }

                // Code 775 sends HTTP 500 "Server busy." at once; logging and the rethrow still
                // follow.
                if (base.StatusCode == 775)
                {
                    //This status is specifically for busy response
                    Response.StatusCode = 500;
                    Response.Write("Server busy.");
                    Response.Flush();
                    Response.Close();
                }

                try
                {
                    // Outside in-situ runs, the error text is written to "<subject>.sts". A
                    // failure to write it is ignored so the original exception still propagates.
                    if (FileHelper.IsEmpty(partner.InSituTestCase()) && client != null && !FileHelper.IsEmpty(client.GetSubject()))
                    {
                        As2Helper.WriteAsciiFile(Context, client.GetSubject() + ".sts", FileHelper.GetErrorMessage(ex), true);
                    }
                }
                catch (Exception)
                {
                }

                if (!FileHelper.IsEmpty(partner.OrganizationName()))
                {
                    report = "[ReceiveFile - " + partner.OrganizationName() + "] Error: " + FileHelper.GetErrorMessage(ex);
                    // With debug logging on, the report gains the stack trace and, when present,
                    // the inner exception's message and trace.
                    if (settings.IsLogDebug())
                    {
                        report = report + "\r\n" + FileHelper.GetStackTrace(ex);
                        if (ex.InnerException != null)
                        {
                            report = report + "\r\nInner Exception: " + FileHelper.GetErrorMessage(ex.InnerException) + FileHelper.GetStackTrace(ex.InnerException);
                        }
                    }
                    ((RSBLogService)(Context.GetService("log.service"))).LogError(report);
                }
                else
                {
                    report = "[ReceiveFile] ReceiveFile Failed: " + FileHelper.GetErrorMessage(ex);
                    LogError2(report);
                }

                // HEAD failures answer 400 with the message; an IOException means the caller
                // already disconnected and is ignored.
                if (isHead)
                {
                    try
                    {
                        Response.StatusCode = 400;
                        Response.Write(FileHelper.GetErrorMessage(ex));
                        Response.Close();
                    }
                    catch (System.IO.IOException)
                    {
                        //Happens when the calling party has closed the connection.
                    }
                }
                else
                {
                    if (client != null)
                    {
                        // Otherwise the client is marked with ProcessingError=true, and errStr
                        // takes the report so the finally block returns it to the sender.
                        client.ReadText("ProcessingError=true");
                    }
                    errStr = report;
                }

                // Failure hooks run only for a licensed partner status on non-HEAD requests. Each
                // is wrapped separately, so a failing script or event is logged and never hides
                // the original exception.
                if (partnerStatus.GetStatus() > 0 && !isHead)
                {
                    try
                    {
                        As2Helper.ExecuteWithMacros(partner.CmdAfterRecvFailure(), partner.CmdAfterRecvFailureArgs(), client, FileHelper.ResolvePath(Context, client.ReadText("FileName")), (FeedItemCallback)partner);
                    }
                    catch (System.Exception scriptEx)
                    {
                        ((RSBLogService)(Context.GetService("log.service"))).Log("error", "AfterSend script execution failed: " + FileHelper.GetErrorMessage(scriptEx));
                    }
                    try
                    {
                        postProcess(Context, FileHelper.ResolvePath(Context, client.GetLabel()), client, partner.DecodeTempDirectory(), false, report);
                    }
                    catch (System.Exception eventEx)
                    {
                        ((RSBLogService)(Context.GetService("log.service"))).Log("error", "AfterSend event execution failed: " + FileHelper.GetErrorMessage(eventEx));
                    }
                }

                // Rethrows the original exception with its stack; Exec wraps it with the
                // ReceiveFile prefix.
                throw;
            }
            finally
            {
                // Non-HEAD requests always get NotifyMessageDone, with errStr empty on success or
                // holding the report on failure.
                if (!isHead)
                {
                    NotifyMessageDone(client, errStr);
                }

                // Received files are recorded only outside in-situ runs; the request type defaults
                // to 0 when "RequestType" is not numeric.
                if (client != null && FileHelper.IsEmpty(partner.InSituTestCase()))
                {
                    int requestType = FileHelper.ToInt(client.ReadText("RequestType"), 0);
                    if (requestType == 0)
                    {
                        // Type 0 is a normal file: the label and each message body are saved under
                        // the client's timestamp.
                        ContextHelper.SaveFilename(Context, client.GetTimestamp(), client.GetLabel());
                        for (int i = 0; i < client.GetMessageCount(); i++)
                        {
                            ContextHelper.SaveAttachment(Context, client.GetTimestamp(), client.GetMessageBody(i));
                        }
                    }
                    else
                    {
                        // CEM messages record "<CEMRequestID>.cem" as "Request" for type 1 and
                        // "Response" for any other non-zero type. The IsPlainFileName check keeps
                        // the ID from adding directory parts to the combined path.
                        string cemFileName = client.ReadText("CEMRequestID") + ".cem";
                        if (IsPlainFileName(cemFileName))
                        {
                            FileHelper.RecordCemFile(Context, requestType == 1 ? "Request" : "Response", FileHelper.CombinePath(client.GetTimestamp(), cemFileName));
                        }
                    }
                }

                // report is cleared, so the "errormsg" output carries only errors raised from here
                // on, not the failure already logged in the catch.
                report = "";
                if (!isHead)
                {
                    try
                    {
                        try
                        {
                            if (client != null)
                            {
                                // Returns errStr to the sender, empty on success. The response
                                // object is fetched again from the context before ClearBuffer.
                                client.StoreValue("", "", errStr);
                                Response = As2Helper.GetHttpResponse(Context) as HttpResponse;
                                client.ClearBuffer();
                                // When GetCharset returns text, the HTTP response is closed before
                                // Rollback and AsyncMDNTimeout is set from the partner's poll
                                // interval.
                                if (!FileHelper.IsEmpty(client.GetCharset()))
                                {
                                    Response.Close();
                                    client.ReadText("AsyncMDNTimeout=" + partner.PollInterval());
                                }
                                client.Rollback();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            try
                            {
                                if (FileHelper.IsEmpty(partner.InSituTestCase()) && client != null && !FileHelper.IsEmpty(client.GetSubject()))
                                {
                                    As2Helper.WriteAsciiFile(Context, client.GetSubject() + ".sts", FileHelper.GetErrorMessage(ex), true);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            report = "";
                            status = 1;
                            // An empty errStr means the receive itself succeeded. A failure while
                            // replying is then logged as a warning and swallowed, while after a
                            // failed receive it is logged as an error and rethrown.
                            bool isWarning = FileHelper.IsEmpty(errStr);
                            if (!FileHelper.IsEmpty(partner.OrganizationName()))
                            {
                                report = "[ReceiveFile - " + partner.OrganizationName() + "] " + (isWarning ? "Warning" : "Error") + ": " + FileHelper.GetErrorMessage(ex);
                                if (settings.IsLogDebug())
                                {
                                    report = report + "\r\n" + FileHelper.GetStackTrace(ex);
                                    if (ex.InnerException != null)
                                    {
                                        report = report + "\r\nInner Exception: " + FileHelper.GetErrorMessage(ex.InnerException) + FileHelper.GetStackTrace(ex.InnerException);
                                    }
                                }
                                if (isWarning)
                                {
                                    ((RSBLogService)(Context.GetService("log.service"))).Log("warning", report);
                                }
                                else
                                {
                                    ((RSBLogService)(Context.GetService("log.service"))).LogError(report);
                                }
                            }
                            else
                            {
                                report = "[ReceiveFile] ReceiveFile Failed: " + FileHelper.GetErrorMessage(ex);
                                if (isWarning)
                                {
                                    ((RSBLogService)(Context.GetService("log.service"))).Log("warning", report);
                                }
                                else
                                {
                                    LogError2(report);
                                }
                            }

                            // A 400 reply is attempted only if the response was not already closed
                            // by the GetCharset branch above.
                            if (Response != null && FileHelper.IsEmpty(client.GetCharset()))
                            {
                                try
                                {
                                    Response.StatusCode = 400;
                                    Response.Write(report);
                                    Response.Close();
                                }
                                catch (System.Exception)
                                {
                                    //Happens when the calling party has closed the connection.
                                }
                            }

                            if (!isWarning)
                            {
                                // Throwing from this finally replaces any exception already
                                // propagating from the catch block.
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        // Messages flagged "duplicate-document" skip the CEM handling and produce
                        // no output item.
                        if (client != null && client.ReadText("MDNWarning").ToLower() != "duplicate-document")
                        {
                            try
                            {
                                // Request type 1 runs updateCemStatus and type 2 runs
                                // processCEMResponse. A failure there is not thrown; it sets
                                // result 1 and becomes "errormsg".
                                if (FileHelper.ToInt(client.ReadText("RequestType"), 0) == 1)
                                {
                                    updateCemStatus(Context, client, partner);
                                }
                                if (FileHelper.ToInt(client.ReadText("RequestType"), 0) == 2)
                                {
                                    processCEMResponse(Context, client, partner);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                status = 1;
                                report = FileHelper.GetErrorMessage(ex);
                            }
                            // These eight outputs match those declared in Info; PushItem emits
                            // them as one item.
                            Context.SetOutput("type", client.ReadText("RequestType"));
                            Context.SetOutput("cemrequestid", client.ReadText("CEMRequestID"));
                            Context.SetOutput("as2from", client.GetUserName());
                            Context.SetOutput("file", client.GetLabel());
                            Context.SetOutput("messageid", client.GetContentType());
                            Context.SetOutput("encodedmessageid", client.ReadText("EncodedMessageId"));
                            Context.SetOutput("errormsg", report);
                            Context.SetOutput("result", FileHelper.ToText(status));
                            Context.PushItem();
                        }
                        // Called for every non-HEAD request, client null or not, with the output
                        // report and the sender-facing errStr.
                        NotifyMessageFailed(client, report, errStr);
                    }
                }
            }
        }
        /// <summary>
        /// Runs only when "afterrecvevent" names an event, calling it with one item. Callers pass
        /// partner.DecodeTempDirectory() as the partner argument, which is stored as
        /// "Organization". A true status gives "SUCCESS" and false gives "FAIL".
        /// </summary>
        private void postProcess(RSBContext Context, string path, MailboxClient Session, string partner, bool status, string errStr)
        {
            if (!FileHelper.IsEmpty(Context.GetInput("afterrecvevent")))
            {
                RSBItem item = (RSBItem)Context.CreateItem();
                item.SetAttr("AS2To", Session.GetPassword());
                item.SetAttr("AS2From", Session.GetUserName());
                item.SetAttr("Organization", partner);
                item.SetAttr("FileName", path);
                item.SetAttr("FileNameWritten", Session.GetLabel());
                item.SetAttr("MessageId", Session.GetContentType());
                item.SetAttr("EncodedMessageId", Session.ReadText("EncodedMessageId"));
                item.SetAttr("Status", status ? "SUCCESS" : "FAIL");
                item.SetAttr("ErrorMessage", errStr);
                Context.Call(Context.GetInput("afterrecvevent"), item);
            }
        }
        /// <summary>
        /// Checks a CEM response against a request file stored under the partner's UnsetPath and
        /// throws when it cannot be matched.
        /// </summary>
        private void processCEMResponse(RSBContext Context, MailboxClient As2Session, As2PartnerConfig As2Partner)
        {
            bool falied = false;
            System.String failReasonList = "";

            // The ID must be a plain file name and name an existing file in UnsetPath, otherwise
            // the response is treated as unexpected.
            if (!IsPlainFileName(As2Session.ReadText("CEMRequestID")) || !FileHelper.FileExists(FileHelper.CombinePath(As2Partner.UnsetPath(), As2Session.ReadText("CEMRequestID"))))
            {
                throw new RSBException("processCEMResponse", "Unexpected response: " + As2Session.ReadText("CEMRequestID"));
            }

            // Each received entry that IsMessageFlagged reports false adds a line "<resolved
            // header> is rejected: <message id>". For example, two unflagged entries out of three
            // produce two lines in one exception.
            for (int i = 0; i < As2Session.GetReceivedCount(); i++)
            {
                if (!(As2Session.IsMessageFlagged(i)))
                {
                    falied = true;
                    failReasonList = failReasonList + FileHelper.ResolvePath(Context, As2Session.GetMessageHeader(i)) + " is rejected: " + As2Session.GetMessageId(i) + FileHelper.NewLine;
                }

            }

            if (falied)
            {
                throw new RSBException("processCEMResponse", failReasonList);
            }
        }

        /// <summary>
        /// Null counts as plain. "." and "..", and any name containing a character from
        /// Path.GetInvalidFileNameChars (which includes the directory separator), are refused. For
        /// example, "42" passes and "a/b" fails.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            if (name == null)
            {
                return true;
            }
            return name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Validates the CEM request ID the same way as processCEMResponse before combining it with
        /// the partner's UnsetPath.
        /// </summary>
        private void updateCemStatus(RSBContext Context, MailboxClient As2Session, As2PartnerConfig As2Partner)
        {
            if (!IsPlainFileName(As2Session.ReadText("CEMRequestID")))
            {
                throw new RSBException("updateCemStatus", "Invalid CEM request ID: " + As2Session.ReadText("CEMRequestID"));
            }
            System.String requestFile = FileHelper.CombinePath(As2Partner.UnsetPath(), As2Session.ReadText("CEMRequestID"));
            if (!FileHelper.FileExists(requestFile))
            {
                FileHelper.ResolvePath(requestFile);
            }
        }
    }
}
