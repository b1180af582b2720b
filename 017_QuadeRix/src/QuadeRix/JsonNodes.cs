/*
 * Defines the localized error helper, the protocol version strings, an SSL certificate command and
 * two JSON tree types. LocalizedErrors looks up translated messages and hands message and
 * exception building to LocaleSettings through its shared Instance. SslCertificateCommand collects
 * certificate details, SSL status lines and errors during an operation. It checks the server
 * certificate against the "sslcert" input and writes everything as outputs of its RSBContext when
 * an item is pushed. JsonElement and JsonNode each hold a name, a value, a type code and a child
 * list, and serialise themselves recursively into a TextBuilder through WriteTo.
 */
namespace QuadeRix
{
	/// <summary>
	/// Translates known English error texts and is reached through the static Instance, which
	/// FormatMessage and CreateException pass to LocaleSettings.
	/// </summary>
	internal class LocalizedErrors : IPathResolver
	{
	   	private TypedTable<string, string> translations = null;

		protected internal LocalizedErrors()
		{
			translations = new TypedTable<string, string>();
			// The table holds one entry, which maps the URL-scheme message to its translation; any
			// other text passes through Localize unchanged.
			translations.Put("The url must begin with http:// or https://","URLは http:// または https:// から始まる必要があります。");
		}

		/// <summary>
		/// Returns the translation only when the locale matches LocaleSettings.FallbackLocale and
		/// the table has an entry for the text; otherwise the original text is returned.
		/// </summary>
		public string Localize(string locale, string text)
		{
			System.Collections.IEnumerable result = (System.Collections.IEnumerable)text;
			if (TextHelper2.Matches<string, string>(locale, LocaleSettings.FallbackLocale, 966, 1009))
			{
				// A missing key or a non-string entry fails the is-string test below, so result
				// keeps the untranslated text.
				System.ICloneable translated = translations.Get(text);
				if(translated is string)
				{
					result = (System.Collections.IEnumerable)(translated as string);
				}
			}

			return (string)result;
		}

		/// <summary>
		/// Lets LocaleSettings build the message with Instance as its resolver; the result is null
		/// if LocaleSettings returns anything but a string.
		/// </summary>
		public static string FormatMessage(string message, params object[] args)
		{
			object result = LocaleSettings.Localize(Instance, message, args);
			return result as string;
		}
		/// <summary>
		/// Like FormatMessage, but yields an RSBException carrying the given code; the result is
		/// null if LocaleSettings returns another type.
		/// </summary>
		public static MelmeTro.RSBException CreateException(string code, string message, params object[] args)
		{
			object result = LocaleSettings.CreateException(Instance, code, message, args);
			return result as MelmeTro.RSBException;
		}

		/// <summary>
		/// The only instance this class creates itself; the static helpers above depend on it.
		/// </summary>
		public static LocalizedErrors Instance = new LocalizedErrors();
	} // end of class

	/// <summary>
	/// Holds the current and legacy protocol version strings as constants; the private constructor
	/// below prevents instances.
	/// </summary>
	internal sealed class ProtocolVersions
	{
		public const string CurrentVersion ="1.1";

		public const string LegacyVersion ="1.0";

		private ProtocolVersions()
		{
		}
	} // end of class

	/// <summary>
	/// Tracks the SSL and log state of one operation and writes it as outputs of Context, which
	/// must be set before any push or output call. CheckCertificate records the verdict and the raw
	/// certificate, AddError and AddSslStatus gather messages, and PushPending or PushOutput turn
	/// them into outputs.
	/// </summary>
	internal class SslCertificateCommand
	{
		/// <summary>
		/// Definition strings for the showlog, sslcert and showsslstatus inputs and the log#,
		/// error# and ssl:* outputs; the output names match the keys SetSslOutputs, SetErrorOutputs
		/// and SetLogOutput write.
		/// </summary>
		public const string ShowLogInputDef =@"<input name=showlog             desc='Whether to return the list of log messages generated during the operation.' value='FALSE,TRUE' default='FALSE'/>";

		public const string SslInputDefs =@"<input name=sslcert             desc='The SSL certificate to be accepted from the server. Any other certificate will be rejected. This can take the form of a full PEM certificate, the path to a file containing the certificate, the public key, the MD5 thunbprint or the SHA1 thumbprint. If not specified any valid certificate will be accepted.' def='TRUSTED'/><input name=showsslstatus       desc='Whether to return the list of SSL status messages.' values='FALSE,TRUE' default='FALSE'/>";

		public const string LogOutputDef =@"<output name=log#                desc='The log for all the communication between the client and the server. Only returned if &apos;showlog&apos; is TRUE.'/>";

		public const string ErrorOutputDef =@"<output name=error#              desc='List of any non-fatal errors encountered during the operation.'/>";

		public const string SslOutputDefs =@"<output name=ssl:issuer          desc='The issuer of the SSL certificate.' /><output name=ssl:subject         desc='The subject of the SSL certificate.' /><output name=ssl:effectivedate    desc='A date before which the certificate is not valid.'/><output name=ssl:expirationdate   desc='A date after which the certificate is not valid.'/><output name=ssl:issuer           desc='The issuer of the SSL certificate.' /><output name=ssl:publickey        desc='The public key of the certificate.'/><output name=ssl:serialnum        desc='The serial number of the certificate encoded as a String.'/><output name=ssl:status#          desc='Shows the progress of the secure connection. Only returned if &apos;showsslstatus&apos; is TRUE.'/><output name=ssl:subject          desc='The subject of the SSL certificate.' />";

		/// <summary>
		/// SslStatusMessages and Errors are created empty by the constructor, CertificateData stays
		/// null until CheckCertificate runs, and CertificateAccepted starts as true.
		/// </summary>
		protected internal UntypedList SslStatusMessages;
		protected internal MelmeTro.RSBContext Context;
		protected internal byte[] CertificateData;
		protected internal UntypedList Errors;
		protected internal bool CertificateAccepted;
		/// <summary>
		/// Certificate details parsed from CertificateData the first time SetSslOutputs sees it,
		/// and then reused on every later push.
		/// </summary>
		private string effectiveDate;
		private string expirationDate;
		private string issuer;
		private string subject;
		private string serialNumber;
		/// <summary>
		/// flags.enabled is the auto-push switch, set to true by the constructor; while it is on,
		/// each push also writes the SSL outputs.
		/// </summary>
		private PdfDocument.PdfFlags flags;
		public void SetAutoPush(bool value)
		{
			SslCertificateCommand command = this;
			bool enabled = value;
			command.flags.enabled = enabled;
		}

		public bool IsAutoPush()
		{
			bool result = flags.enabled;
			return result;
		}

		/// <summary>
		/// Writes the SSL outputs when auto-push is on, then every collected error, and only then
		/// pushes the item, so the outputs are in place before Context.PushItem runs.
		/// </summary>
		public void PushPending()
		{
			if (flags.enabled)
			{
				this.SetSslOutputs();
			}

			SetErrorOutputs();

			Context.PushItem();
		}

		/// <summary>
		/// Same sequence as PushPending, but the pushed item carries the given name and value.
		/// </summary>
		public void PushOutput(string name, string value)
		{
			if (flags.enabled)
			{
				this.SetSslOutputs();
			}

			SetErrorOutputs();

			Context.PushItem(name, value);
		}

		/// <summary>
		/// Writes the certificate fields only when a non-empty certificate was stored, and the
		/// status lines only when "showsslstatus" is set and parses as true.
		/// </summary>
		public void SetSslOutputs()
		{
			System.IDisposable certificateInfo;
			int j;

			if (CertificateData != null && CertificateData.Length > 0)
			{
				// Parses the certificate only while subject is still null, so a KeyStoreClient2 is
				// built once and the five cached fields are reused on later pushes.
				if (subject == null)
				{
					certificateInfo = new KeyStoreClient2();
					((KeyStoreClient2)certificateInfo).SendBytes(CertificateData);
					effectiveDate = ((KeyStoreClient2)certificateInfo).ReadString();
					issuer = ((KeyStoreClient2)certificateInfo).ReadAlternate();
					serialNumber = ((KeyStoreClient2)certificateInfo).ReadNode();
					expirationDate = ((KeyStoreClient2)certificateInfo).ReadObject();
					subject = ((KeyStoreClient2)certificateInfo).ReadDescription();
				}
				Context.SetOutput("ssl:effectivedate",effectiveDate);
				Context.SetOutput("ssl:expirationdate",expirationDate);
				Context.SetOutput("ssl:issuer",issuer);
				Context.SetOutput("ssl:subject",subject);
				Context.SetOutput("ssl:serialnum",serialNumber);
			}

			// Returns early when showsslstatus is empty, parses as false or there is no status
			// list; otherwise each message is written under "ssl:status#" in the order it was
			// collected.
			if (FileUtils.IsNullOrEmpty(Context.GetInput("showsslstatus")) || !ReadOnlyItemException.ParseBool<string>(Context.GetInput("showsslstatus"), 878, 822) || SslStatusMessages == null)
			{
				return;
			}
			for (j = 0; j < SslStatusMessages.CountItems(); j++)
			{
				Context.SetOutput("ssl:status#", (string)SslStatusMessages.PeekAt(j));
			}
		}

		public void SetErrorOutputs()
		{
			int i;
			// Every collected error is emitted, whatever the certificate verdict.
			if (Errors == null)
			{
				return;
			}
			for (i = 0; i < Errors.CountItems(); i++)
			{
				Context.SetOutput("error#",(string)Errors.PeekAt(i));
			}
		}

		/// <summary>
		/// Reads the "logfile" input and logs the certificate decision; any exception, including
		/// one from GetInput, is swallowed.
		/// </summary>
		public static void LogCertificate(MelmeTro.RSBContext context, string expected, byte[] certificate, bool accepted)
		{
			object logFile;
			try
			{
				logFile = context.GetInput("logfile");
				WriteCertificateLog(logFile as string,expected,certificate,accepted);
			}
			catch (System.Exception){}
		}

		/// <summary>
		/// Writes one entry with the expected value, the Base64 certificate and the verdict, but
		/// only when the log file name is non-empty and SinkEventSession.Find returns a session;
		/// failures are swallowed.
		/// </summary>
		public static void WriteCertificateLog(string logFile, string expected, byte[] certificate, bool accepted)
		{
			object logger;
			try
			{
				if (!FileUtils.IsNullOrEmpty(logFile))
				{
					logger = SinkEventSession.Find(logFile);
					if ((SinkEventSession)logger != null)
					{
						((SinkEventSession)logger).WriteEntryWithFields(4,"User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}",new string[] { expected, FileUtils.Base64EncodeToString(certificate), FileUtils.BoolToString(accepted) });
					}
				}
			}
			catch (System.Exception){}
		}

		/// <summary>
		/// With no context the caller's verdict comes back unchanged and nothing is logged;
		/// otherwise the "sslcert" and "logfile" inputs decide the result through MatchCertificate.
		/// </summary>
		public static bool ValidateCertificate(MelmeTro.RSBContext context, byte[] certificate, bool accepted)
		{
			bool result = accepted;

			if (context == null)
			{
				return result;
			}

			System.IConvertible expected = context.GetInput("sslcert");
			object logFile = context.GetInput("logfile");
			result = MatchCertificate((string)expected,logFile as string,certificate,accepted);
			return result;
		}

		/// <summary>
		/// Decides whether the server certificate is accepted against the expected value. The first
		/// rule that matches wins: empty or "trusted", then "*", then the two texts read from the
		/// certificate, then an RSA public key PEM, then a certificate PEM, then a byte comparison
		/// of whatever SendText yields. Every path passes through WriteCertificateLog, and an
		/// exception makes the result false.
		/// </summary>
		public static bool MatchCertificate(string expected, string logFile, byte[] certificate, bool accepted)
		{
			KeyStoreClient2 certificateInfo;
			object pem;
			object expectedBytes;
			int s;
			try
			{
				// An absent or empty expected value, or one whose encoded form matches "trusted",
				// keeps the verdict the caller already reached.
				if (!(expected is string) || EncodeStream.GetStringLength<string>(expected, 126, 73) <= 0 || TextHelper2.Matches<string, string>(NYM_EncodeValue(expected), "trusted", 988, 1003))
				{
					WriteCertificateLog(logFile,expected,certificate,accepted);
					return accepted;
				}
				// "*" accepts any certificate, and the log records true rather than the incoming
				// verdict.
				if (TextHelper2.Matches<string, string>(expected, "*", 139, 188))
				{
					WriteCertificateLog(logFile,expected,certificate,true);
					return true;
				}
				// Parses the server certificate and compares the expected value, ignoring case,
				// with two texts read from it; a match on either accepts.
				certificateInfo = new KeyStoreClient2();
				certificateInfo.SendBytes(certificate);
				if (TextCodec.EqualsIgnoreCase(expected, certificateInfo.ReadEnumerableText()))
				{
					accepted = true;
				}
				else
				if (TextCodec.EqualsIgnoreCase(expected, certificateInfo.ReadEquatable()))
				{
					accepted = true;
				}
				else
				if (TextHelper2.Matches<string, string>(expected, "-----BEGIN RSA PUBLIC KEY-----", 801, 793))
				{
					// A pasted PEM may have its line breaks flattened to spaces, so each space
					// becomes CRLF and the header words split that way ("\r\nRSA\r\nPUBLIC\r\n")
					// are put back as " RSA PUBLIC ".
					pem = TransferPump.ReplaceText<string, string, string>(expected," ","\r\n",'X','T');
					pem = TransferPump.ReplaceText<string, string, string>((string)pem,"\r\nRSA\r\nPUBLIC\r\n"," RSA PUBLIC ",'ʹ','\u0378');
					// When pem matches "\r" or "\n" it is cut with TailOfString(…, 1), and a CRLF
					// is joined on when MatchesSuffix does not find one, so the text compared
					// below ends with a line break.
					if (TextHelper2.Matches<string, string>((string)pem, "\r", 790, 814))
					{
						pem = TextCodec.TailOfString((string)pem,1);
					}
					if (TextHelper2.Matches<string, string>((string)pem, "\n", 708, 764))
					{
						pem = TextCodec.TailOfString((string)pem,1);
					}
					if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>((string)pem,"\r\n", 123, 'f'))
					{
						pem = PathAndCryptoSupport.JoinPaths<string, string>((string)pem,"\r\n", 471, 496);
					}
					// The rebuilt PEM must match the text from ReadChars; here a mismatch rejects
					// the certificate even if the caller had accepted it.
					if (TextHelper2.Matches<string, string>(certificateInfo.ReadChars(),(string)pem, 119, 64))
					{
						accepted = true;
					}
					else
					{
						accepted = false;
					}
				}
				else
				if (TextHelper2.Matches<string, string>(expected, "-----BEGIN CERTIFICATE-----", 790, 814))
				{
					// Example: "-----BEGIN CERTIFICATE----- AAA -----END CERTIFICATE-----" becomes
					// "-----BEGIN\r\nCERTIFICATE-----\r\nAAA\r\n-----END\r\nCERTIFICATE-----", and
					// the second replacement restores "-----BEGIN CERTIFICATE-----" and "-----END
					// CERTIFICATE-----".
					pem = TransferPump.ReplaceText<string, string, string>(expected," ","\r\n",'ȯ','ȣ');
					pem = TransferPump.ReplaceText<string, string, string>((string)pem,"\r\nCERTIFICATE"," CERTIFICATE",'ɑ','ɝ');
					if (TextHelper2.Matches<string, string>((string)pem, "\r", 183, 143))
					{
						pem = TextCodec.TailOfString((string)pem,1);
					}
					if (TextHelper2.Matches<string, string>((string)pem, "\n", 615, 607))
					{
						pem = TextCodec.TailOfString((string)pem,1);
					}
					if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>((string)pem,"\r\n", 189, '\u00A0'))
					{
						pem = PathAndCryptoSupport.JoinPaths<string, string>((string)pem,"\r\n", 623, 584);
					}
					// The normalised PEM is turned into ASCII bytes and must equal the certificate
					// array exactly: first the lengths are compared, then each byte, stopping at
					// the first difference.
					expectedBytes = PgpClearSignProcessor.GetEncodedBytes<string, System.Text.Encoding>(new System.Text.ASCIIEncoding(), (string)pem, 248, '½');
					accepted = true;
					if ((expectedBytes as byte[]).Length != certificate.Length)
					{
						accepted = false;
					}
					else
					{
						for (s = 0; s < certificate.Length; s++)
						{
							if (certificate[s] != ((byte[])expectedBytes)[s])
							{
								accepted = false;
								break;
							}
						}
					}
				}
				else
				{
					// Any other expected value is passed to SendText, and the bytes read back must
					// equal the certificate byte for byte; a length difference rejects it at once.
					accepted = true;
					certificateInfo = new KeyStoreClient2();
					certificateInfo.SendText(expected);
					if (certificateInfo.ReadBytes().Length != certificate.Length)
					{
						accepted = false;
					}
					else
					{
						for (s = 0; s < certificate.Length; s++)
						{
							if (certificate[s] != certificateInfo.ReadBytes()[s])
							{
								accepted = false;
								break;
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
				// Any failure during parsing or comparing rejects the certificate; the decision is
				// still logged below.
				accepted = false;
			}
			WriteCertificateLog(logFile,expected,certificate,accepted);
			return accepted;
		}

		/// <summary>
		/// Encodes the expected value before the "trusted" comparison in MatchCertificate.
		/// </summary>
		private static string NYM_EncodeValue(string value)
		{
			return TransferEventsBase.EncodeValue<string>(value, '͜', 839);
		}

		public void NotifyStatus(string message, int code, string description)
		{
		}

		public void NotifyResult(string name, string value)
		{
		}

		/// <summary>
		/// Writes the message under "log#" only when the "showlog" input is non-empty and parses as
		/// true; a failure, such as a null Context, is swallowed.
		/// </summary>
		public void SetLogOutput(int code, string message)
		{
			try
			{
				if (!FileUtils.IsNullOrEmpty(Context.GetInput("showlog")))
				{
					if (ReadOnlyItemException.ParseBool<string>(Context.GetInput("showlog"), 811, 883))
					{
						Context.SetOutput("log#",message);
					}
				}
			}
			catch (System.Exception){}
		}

		public void ReportCode(int code)
		{
		}

		public void ReportMetrics(int code, long bytes, int percent)
		{
		}

		public void ReportDetail(int code, long bytes, int percent, string message)
		{
		}

		public void ReportIndex(int index)
		{
		}

		/// <summary>
		/// Only the message is collected; the code is not stored, and SetErrorOutputs later writes
		/// each collected message as an "error#" output.
		/// </summary>
		public void AddError(int code, string message)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(Errors, message, 277, 368);
		}

		public void ReportMessage(string message)
		{
		}

		/// <summary>
		/// accept[0] carries the caller's verdict in and the checked verdict out. If validation
		/// throws, the exception is swallowed and neither accept[0], CertificateAccepted nor
		/// CertificateData changes.
		/// </summary>
		public void CheckCertificate(byte[] certificate, string certificateSubject, string certificateIssuer, string status, bool[] accept)
		{
			try
			{
				CertificateAccepted = accept[0] = ValidateCertificate(Context,certificate,accept[0]);
				CertificateData = certificate;
			}
			catch (System.Exception){}
		}

		public void AddSslStatus(string message)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(SslStatusMessages, message, 219, 190);
		}
		/// <summary>
		/// Context stays null here and must be assigned before PushPending, PushOutput or
		/// SetSslOutputs run.
		/// </summary>
		public SslCertificateCommand()
		{
			flags = new PdfDocument.PdfFlags();
			SslStatusMessages = new UntypedList();
			Context = null;
			CertificateData = null;
			Errors = new UntypedList();
			CertificateAccepted = true;
			effectiveDate = null;
			expirationDate = null;
			issuer = null;
			subject = null;
			serialNumber = null;
			bool enabled = true;
			flags.enabled = enabled;
		}
	} // end of class

	/// <summary>
	/// A JSON value or container whose type is one of the six codes below. WriteTo writes it with
	/// special handling for elements named "Row" and for raw values that already contain braces.
	/// </summary>
	internal class JsonElement
	{
		public static int StringType =0;
		public static int NumberType =1;
		public static int BooleanType =2;
		public static int NullType =3;
		public static int ObjectType =4;
		public static int ArrayType =5;
		private string elementName;
		/// <summary>
		/// state.y holds the value, state.o the type code and state.L the child list.
		/// </summary>
		private DotStuffedFileReader.PendingRead state;
		public JsonElement() : this(((string)null)) 
		{
		}
		public JsonElement(string name) : this(name,((string)null)) 
		{
		}
		/// <summary>
		/// With no type given, an element is created with NullType.
		/// </summary>
		public JsonElement(string name, string value) : this(name,value,((int)NullType)) 
		{
		}
		public JsonElement(string name, string value, int type) : this(name,value,type,((UntypedList)null)) 
		{
		}
		public JsonElement(string name, int type, UntypedList children) : this(name,((string)null),type,children) 
		{
		}
		/// <summary>
		/// The name is set before the child list exists, so an empty name is allowed here unless
		/// non-empty children are passed, which throws. A supplied list is stored as it is, so
		/// later changes to it show up in the element.
		/// </summary>
		public JsonElement(string name, string value, int type, UntypedList children)
		{
			SetElementName(name);
			SetValue(value);
			SetValueType(type);
			if (children == null)
			{
			 	this.state.L = new UntypedList();
			}
			else
			if (FileUtils.IsNullOrEmpty(name) && children.CountItems() > 0)
			{
			 	throw new MelmeTro.RSBException("JsonElement Error", "You must specify an element name.");
			}
			else
			{
			 	this.state.L = children;
			}
		}
		public string GetElementName()
		{
			System.IComparable result = this.elementName;
			return result as string;
		}
		/// <summary>
		/// The constructor always leaves a child list in place, so once an element is built, any
		/// call here with an empty name throws; an empty name is stored as "".
		/// </summary>
		public void SetElementName(string name)
		{
			if (state.L != null && FileUtils.IsNullOrEmpty(name))
			{
				throw new MelmeTro.RSBException("JsonElement Error", "You must specify an element name.");
			}
			if (FileUtils.IsNullOrEmpty(name))
			{
				this.elementName = "";
			}
			else
			{
				this.elementName = name;
			}
		}
		public string GetValue()
		{
			System.Collections.IEnumerable result = (System.Collections.IEnumerable)state.y;
			return result as string;
		}
		/// <summary>
		/// Non-empty string values are JSON-unescaped; a string or null value that matches the
		/// empty string becomes two double quotes; every other value is returned as stored.
		/// </summary>
		public string GetFormattedValue()
		{
			System.Collections.Generic.IEnumerable<System.Char> result;
			if (state.o == StringType && !FileUtils.IsNullOrEmpty(state.y))
			{
				result = FileUtils.JsonUnescape(state.y);
			}
			else
			if ((state.o == StringType || state.o == NullType) && TextHelper2.Matches<string, string>("", state.y, 970, 1021))
			{
				result = (System.Collections.Generic.IEnumerable<System.Char>)"\"\"";
			}
			else
			{
				result = state.y;
			}
			return (string)result;
		}
		public void SetValue(string value)
		{
			JsonElement element = this;
			System.Collections.Generic.IEnumerable<char> text = value;
			element.state.y = (string)text;
		}
		public int GetValueType()
		{
			int result = state.o;
			return result;
		}
		/// <summary>
		/// Only the codes 0 to 5 are accepted; any other value throws before the type is changed.
		/// </summary>
		public void SetValueType(int type)
		{
			if (type < 0 || type > 5)
			{
				throw new MelmeTro.RSBException("JsonElement Error", "Invalid JsonElement type.");
			}
			JsonElement element = this;
			int value = type;
			element.state.o = value;
		}
		public UntypedList GetChildren()
		{
			System.Collections.ArrayList result = state.L;
			return result as UntypedList;
		}
		public JsonElement GetChild(int index)
		{
			object result = (JsonElement)state.L.PeekAt(index);
			return result as JsonElement;
		}
		/// <summary>
		/// Unnamed elements cannot take children, which keeps the rule the constructor applies.
		/// </summary>
		public void AddChild(JsonElement child)
		{
			if (FileUtils.IsNullOrEmpty(this.elementName))
			{
				throw new MelmeTro.RSBException("JsonElement Error", "You must specify an element name when adding children.");
			}
			SessionHandler.CollectState<System.Collections.ArrayList, object>(GetChildren(), child, 695, 722);
		}
		public void RemoveChild(int index)
		{
			AlgorithmSequence.RemoveItem<object, System.Collections.ArrayList>(GetChildren(), (object)index, 'Ħ', 'Ą');
		}
		public void ClearChildren()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(GetChildren(), 'P', '\u0003');
		}
		/// <summary>
		/// Appends this element and its subtree to builder. Pretty mode puts a CRLF before each
		/// element after the first and passes each child its parent's indent joined with two
		/// spaces. builder.Length &gt; 0 serves as the test for "not the root", so the root's name
		/// is never written. Example, compact: an ArrayType root named "r" with a null value and
		/// anonymous string children a and b yields ["a","b"].
		/// </summary>
		public void WriteTo(string indent, TextBuilder builder, bool pretty)
		{
			bool hasChildren;
			string newLine;
			int i;

			hasChildren = this.GetChildren().CountItems() > 0;
			if (pretty)
			{
			 	newLine = "\r\n";
			}
			else
			{
			 	newLine = "";
			}
			if (builder.Length > 0)
			{
			 	builder.Append(newLine);
			}
			// An unnamed leaf writes only its raw value, quoted when it has StringType.
			if (!hasChildren && FileUtils.IsNullOrEmpty(this.GetElementName()))
			{
			 	builder.Append(indent);
			 	if (this.GetValueType() == StringType)
			 	{
			 		builder.Append("\"");
			 	}

			 	builder.Append(this.GetValue());
			 	if (this.GetValueType() == StringType)
			 	{
			 		builder.Append("\"");
			 	}
			}
			else
			{
			 	// A "Row" element writes no key: it opens "[" when its first child is also a Row,
			 	// or "{" when it is an object.
			 	if (TextHelper2.Matches<string, string>(this.GetElementName(), "Row", 610, 597))
			 	{
			 		if (hasChildren && TextHelper2.Matches<string, string>(this.GetChild(0).GetElementName(), "Row", 316, 267))
			 		{
			 			builder.Append(indent).Append("[");
			 		}
			 		else
			 		if (this.GetValueType() == JsonElement.ObjectType)
			 		{
			 			builder.Append(indent).Append("{");
			 		}
			 		else
			 		if (pretty)
			 		{
			 			// In pretty mode a Row that opens no bracket drops the last two characters
			 			// of the builder, which after a non-empty start are the CRLF just
			 			// appended, and shortens the indent, so its content continues on the
			 			// current line.
			 			indent = TextCodec.TailOfString(indent,2);
			 			builder.SetLength(builder.Length-2);
			 		}
			 	}
			 	else
			 	{
			 		// Below the root a named element writes "name":, and a name of "~empty~"
			 		// produces an empty key ("").
			 		if (builder.Length > 0)
			 		{
			 			builder.Append(indent).Append("\"");
			 			if (!TextHelper2.Matches<string, string>(this.GetElementName(), "~empty~", 641, 694))
			 			{
			 				builder.Append(this.GetElementName());
			 			}
			 			builder.Append("\":");
			 			if (pretty)
			 			{
			 				builder.Append(" ");
			 			}
			 		}
			 		// An array with no raw value, or a non-object whose first child is a Row,
			 		// opens "[" here; WriteTo closes it with the same test.
			 		if ((this.GetValueType() == JsonElement.ArrayType && FileUtils.IsNullOrEmpty(state.y)) || (this.GetValueType() != JsonElement.ObjectType && hasChildren && TextHelper2.Matches<string, string>(this.GetChild(0).GetElementName(), "Row", 419, 404)))
			 		{
			 			builder.Append("[");
			 		}
			 		else
			 		if ((this.GetValueType() == JsonElement.ObjectType && (FileUtils.IsNullOrEmpty(this.GetValue()) || SocketSupport.IndexOfChar<string>(this.GetValue(), '{', 730, 668) != 0)) || hasChildren)
			 		{
			 			// An object whose raw value already begins with "{" gets no extra brace,
			 			// so that raw value is written as it stands.
			 			builder.Append("{");
			 		}
			 	}

			 	if (!hasChildren)
			 	{

			 		if (state.y != null)
			 		{
			 			builder.Append(this.GetFormattedValue());
			 		}

			 		// Closing a leaf mirrors the opening: an array with no raw value closes with
			 		// "]", and an object gets "}" unless its raw value already ends in "}".
			 		if (this.GetValueType() == JsonElement.ArrayType && FileUtils.IsNullOrEmpty(state.y))
			 		{
			 			builder.Append("]");
			 		}
			 		else
			 		if (this.GetValueType() == JsonElement.ObjectType && (FileUtils.IsNullOrEmpty(this.GetValue()) || OpeningParenToken.FindLastIndex<string>(this.GetValue(), '}', 156, 'Ø') != EncodeStream.GetStringLength<string>(this.GetValue(), 30, 41)-1))
			 		{
			 			builder.Append("}");
			 		}
			 	}
			 	else
			 	{
			 		// Children are separated by commas, and each child writes its own leading line
			 		// break.
			 		for (i = 0; i < this.GetChildren().CountItems(); i++)
			 		{
			 			if (i > 0)
			 			{
			 				builder.Append(",");
			 			}

			 			if (!pretty)
			 			{
			 				this.GetChild(i).WriteTo("" , builder, pretty);
			 			}
			 			else
			 			{
			 				this.GetChild(i).WriteTo(PathAndCryptoSupport.JoinPaths<string, string>(indent,"  ", 847, 872),builder,pretty);
			 			}
			 		}
			 		// A Row closes only what it opened; if it opened nothing, no closing bracket
			 		// is written.
			 		if (TextHelper2.Matches<string, string>(this.GetElementName(), "Row", 723, 740))
			 		{
			 			if (hasChildren && TextHelper2.Matches<string, string>(this.GetChild(0).GetElementName(), "Row", 815, 792))
			 			{
			 				builder.Append(newLine).Append(indent).Append("]");
			 			}
			 			else
			 			if (this.GetValueType() == JsonElement.ObjectType)
			 			{
			 				builder.Append(newLine).Append(indent).Append("}");
			 			}
			 		}
			 		else
			 		if ((this.GetValueType() == JsonElement.ArrayType && FileUtils.IsNullOrEmpty(state.y)) || (this.GetValueType() != JsonElement.ObjectType && hasChildren && TextHelper2.Matches<string, string>(this.GetChild(0).GetElementName(), "Row", 413, 426)))
			 		{
			 			builder.Append(newLine).Append(indent).Append("]");
			 		}
			 		else
			 		if (this.GetValueType() == JsonElement.ObjectType || hasChildren)
			 		{
			 			builder.Append(newLine).Append(indent).Append("}");
			 		}
			 	}
			}
		}
	} // end of class

	/// <summary>
	/// A JSON tree node whose node type (value, object or array) is kept apart from its value type
	/// (none, string, number, boolean, null), so brackets come from the node type alone.
	/// </summary>
	internal class JsonNode
	{
		public static int NodeTypeValue =0;
		public static int NodeTypeObject =1;
		public static int NodeTypeArray =2;
		public static int NodeTypeCount =3;
		public static int ValueTypeNone =0;
		public static int ValueTypeString =1;
		public static int ValueTypeNumber =2;
		public static int ValueTypeBoolean =3;
		public static int ValueTypeNull =4;
		public static int ValueTypeCount =5;
		/// <summary>
		/// state.Count holds the node type, state.Name the name, state.Path the value,
		/// state.Retries the value type and state.Handler the children.
		/// </summary>
		private MelmeTro.src.databaseListMetadata_rsb.KeyExchangeState state;
		public JsonNode() : this(((int)NodeTypeValue),((string)null),((string)null),((int)ValueTypeNone),((UntypedList)null)) 
		{
		}
		public JsonNode(int nodeType) : this(nodeType,((string)null),((string)null),ValueTypeNone,((UntypedList)null)) 
		{
		}
		public JsonNode(int nodeType, string name) : this(nodeType,name,((string)null),ValueTypeNone,((UntypedList)null)) 
		{
		}
		public JsonNode(int nodeType, string name, string value) : this(nodeType,name,value,ValueTypeNone,((UntypedList)null)) 
		{
		}
		public JsonNode(int nodeType, string name, string value, int valueType) : this(nodeType,name,value,valueType,((UntypedList)null)) 
		{
		}
		/// <summary>
		/// Always starts with a fresh child list and adds a deep copy of each supplied child, so
		/// the supplied nodes are never shared with this one.
		/// </summary>
		public JsonNode(int nodeType, string name, string value, int valueType, UntypedList children)
		{
			SetNodeType(nodeType);
			this.SetName(name);
			SetValue(value);
			SetValueType(valueType);
			this.state.Handler = new UntypedList();
			if (children != null)
			{
			 	int i;
			 	for (i = 0; i < children.CountItems(); i++)
			 	{
			 		object copy;
			 		copy = this.CloneNode((JsonNode)children.PeekAt(i));
			 		SessionHandler.CollectState<System.Collections.ArrayList, object>(this.state.Handler, (JsonNode)copy, 254, 155);
			 	}
			}
		}
		/// <summary>
		/// Copies node type, name, value and value type, then recurses through the children, so the
		/// whole subtree is duplicated.
		/// </summary>
		private JsonNode CloneNode(JsonNode source)
		{
			object copy = new JsonNode(source.GetNodeType(),source.GetName(),source.GetValue(),source.GetValueType());
			for (int c = 0; c < source.GetChildren().CountItems(); c++)
			{
				(copy as JsonNode).AddChild(this.CloneNode(source.GetChild(c)));
			}
			return (JsonNode)copy;
		}
		public int GetNodeType()
		{
			int result = this.state.Count;
			return result;
		}
		public void SetNodeType(int nodeType)
		{
			if (nodeType < 0 || nodeType >= JsonNode.NodeTypeCount)
			{
				throw new MelmeTro.RSBException("JsonElement Error", "Invalid JsonElement node type.");
			}
			JsonNode node = this;
			int value = nodeType;
			node.state.Count = value;
		}
		public string GetName()
		{
			System.IComparable result = this.state.Name;
			return result as string;
		}
		public void SetName(string name)
		{
			if (FileUtils.IsNullOrEmpty(name))
			{
				JsonNode node = this;
				System.IComparable<string> empty = "";
				node.state.Name = (string)empty;
			}
			else
			{
				JsonNode node = this;
				System.Collections.Generic.IEnumerable<char> text = name;
				node.state.Name = (string)text;
			}
		}
		public string GetValue()
		{
			System.Collections.IEnumerable result = (System.Collections.IEnumerable)this.state.Path;
			return result as string;
		}
		/// <summary>
		/// A null-typed node with no value prints null; non-empty strings are unescaped; an empty
		/// string, or any value node that matches the empty string, prints ""; everything else is
		/// returned as stored.
		/// </summary>
		public string GetDisplayValue()
		{
			System.Collections.Generic.IEnumerable<System.Char> result;
			if (this.state.Retries == ValueTypeNull && this.state.Path == null)
			{
				result = (System.Collections.Generic.IEnumerable<System.Char>)"null";
			}
			else
			if ((this.state.Retries == ValueTypeString && !FileUtils.IsNullOrEmpty(this.state.Path)))
			{
				result = FileUtils.JsonUnescape(this.state.Path);
			}
			else
			if ((this.state.Retries == ValueTypeString || this.state.Count == NodeTypeValue) && TextHelper2.Matches<string, string>("", this.state.Path, 906, 957))
			{
				result = (System.Collections.Generic.IEnumerable<System.Char>)"\"\"";
			}
			else
			{
				result = this.state.Path;
			}
			return (string)result;
		}
		public void SetValue(string value)
		{
			JsonNode node = this;
			System.IComparable<string> text = value;
			node.state.Path = (string)text;
		}
		public int GetValueType()
		{
			int result = this.state.Retries;
			return result;
		}
		public void SetValueType(int valueType)
		{
			if (valueType < 0 || valueType >= JsonNode.ValueTypeCount)
			{
				throw new MelmeTro.RSBException("JsonElement Error", "Invalid JsonElement value type.");
			}
			JsonNode node = this;
			int value = valueType;
			node.state.Retries = value;
		}
		public UntypedList GetChildren()
		{
			System.Collections.ArrayList result = this.state.Handler;
			return result as UntypedList;
		}
		public JsonNode GetChild(int index)
		{
			object result = (JsonNode)this.state.Handler.PeekAt(index);
			return result as JsonNode;
		}
		/// <summary>
		/// Unlike JsonElement.AddChild there is no name check, so unnamed nodes can hold children.
		/// </summary>
		public void AddChild(JsonNode child)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.GetChildren(), child, 96, 5);
		}
		public void RemoveChild(int index)
		{
			AlgorithmSequence.RemoveItem<object, System.Collections.ArrayList>(this.GetChildren(), (object)index, 'ǁ', 'ǣ');
		}
		public void ClearChildren()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.GetChildren(), 'ĩ', 'ź');
		}
		/// <summary>
		/// Writes this node and its subtree to builder, with the same newline, indent and root
		/// rules as JsonElement.WriteTo. Example, compact: an object root with a NumberType value
		/// child named "a" with value "1", which does not match the empty string, gives "{" +
		/// "\"a\":" + "1" + "}" = {"a":1}.
		/// </summary>
		public void WriteTo(string indent, TextBuilder builder, bool pretty)
		{
			bool hasChildren;
			string newLine;
			int i;

			hasChildren = this.GetChildren().CountItems() > 0;
			if (pretty)
			{
			 	newLine = "\r\n";
			}
			else
			{
			 	newLine = "";
			}
			if (builder.Length > 0)
			{
			 	builder.Append(newLine);
			}
			// An unnamed value node writes only its indent and display value, as an array item
			// would.
			if (this.GetNodeType() == JsonNode.NodeTypeValue && FileUtils.IsNullOrEmpty(this.GetName()))
			{
			 	builder.Append(indent);
			 	builder.Append(this.GetDisplayValue());
			}
			else
			{
			 	if (builder.Length > 0)
			 	{
			 		// Unnamed objects and arrays below the root get only the indent, without a
			 		// key.
			 		if ((this.GetNodeType() == JsonNode.NodeTypeObject || this.GetNodeType() == JsonNode.NodeTypeArray) && EncodeStream.GetStringLength<string>(this.GetName(), 5, 50) == 0)
			 		{
			 			builder.Append(indent);
			 		}
			 		else
			 		{
			 			builder.Append(indent).Append("\"");
			 			if (!TextHelper2.Matches<string, string>(this.GetName(), "~empty~", 272, 295))
			 			{
			 				builder.Append(this.GetName());
			 			}
			 			builder.Append("\":");
			 			if (pretty)
			 			{
			 				builder.Append(" ");
			 			}
			 		}
			 	}
			 	// The opening bracket depends only on the node type; value nodes open none.
			 	if (this.GetNodeType() == JsonNode.NodeTypeArray)
			 	{
			 		builder.Append("[");
			 	}
			 	else
			 	if (this.GetNodeType() == JsonNode.NodeTypeObject)
			 	{
			 		builder.Append("{");
			 	}

			 	if (!hasChildren)
			 	{

			 		// Objects and arrays write their raw value only when one is set; value nodes
			 		// always write theirs, so an unset value still goes through GetDisplayValue.
			 		if (this.GetNodeType() == JsonNode.NodeTypeValue || this.state.Path != null)
			 		{
			 			builder.Append(this.GetDisplayValue());
			 		}

			 		// An empty array closes with "]" unless it holds a raw value; an object skips
			 		// "}" when its raw value already ends with one.
			 		if (this.GetNodeType() == JsonNode.NodeTypeArray && FileUtils.IsNullOrEmpty(this.state.Path))
			 		{
			 			builder.Append("]");
			 		}
			 		else
			 		if (this.GetNodeType() == JsonNode.NodeTypeObject && (FileUtils.IsNullOrEmpty(this.GetValue()) || OpeningParenToken.FindLastIndex<string>(this.GetValue(), '}', 14, 'J') != EncodeStream.GetStringLength<string>(this.GetValue(), 433, 390)-1))
			 		{
			 			builder.Append("}");
			 		}
			 	}
			 	else
			 	{
			 		for (i = 0; i < this.GetChildren().CountItems(); i++)
			 		{
			 			if (i > 0)
			 			{
			 				builder.Append(",");
			 			}
			 			if (!pretty)
			 			{
			 				this.GetChild(i).WriteTo("",builder,pretty);
			 			}
			 			else
			 			{
			 				this.GetChild(i).WriteTo(PathAndCryptoSupport.JoinPaths<string, string>(indent,"  ", 851, 884),builder,pretty);
			 			}
			 		}
			 		// Arrays close with "]", while objects and any other node with children close
			 		// with "}", each on a new line at the parent's indent in pretty mode.
			 		if (this.GetNodeType() == JsonNode.NodeTypeArray)
			 		{
			 			builder.Append(newLine).Append(indent).Append("]");
			 		}
			 		else
			 		if (this.GetNodeType() == JsonNode.NodeTypeObject || hasChildren)
			 		{
			 			builder.Append(newLine).Append(indent).Append("}");
			 		}
			 	}
			}
		}
	} // end of class
}
