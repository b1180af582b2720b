/*
 * Handles an incoming AS2 transmission during in-situ testing. Exec passes the context to
 * ExecuteWithContext. Run reads the HTTP request, ignores any method other than POST or HEAD, and
 * logs the AS2-From and AS2-To headers and the partner's certificate details. It then passes the
 * settings, partner configuration, status and local settings to
 * As2ReceiveFileOperation.ProcessReceive, together with the output folder.
 */
using System;
using System.Web;

namespace AS2Connector34y
{

    public class InsituReceiveFile : InsituOperationBase, MelmeTro.RSBOperation
	{
        public InsituReceiveFile() : base("InsituReceiveFile.java")
        {
        }

        public string Info()
        {
            // Returns the description from the base class.
            return (this.GetDescription()) as string;
        }

        public void Exec(MelmeTro.RSBContext context)
        {
            this.ExecuteWithContext(context);
        }

        public override void Run()
        {
            try
            {
                HttpRequest request = As2Helper.GetHttpRequest(this.Context) as HttpRequest;
                // The method name is compared in lower case. An early return still runs the
                // finally block, so the end marker is logged and the log is flushed.
                if (request.RequestType.ToLower() != "post" && request.RequestType.ToLower() != "head")
                {
                    return;
                }
                string from = request.Headers["AS2-From"];
                string to = request.Headers["AS2-To"];
                this.AppendLog("Post to: " + to);
                this.AppendLog("Post from: " + from);
                As2ReceiveFileOperation receiver = new As2ReceiveFileOperation();
                SelfFeedSettings settings = new SelfFeedSettings(this.Context);
                As2PartnerConfig partner = new As2PartnerConfig(this.Context);
                PartnerStatus status = new PartnerStatus(this.Context);
                LocalSettingsFeed localSettings = new LocalSettingsFeed(this.Context);
                // Certificate values are only logged here; ProcessReceive uses the partner object
                // itself.
                this.AppendLog("Partner's organization: " + ((PartnerConfigBase)partner).OrganizationName());
                this.AppendLog("Partner's encryption cert: " + partner.EncryptCert());
                this.AppendLog("Partner's signer cert: " + partner.SignCert());
                this.AppendLog("Partner's alternate cert: " + partner.AlternateCert());
                this.AppendLog("About to process.");
                this.AppendLog("Parsing Request...");
                // Any exception from setup or processing is logged below and not rethrown.
                receiver.ProcessReceive(this.Context, settings, partner, status, localSettings, this.GetOutput());
            }
            catch (Exception ex)
            {
                this.LogError(ex);
            }
            finally
            {
                this.AppendLog("Receive finished.\r\n===================================================================================");
                this.FlushInsituLog();
            }
        }

        /// <summary>
        /// Groups a key, IV, crypto transform, raw key and IV bytes, a mode and padding. It has no
        /// behavior of its own.
        /// </summary>
        internal sealed class CipherContext
        {
            internal SegmentArrayList Key;
            internal IByteWriter Iv;
            internal System.Security.Cryptography.ICryptoTransform Transform;
            internal byte[] KeyBytes;
            internal byte[] IvBytes;
            internal string Mode;
            internal ByteBuffer Padding;

            internal CipherContext()
            {
            }
        }
    }

}
