/*
 * Base class for partner configurations that loads the partner's settings at construction and then
 * reads them back through typed getters. The constructor calls the feed named by the partnerfeed
 * input, passing the current input item and itself as the callback. The attributes that ReadString
 * serves therefore come from that call. Each getter reads one a2p: key and hands it, with a fixed
 * second argument, to a FileHelper call. The three log-directory getters instead derive subfolders
 * of the logs directory.
 */
using MelmeTro;

namespace AS2Connector34y {
	public abstract class PartnerConfigBase:FeedItemCallback {
		private RSBContext partnerContext;
		/// <summary>
		/// The FeedItemCallback constructor has already created Attributes before the feed call
		/// here, and this order is needed. Because the call runs inside this constructor, the body
		/// of a subclass constructor executes only after the feed has been called.
		/// </summary>
		public PartnerConfigBase(RSBContext a,string b):base(a) {
			IsReady = false;
			this.partnerContext = a;
			string k = a.GetInput("partnerfeed");
			// The feed is called only when FileHelper.RY returns false for the input value.
			// Otherwise no attributes are filled from a feed.
			bool l = FileHelper.RY(k);
			if(!l){
				a.Call(k,a.GetInputItem(),this);
			}
			// FeedName is assigned only after the feed call, so it is not yet set while that call
			// runs.
			this.FeedName = a.GetInput("setpartnerfeed");
		}
		public string OrganizationName() {
			string a = FileHelper.P(ReadString("a2p:orgname"),"");
			return a;
		}
		public string As2Identifier() {
			string a = FileHelper.P(ReadString("a2p:as2identifier"),"");
			return a;
		}
		/// <summary>
		/// Returns the a2p:dirincoming value as a string and hides the bool-returning
		/// FeedItemCallback.IsFired, so a PartnerConfigBase-typed reference reaches this version.
		/// </summary>
		public string IsFired() {
			string a = FileHelper.P(ReadString("a2p:dirincoming"),"");
			return a;
		}
		public string OutboundDirectory() {
			string a = FileHelper.P(ReadString("a2p:diroutgoing"),"");
			return a;
		}
		public string PendingDirectory() {
			string a = FileHelper.P(ReadString("a2p:dirpending"),"");
			return a;
		}
		public string PendingInfoDirectory() {
			string a = FileHelper.P(ReadString("a2p:dirpendinginfo"),"");
			return a;
		}
		public string SentDirectory() {
			string a = FileHelper.P(ReadString("a2p:dirsent"),"");
			return a;
		}
		public string DecodeTempDirectory() {
			string a = FileHelper.P(ReadString("a2p:dirdecodetemp"),"");
			return a;
		}
		public string EncodeTempDirectory() {
			string a = FileHelper.P(ReadString("a2p:direncodetemp"),"");
			return a;
		}
		public string LogsDirectory() {
			string a = FileHelper.P(ReadString("a2p:dirlogs"),"");
			return a;
		}
		/// <summary>
		/// Returns null when FileHelper.RY returns true for the logs directory. Otherwise
		/// FileHelper.L combines that directory with "Sent". ReceivedLogDirectory and
		/// AsyncMdnDirectory follow the same pattern with "Received" and "AsyncMDN".
		/// </summary>
		public string SentLogDirectory() {
			string a = LogsDirectory();
			string b;
			bool k = !FileHelper.RY(a);
			if(!k){
				b = null;
			} else {
				b = FileHelper.L(a, "Sent");
			}
			return b;
		}
		public string ReceivedLogDirectory() {
			string a = LogsDirectory();
			string b;
			bool k = !FileHelper.RY(a);
			if(!k){
				b = null;
			} else {
				b = FileHelper.L(a, "Received");
			}
			return b;
		}
		public string AsyncMdnDirectory() {
			string a = LogsDirectory();
			string b;
			bool k = !FileHelper.RY(a);
			if(!k){
				b = null;
			} else {
				b = FileHelper.L(a, "AsyncMDN");
			}
			return b;
		}
		public string LocksDirectory() {
			string a = FileHelper.P(ReadString("a2p:dirlocks"),"");
			return a;
		}
		/// <summary>
		/// This is the only virtual getter here, so a subclass can replace how the accepted SSL
		/// certificate is obtained.
		/// </summary>
		public virtual string SslAcceptCert() {
			string a = FileHelper.P(ReadString("a2p:sslacceptcert"),"");
			return a;
		}
		public string EmptyKeySetting() {
			string a = FileHelper.P(ReadString("a2p:sslusecrlcache"),"");
			return a;
		}
		public string EmptyKeySettingAlt() {
			string a = FileHelper.P(ReadString("a2p:sslcrlexpiration"),"");
			return a;
		}
		public string WildcardSetting() {
			string a = FileHelper.P(ReadString("a2p:crlpublicnames"),"*");
			return a;
		}
		public string SslEnabledCiphers() {
			string a = FileHelper.P(ReadString("a2p:sslenabledciphersuites"),"");
			return a;
		}
		public string CmdBeforeSend() {
			string a = FileHelper.P(ReadString("a2p:cmdbeforesend"),"");
			return a;
		}
		public string CmdBeforeSendArgs() {
			string a = FileHelper.P(ReadString("a2p:cmdbeforesendargs"),"");
			return a;
		}
		public string CmdAfterSend() {
			string a = FileHelper.P(ReadString("a2p:cmdaftersend"),"");
			return a;
		}
		public string CmdAfterSendArgs() {
			string a = FileHelper.P(ReadString("a2p:cmdaftersendargs"),"");
			return a;
		}
		public string CmdAfterSendFailure() {
			string a = FileHelper.P(ReadString("a2p:cmdaftersendfailure"),"");
			return a;
		}
		public string CmdAfterSendFailureArgs() {
			string a = FileHelper.P(ReadString("a2p:cmdaftersendfailureargs"),"");
			return a;
		}
		public string CmdAfterRecv() {
			string a = FileHelper.P(ReadString("a2p:cmdafterrecv"),"");
			return a;
		}
		public string CmdAfterRecvArgs() {
			string a = FileHelper.P(ReadString("a2p:cmdafterrecvargs"),"");
			return a;
		}
		public string CmdAfterRecvFailure() {
			string a = FileHelper.P(ReadString("a2p:cmdafterrecvfailure"),"");
			return a;
		}
		public string CmdAfterRecvFailureArgs() {
			string a = FileHelper.P(ReadString("a2p:cmdafterrecvfailureargs"),"");
			return a;
		}
		public int SafeInterval() {
			int a = FileHelper.D(ReadString("a2p:safeinterval"),10);
			return a;
		}
		/// <summary>
		/// As2PartnerConfig.PollDelay reads this same key but passes 10 instead of 60.
		/// </summary>
		public int RetryInterval() {
			int a = FileHelper.D(ReadString("a2p:retryinterval"),60);
			return a;
		}
		public int MaxAttempts() {
			int a = FileHelper.D(ReadString("a2p:maxattempts"),5);
			return a;
		}
		public bool SendMailOnAutomationError() {
			bool a = FileHelper.x(ReadString("a2p:sendmailonautomationerror"),false);
			return a;
		}
		public int ConnectionTimeout() {
			int a = FileHelper.D(ReadString("a2p:connectiontimeout"),60);
			return a;
		}
	}
}
