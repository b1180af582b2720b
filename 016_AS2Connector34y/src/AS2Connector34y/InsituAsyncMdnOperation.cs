/*
 * Receives an asynchronous MDN over HTTP and hands it to ReceiveMdnOperation for processing. Exec
 * loads the inputs through the base class and then calls Run. Run reads the AS2-From header for
 * its log messages, builds the settings, partner and status objects from the shared Context, and
 * passes them to ProcessMdn. Exceptions are recorded in the in-memory log rather than rethrown,
 * and the accumulated log is always written to the insitu directory at the end.
 */
using System;
using System.Linq;
using System.Web;
using MelmeTro;


namespace AS2Connector34y {
    public class InsituAsyncMdnOperation : InsituOperationBase, RSBOperation {

        public InsituAsyncMdnOperation() : base("InsituAsyncMDN.java") {
        }

        public string Info() {
            return this.GetDescription();
        }

        public void Exec(RSBContext context) {
            this.ExecuteWithContext(context);
        }

        /// <summary>
        /// Asynchronous MDN. Acts as receiver: receives an MDN from the remote host and processes it.
        /// </summary>
        public override void Run() {
            try {

                HttpRequest req = (HttpRequest)As2Helper.GetHttpRequest(this.Context);

                // ToLower makes the method check case-insensitive; returning here still runs the
                // finally block, so a non-POST request also gets its closing log line flushed.
                if (!"post".Equals(req.HttpMethod.ToLower()))
                    return; // only post... otherwise we get confusing errors.


                string from = req.Headers.Get("AS2-From");
                string to = req.Headers.Get("AS2-To");


                LogMessage("About to process Async MDN from " + from);



                ReceiveMdnOperation serverMDN = new ReceiveMdnOperation();

                SelfFeedSettings selfSettings = new SelfFeedSettings(this.Context);
                As2PartnerConfig partnerConfig = new As2PartnerConfig(this.Context);
                PartnerStatus partnerStatus = new PartnerStatus(this.Context);
                LocalSettingsFeed localSettings = new LocalSettingsFeed(this.Context);

                // Every call builds fresh config and status objects, all reading from the same
                // Context that LoadInputs stored.
                serverMDN.ProcessMdn(this.Context, selfSettings, partnerConfig, partnerStatus, localSettings);

                LogMessage("Debuginfo: " + serverMDN.DebugInfo);

                LogMessage("Finished processing Async MDN from " + from);


            } catch (Exception ex) {
                // Swallowing the exception here means ExecuteWithContext sees a normal return and
                // still pushes the context item.
                this.LogError(ex);
            } finally {
                this.AppendLog("Receive Async MDN finished.\r\n===================================================================================");
                this.FlushInsituLog();
            }
        }

    }
}
