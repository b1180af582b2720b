/*
 * Exposes AS2 partner settings as typed getters over the attributes that the base class loads from
 * the partner feed. Each getter looks up one a2p: key through ReadString and hands the text to a
 * FileHelper call along with a fixed second argument: FileHelper.P for strings, x for flags and D
 * for integers. Several getters share their names with PartnerConfigBase members but read other
 * keys or return other types, which hides the base versions. Which version runs therefore depends
 * on the static type of the reference. The three message-path getters build on the base class's
 * log directories.
 */
using MelmeTro;

namespace AS2Connector34y {
	public class As2PartnerConfig:PartnerConfigBase {
		/// <summary>
		/// All feed loading happens in the PartnerConfigBase constructor, so any attributes the
		/// partner feed supplies are already in place by the time this empty body runs.
		/// </summary>
		public As2PartnerConfig(RSBContext a):base(a, "as2") {
		}
		/// <summary>
		/// Hides PartnerConfigBase.DecodeTempDirectory, which reads a2p:dirdecodetemp. A call
		/// through an As2PartnerConfig reference gets the a2p:friendlyname value instead.
		/// </summary>
		public string DecodeTempDirectory() {
			string a = FileHelper.P(ReadString("a2p:friendlyname"),"");
			return a;
		}
		public string Url() {
			string a = FileHelper.P(ReadString("a2p:url"),"");
			return a;
		}
		public bool SignOutgoing() {
			bool a = FileHelper.x(ReadString("a2p:signoutgoing"),false);
			return a;
		}
		/// <summary>
		/// Returns a bool read from a2p:encryptoutgoing and hides the string-returning
		/// PartnerConfigBase.PendingInfoDirectory.
		/// </summary>
		public bool PendingInfoDirectory() {
			bool a = FileHelper.x(ReadString("a2p:encryptoutgoing"),false);
			return a;
		}
		public bool SignIncoming() {
			bool a = FileHelper.x(ReadString("a2p:signincoming"),false);
			return a;
		}
		public bool EncryptIncoming() {
			bool a = FileHelper.x(ReadString("a2p:encryptincoming"),false);
			return a;
		}
		public bool CompressOutgoing() {
			bool a = FileHelper.x(ReadString("a2p:compressoutgoing"),false);
			return a;
		}
		/// <summary>
		/// Returns a bool read from a2p:compressincoming and hides the string-returning
		/// PartnerConfigBase.OutboundDirectory.
		/// </summary>
		public bool OutboundDirectory() {
			bool a = FileHelper.x(ReadString("a2p:compressincoming"),false);
			return a;
		}
		public bool EmptyKeyFlag2() {
			bool a = FileHelper.x(ReadString("a2p:mdnashttpresponse"),false);
			return a;
		}
		/// <summary>
		/// Returns a bool read from a2p:requestmdnincoming and hides the string-returning
		/// PartnerConfigBase.OrganizationName.
		/// </summary>
		public bool OrganizationName() {
			bool a = FileHelper.x(ReadString("a2p:requestmdnincoming"),false);
			return a;
		}
		/// <summary>
		/// Returns a bool read from a2p:ignoreinvalidmdn and hides the string-returning
		/// PartnerConfigBase.SentLogDirectory. This is why SentMessagePath has to call
		/// base.SentLogDirectory explicitly.
		/// </summary>
		public bool SentLogDirectory() {
			bool a = FileHelper.x(ReadString("a2p:ignoreinvalidmdn"),false);
			return a;
		}
		public string EncryptCert() {
			string a = FileHelper.P(ReadString("a2p:encryptcert"),"");
			return a;
		}
		public string SignCert() {
			string a = FileHelper.P(ReadString("a2p:signcert"),"");
			return a;
		}
		public string SignCertPath() {
			string a = FileHelper.P(ReadString("a2p:signcert"),"");
			return a;
		}
		public bool UseHttpAuth() {
			bool a = FileHelper.x(ReadString("a2p:usehttpauth"),false);
			return a;
		}
		public string HttpAuthType() {
			string a = FileHelper.P(ReadString("a2p:httpauthtype"),"");
			return a;
		}
		public string HttpAuthUser() {
			string a = FileHelper.P(ReadString("a2p:httpauthuser"),"");
			return a;
		}
		public string EmptyKeyText() {
			string a = FileHelper.P(ReadString("a2p:httpauthuserpassword"),"");
			return a;
		}
		/// <summary>
		/// Unlike most string getters here, this one passes "3DES" rather than an empty string as
		/// the second argument to FileHelper.P.
		/// </summary>
		public string EncryptionAlgorithm() {
			string a = FileHelper.P(ReadString("a2p:encryptionalgorithm"),"3DES");
			return a;
		}
		public string SignatureAlgorithm() {
			string a = FileHelper.P(ReadString("a2p:signaturealgorithm"),"");
			return a;
		}
		public bool SendFileNameInContentType() {
			bool a = FileHelper.x(ReadString("a2p:sendfilenameincontenttype"),false);
			return a;
		}
		/// <summary>
		/// The second argument is a single comma-separated string naming two protocols, not a list.
		/// </summary>
		public string SslEnabledProtocols() {
			string a = FileHelper.P(ReadString("a2p:sslenabledprotocols"),"TLSv1.1,TLSv1.2");
			return a;
		}
		public string As2Version() {
			string a = FileHelper.P(ReadString("a2p:as2version"),"1.2");
			return a;
		}
		public bool ParseFdaExtensions() {
			bool a = FileHelper.x(ReadString("a2p:parsefdaextensions"),false);
			return a;
		}
		public string MdnOptions() {
			string a = FileHelper.P(ReadString("a2p:mdnoptions"),"");
			return a;
		}
		public string MessageId() {
			string a = FileHelper.P(ReadString("a2p:messageid"),"");
			return a;
		}
		public bool DecodeQuotedPrintable() {
			bool a = FileHelper.x(ReadString("a2p:decodequotedprintable"),false);
			return a;
		}
		public string LocalAs2Identifier() {
			string a = FileHelper.P(ReadString("a2p:localas2identifier"),"");
			return a;
		}
		public string AlternateCert() {
			string a = FileHelper.P(ReadString("a2p:alternatecert"),"");
			return a;
		}
		public string AlternateCertSubject() {
			string a = FileHelper.P(ReadString("a2p:alternatecertsubject"),"*");
			return a;
		}
		public string AlternateCertPassword() {
			string a = FileHelper.P(ReadString("a2p:alternatecertpassword"),"");
			return a;
		}
		public string NoneValueA() {
			string a = null;
			return a;
		}
		public string NoneValueB() {
			string a = null;
			return a;
		}
		public string NoneValueC() {
			string a = null;
			return a;
		}
		public string DirRestart() {
			string a = FileHelper.P(ReadString("a2p:dirrestart"),"");
			return a;
		}
		public bool SupportRestart() {
			bool a = FileHelper.x(ReadString("a2p:supportrestart"),false);
			return a;
		}
		public bool SupportChunkedEncoding() {
			bool a = FileHelper.x(ReadString("a2p:supportchunkedencoding"),false);
			return a;
		}
		public bool LogChunkedRequest() {
			bool a = FileHelper.x(ReadString("a2p:logchunkedrequest"),false);
			return a;
		}
		public string UnsetPath() {
			string a = null;
			return a;
		}
		/// <summary>
		/// The base. qualifier is required, because an unqualified SentLogDirectory would bind to
		/// this class's bool getter. The base version can return null, and that null is what
		/// reaches JoinStrings together with the "/%MessageID%" suffix.
		/// </summary>
		public string SentMessagePath() {
			string a = ContextHelper.JoinStrings<string,string>(base.SentLogDirectory(),"/%MessageID%",'ɍ','Ȅ');
			return a;
		}
		/// <summary>
		/// ReceivedLogDirectory is not hidden in this class, so no base. qualifier is needed. As
		/// with the sent path, it can hand null to JoinStrings.
		/// </summary>
		public string ReceivedMessagePath() {
			string a = ContextHelper.JoinStrings<string,string>(ReceivedLogDirectory(),"/%MessageID%",'̉','̀');
			return a;
		}
		public string AsyncMdnMessagePath() {
			string a = ContextHelper.JoinStrings<string,string>(AsyncMdnDirectory(),"/%MessageID%",'[','\u0012');
			return a;
		}
		/// <summary>
		/// Reads a2p:connectiontimeout with the same second argument, 60, as
		/// PartnerConfigBase.ConnectionTimeout, so both getters see the same stored value.
		/// </summary>
		public int PollInterval() {
			int a = FileHelper.D(ReadString("a2p:connectiontimeout"),60);
			return a;
		}
		/// <summary>
		/// Reads a2p:retryinterval like PartnerConfigBase.RetryInterval, but passes 10 where that
		/// getter passes 60.
		/// </summary>
		public int PollDelay() {
			int a = FileHelper.D(ReadString("a2p:retryinterval"),10);
			return a;
		}
		public string InSituTestCase() {
			string a = FileHelper.P(ReadString("a2p:insitutestcase"),"");
			return a;
		}
		public string UnsetObject() {
			string a = null;
			return a;
		}
		public string EmptyKeyObject() {
			string a = FileHelper.P(ReadString("a2p:certcapathvalidatorresult"),"");
			return a;
		}
		public ObjectHashtable EmptyStore() {
			ObjectHashtable a = null;
			return a;
		}
		public bool DisabledFlagA() {
			bool a = false;
			return a;
		}
		public bool DisabledFlagB() {
			bool a = false;
			return a;
		}
		public string UnsetValueA() {
			string a = null;
			return a;
		}
		public string UnsetValueB() {
			string a = null;
			return a;
		}
		public string UnsetValueC() {
			string a = null;
			return a;
		}
		public string EmptyKeyTextA() {
			string a = FileHelper.P(ReadString(""),"");
			return a;
		}
		public string EmptyKeyTextB() {
			string a = FileHelper.P(ReadString(""),"");
			return a;
		}
		public string EmptyKeyTextC() {
			string a = FileHelper.P(ReadString(""),"");
			return a;
		}
		public string EmptyKeyTextD() {
			string a = FileHelper.P(ReadString(""),"");
			return a;
		}
	}
}
