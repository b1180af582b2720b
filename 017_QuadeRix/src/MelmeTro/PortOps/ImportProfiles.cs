using System;
using System.IO;

using System.IO.Compression;
using System.Text;
using System.Security.Cryptography;

using System.Windows.Forms;
using System.Web;
using System.Web.Security;

using QuadeRix;

namespace MelmeTro.PortOps
{
	using CertificateHelper = QuadeRix.CertificateHelper; // not the global one of 015
	public class ImportProfiles : RSBOperation, IRouteTableSink
	{
		private const int DuplicateOverwrite = 0;

		private const int DuplicateRename = 1;

		private const string LegacyDataFolder = "..\\as2data\\";

		private const string PartnerTypeKey = "PartnerType";

		private const string SettingsSection = "/Settings/";

		private const string PartnerConfigFile = "partner.cfg";

		private const string EncryptionCertKey = "encryptioncert";

		/// <summary>
		/// Maps legacy setting names to the names used by the current profiles.
		/// </summary>
		private static TypedTable<string, string> m_settingMap;

		/// <summary>
		/// Ids of the partners found in the profile being imported.
		/// </summary>
		private UntypedList m_partners = new UntypedList();

		private TypedTable<string, string> m_profile = new TypedTable<string, string>();

		private TypedTable<string, string> m_eventinfo = new TypedTable<string, string>();

		private TypedTable<string, string> m_renamedCerts = new TypedTable<string, string>();

		private TypedTable<string, string> m_certDirsDone = new TypedTable<string, string>();

		private String m_srcDataPath = null;

		private bool m_includeDirectories = false;

		static ImportProfiles()
		{
			m_settingMap = new TypedTable<string, string>();
			m_settingMap.Put("organization", "as2identifier");
			m_settingMap.Put("publicdomain", "publicdomain");
			m_settingMap.Put("encryptioncertpassword", "privatekeypassword");
			m_settingMap.Put("encryptioncertsubject", "privatekeysubject");
			m_settingMap.Put("enablepublicprofile", "enablepublicprofile");
			m_settingMap.Put("publiccert", "publickeypath");

			m_settingMap.Put("signpfx", "signingkeypath");
			m_settingMap.Put("signpfxpassword", "signingkeypassword");
			m_settingMap.Put("signpfxsubject", "signingkeysubject");

			m_settingMap.Put("isreliability", "enablereliability");

			m_settingMap.Put("maxfilesperpartnerperthread", "maxfilesperpartnerperthread");
			m_settingMap.Put("maxconcurrentthreads", "maxconcurrentthreads");

			m_settingMap.Put("notifystopstart", "notifystopstart");

			m_settingMap.Put("firewalltype", "proxytype");
			m_settingMap.Put("firewallhost", "proxyhost");
			m_settingMap.Put("firewallport", "proxyport");
			m_settingMap.Put("firewalluser", "proxyuser");
			m_settingMap.Put("firewallpassword", "proxypassword");
			m_settingMap.Put("proxyauthscheme", "proxyauthscheme");

			m_settingMap.Put("extensionmap", "extensionmap");

			m_settingMap.Put("localhost", "localhost");
			m_settingMap.Put("logdebug", "logdebug");

			m_settingMap.Put("allownonfipscompliantalgorithms", "allownonfipscompliantalgorithms");

			m_settingMap.Put("url", "url");
			m_settingMap.Put("signingcert", "signingcertificate");
			m_settingMap.Put("sslcert", "sslcertificate");

			m_settingMap.Put("supportrestart", "useas2restart");
			m_settingMap.Put("requestmdnsynchronous", "mdndeliverytype");
			m_settingMap.Put("requestmdn", "mdnrequested");
			m_settingMap.Put("requestmdnsigned", "mdnsigned");
			m_settingMap.Put("asyncmdntimeout", "asyncmdntimeout");
			m_settingMap.Put("forcefipscompliance", "forcefipscompliance");
			m_settingMap.Put("requireencrypt", "requireencryption");
			m_settingMap.Put("requiresign", "requiresignature");

			m_settingMap.Put("automatesend", "automationenabled");
			m_settingMap.Put("maxattempts", "automationmaxattempts");
			m_settingMap.Put("retryinterval", "automationretryinterval");
			m_settingMap.Put("emailonfail", "automationfailurenotification");

			m_settingMap.Put("sslclientcert", "sslclientcertificate");
			m_settingMap.Put("sslclientcertpassword", "sslclientcertificatepassword");
			m_settingMap.Put("sslclientcertsubject", "sslclientcertificatesubject");

			m_settingMap.Put("logchunkedrequest", "logrequests");
			m_settingMap.Put("supportchunkedencoding", "httpenablechunkencoding");
			m_settingMap.Put("httpauth", "usehttpauthentication");
			m_settingMap.Put("authscheme", "httpauthenticationtype");
			m_settingMap.Put("httpuser", "httpuser");
			m_settingMap.Put("httppassword", "httppassword");

			m_settingMap.Put("localas2identifier", "alternateas2identifier");
			m_settingMap.Put("as2version", "as2version");
			m_settingMap.Put("decodequotedprintable", "decodequotedprintable");
			m_settingMap.Put("encryptionalgorithm", "encryptionalgorithm");
			m_settingMap.Put("mdnoptions", "mdnoptions");
			m_settingMap.Put("messageid", "messageid");
			m_settingMap.Put("sendfilenameincontenttype", "sendfilenameincontenttype");
			m_settingMap.Put("signaturealgorithm", "signaturealgorithm");

			m_settingMap.Put("parsefdaextensions", "parsefdaextensions");

			m_settingMap.Put("sslenabledprotocols", "sslenabledprotocols");

			m_settingMap.Put("sent", "Sent");
			m_settingMap.Put("received", "Received");

			m_settingMap.Put("asyncmdn", "AsyncMDN");
			m_settingMap.Put("asyncmdnsslurl", "asynchronousmdnsslurl");
			m_settingMap.Put("requestsslmdn", "reqsslmdn");
			m_settingMap.Put("sslenabledciphersuites", "sslenabledciphersuites");

			m_settingMap.Put("safeinterval", "safeinterval");
			m_settingMap.Put("sendmailonautomationerror", "sendmailonautomationerror");
			m_settingMap.Put("asyncmdnresponsetimeout", "resendinterval");

			m_settingMap.Put("insitutestcase", "insitutestcase");

			m_settingMap.Put("threadsafty", "ThreadSafty");
			m_settingMap.Put("usemanagedsecurityapi", "usemanagedsecurityapi");

			m_settingMap.Put("httpsubject", "httpsubject");
			m_settingMap.Put("x-cyclone-metadata-fdacenter", "X-Cyclone-Metadata-FdaCenter");
			m_settingMap.Put("x-cyclone-metadata-fdasubmissiontype", "X-Cyclone-Metadata-FdaSubmissionType");

			m_settingMap.Put("allownonfipscompliantalgorithms", "allownonfipscompliantalgorithms");
			//FTP
			m_settingMap.Put("remotehost", "remotehost");
			m_settingMap.Put("sslmode", "ssltype");
			m_settingMap.Put("remotepathupload", "uploaddirectory");
			m_settingMap.Put("remotepathdownload", "downloaddirectory");
			m_settingMap.Put("downloadfilemask", "downloadfilemask");
			m_settingMap.Put("overwritedownload", "overwritelocal");
			m_settingMap.Put("delete", "deletedownloaded");
			m_settingMap.Put("upload", "automationupload");
			m_settingMap.Put("download", "automationdownload");
			m_settingMap.Put("pollinterval", "automationdownloadinterval");
			m_settingMap.Put("sslclientcertfile", "sslclientcert");
			m_settingMap.Put("sslclientcertpwd", "sslclientcertpassword");
			m_settingMap.Put("syncuploadmodel", "uploadsyncmodel");
			m_settingMap.Put("syncdownloadmodel", "downloadsyncmodel");
			m_settingMap.Put("active", "activemode");
			m_settingMap.Put("portrange", "activeportrange");
			m_settingMap.Put("activemodeportaddress", "activeportaddress");
			m_settingMap.Put("afterconnect", "cmdafterconnect");
			m_settingMap.Put("afterget", "cmdafterget");
			m_settingMap.Put("afterput", "cmdafterput");
			m_settingMap.Put("beforeget", "cmdbeforeget");
			m_settingMap.Put("beforeput", "cmdbeforeput");
			m_settingMap.Put("localfilescheme", "localfilescheme");
			m_settingMap.Put("recursesubdirectories", "recursesubdirectories");
			m_settingMap.Put("tempextension", "tempuploadextension");
			m_settingMap.Put("temppath", "tempuploadpath");
			//FTP Only
			m_settingMap.Put("maxfilestoupload", "maxfilestoupload");
			m_settingMap.Put("enablerecoverylogs", "enablerecoverylogs");
			m_settingMap.Put("uploadsingletransmission", "uploadsingletransaction");
			m_settingMap.Put("useclearchannel", "useclearchannel");
			m_settingMap.Put("usecleardatachannel", "usecleardatachannel");
			m_settingMap.Put("useepsv", "useepsv");
			m_settingMap.Put("usefswitch", "usefswitch");
			m_settingMap.Put("useprotwhenimplicit", "useprotwhenimplicit");
			m_settingMap.Put("useremotehostaddressforpassive", "useremotehostaddressforpassive");
			m_settingMap.Put("usesimpledirlist", "usesimpledirlist");
			//SFTP
			m_settingMap.Put("authmode", "sshauthmode");
			m_settingMap.Put("serverhostkey", "sshservercert");

			m_settingMap.Put("sshclientcert", "sshclientcert");
			m_settingMap.Put("sshclientcertpassword", "sshclientcertpassword");

			m_settingMap.Put("sshencryptionalgorithms", "sshencryptionalgorithms");

			//FTP, SFTP
			m_settingMap.Put("deletelocaldirectories", "deletelocaldirectories");
			//SFTP Only
			m_settingMap.Put("logsshpackets", "logsshpackets");
			m_settingMap.Put("uploadfilepermissions", "uploadfilepermissions");
			//SCP
			m_settingMap.Put("deletecommand", "deletecommand");
			m_settingMap.Put("overwrite", "overwritelocal");
			m_settingMap.Put("downloadfiles", "automationdownload");
			m_settingMap.Put("uploadfiles", "automationupload");
			m_settingMap.Put("host", "remotehost");
			m_settingMap.Put("port", "remoteport");
			m_settingMap.Put("user", "sshuser");
			m_settingMap.Put("password", "sshpassword");
			m_settingMap.Put("ssh_serverhostkey", "sshservercert");
			m_settingMap.Put("ssh_authmode", "sshauthmode");

			//S3
			m_settingMap.Put("filemask", "downloadfilemask");
			m_settingMap.Put("bucket", "bucketname");
			m_settingMap.Put("encryptionpassword", "encryptionpassword");
			m_settingMap.Put("accesspolicy", "accesspolicy");
			m_settingMap.Put("region", "region");
			m_settingMap.Put("usevirtualhosting", "usevirtualhosting");
			m_settingMap.Put("accesskey", "accesskey");
			m_settingMap.Put("secretkey", "secretkey");
			//OFTP
			m_settingMap.Put("oftpversion", "version");
			m_settingMap.Put("serverssidcode", "ssid");
			m_settingMap.Put("serverpassword", "password");
			m_settingMap.Put("secureauthentication", "secureauthentication");
			m_settingMap.Put("virtualfileformat", "virtualfileformat");
			m_settingMap.Put("signedreceipt", "requestsignedreceipt");
			m_settingMap.Put("routingpartner", "routingpartner");
			m_settingMap.Put("authchallengecert", "authchallengecert");
			m_settingMap.Put("signcert", "signcert");
			m_settingMap.Put("receiptsigncert", "receiptsigncert");
			m_settingMap.Put("alternatessidcode", "alternatessid");
			m_settingMap.Put("alternatepassword", "alternatepassword");
			m_settingMap.Put("encryptioncertmatchpattern", "certmatchpattern");
			m_settingMap.Put("sslcertmatchpattern", "sslacceptcertmatchpattern");
			m_settingMap.Put("authchallengecertmatchpattern", "authchallengecertmatchpattern");
			m_settingMap.Put("signcertmatchpattern", "signcertmatchpattern");
			m_settingMap.Put("receiptsigncertmatchpattern", "receiptsigncertmatchpattern");
			m_settingMap.Put("connecttoreceive", "connecttoreceive");
			m_settingMap.Put("enforceprotocolversion", "enforceprotocolversion");
			m_settingMap.Put("filedescriptionmap", "filedescriptionmap");
			m_settingMap.Put("maxrecordsize", "maxrecordsize");
			m_settingMap.Put("virtualfilenamemap", "virtualfilenamemap");
			m_settingMap.Put("clientssidcode", "ssid");
			m_settingMap.Put("clientpassword", "password");
			m_settingMap.Put("sslpubliccert", "sslpublickeypath");
			m_settingMap.Put("usesslincoming", "usessl");
			m_settingMap.Put("sslcertpassword", "sslprivatekeypassword");
			m_settingMap.Put("oftpserverport", "port");
			m_settingMap.Put("verifycerts", "verifycerts");
		}

		public ImportProfiles()
		{
		}

		public string Info()
		{
			return "<rsb:info title='Import profile from old level.'>" +
				   "  <input name='DataDirectory'      desc='The root profile directory of old level.' required='true' />" +
				   "  <input name='DuplicateAction'    desc='The duplicate action of import.' values='Overwrite, Rename'  def='Overwrite' />" +
				   "  <input name='IncludeDirectories' desc='Whether to retain directories on non-default locations.' values='True, False' def='False' />" +
				   "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
		 	string profileDirectory = context.GetInput("DataDirectory");

		 	if (FileUtils.IsNullOrEmpty(profileDirectory) || !FileUtils.FileExists(profileDirectory))
		 		throw new BusException("The profile directory to import does not exist.");

		 	profileDirectory = FileUtils.GetFullPath(profileDirectory);

		 	if (
		 	   profileDirectory.StartsWith(DbHelper.ReadDataPath(context)) ||
		 	   profileDirectory.StartsWith(DbHelper.ReadDataPath(context) + FileInfoWrapper.DirectorySeparator)
		 	  )
		 	   throw new BusException("The profile directory to import must be different with the current profile directory.");

			if (ImportSettings(context, profileDirectory) == false)
			   return;

			int dupAction = FileUtils.EqualsIgnoreCase(FileUtils.DefaultIfEmpty(context.GetInput("DuplicateAction"), ""), "RENAME") ? DuplicateRename : DuplicateOverwrite;

			m_includeDirectories = FileUtils.ParseBool(context.GetInput("IncludeDirectories"), false);

			bool as2 = ImportPartners(context, "AS2", profileDirectory, dupAction);
			bool ftp = ImportPartners(context, "FTP", profileDirectory, dupAction);
			bool sftp = ImportPartners(context, "SFTP", profileDirectory, dupAction);
			bool scp = ImportBasicPartners(context, "SCP", profileDirectory, dupAction);
			bool oftp = ImportPartners(context, "OFTP", profileDirectory, dupAction);
		}

		/// <summary>
		/// Imports the main profile and the ports of the old data directory.
		/// </summary>
		private bool ImportSettings(RSBContext context, string inputProfilePath)
		{
			try {
				string dataDir = DbHelper.ReadDataPath(context);

				string profileFile = FileUtils.CombineRelativePath(inputProfilePath, "profile.cfg");
				if (FileUtils.FileExists(profileFile) == false)
					return false;

				TypedList<Port2> ports = Port2.ListAllPorts(inputProfilePath);
				if (!(ports != null && ports.CountItems() != 0))
				{
					string[] entries = FileUtils.SplitStringStrict(inputProfilePath, "*");
					if (entries != null && entries.Length > 0)
						return false;
				}

				ProfileContext profile = new ProfileContext();
				profile.ProfileDirectory = inputProfilePath;
				InitProfile(context, profile, DuplicateOverwrite, dataDir);
				CopyFile(profileFile, FileUtils.CombineRelativePath(dataDir, "profile.cfg"));

				foreach (Port2 port in ports) {
					port.Save();
					string srcPortDir = Port2.GetPortDirectory(inputProfilePath, port.GetPortId());
					string dstPortDir = Port2.GetPortDirectory(dataDir, port.GetPortId());
					CopyFiles(srcPortDir, dstPortDir);

					Port2 newPort = Port2.GetPort(dataDir, port.GetPortId());
					string portType = newPort.GetPortType();

					string eventsDir = FileUtils.CombineRelativePath(srcPortDir, "Events");
					if (FileUtils.FileExists(eventsDir))
						CopyFiles(eventsDir, FileUtils.CombineRelativePath(dstPortDir, "Events"));

					if (TextCodec.EqualsIgnoreCase(portType, "X12"))
						CopyFiles(((ConnectionSettingsBase)port).DataDirectory(), ((ConnectionSettingsBase)newPort).DataDirectory());

					if (!m_includeDirectories) {
						newPort.SetValue("sendfolder", null);
						newPort.SetValue("receivefolder", null);
						newPort.SetValue("sentfolder", null);
					}
					newPort.Save();
				}
			}
			catch (Exception e) {
				throw new BusException(e.Message);
			}
			return true;
		}

		/// <summary>
		/// Creates the import context of a profile type and registers the type specific setting names.
		/// </summary>
		private ProfileContext GetTypeProfile(string ptype, string path)
		{
			ProfileContext profile = new ProfileContext();

			profile.ProfileType = ptype;

			profile.ProfileDirectory = String.Concat(new string[] {
				path,
				FileInfoWrapper.DirectorySeparator,
				ptype.ToLower(),
				"connector",
				FileInfoWrapper.DirectorySeparator,
				"profiles" });

			if (ptype.StartsWith("AS2"))
			{
				m_settingMap.Put("connectiontimeout","connectiontimeout");
				m_settingMap.Put("usessl","sslclientusepersonal");
				m_settingMap.Put("optionsign","usesigning");
				m_settingMap.Put("optionencrypt","useencryption");
				m_settingMap.Put("optioncompress","usecompression");
				m_settingMap.Put("rollovercert","rolloversigningcertificate");
				m_settingMap.Put("rolloververifycert","rolloversslcertificate");

				m_settingMap.Put("alternatecert","alternatecertificate");
				m_settingMap.Put("alternatecertpassword","alternatecertificatepassword");
				m_settingMap.Put("alternatecertsubject","alternatecertificatesubject");

				m_settingMap.Put("sslservercert","sslservercert");
			}
			else if (ptype.StartsWith("FTP"))
			{
				m_settingMap.Put("connectiontimeout","timeout");
				m_settingMap.Put("ftpuser","ssluser");
				m_settingMap.Put("ftppassword","sslpassword");
				m_settingMap.Put("remoteport","remoteport");
			}
			else if (ptype.StartsWith("SFTP"))
			{
				m_settingMap.Put("connectiontimeout","timeout");
				m_settingMap.Put("ftpuser","sshuser");
				m_settingMap.Put("ftppassword","sshpassword");
				m_settingMap.Put("remoteport","remoteport");
			}
			else if (ptype.StartsWith("SCP"))
			{
				m_settingMap.Put("connectiontimeout","timeout");
				m_settingMap.Put("remoteport","remoteport");
			}
			else if (ptype.StartsWith("S3"))
			{
				m_settingMap.Put("connectiontimeout","timeout");
				m_settingMap.Put("usessl","usessl");
			}
			else if (ptype.StartsWith("OFTP"))
			{
				m_settingMap.Put("usessl","usessl");
				m_settingMap.Put("optionsign","usesign");
				m_settingMap.Put("optionencrypt","useencrypt");
				m_settingMap.Put("optioncompress","usecompression");
				m_settingMap.Put("rollovercert","rollovercert");
				m_settingMap.Put("rolloververifycert","rollovercert");
				m_settingMap.Put("alternatecert","alternatecert");
				m_settingMap.Put("alternatecertpassword","alternatecertpassword");
				m_settingMap.Put("alternatecertsubject","alternatecertsubject");
				m_settingMap.Put("sslservercert","sslprivatekeypath");
				m_settingMap.Put("remoteport","port");
			}

			return profile;
		}

		/// <summary>
		/// Imports the profile and partners of a type that keeps them in a profile store.
		/// </summary>
		private bool ImportPartners(RSBContext context, string ptype, String profDir, int dupAction)
		{
			ProfileContext profile = GetTypeProfile(ptype, profDir);

			bool bResult = ImportStoredPartners(context, profile, dupAction, DbHelper.ReadDataPath(context));

			if (!bResult) {
				profile.ProfileDirectory = profDir;
				bResult = ImportStoredPartners(context, profile, dupAction, DbHelper.ReadDataPath(context));
			}

			return bResult;
		}

		/// <summary>
		/// Imports the profile and partners of a type that keeps them in configuration files.
		/// </summary>
		private bool ImportBasicPartners(RSBContext context, string ptype, String profDir, int dupAction)
		{
			ProfileContext profile = GetTypeProfile(ptype, profDir);

			bool bResult = ImportBasicPartner(context, profile, dupAction, DbHelper.ReadDataPath(context));

			if (!bResult) {
				profile.ProfileDirectory = profDir;
				bResult = ImportBasicPartner(context, profile, dupAction, DbHelper.ReadDataPath(context));
			}

			return bResult;
		}

		private bool ImportStoredPartners(RSBContext context, ProfileContext profile, int dupAction, String dataDir)
		{
			if (FileUtils.FileExists(profile.ProfileDirectory) == false)
				return false;

			InitProfile(context, profile, dupAction, dataDir);

			SecureStoreClient store = new SecureStoreClient(this);
			store.SetLabel(profile.ProfileDirectory);

			m_settingMap.Put(EncryptionCertKey, "privatekeypath");
			m_profile.Clear();
			store.ConnectStore("self");
			store.CloseStore();
			ReadProfile(FileUtils.CombineRelativePath(profile.ProfileDirectory, "LocalSettings.xml"), "/LocalSettings/");

			ConnectionProfile settings = ConnectionProfile.GetProfile(dataDir, profile.ProfileType);
			settings.SetAll(m_profile);
			settings.Save();

			m_settingMap.Put(EncryptionCertKey, "certificate");
			m_partners.Clear();
			store.OpenStore();

			for (int i = 0; i < m_partners.CountItems(); i++) {
				string partnerId = (string)m_partners.PeekAt(i);
				m_profile.Clear();
				m_eventinfo.Clear();
				store.ConnectStore(partnerId);

				if (FileUtils.EqualsIgnoreCase(FileUtils.DefaultIfEmpty(store.ResolveStoreText(PartnerTypeKey), "AS2"), profile.ProfileType)) {
					store.CloseStore();
					ImportPartner(context, profile, dupAction, dataDir, partnerId);
				}
			}
			return true;
		}

		private bool ImportBasicPartner(RSBContext context, ProfileContext profile, int dupAction, String dataDir)
		{
			if (FileUtils.FileExists(profile.ProfileDirectory) == false)
				return false;

			InitProfile(context, profile, dupAction, dataDir);

			m_settingMap.Put(EncryptionCertKey, "privatekeypath");
			m_profile.Clear();
			ReadProfile(FileUtils.CombineRelativePath(profile.ProfileDirectory, "me.cfg"), SettingsSection);
			ReadProfile(FileUtils.CombineRelativePath(profile.ProfileDirectory, "LocalSettings.xml"), "/LocalSettings/");

			ConnectionProfile settings = ConnectionProfile.GetProfile(dataDir, profile.ProfileType);
			settings.SetAll(m_profile);
			settings.Save();

			m_settingMap.Put(EncryptionCertKey, "certificate");
			m_partners.Clear();
			ReadPartners(profile);

			for (int i = 0; i < m_partners.CountItems(); i++) {
				string partnerId = (string)m_partners.PeekAt(i);
				m_profile.Clear();
				m_eventinfo.Clear();
				ReadProfile(FileUtils.CombineRelativePath(FileUtils.CombineRelativePath(profile.ProfileDirectory, partnerId), PartnerConfigFile), SettingsSection);
				ImportPartner(context, profile, dupAction, dataDir, partnerId);
			}

			return true;
		}

		/// <summary>
		/// Copies the certificates of the profile directory once into the current data directory.
		/// </summary>
		private void InitProfile(RSBContext context, ProfileContext profile, int dupAction, String dataDir)
		{
			m_srcDataPath = FileUtils.GetFullPath(profile.ProfileDirectory);
			m_srcDataPath = FileUtils.FirstNonEmpty(m_srcDataPath, FileInfoWrapper.DirectorySeparator == "/" ? "\\" : "/", FileInfoWrapper.DirectorySeparator);
			if (!m_srcDataPath.EndsWith(FileInfoWrapper.DirectorySeparator))
				m_srcDataPath = m_srcDataPath + FileInfoWrapper.DirectorySeparator;

			m_renamedCerts.Clear();

			if (!FileUtils.ParseBool(m_certDirsDone.Get(profile.ProfileDirectory), false)) {
				try {
					UntypedList certs = (UntypedList)GetCertificates.ListCertificateFiles(profile.ProfileDirectory, CertificateHelper.CertificateFilterKind.All);

					for (int i = 0; i < certs.CountItems(); i++) {
						string cert = (string)certs.PeekAt(i);
						if (dupAction == DuplicateRename) {
							string path = FileUtils.ResolveTemplatePath(context, cert, dataDir);
							CopyFile(FileUtils.CombineRelativePath(profile.ProfileDirectory, cert), path);
							if (!path.StartsWith(cert))
								m_renamedCerts.Put(cert, FileUtils.GetPathName(path));
						}
						else
							CopyFile(FileUtils.CombineRelativePath(profile.ProfileDirectory, cert), FileUtils.CombineRelativePath(dataDir, cert));
					}

					m_certDirsDone.Put(profile.ProfileDirectory, "true");
				}
				catch (IOException e) {
					throw new BusException(FileUtils.ExceptionMessage(e));
				}
			}
		}

		/// <summary>
		/// Creates a partner from the settings read last, renaming or replacing an existing one.
		/// </summary>
		private void ImportPartner(RSBContext context, ProfileContext profile, int dupAction, String dataDir, String partnerId)
		{
			try {
				string name = partnerId;

				if (!Port2.IsValidPortId(name)) {
					string sanitized = Port2.SanitizePortId(name);
					name = FileUtils.GetPathName(FileUtils.ResolveTemplatePath(context, sanitized, dataDir));

					if (!sanitized.StartsWith(name) && dupAction == DuplicateRename) {
						if (profile.ProfileType.StartsWith("AS2"))
							m_profile.Put("as2identifier", partnerId + TextCodec.TailOfString(name, sanitized.Length));
						else if (profile.ProfileType.StartsWith("OFTP"))
							m_profile.Put("ssid", FileUtils.DefaultIfEmpty(m_profile.Get("ssid"), partnerId) + TextCodec.TailOfString(name, sanitized.Length));
					}
				}
				else {
					if (dupAction == DuplicateRename) {
						name = FileUtils.GetPathName(FileUtils.ResolveTemplatePath(context, name, dataDir));

						if (name != partnerId) {
							if (profile.ProfileType.StartsWith("AS2"))
								m_profile.Put("as2identifier", name);
							else if (profile.ProfileType.StartsWith("OFTP"))
								m_profile.Put("ssid", FileUtils.DefaultIfEmpty(m_profile.Get("ssid"), partnerId) + TextCodec.TailOfString(name, partnerId.Length));
						}
					}
					else
						Port2.DeletePort(dataDir, name);
				}

				if (m_includeDirectories) {
					string partnerDir = m_srcDataPath + partnerId;
					RetainFolder(partnerDir, "diroutgoing", "sendfolder");
					RetainFolder(partnerDir, "dirincoming", "receivefolder");
					RetainFolder(partnerDir, "dirsent", "sentfolder");
				}

				CopyPartnerCertificates(dataDir, name, profile);

				Port2 port = Port2.CreatePort(dataDir, name, profile.ProfileType);
				port.SetAll(m_profile);
				port.Save();

				ConfigureEvent(port, "beforeSend", "beforesend", "beforesendargs", "", null);
				ConfigureEvent(port, "afterSend", "aftersend", "aftersendargs", "aftersendfailure", "aftersendfailureargs");
				ConfigureEvent(port, "afterReceive", "afterrecv", "afterrecvargs", "afterrecvfailure", "afterrecvfailureargs");
			}
			catch (IOException e) {
				throw new BusException(FileUtils.ExceptionMessage(e));
			}
		}

		/// <summary>
		/// Copies the partner certificates of an AS2 partner next to the profile and points the settings at the copies.
		/// </summary>
		private void CopyPartnerCertificates(string dataDir, string partnerId, ProfileContext profile)
		{
			if (profile.ProfileType.StartsWith("AS2")) {
				string cert = m_profile.Get("certificate");
				if (!(FileUtils.IsNullOrEmpty(cert) || FileUtils.FileExists(cert) || cert.StartsWith("*"))) {
					string certName = partnerId + "_encrypt.cer";
					FileUtils.AppendText(cert, FileUtils.CombineRelativePath(dataDir, certName));
					m_profile.Put("certificate", certName);
				}

				cert = m_profile.Get("signingcertificate");
				if (!(FileUtils.IsNullOrEmpty(cert) || FileUtils.FileExists(cert) || cert.StartsWith("*"))) {
					string certName = partnerId + "_sign.cer";
					FileUtils.AppendText(cert, FileUtils.CombineRelativePath(dataDir, certName));
					m_profile.Put("signingcertificate", certName);
				}

				cert = m_profile.Get("sslcertificate");
				if (!(FileUtils.IsNullOrEmpty(cert) || FileUtils.FileExists(cert) || cert.StartsWith("*") || cert.StartsWith("TRUSTED"))) {
					string certName = partnerId + "_ssl.cer";
					FileUtils.AppendText(cert, FileUtils.CombineRelativePath(dataDir, certName));
					m_profile.Put("sslcertificate", certName);
				}
			}
		}

		/// <summary>
		/// Collects the partners of the profile's type from their configuration files.
		/// </summary>
		private void ReadPartners(ProfileContext profile)
		{
			try {
				string[] partners = FileUtils.SplitStringStrict(profile.ProfileDirectory, "*");
				for (int i = 0; i < partners.Length; i++) {
					string partner = partners[i];
					string fileStatus = FileUtils.CombineRelativePath(partner, PartnerConfigFile);

					if (FileUtils.FileExists(fileStatus)) {
						m_eventinfo.Clear();

						ReadProfile(fileStatus, SettingsSection);

						if (FileUtils.EqualsIgnoreCase(m_eventinfo.Get("type"), profile.ProfileType))
							RemovePartnerEntry(FileUtils.GetPathName(partner), partner);
					}
				}
			}
			catch (IOException) {
			}
		}

		/// <summary>
		/// Passes every value of a section of a settings file to MapProfileSetting.
		/// </summary>
		private void ReadProfile(string filePath, string profilePath)
		{
			if (FileUtils.FileExists(filePath)) {
				SolviTiaion4 profile = new SolviTiaion4();
				profile.Register(filePath);

				if (!profile.PathExists(profilePath))
					return;

				profile.SetTarget(profilePath);
				int count = profile.GetRowCount();
				for (int i = 0; i < count; i++) {
					MapProfileSetting(profile.GetRowKey(i), profile.GetRowTag(i));
				}
			}
		}

		private void CopyFile(string srcPath, string dstPath)
		{
			FileReader input = null;
			ArchiveWriter2 output = null;
			try {
				input = new FileReader(srcPath);
				output = new ArchiveWriter2(dstPath);
				byte[] buffer = new byte[4096];
				int count;
				while ((count = input.Read(buffer)) != -1) {
					output.Write(buffer, 0, count);
				}
			}
			finally {
				if (input != null) {
					try {
						input.Close();
					}
					catch (IOException) {
					}
				}
				if (output != null) {
					try {
						output.Close();
					}
					catch (IOException) {
					}
				}
			}
		}

		private void CopyFiles(string src, string dst)
		{
			CopyFiles(src, dst, "*.*");
		}

		private void CopyFiles(string src, string dst, string mask)
		{
			try {
				FileUtils.EnsureDirectory(dst);
				string[] files = FileUtils.SplitString(src, mask);
				for (int i = 0; i < files.Length; i++)
					CopyFile(files[i], FileUtils.CombineRelativePath(dst, FileUtils.GetPathName(files[i])));
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Keeps a partner folder that lies outside the partner's own directory.
		/// </summary>
		private void RetainFolder(string partnerDir, string key1, string key2)
		{
			if (m_eventinfo.ContainsKey(key1)) {
				string folder = m_eventinfo.Get(key1);
				if (!FileUtils.NormalizePath(folder).StartsWith(partnerDir))
					m_profile.Put(key2, folder);
			}
		}

		/// <summary>
		/// Writes the event script of a port that runs the partner's old batch commands.
		/// </summary>
		private void ConfigureEvent(Port2 port, String eventName, String commandKey, String argsKey, String failureCommandKey, String failureArgsKey)
		{
			if (m_eventinfo.ContainsKey(commandKey) || m_eventinfo.ContainsKey(failureCommandKey)) {
				string scriptPath = null;

				StringBuilder buffer = new StringBuilder();
				buffer.Append("<!-- NOTE: Do not edit rsb:info -->\r\n");

				if (eventName.StartsWith("beforeSend")) {
					scriptPath = port.GetBeforeSendScript();
					buffer.Append("<rsb:info title=\"Before Send\" desc=\"This event is fired before sending a file.\">\r\n");
					buffer.Append("\t<input name=\"FileName\"      desc=\"The name of the file to send.\" />\r\n");
					buffer.Append("\t<input name=\"FilePath\"      desc=\"The path of the file to sent.\" />\r\n");
					buffer.Append("</rsb:info>\r\n");
					buffer.Append("\r\n");
					buffer.Append("\r\n");
					ConfigureInfo(port, m_eventinfo.Get(commandKey), m_eventinfo.Get(argsKey), buffer, "");
				}
				else if (eventName.StartsWith("afterSend")) {
					scriptPath = port.GetAfterSendScript();
					buffer.Append("<rsb:info title=\"After Send\"     desc=\"This event is fired after sending a file.\">\r\n");
					buffer.Append("\t<input name=\"FileName\"         desc=\"The name of the file that was sent.\" />\r\n");
					buffer.Append("\t<input name=\"FilePath\"         desc=\"The path of the file after sending.\" />\r\n");
					buffer.Append("\t<input name=\"MessageId\"        desc=\"The Id of the outgoing message containing the file.\" />\r\n");
					if (port.GetPortType().StartsWith("AS2")) {
					buffer.Append("\t<input name=\"IsSynchronous\"    desc=\"The MDN delivery mode of the send message.\" />\r\n");
					buffer.Append("\t<input name=\"AS2MessageId\"     desc=\"The AS2 Id of the send message containing the file.\" />\r\n");
					}
					buffer.Append("\t<input name=\"ErrorMessage\"     desc=\"If an error occurred, this will contain the error message.\" />\r\n");
					buffer.Append("</rsb:info>\r\n");
					buffer.Append("\r\n");
					buffer.Append("\r\n");
				}
				else if (eventName.StartsWith("afterReceive")) {
					scriptPath = port.GetAfterReceiveScript();
					buffer.Append("<rsb:info title=\"After Receive\"  desc=\"This event is fired after receiving a file.\">\r\n");
					buffer.Append("\t<input name=\"FileName\"         desc=\"The name of the file that was sent.\" />\r\n");
					buffer.Append("\t<input name=\"FilePath\"         desc=\"The path of the file that was received.\" />\r\n");
					buffer.Append("\t<input name=\"MessageId\"        desc=\"The Id of the outgoing message containing the file.\" />\r\n");
					if (port.GetPortType().StartsWith("AS2"))
						buffer.Append("\t<input name=\"AS2MessageId\"     desc=\"The AS2 Id of the transaction.\" />\r\n");
					buffer.Append("\t<input name=\"ErrorMessage\"     desc=\"If an error occurred, this will contain the error message.\" />\r\n");
					buffer.Append("</rsb:info>\r\n");
					buffer.Append("\r\n");
					buffer.Append("\r\n");
				}
				else
					return;

				if (!eventName.StartsWith("beforeSend")) {
					buffer.Append("<!-- [ErrorMessage]: Null String(\"\") for SUCCESS and other for FAIL. -->\r\n");
					buffer.Append("<rsb:equals attr=\"ErrorMessage\" value=\"\">\r\n");

					if (m_eventinfo.ContainsKey(commandKey))
						ConfigureInfo(port, m_eventinfo.Get(commandKey), m_eventinfo.Get(argsKey), buffer, "\t");

					if (m_eventinfo.ContainsKey(failureCommandKey)) {
						buffer.Append("\r\n");
						buffer.Append("\t<rsb:else>\r\n");
						ConfigureInfo(port, m_eventinfo.Get(failureCommandKey), m_eventinfo.Get(failureArgsKey), buffer, "\t\t");
						buffer.Append("\t</rsb:else>\r\n");
					}
					buffer.Append("</rsb:equals>\r\n");
				}

				buffer.Append("\r\n");
				FileUtils.EnsureDirectory(FileUtils.NormalizePath(scriptPath));
				FileUtils.AppendText(buffer.ToString(), scriptPath);
			}
		}

		private void ConfigureInfo(Port2 port, String batch, String type, StringBuilder buffer, String format)
		{
			buffer.Append(format + "<!-- Execute Batch File -->\r\n");
			buffer.Append(format + "<rsb:set attr='Name'      value='" + System.Security.SecurityElement.Escape(batch) + "' />\r\n");

			if (!FileUtils.IsNullOrEmpty(type)) {
				type = ReplaceVariables(port, type);
				buffer.Append(format + "<rsb:set attr='Arguments' value='" + System.Security.SecurityElement.Escape(type) + "' />\r\n");
			}

			buffer.Append(format + "<rsb:call op='sysExecute' />\r\n");
		}

		private String ReplaceVariables(Port2 port, String command)
		{
			string ret;
			if (FileUtils.IsNullOrEmpty(command)) return command;
			ret = "\"" + port.GetPortId() + "\"";
			command = FileUtils.ReplaceFirst(command, "%organization%", ret);
			command = FileUtils.ReplaceFirst(command, "%filename%", "\"[FileName]\"");
			command = FileUtils.ReplaceFirst(command, "%filepath%", "\"[FilePath]\"");
			command = FileUtils.ReplaceFirst(command, "%issynchronous%", "\"[IsSynchronous]\"");
			command = FileUtils.ReplaceFirst(command, "%messageid%", "\"[MessageId]\"");
			command = FileUtils.ReplaceFirst(command, "%encodedmessageid%", "\"[EncodedMessageId]\"");
			command = FileUtils.ReplaceFirst(command, "%errormessage%", "\"[ErrorMessage]\"");

			return As2Connector.ExpandDateFormat(command);
		}

		public void ReservedSettingHook(int code, string text) { }

		public void RemovePartnerEntry(string name, string path)
		{
			m_partners.Add(name);
		}

		public void ReservedListHook(string name, string[] values) { }

		/// <summary>
		/// Translates a legacy setting into the current profile, or keeps it as event information.
		/// </summary>
		public void MapProfileSetting(string key1, string value)
		{
			if (m_settingMap.ContainsKey(key1 = key1.ToLower())) {
				if (!FileUtils.IsNullOrEmpty(value)) {
					string path = FileUtils.FirstNonEmpty(value, "/", "\\");

					if (path.ToLower().StartsWith(LegacyDataFolder))
						value = TextCodec.TailOfString(path, LegacyDataFolder.Length);

					if (path.StartsWith(m_srcDataPath))
						value = TextCodec.TailOfString(path, m_srcDataPath.Length);

					if (m_renamedCerts.ContainsKey(value))
						value = m_renamedCerts.Get(value);

					if (key1.StartsWith("requestmdnsynchronous")) {
						try {
							if (FileUtils.ParseBool(value, false) || FileUtils.EqualsIgnoreCase(value, "synchronous"))
								value = "synchronous";
							else
								value = "asynchronous";
						}
						catch (RSBException) {
						}
					}

					if (key1.StartsWith("firewalltype")) {
						if (value.StartsWith("0"))
							value = "None";
						else if (value.StartsWith("1"))
							value = "Tunnel";
						else if (value.StartsWith("2"))
							value = "SOCKS4";
						else if (value.StartsWith("3"))
							value = "SOCKS5";
						else if (value.StartsWith("4"))
							value = "HTTP";
						else
							value = "None";
					}

					if (key1.StartsWith("proxyauthscheme")) {
						if (value.StartsWith("0"))
							value = "basic";
						else if (value.StartsWith("1"))
							value = "digest";
						else if (value.StartsWith("2"))
							value = "proprietary";
						else if (value.StartsWith("3"))
							value = "none";
						else if (value.StartsWith("4"))
							value = "ntlm";
						else
							value = "none";
					}

					if (key1.StartsWith("authmode")) {
						if (value.StartsWith("1"))
							value = "MultipleFactor";
						else if (value.StartsWith("2"))
							value = "Password";
						else if (value.StartsWith("3"))
							value = "PublicKey";
						else
							value = "Password";
					}

					if (key1.StartsWith("oftpversion")) {
						if (value.StartsWith("0"))
							value = "1.2";
						else if (value.StartsWith("1"))
							value = "1.3";
						else if (value.StartsWith("2"))
							value = "1.4";
						else if (value.StartsWith("3"))
							value = "2.0";
					}

					if (key1.Equals("virtualfileformat")) {
						if (value.Equals("1"))
							value = "Text";
						else if (value.Equals("2"))
							value = "Fixed";
						else if (value.Equals("3"))
							value = "Variable";
						else
							value = "Unstructured";
					}

					m_profile.Put(m_settingMap.Get(key1), value);
				}
			}
			else {
				if (!FileUtils.IsNullOrEmpty(value))
					m_eventinfo.Put(key1, value);
			}
		}

		private sealed class ProfileContext
		{
			public string ProfileType;

			public string ProfileDirectory;

			public ProfileContext()
			{
			}
		}
	}
}
