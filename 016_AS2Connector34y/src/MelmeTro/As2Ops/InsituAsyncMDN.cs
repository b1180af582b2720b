/*
 * Handles an incoming HTTP request that carries an asynchronous AS2 MDN for an in-situ test case.
 * The base class's ExecSafe fills the context and in-situ directory, then ExecInner ignores
 * non-POST requests, finds the test case from the AS2 From and To headers, points it at the
 * in-situ subfolders, and passes profile, partner, license and settings records to
 * ReceiveMDN.Receive. Errors go only to the accumulated log, which is written out at the end.
 */
using System;

using nsoftware.InEDI;

namespace MelmeTro.As2Ops
{
    public class InsituAsyncMDN : InsituOpsBase, RSBOperation
    {

        public InsituAsyncMDN() : base("InsituAsyncMDN.java") { }

        public String Info() { return base.InfoInner(); }

        public void Exec(RSBContext ctx) { base.ExecSafe(ctx); }

        public override void ExecInner()
        {
            try
            {
                System.Web.HttpRequest request = Util.GetRequest(context);
                // Lowercases the method and compares it ordinally to "post", so other methods
                // return with only the closing log lines written.
                if (! "post".Equals(StringUtils.ToLower(request.RequestType), StringComparison.Ordinal))
                {
                    return;
                }

                String fromTP = request.Headers.Get(Util.AS2_FROM);
                String toTP = request.Headers.Get(Util.AS2_TO);

                Log("About to process Async MDN from " + fromTP);
                InSituTestCase testcase = InSituTestCase.FindInSituFileFromTpInternal(context, fromTP, toTP, false, this);
                testcase.SetArchiveDir(GetArchiveDir());
                testcase.SetLog_dir(GetLogDir());
                testcase.SetPayloadDir(GetPayloadDir());
                testcase.SetStatusDir(GetStatusDir());
                testcase.SetTestRequestDir(GetRequestDir());

                // ReceiveMDN logs through this operation and reports events to the test case.
                ReceiveMDN mdn = new ReceiveMDN();
                //1A) get log pointer
                mdn.SetLog(this);
                //1B) get AS2 generic event pointer
                mdn.SetAs2Events(testcase);
                //2A) get connector local settings record
                ProfileInfo selfInfo = new ProfileInfo(context, testcase);
                //2B) lookup AS2 partnership record
                As2Info asinfo = new As2Info(testcase);
                //3) lookup licensing status
                LicenseInfo licenseInfo = new LicenseInfo(context);
                //4) get connector global settings record
                LocalSettings localSettings = new LocalSettings(context);

                mdn.Receive(context, selfInfo, asinfo, licenseInfo, localSettings);
                Log("Debuginfo: " + mdn.debugInfo);
                Log("Finished processing Async MDN from " + fromTP);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so no error reaches ExecSafe.
                Log(e);
            }
            finally
            {
                Log("Receive Async MDN finished.\r\n===================================================================================");
                // CloseLog runs even after an early return or an error, so the log is always
                // written.
                CloseLog();
            }
        }

       
    }
}
