/*
 * Holds the shared logging and event plumbing for AS2 operations. A log sink and an event sink are
 * injected through SetLog and SetAs2Events, and the protected Log and On* methods forward to them.
 * Every forwarder checks its sink for null first, so a subclass can call these methods before or
 * without injection and nothing is raised. Log writes to the injected log and, separately, to the
 * context's "log.service" whenever a context is set.
 */
namespace MelmeTro.As2Ops
{
    using MelmeTro;

    public abstract class As2Base
    {
        protected internal RSBContext context;

        private ILogEvents log;
        private IAs2Events as2Events;

        internal string debugInfo;

        internal void SetLog(ILogEvents log)
        {
            this.log = log;
        }

        internal void SetAs2Events(IAs2Events as2Events)
        {
            this.as2Events = as2Events;
        }

        protected internal void Log(string msg)
        {
            if (this.log != null)
            {
                this.log.Log(msg);
            }

            if (this.context != null)
            {
                // The service is looked up by name on every call and cast to RSBLogService, and
                // each message goes to LogError whatever its content.
                MelmeTro.RSBLogService logService = (MelmeTro.RSBLogService)this.context.GetService("log.service");
                logService.LogError(msg);
            }
        }

        /// <summary>
        /// The post and MDN-processing hooks pass a qN sender, while the parse and AfterMDN hooks
        /// below pass a qq receiver.
        /// </summary>
        protected internal void OnBeforePost(AS2Connector32g.qN sender, string message)
        {
            if (this.as2Events != null)
            {
                this.as2Events.BeforePost(sender, message);
            }
        }

        protected internal void OnSuccessPost(AS2Connector32g.qN sender, string message)
        {
            if (this.as2Events != null)
            {
                this.as2Events.SuccessPost(sender, message);
            }
        }

        protected internal void OnFailPost(AS2Connector32g.qN sender, string message)
        {
            if (this.as2Events != null)
            {
                this.as2Events.FailPost(sender, message);
            }
        }

        protected internal void OnProcessMDN(AS2Connector32g.qN sender, string message)
        {
            if (this.as2Events != null)
            {
                this.as2Events.ProcessMDN(sender, message);
            }
        }

        protected internal void OnBeforeParse(AS2Connector32g.qq receiver, string message)
        {
            if (this.as2Events != null)
            {
                this.as2Events.BeforeParse(receiver, message);
            }
        }

        protected internal void OnAfterParse(AS2Connector32g.qq receiver, string message)
        {
            if (this.as2Events != null)
            {
                this.as2Events.AfterParse(receiver, message);
            }
        }

        protected internal void OnAfterMDN(AS2Connector32g.qq receiver, string message, string receiveMessage)
        {
            if (this.as2Events != null)
            {
                this.as2Events.AfterMDN(receiver, message, receiveMessage);
            }
        }

        /// <summary>
        /// Starts at -1, and no code in this class assigns it.
        /// </summary>
        protected internal int errorCode = -1;
    }
}
