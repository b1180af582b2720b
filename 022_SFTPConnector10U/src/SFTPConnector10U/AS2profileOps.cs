/*
 * Saves the local organization's own profile and receives uploaded files from HTTP multipart
 * requests. For the profile, Exec resolves the data directory and calls Save. Save copies each
 * request input into a QuadeRix.ProfileManager setting through Da, maps firewall and proxy names
 * to numeric codes, and stores the result under the partner name "self". Failures are rethrown as
 * RSBException codes prefixed with "a2p:" by As2Helpers. HttpFileReceiver first builds per-input
 * tables of target directories and file names. It then parses the raw request body and, for each
 * requested field, either writes the part to disk or returns it as base64 output.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Web;
using MelmeTro;
using nsoftware.Sys.Internal.Public;
namespace SFTPConnector10U {
	public class As2ProfileConfigOperation: ValueHolder, RSBOperation, IDirectoryOps {
		internal static byte[] LookupBytes;
		/// <summary>
		/// Returns the operation description: the declared inputs and the warning output.
		/// </summary>
		public string Info() {
			object q = "<rsb:info desc='Sets configuration for the local organization'><ns prefix='a2p' name='http://www.melmetro.com/ns?As2profileOps/v1/'/><input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/><input name='orgname' desc='The organization Name.(AS2 identifier)'/><input name='email' desc='The Email Address' /><input name='sendurl' desc='The automated send url' /><input name='certpfx' desc='Path for personal certificate PFX file' /><input name='certpassword' desc='Personal Certificate password' /><input name='encryptioncertsubject' desc='The encryption cert subject' /><input name='publiccert' desc='The public certificate.' /><input name='asyncmdnurl' desc='URL where asynchronous MDNs should be posted' /><input name='asyncmdnsslurl' desc='URL where asynchronous SSL MDNs should be posted' /><input name='recvurl' desc='The Receiving URL' /><input name='enablepublicprofile' desc='Enable public profile.' /><input name='publicprofilebanner' desc='The public welcome banner.' /><input name='smtpserver' desc='The SMTP server hostname or IP address.' /><input name='smtpuser' desc='The SMTP username.' /><input name='smtppassword' desc='The SMTP password.' /><input name='headername#' desc='The custom header name.' /><input name='headervalue#' desc='The custom header value.' /><input name='fwtype' desc='Firewall Type. none,tunnel,socks4,socks5,http' /><input name='fwhost' desc='Firewall host name' /><input name='fwport' desc='Firewall port' /><input name='fwuser' desc='Firewall user name' /><input name='fwpassword' desc='Firewall password' /><input name='isreliability' desc='Transfer reliability for as2 transofer' /><input name='allownonfipscompliantalgorithms' desc='Allows the application to use algorithms that are not FIPS compliant, such as MD5 and AES.' /><input name='extensionmap' desc='A set of name value pairs for content-types to match to a given extension (Ex: .ext=value,.ext=value,.ext=value).'  /><input name='receviedfilenameformat'  desc='Received file name format.'/><input name='clientssidcode' desc='The client SSID code.'/><input name='clientpassword' desc='The client password.'/><input name='oftpserverport' desc='The port for incoming OFTP connections.'/><input name='usesslincoming' desc='Require SSL for incoming connections.'/><input name='sslservercert' desc='Path for ssl server certificate PFX file.'/><input name='sslpubliccert' desc='Path for ssl server public certificate file.'/><input name='sslcertpassword' desc='SSL Server Certificate password.'/><input name='authchallengepfx' desc='Certificate used for the OFTP authentication challenge.'/><input name='authchallengepfxpassword' desc='Authentication challenge certificate password.'/><input name='authchallengepubliccert' desc='Authentication challenge public certificate.'/><input name='signpfx' desc='OFTP data verification certificate.'/><input name='signpfxpassword' desc='Data signing certificate password.'/><input name='signpubliccert' desc='Data signing public certificate.'/><input name='rolloverdecryptionpfx' desc='OFTP rollover decryption certificate.'/><input name='rolloverdecryptionpfxpassword' desc='Rollover decryption certificate password.'/><input name='rolloverdecryptionpubliccert' desc='Rollover decryption public certificate.'/><input name='verifycerts' desc='Enable certificate verification.'/><input name='certtslfile' desc='Certificate TSL file.' /><input name='useplatformsecurityapi' desc='Use platform security api.' /><input name='insitudirectory' desc='The insitu directory.' /><output name='warning#' desc='Any warning messages during an update'  /></rsb:info>";
			return (string)(object)q;
		}
		/// <summary>
		/// Runs the profile update, falling back to the mapped "datadir" input when Value is empty.
		/// </summary>
		public void Exec(RSBContext context) {
			
			try {
				
				if((Value == null || Value.Length == 0)) {
					Value = context.MapPath(context.GetInput("datadir"));
				}
				Save(Value, context);
			} catch(Exception ex) {
				// Any failure, including one from Save, is rethrown as an RSBException with code
				// "a2p:SetSelf" and the original exception's message.
				throw As2Helpers.CreateError("SetSelf", StringHelper.ExceptionMessage(ex));
			} finally {
				// Runs in finally, so an output item is pushed whether or not the save succeeded.
				context.PushItem();
			}
		}
		/// <summary>
		/// Writes every supplied input into the profile named "self". Order matters: the manager
		/// gets the data directory and partner name before any setting, and SavePartner runs last.
		/// </summary>
		void Save(string dataDir, RSBContext context) {
			QuadeRix.ProfileManager m = new QuadeRix.ProfileManager(this, this);
			// me.cfg is written into the data directory, which is made here on first use.
			if(!StringHelper.IsNullOrEmpty(dataDir)) Directory.CreateDirectory(dataDir);
			// The data directory is passed to the manager before any setting is written.
			m.GetConfigValue(dataDir);
			m.SetPartnerName("self");
			string organization_;
			
			organization_ = context.GetInput("orgname");
			// Organization and Email are skipped when null or empty, so a blank form field keeps
			// the stored value. Fields written straight through Da are skipped only when null, so
			// an empty string is stored as given.
			if(!StringHelper.IsNullOrEmpty(organization_)) {
				Da(m, "Organization", organization_);
			}
			
			string email = context.GetInput("email");
			if(!StringHelper.IsNullOrEmpty(email)) {
				Da(m, "Email", email);
			}
			
			Da(m, "AutomatedSendUrl", context.GetInput("sendurl"));
			Da(m, "EncryptionCert", context.GetInput("certpfx"));
			Da(m, "EncryptionCertPassword", context.GetInput("certpassword"));
			Da(m, "EncryptionCertSubject", context.GetInput("encryptioncertsubject"));
			Da(m, "PublicCert", context.GetInput("publiccert"));
			Da(m, "AsyncMDNUrl", context.GetInput("asyncmdnurl"));
			Da(m, "AsyncMDNSSLUrl", context.GetInput("asyncmdnsslurl"));
			Da(m, "ReceiveUrl", context.GetInput("recvurl"));
			Da(m, "EnablePublicProfile", context.GetInput("enablepublicprofile"));
			Da(m, "PublicProfileBanner", context.GetInput("publicprofilebanner"));
			Da(m, "SMTPServer", context.GetInput("smtpserver"));
			Da(m, "SMTPUser", context.GetInput("smtpuser"));
			Da(m, "SMTPPassword", context.GetInput("smtppassword"));
			Da(m, "IsReliability", context.GetInput("isreliability"));
			// Custom headers are stored as "Header_" plus the name. For example, header name
			// "X-Id" with value "42" becomes setting "Header_X-Id" = "42". A pair with an empty
			// name is skipped.
			int headers = context.GetInputCount("headername");
			for (int i = 0; i < headers; i++) {
				try {
					string name = context.GetInput("headername", i);
					string value = context.GetInput("headervalue", i);
					if(!StringHelper.IsNullOrEmpty(name)) {
						Da(m, "Header_" + name, value);
					}
				} catch(RSBException) {
				}
			}
			
			string ftype_ = context.GetInput("fwtype");
			// The firewall block runs only when fwtype is non-empty. Without it, host, port, user,
			// password and proxy scheme inputs are not written at all.
			if(!StringHelper.IsNullOrEmpty(ftype_)) {
				// Lowercased first, so "SOCKS5" matches "socks5" and is stored as "3". A value
				// matching none of the five names is stored as its lowercased text.
				ftype_ = ftype_.ToLower();
				if(CodeLengthEncoder.AreStringsEqual("none", ftype_, '\u02C0', 756)) {
					ftype_ = "0";
				} else {
					if(CodeLengthEncoder.AreStringsEqual("tunnel", ftype_, '\u0090', 164)) {
						ftype_ = "1";
					} else {
						if(CodeLengthEncoder.AreStringsEqual("socks4", ftype_, '\u03E3', 983)) {
							ftype_ = "2";
						} else {
							if(CodeLengthEncoder.AreStringsEqual("socks5", ftype_, '\u03F6', 962)) {
								ftype_ = "3";
							} else {
								if(CodeLengthEncoder.AreStringsEqual("http", ftype_, '\u0126', 274)) {
									ftype_ = "4";
								}
							}
						}
					}
				}
				Da(m, "FirewallType", ftype_);
				Da(m, "FirewallHost", context.GetInput("fwhost"));
				Da(m, "FirewallPort", context.GetInput("fwport"));
				Da(m, "FirewallUser", context.GetInput("fwuser"));
				Da(m, "FirewallPassword", context.GetInput("fwpassword"));
				// Proxy auth scheme is mapped the same way: basic 0, digest 1, proprietary 2, none
				// 3, ntlm 4. When the input is null, Da leaves the setting untouched.
				string proxyAuthScheme = context.GetInput("pxauthscheme");
				if(!StringHelper.IsNullOrEmpty(proxyAuthScheme)) {
					proxyAuthScheme = proxyAuthScheme.ToLower();
					if(CodeLengthEncoder.AreStringsEqual("basic", proxyAuthScheme, '\u026B', 607)) {
						proxyAuthScheme = "0";
					} else {
						if(CodeLengthEncoder.AreStringsEqual("digest", proxyAuthScheme, '\u0301', 885)) {
							proxyAuthScheme = "1";
						} else {
							if(CodeLengthEncoder.AreStringsEqual("proprietary", proxyAuthScheme, '\u013B', 271)) {
								proxyAuthScheme = "2";
							} else {
								if(CodeLengthEncoder.AreStringsEqual("none", proxyAuthScheme, '\u0359', 877)) {
									proxyAuthScheme = "3";
								} else {
									if(CodeLengthEncoder.AreStringsEqual("ntlm", proxyAuthScheme, '\u0319', 813)) {
										proxyAuthScheme = "4";
									}
								}
							}
						}
					}
				}
				Da(m, "ProxyAuthScheme", proxyAuthScheme);
			}
			
			Da(m, "AllowNonFIPSCompliantAlgorithms", context.GetInput("allownonfipscompliantalgorithms"));
			Da(m, "UsePlatformSecurityAPI", context.GetInput("useplatformsecurityapi"));
			Da(m, "InsituDirectory", context.GetInput("insitudirectory"));
			Da(m, "ExtensionMap", context.GetInput("extensionmap"));
			Da(m, "SignNERPCreator", context.GetInput("signnerpcreator"));
			Da(m, "ClientSSIDCode", context.GetInput("clientssidcode"));
			Da(m, "ClientPassword", context.GetInput("clientpassword"));
			Da(m, "OFTPServerPort", context.GetInput("oftpserverport"));
			Da(m, "OFTPDecryptionCert", context.GetInput("oftpdecryptioncert"));
			Da(m, "OFTPDecryptionCertPassword", context.GetInput("oftpdecryptioncertpassword"));
			Da(m, "OFTPDecryptionPublicCert", context.GetInput("oftpdecryptionpubliccert"));
			Da(m, "UseSSLIncoming", context.GetInput("usesslincoming"));
			Da(m, "SSLServerCert", context.GetInput("sslservercert"));
			Da(m, "SSLCertPassword", context.GetInput("sslcertpassword"));
			// A relative SSL public certificate path is rewritten to sit under the data directory
			// when only that location exists.
			Da(m, "SSLPublicCert", As2Helpers.ResolveCertificate(dataDir, context.GetInput("sslpubliccert")));
			Da(m, "AuthChallengePFX", context.GetInput("authchallengepfx"));
			Da(m, "AuthChallengePFXPassword", context.GetInput("authchallengepfxpassword"));
			Da(m, "AuthChallengePublicCert", context.GetInput("authchallengepubliccert"));
			Da(m, "SignPFX", context.GetInput("signpfx"));
			Da(m, "SignPFXPassword", context.GetInput("signpfxpassword"));
			Da(m, "SignPublicCert", context.GetInput("signpubliccert"));
			Da(m, "ReceiptSignPFX", context.GetInput("receiptsignpfx"));
			Da(m, "ReceiptSignPFXPassword", context.GetInput("receiptsignpfxpassword"));
			Da(m, "ReceiptSignPublicCert", context.GetInput("receiptsignpubliccert"));
			Da(m, "RolloverDecryptionPFX", context.GetInput("rolloverdecryptionpfx"));
			Da(m, "RolloverDecryptionPFXPassword", context.GetInput("rolloverdecryptionpfxpassword"));
			Da(m, "RolloverDecryptionPublicCert", context.GetInput("rolloverdecryptionpubliccert"));
			Da(m, "VerifyCerts", context.GetInput("verifycerts"));
			Da(m, "CertTSLFile", context.GetInput("certtslfile"));
			Da(m, "ReceviedFileNameFormat", context.GetInput("receviedfilenameformat"));
			// Writes the accumulated settings under "self".
			m.SavePartner("self");
		}
		/// <summary>
		/// Sets one profile field, ignoring null values so absent inputs never overwrite stored
		/// settings.
		/// </summary>
		void Da(QuadeRix.ProfileManager config, string field, string value) {
			if(value == null) {
				return;
			}
			config.SetSetting(field, value);
		}
		#region IDirectoryOps Members
		/// <summary>
		/// The directory input callbacks have empty bodies, so input routed through them has no
		/// effect on this operation.
		/// </summary>
		public void SetIndexedInput(int index, string file) {
		}
		public void SetInputValue(string path, string file) {
		}
		public void SetInputValues(string path, string[] files) {
		}
		public void SetHeaderInput(string path, string file) {
		}
		#endregion
	}
	/// <summary>
	/// Shared helpers for the profile operation's error codes, certificate paths and stream writes.
	/// </summary>
	internal sealed class As2Helpers {
		/// <summary>
		/// Builds the RSBException thrown on failure. For example, item "SetSelf" gives code
		/// "a2p:SetSelf" with the status text as message.
		/// </summary>
		public static RSBException CreateError(string item, string status) {
			return (new RSBException("a2p:" + item, status));
		}
		/// <summary>
		/// Returns null or empty input unchanged. Otherwise the path is kept as given if it exists
		/// there. If it exists only when combined with dataDir, the combined path is returned
		/// instead.
		/// </summary>
		public static string ResolveCertificate(string dataDir, string path) {
			if((path == null || path.Length == 0)) {
				return (path);
			}
			try {
				if(!StringHelper.FileExists(path) && StringHelper.FileExists(StringHelper.CombineRelativePath(dataDir, path))) {
					path = StringHelper.CombineRelativePath(dataDir, path);
				}
			} catch(Exception) {
			}
			return path;
		}
		/// <summary>
		/// Writes count bytes from buf, starting at offset, to the output stream.
		/// </summary>
		internal static void WriteBytes<T0>(T0 output, byte[] buf, int offset, int count, char seed1, char seed2) where T0: Stream {
			output.Write(buf, offset, count);
		}
	}
	public class HttpFileReceiver: RSBOperation {
		public string Info() {
			// The namespace element is inserted from HttpOptionNames for prefix "http".
			return "<rsb:info desc='Receive files included in the HTTP request. The file content is sent using the input type=file element and encoded as multipart form data.'>" + HttpOpsl.HttpOptionNames.GetNamespace("http") + "<input name='inputname#' desc='The name of the file input tag.' required='true'/><input name='path#' desc='Save received data to the path.'/><input name='filename#' desc='The name of the received file.'/><output name='filename#' desc='The name of the received file.'/><output name='filedata#' desc='The data of the received file.  This parameter will output if the path parameter is not specified.'/></rsb:info>";
		}
		/// <summary>
		/// Collects, per non-empty inputname index, the target directory and save name, then saves
		/// matching uploaded parts.
		/// </summary>
		public void Exec(RSBContext context) {
			HttpRequest request = (HttpRequest)StringHelper.GetHttpService(context).GetRequest();
			PropertyTable paths = new PropertyTable();
			PropertyTable filenames = new PropertyTable();
			for (int i = 0; i < context.GetInputCount("inputname"); i++) {
				string inputName = context.GetInput("inputname", i);
				string path = context.GetInput("path", i);
				string filename = context.GetInput("filename", i);
				if(!StringHelper.IsNullOrEmpty(inputName)) {
					// Missing path or filename inputs are recorded as "". In SaveUploadedFiles, an
					// empty path means base64 output and an empty filename means the
					// client-supplied name.
					if((path != null)) {
						paths.ReplaceValue(inputName, path);
					} else {
						paths.ReplaceValue(inputName, "");
					}
					if(filename != null) {
						filenames.ReplaceValue(inputName, filename);
					} else {
						filenames.ReplaceValue(inputName, "");
					}
				}
			}
			
			try {
				SaveUploadedFiles(context, paths, filenames, request);
			} catch(Exception exx) {
				// Any failure while reading or saving parts is rethrown as SftpConnectorException
				// carrying only the message text.
				throw new SftpConnectorException(exx.Message);
			}
		}
		/// <summary>
		/// Reads the full request body in one call, up to TotalBytes. It is parsed together with a
		/// header line built from the request's Content-Type, so the multipart boundary is
		/// available to the loader.
		/// </summary>
		protected internal void SaveUploadedFiles(RSBContext context, PropertyTable path, PropertyTable filenames, HttpRequest request) {
			HttpOpsl.CertificateCollection contenttype = HttpOpsl.CertificateLoader.LoadFromBytes(request.BinaryRead(request.TotalBytes), "Content-Type: " + request.Headers.Get("Content-Type"), "UTF-8");
			HttpOpsl.CertificateInfo[] multipartInputs = contenttype.GetCertificates();
			for (int i = 0; i < multipartInputs.Length; i++) {
				HttpOpsl.CertificateInfo part = multipartInputs[i];
				// Parts whose field name was not requested through inputname are ignored.
				if(path.ContainsKey(part.GetFieldName())) {
					string file = (string)path.GetValue(part.GetFieldName());
					string savename = (string)filenames.GetValue(part.GetFieldName());
					if(StringHelper.IsNullOrEmpty(savename)) {
						// Path.GetFileName strips any directory portion of the client name. For
						// example, "C:\\dir\\a.txt" becomes "a.txt" on Windows.
						savename = Path.GetFileName(StringHelper.GetFileName3(context, part.GetFileName()));
					}
					// A part still without a name after the fallback produces no output and no
					// item.
					if(!StringHelper.IsNullOrEmpty(savename)) {
						context.SetOutput("filedata", "");
						if(!StringHelper.IsNullOrEmpty(file)) {
							// With a target directory, the bytes go to the directory combined with
							// the save name, and filedata stays "".
							StringHelper.WriteAllBytes(context, part.GetData(), StringHelper.CombineRelativePath(file, savename));
						} else {
							// Without a directory, the data is returned base64-encoded at output
							// index i, the part's position in the parsed body.
							context.SetOutput("filedata", StringHelper.Base64EncodeToString(part.GetData()), i);
						}
						context.SetOutput("filename", savename);
						// One item is pushed per saved part, with message "Received " plus the
						// save name.
						context.PushItem("Received " + savename, (string)null);
					}
				}
			}
		}
		public HttpFileReceiver() {
		}
		/// <summary>
		/// Casts to string and returns its length. A non-string argument throws
		/// InvalidCastException; null throws NullReferenceException.
		/// </summary>
		internal static int GetStringLength<T0>(T0 value, short seed1, char seed2) where T0: class {
			return ((string)(object)value).Length;
		}
		/// <summary>
		/// Returns the subdirectories of path matching searchPattern, using
		/// Directory.GetDirectories.
		/// </summary>
		internal static string[] GetSubdirectories<T0, T1>(T1 path, T0 searchPattern, char seed1, int seed2) where T0: class where T1: class {
			return Directory.GetDirectories((string)(object)path, (string)(object)searchPattern);
		}
		/// <summary>
		/// Parses text with the given format provider and styles; invalid text throws
		/// FormatException from DateTime.Parse.
		/// </summary>
		internal static DateTime ParseDateTime<T0, T1>(T1 text, T0 provider, DateTimeStyles styles, short seed1, char seed2) where T0: IFormatProvider where T1: class {
			return DateTime.Parse((string)(object)text, provider, styles);
		}
		/// <summary>
		/// Returns the day of the month (1 to 31) of the referenced date.
		/// </summary>
		internal static int GetDay(ref DateTime date, char seed1, short seed2) {
			return date.Day;
		}
		/// <summary>
		/// Holder for a single BigNumber value; the constructor sets nothing, so Data starts null.
		/// </summary>
		internal sealed class ReceiveBuffer2 {
			internal BigNumber Data;
			internal ReceiveBuffer2() {
			}
		}
		/// <summary>
		/// Holder for two uint arrays, both null until assigned.
		/// </summary>
		internal sealed class WordBuffers {
			internal uint[] Words;
			internal uint[] Keys;
			internal WordBuffers() {
			}
		}
		/// <summary>
		/// Holder for a long array, null until assigned.
		/// </summary>
		internal sealed class LongBuffer {
			internal long[] Values;
			internal LongBuffer() {
			}
		}
	}
}
