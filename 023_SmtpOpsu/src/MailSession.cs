/*
 * Keeps a CertificateStore and an optional IMailSessionHandler together in one
 * GroupLookup.GroupState. The constructor builds the store with itself as both arguments and seeds
 * it; SendText and SendBytes give it a new Certificate, and each getter reads one property from
 * what IsPlatformBypassed returns. The Forward* methods relay events to the handler, or drop them
 * when it is null. After Dispose, Source is null and every store-based member throws
 * NullReferenceException.
 */
using System;

namespace SmtpOpsu
{
    internal class MailSession : ILogSink, IDisposable
    {
        /// <summary>
        /// Source is the owned store and Target the event handler; both may be null.
        /// </summary>
        private GroupLookup.GroupState state;

        public MailSession()
            : this((IMailSessionHandler)null)
        {
        }

        public MailSession(IMailSessionHandler handler)
        {
            state = new GroupLookup.GroupState();
            state.Source = null;
            state.Target = handler;
            // An SmtpException here is swallowed; if it comes from the CertificateStore
            // constructor, Source stays null.
            try
            {
                state.Source = new CertificateStore(this, this);
                state.Source.SetCertificateBytes(CertificateCodec.EncodeDefault("MY"));
                state.Source.SetStoreName("");
                state.Source.SetStoreType(0);
            }
            catch (SmtpException)
            {
            }
        }

        public void Dispose()
        {
            if (state.Source != null)
            {
                state.Source.Dispose();
                state.Source = null;
            }
        }

        /// <summary>
        /// Builds a new Certificate from the string on each call and hands it to the store.
        /// </summary>
        public void SendText(string value)
        {
            try
            {
                Certificate certificate = new Certificate(value);
                state.Source.SetCertificate(certificate);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// A non-null array goes through DsaComponentsKey.CloneValue and is cast back to byte[];
        /// null is passed on as null to the Certificate constructor.
        /// </summary>
        public void SendBytes(byte[] value)
        {
            try
            {
                Certificate certificate = new Certificate(value != null ? (byte[])DsaComponentsKey.CloneValue<System.Array>(value, 189, 251) : null);
                state.Source.SetCertificate(certificate);
            }
            catch (SmtpException ex)
            {
                throw new SmtpOpsException(ex);
            }
        }

        /// <summary>
        /// Like each getter below, calls IsPlatformBypassed on every call and has no try/catch, so
        /// exceptions are not wrapped.
        /// </summary>
        public string GetEquatableText()
        {
            return state.Source.IsPlatformBypassed().GetNotBefore();
        }

        public byte[] GetBytes()
        {
            return state.Source.IsPlatformBypassed().GetData();
        }

        public string GetEnumerableText()
        {
            return state.Source.IsPlatformBypassed().GetNotAfter();
        }

        public string GetConvertibleText()
        {
            return state.Source.IsPlatformBypassed().GetSignatureAlgorithm();
        }

        public string GetComparableText()
        {
            return state.Source.IsPlatformBypassed().GetKeyAlias();
        }

        public string GetCloneableText()
        {
            return state.Source.IsPlatformBypassed().GetPublicKeyParameters();
        }

        public string GetEnumerableList()
        {
            return state.Source.IsPlatformBypassed().GetFriendlyName();
        }

        public string GetCloneableValue()
        {
            return state.Source.IsPlatformBypassed().GetRawSerialNumber();
        }

        public string GetCloneableSource()
        {
            return state.Source.IsPlatformBypassed().GetSubjectKeyIdentifier();
        }

        /// <summary>
        /// Each Forward* method is virtual and relays its arguments unchanged to one handler
        /// method, doing nothing when Target is null.
        /// </summary>
        public virtual void ForwardDataTransfer(byte[] data, string subject, string issuer, string status, int code, int flags)
        {
            if (state.Target != null)
            {
                state.Target.OnDataTransfer(data, subject, issuer, status, code, flags);
            }
        }

        public virtual void ForwardSecureData(byte[] data, string subject, string issuer, string status, bool accept)
        {
            if (state.Target != null)
            {
                state.Target.OnSecureData(data, subject, issuer, status, accept);
            }
        }

        public virtual void ForwardStatusCode(int code, string description)
        {
            if (state.Target != null)
            {
                state.Target.OnStatusCode(code, description);
            }
        }

        public virtual void ForwardEvent(string text, int code, string detail, int flags)
        {
            if (state.Target != null)
            {
                state.Target.OnEvent(text, code, detail, flags);
            }
        }

        public virtual void ForwardLine(string line)
        {
            if (state.Target != null)
            {
                state.Target.OnLine(line);
            }
        }
    }
}
