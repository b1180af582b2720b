/*
 * Wraps an HtmlMailBuilder that it creates with itself passed as both constructor arguments, and
 * exposes it through one-call members. Most members take a value, forward it to a single builder
 * or firewall method, and rethrow any SmtpException as SmtpOpsException. The Raise* methods go the
 * other way, relaying each event to the ISmtpOperation given at construction, or dropping it when
 * none was given. The builder is owned here: Dispose releases it and sets it to null, after which
 * every builder-based member throws NullReferenceException.
 */
using System;

namespace SmtpOpsu
{
    internal class MailClient : ChainNode, LogWriter, IDisposable
    {
        /// <summary>
        /// Created in the constructor; null after Dispose, or if the HtmlMailBuilder constructor
        /// threw SmtpException.
        /// </summary>
        private HtmlMailBuilder builder = null;
        /// <summary>
        /// Event target for the Raise* methods; may be null, in which case their events are
        /// dropped.
        /// </summary>
        private ISmtpOperation operation = null;

        public MailClient()
            : this((ISmtpOperation)null)
        {
        }

        public MailClient(ISmtpOperation handler)
        {
            operation = handler;
            // Any SmtpException from these steps is swallowed so the object is still created, but
            // the calls after the failing one are then not applied.
            try
            {
                // Each setting below is given an empty string or 0, except HTML parsing (true),
                // log level 3 and timeout 60.
                builder = new HtmlMailBuilder(this, this);
                builder.SetTransferMode(0);
                builder.SetBcc("");
                builder.SetCc("");
                builder.SetReturnReceipt("");
                builder.SetFrom("");
                builder.SetImportance(0);
                builder.SetSender("");
                builder.SetContent("");
                builder.AppendText("");
                builder.SetHtmlParsingEnabled(true);
                builder.SetPriority(0);
                builder.SetDispositionNotification("");
                builder.SetReplyTo("");
                builder.SetTo("");
                builder.SetSensitivity(0);
                builder.SetLogLevel(3);
                builder.SetSubject("");
                builder.SetTimeout(60);
            }
            catch (SmtpException)
            {
            }
        }

        /// <summary>
        /// The null check makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (builder != null)
            {
                builder.Dispose();
                builder = null;
            }
        }

        /// <summary>
        /// Wraps name and value in an AttachmentPart and passes it, with the builder's attachment
        /// collection, to ListHelper.AddItem. There is no try/catch here, so any exception reaches
        /// the caller unwrapped, unlike the setters.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            ListHelper.AddItem<System.Collections.ArrayList, object>(builder.GetAttachments(), new AttachmentPart(name, value), 'ò', '\u009A');
        }

        /// <summary>
        /// Same path as AddHeader, but the stream is explicitly cast to StreamWrapper2 before it
        /// becomes the AttachmentPart's content; exceptions are not wrapped either.
        /// </summary>
        public void AddAttachment(string name, System.IO.Stream stream)
        {
            ListHelper.AddItem<System.Collections.ArrayList, object>(builder.GetAttachments(), new AttachmentPart(name, (StreamWrapper2)stream), 'Ǒ', 'ƹ');
        }

        /// <summary>
        /// Pattern shared by each try-wrapped member below: one builder call, with an SmtpException
        /// rethrown as an SmtpOpsException built from the original, while other exception types
        /// pass through unchanged. This one forwards to builder.SetTransferMode, which the
        /// constructor starts at 0.
        /// </summary>
        public void SetTimeout(int value)
        {
            try
            {
                builder.SetTransferMode(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetBcc.
        /// </summary>
        public void SetUserName(string value)
        {
            try
            {
                builder.SetBcc(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetCc, the same builder method SetCharset calls.
        /// </summary>
        public void SetPassword(string value)
        {
            try
            {
                builder.SetCc(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Has no try/catch, so any exception from the builder reaches the caller as thrown.
        /// </summary>
        public bool IsAuthenticated()
        {
            bool result = builder.IsAuthenticated();
            return result;
        }

        /// <summary>
        /// Forwards to builder.SetReturnReceipt.
        /// </summary>
        public void SetHost(string value)
        {
            try
            {
                builder.SetReturnReceipt(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Installs a new default-constructed FirewallSettings on the builder; no value from this
        /// object goes into it.
        /// </summary>
        public void Submit()
        {
            try
            {
                builder.SetFirewall(new FirewallSettings());
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// This and the next four members act on whatever builder.GetFirewall() returns at call
        /// time; if that is null they throw NullReferenceException, which the SmtpException catch
        /// does not convert.
        /// </summary>
        public void SetOptionInt(int value)
        {
            try
            {
                builder.GetFirewall().SetFirewallType(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetOptionText(string value)
        {
            try
            {
                builder.GetFirewall().SetHost(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetSecurityMode(string value)
        {
            try
            {
                builder.GetFirewall().SetPassword(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetPortNumber(int value)
        {
            try
            {
                builder.GetFirewall().SetPort(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetAuthMethod(string value)
        {
            try
            {
                builder.GetFirewall().SetUser(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetFromAddress(string value)
        {
            try
            {
                builder.SetFrom(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetImportance.
        /// </summary>
        public void SetMaxRetries(int value)
        {
            try
            {
                builder.SetImportance(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Shares builder.SetCc with SetPassword.
        /// </summary>
        public void SetCharset(string value)
        {
            try
            {
                builder.SetCc(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetPort, a setting the constructor does not seed.
        /// </summary>
        public void SetBufferSize(int value)
        {
            try
            {
                builder.SetPort(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetSender.
        /// </summary>
        public void SetReplyTo(string value)
        {
            try
            {
                builder.SetSender(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetContent.
        /// </summary>
        public void SetSubject(string value)
        {
            try
            {
                builder.SetContent(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Returns builder.GetMessageId without a try/catch, so exceptions are not wrapped.
        /// </summary>
        public string GetLocalAddress()
        {
            string result = builder.GetMessageId();
            return result;
        }

        /// <summary>
        /// Calls builder.AppendText, the method the constructor called with an empty string.
        /// </summary>
        public void SetContentType(string value)
        {
            try
            {
                builder.AppendText(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetHeaders.
        /// </summary>
        public void SetRecipient(string value)
        {
            try
            {
                builder.SetHeaders(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetPassword on the builder itself, not on the firewall object.
        /// </summary>
        public void SetCcRecipient(string value)
        {
            try
            {
                builder.SetPassword(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetPriority(int value)
        {
            try
            {
                builder.SetPriority(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetDispositionNotification.
        /// </summary>
        public void SetBody(string value)
        {
            try
            {
                builder.SetDispositionNotification(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetTo.
        /// </summary>
        public void SetSignature(string value)
        {
            try
            {
                builder.SetTo(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetSensitivity.
        /// </summary>
        public void SetEncodingOption(int value)
        {
            try
            {
                builder.SetSensitivity(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        public void SetLogLevel(int value)
        {
            try
            {
                builder.SetLogLevel(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetSubject.
        /// </summary>
        public void SetProxyHost(string value)
        {
            try
            {
                builder.SetSubject(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetTimeout, which the constructor starts at 60.
        /// </summary>
        public void SetProxyPort(int value)
        {
            try
            {
                builder.SetTimeout(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetUserName.
        /// </summary>
        public void SetProxyUser(string value)
        {
            try
            {
                builder.SetUserName(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// ApplyConfigString yields an object; the as-cast turns any non-string result into null
        /// instead of throwing.
        /// </summary>
        public string GetServerReply(string value)
        {
            object result;
            try
            {
                result = builder.ApplyConfigString(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }

            return result as string;
        }

        /// <summary>
        /// Runs builder.ReadPending; takes no value and returns nothing.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                builder.ReadPending();
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Forwards to builder.SetFileName.
        /// </summary>
        public void SetLocalHost(string value)
        {
            try
            {
                builder.SetFileName(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Unlike GetServerReply, the result is cast with (string) after the try block, so a
        /// non-string result throws InvalidCastException unwrapped; null still comes back as null.
        /// </summary>
        public string GetHeaderValue(string value)
        {
            object result;
            try
            {
                result = builder.SendText(value);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }

            return (string)result;
        }

        /// <summary>
        /// Runs builder.SendMessage, wrapping SmtpException like the setters.
        /// </summary>
        public void Reset()
        {
            try
            {
                builder.SendMessage();
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Each Raise* method is virtual and passes its arguments unchanged to one ISmtpOperation
        /// method, doing nothing when operation is null. This one maps to NotifyProgress.
        /// </summary>
        public virtual void RaiseMessageEvent(string text, int code, string detail)
        {
            if (operation != null)
            {
                operation.NotifyProgress(text, code, detail);
            }
        }

        /// <summary>
        /// Maps to OnConnectionEnd.
        /// </summary>
        public virtual void RaiseStatusEvent(int status)
        {
            if (operation != null)
            {
                operation.OnConnectionEnd(status);
            }
        }

        /// <summary>
        /// Maps to AddError, code first, then text.
        /// </summary>
        public virtual void RaiseResponseEvent(int code, string text)
        {
            if (operation != null)
            {
                operation.AddError(code, text);
            }
        }

        /// <summary>
        /// Maps to FirePITrail with direction and text.
        /// </summary>
        public virtual void RaisePITrailEvent(int direction, string text)
        {
            if (operation != null)
            {
                operation.FirePITrail(direction, text);
            }
        }

        /// <summary>
        /// The same accept array object reaches the handler, so any element the handler writes is
        /// visible to this method's caller after it returns.
        /// </summary>
        public virtual void RaiseDataEvent(byte[] data, string subject, string issuer, string status, bool[] accept)
        {
            if (operation != null)
            {
                operation.OnCertificate(data, subject, issuer, status, accept);
            }
        }

        /// <summary>
        /// Maps to LogConnectionStatus.
        /// </summary>
        public virtual void RaiseTextEvent(string text)
        {
            if (operation != null)
            {
                operation.LogConnectionStatus(text);
            }
        }

        /// <summary>
        /// Maps to OnConnectionStart, while RaiseStatusEvent uses OnConnectionEnd.
        /// </summary>
        public virtual void RaiseProgressEvent(int status)
        {
            if (operation != null)
            {
                operation.OnConnectionStart(status);
            }
        }

        /// <summary>
        /// Maps to OnTransfer with direction, byte count and percent in that order.
        /// </summary>
        public virtual void RaiseSizeEvent(int direction, long bytes, int percent)
        {
            if (operation != null)
            {
                operation.OnTransfer(direction, bytes, percent);
            }
        }
    }
}
