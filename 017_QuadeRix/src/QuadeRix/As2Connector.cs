/*
 * Static helpers for a file-based message port. Constants name the setting keys and the state,
 * step and result codes. Callers list the files waiting to be sent, strip status suffixes from
 * stored file names and pick a MIME type. They also expand %placeholder% templates, record a send
 * or receive outcome by saving the message into the port's folders, and run before/after event
 * scripts through RSBContext.Call. Template expansion always runs in the order message
 * placeholders, file placeholders, %regexfilename:…%, then %dateformat:…%. The shared state is the
 * per-resource-set ResourceManager cache and the mutable DefaultCulture used by
 * GetLocalizedString.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Web;
using MelmeTro;
namespace QuadeRix
{
	public class As2Connector
	{
		/// <summary>
		/// Setting-name constants through UseManagedSecurityApi; each value is the lower-case form
		/// of its member name.
		/// </summary>
		public const string PortType = "porttype";

		public const string ReceiveFolder = "receivefolder";

		public const string SendFolder = "sendfolder";

		public const string PendingFolder = "pendingfolder";

		public const string PendingInfoFolder = "pendinginfofolder";

		public const string SentFolder = "sentfolder";

		public const string LogFolder = "logfolder";

		public const string LockFolder = "lockfolder";

		public const string ArchiveFolder = "archivefolder";

		public const string HeartbeatInterval = "heartbeatinterval";

		public const string NotifyEmail = "notifyemail";

		public const string NotifyEmailTo = "notifyemailto";

		public const string NotifyEmailFrom = "notifyemailfrom";

		public const string NotifyEmailSubject = "notifyemailsubject";

		public const string SmtpServer = "smtpserver";

		public const string SmtpUser = "smtpuser";

		public const string SmtpPassword = "smtppassword";

		public const string SmtpPort = "smtpport";

		public const string SmtpSslMode = "smtpsslmode";

		public const string NotifyWindowsEvent = "notifywindowsevent";

		public const string NotifyStopStart = "notifystopstart";

		public const string ProxyType = "proxytype";

		public const string ProxyHost = "proxyhost";

		public const string ProxyPort = "proxyport";

		public const string ProxyUser = "proxyuser";

		public const string ProxyPassword = "proxypassword";

		public const string ProxyAuthScheme = "proxyauthscheme";

		public const string AllowNonFipsCompliantAlgorithms = "allownonfipscompliantalgorithms";

		public const string LocalHost = "localhost";

		public const string AutomationRetryInterval = "automationretryinterval";

		public const string AutomationMaxAttempts = "automationmaxattempts";

		public const string LogDebug = "logdebug";

		public const string AutoTaskType = "autotasktype";

		public const string AutoTaskInterval = "autotaskinterval";

		public const string AutoTaskTime = "autotasktime";

		public const string ExcludedExtensions = "excludedextensions";

		public const string SafeInterval = "safeinterval";

		public const string UseManagedSecurityApi = "usemanagedsecurityapi";

		public const string DirectionSent = "Sent";

		public const string DirectionReceived = "Received";

		public const string AsyncMdnMode = "AsyncMDN";

		/// <summary>
		/// State codes 0 to 7. ApplySendStatus and ApplyReceiveStatus compare their status argument
		/// against integer literals, not these names, so renumbering these constants would not
		/// change those methods.
		/// </summary>
		public const int StatePending = 0;

		public const int StateQueued = 1;

		public const int StateSending = 2;

		public const int StateSent = 3;

		public const int StateFailed = 4;

		public const int StateReceived = 5;

		public const int StateArchived = 6;

		public const int StateCancelled = 7;

		/// <summary>
		/// Step codes 0 to 4, numbered in the order they are declared.
		/// </summary>
		public const int StepInitial = 0;

		public const int StepPrepared = 1;

		public const int StepTransferred = 2;

		public const int StepAcknowledged = 3;

		public const int StepCompleted = 4;

		/// <summary>
		/// Result codes. The Apply*Status methods also pass the raw literals 0, 1 and 2 to
		/// AddProcessResult.
		/// </summary>
		public const int ResultSuccess = 0;

		public const int ResultWarning = 1;

		public const int ResultError = 2;

		public const string ApplicationValue = "Application";

		public const string IsAuto = "isauto";

		public const string ProxyTypeNone = "none";

		public const string ProxyTypeTunnel = "tunnel";

		public const string ProxyTypeSocks4 = "socks4";

		public const string ProxyTypeSocks5 = "socks5";

		public const string ProxyTypeHttp = "http";

		public const string AuthSchemeNone = "none";

		public const string AuthSchemeBasic = "basic";

		public const string AuthSchemeDigest = "digest";

		public const string AuthSchemeProprietary = "proprietary";

		public const string AuthSchemeNtlm = "ntlm";

		public const string LogMessages = "logmessages";

		public const string OutputFormat = "outputformat";

		public const string MessageAttribute = "message";

		public const string RawFormat = "raw";

		/// <summary>
		/// A .NET custom format with dash-separated fields and four fractional-second digits
		/// ("ffff"). The output contains no colons or spaces, so it can sit inside a file name.
		/// </summary>
		public const string TimestampFormat = "yyyy-MM-dd-HH-mm-ss-ffff";

		/// <summary>
		/// The three HTTP accessors cast whatever the context's HTTP service returns to the
		/// System.Web type. If the service returns another type, the cast throws
		/// InvalidCastException.
		/// </summary>
		public static HttpRequest GetHttpRequest(RSBContext context)
		{
			return (HttpRequest)FileUtils.GetHttpService(context).GetRequest();
		}

		public static HttpResponse GetHttpResponse(RSBContext context)
		{
			return (HttpResponse)FileUtils.GetHttpService(context).GetResponse();
		}

		public static HttpContext GetHttpContext(RSBContext context)
		{
			return (HttpContext)FileUtils.GetHttpService(context).GetContext();
		}

		public static bool IsSupported()
		{
			return true;
		}

		/// <summary>
		/// Builds an item with a prefixed subject and the message text, then calls the "appNotify"
		/// operation. Only RSBException is caught; it is written to the "log.service" logger so a
		/// failed notification does not stop the caller, while any other exception type propagates.
		/// </summary>
		public static void NotifyAdministrator(RSBContext context, ConnectionProfile profile, string subject, string message)
		{
			try
			{
				RSBItem item = context.CreateItem();
				item.SetAttr("subject", PathAndCryptoSupport.JoinPaths<string, string>("Error Occurred: ", subject, 382, 345));
				item.SetAttr(MessageAttribute, message);
				context.Call("appNotify", item);
			}
			catch (RSBException ex)
			{
				((RSBLogService)context.GetService("log.service")).LogError(PathAndCryptoSupport.JoinPaths<string, string>("An attempt was made to notify the administrator via email that has failed: ", TarArchiveComponent.GetExceptionMessage<RSBException>(ex, 980, 989), 373, 338));
			}
		}

		public static FlexibleDateTime WrapFileInfo(string path)
		{
			FileSystemInfo info = new FileInfo(path);
			// The FileSystemInfo is cast back to FileInfo for the timestamp helper; the result is
			// wrapped as a FlexibleDateTime.
			return new FlexibleDateTime(Atan2Function.FileTimestamp<FileSystemInfo>(info as FileInfo, '\u0001', 'x'));
		}

		/// <summary>
		/// A null text is a no-op. Otherwise the text is encoded as US-ASCII bytes and handed to
		/// SendBytesContent with the same append flag.
		/// </summary>
		public static void SendTextContent(RSBContext context, string path, string text, bool append)
		{
			if (text != null)
			{
				SendBytesContent(context, path, FileUtils.GetEncodedBytes(text, "US-ASCII"), append);
			}
		}

		/// <summary>
		/// Does nothing when data is null or path is empty. The append flag is passed both negated
		/// and as-is to the writer, and any exception it raises is rethrown wrapped in
		/// BusException.
		/// </summary>
		public static void SendBytesContent(RSBContext context, string path, byte[] data, bool append)
		{
			if (data != null && !FileUtils.IsNullOrEmpty(path))
			{
				try
				{
					FileUtils.WriteBytesOptional(context, data, path, !append, append);
				}
				catch (Exception ex)
				{
					throw new BusException(ex);
				}
			}
		}

		/// <summary>
		/// Returns true only when path exists and is a regular file whose last-modified time plus
		/// seconds is at or before the current UTC time. For example, with seconds = 60, a file
		/// modified at time T counts as timed out once the clock reaches T+60s; a missing path or a
		/// directory always yields false.
		/// </summary>
		public static bool IsTimedOut(string path, int seconds)
		{
			FileInfoWrapper file = new FileInfoWrapper(path);
			if (file.Exists() && file.IsFile())
			{
				DateTime expires = FileUtils.AddSeconds(new DateTime(UnixTime.ToUnixMillis(file.GetLastModified())), seconds);
				if (expires.CompareTo(FileUtils.GetUtcNow()) <= 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Decides whether another delivery attempt is due. With no recorded results of resultType,
		/// the answer is yes (first attempt). With results, a retry needs maxAttempts &gt; 0 and
		/// fewer results than maxAttempts; for example, maxAttempts 3 allows checks after 1 or 2
		/// results but never after 3. The last result is then split on ';', and its third field is
		/// parsed as a time. That time is adjusted by retryInterval, and a retry is allowed once it
		/// is not after now.
		/// </summary>
		public static bool ShouldRetryDelivery(MimeMessage3 message, int maxAttempts, int retryInterval, int resultType)
		{
			bool retry = false;
			try
			{
				TypedList<string> results = message.GetProcessResults(resultType) as TypedList<string>;
				if (results != null && results.CountItems() > 0)
				{
					if (maxAttempts > 0 && results.CountItems() < maxAttempts)
					{
						// A result with fewer than three ';'-separated fields leaves retry false.
						string[] parts = FileUtils.SplitByString(message.GetLastProcessResultOfType(resultType) as string, false, ";");
						if (parts.Length > 2)
						{
							FlexibleDateTime nextAttempt = FlexibleDateTime.TryParse(parts[2]);
							nextAttempt.SetSecond(retryInterval);
							if (nextAttempt.CompareValue(FlexibleDateTime.Create()) <= 0)
							{
								retry = true;
							}
						}
					}
				}
				else
				{
					retry = true;
				}
			}
			catch (Exception)
			{
			}
			return retry;
		}

		/// <summary>
		/// Starts from application/octet-stream, then picks a built-in type for .EDI/.X12, .EDIFACT
		/// or .XML. Next, each "key=type" entry of the comma-separated mappings is applied in
		/// order, and every match overwrites the earlier choice. A later "*" or ".*" entry
		/// therefore overrides everything before it. For example,
		/// ".txt=text/plain,*=application/x-foo" always gives application/x-foo.
		/// </summary>
		public static string GetMimeType(string fileName, string mappings)
		{
			string extension = null;
			if (!FileUtils.IsNullOrEmpty(fileName))
			{
				extension = EnumParser.TrimText<string>(FileUtils.ToStringOrEmpty(fileName), 914, 923);
			}
			string mimeType = "application/octet-stream";
			if (extension != null)
			{
				if (TextHelper2.Matches<string, string>(extension, ".EDI", 217, 238))
				{
					mimeType = "application/edi-x12";
				}
				else if (TextHelper2.Matches<string, string>(extension, ".X12", 620, 603))
				{
					mimeType = "application/edi-x12";
				}
				else if (TextHelper2.Matches<string, string>(extension, ".EDIFACT", 946, 901))
				{
					mimeType = "application/edifact";
				}
				else if (TextHelper2.Matches<string, string>(extension, ".XML", 36, 19))
				{
					mimeType = "application/xml";
				}
			}
			if (!FileUtils.IsNullOrEmpty(mappings))
			{
				string[] entries = FileUtils.SplitByString(mappings, false, ",");
				for (int index = 0; index < entries.Length; index++)
				{
					// Entries without '=' are skipped. Only the left side is trimmed before the
					// extension comparison; the wildcard checks use it untrimmed.
					string[] pair = TextCodec.SplitSimple(entries[index], "=");
					if (pair.Length >= 2)
					{
						if (TextHelper2.Matches<string, string>(extension, EnumParser.TrimText<string>(pair[0], 335, 326), 220, 235) || TextHelper2.Matches<string, string>(pair[0], "*", 47, 24) || TextHelper2.Matches<string, string>(pair[0], ".*", 165, 146))
						{
							mimeType = pair[1];
						}
					}
				}
			}
			return mimeType;
		}

		/// <summary>
		/// Creates the target folder first, because the copy below needs it to exist. It then
		/// removes any .failed./.etag./.msgid. suffix from the source name, resolves the result
		/// inside targetFolder, copies the file there and returns that new path.
		/// </summary>
		public static string TransformFileName(RSBContext context, string sourcePath, string targetFolder)
		{
			FileUtils.CreateDirectory(context, targetFolder);
			string targetPath = StripStatusSuffix(context, sourcePath);
			targetPath = FileUtils.ResolveTemplatePath(context, targetPath, targetFolder);
			FileUtils.CopyFileIfNewer(sourcePath, targetPath);
			return targetPath;
		}

		/// <summary>
		/// Throws RSBException when path does not exist. For a directory, it lists its messages,
		/// sorts them oldest-modified first, and keeps those whose names pass the exclusion filter.
		/// With singleFile set, it stops after the first accepted one. A single file is loaded as
		/// one message only when the filter is empty or does not list it.
		/// </summary>
		public static TypedList<MimeMessage3> GetFilesReadyToSend(string portId, string path, string excludedExtensions, bool singleFile)
		{
			ReceiveFileFilter filter = new ReceiveFileFilter(excludedExtensions);
			TypedList<MimeMessage3> files = new TypedList<MimeMessage3>();
			FileInfoWrapper source = new FileInfoWrapper(path);
			if (!source.Exists())
			{
				throw new RSBException("GetReadyToSendFiles", "File [" + source.GetPath() + "] does not exist.");
			}
			if (source.IsDirectory())
			{
				TypedList<MimeMessage3> candidates = MimeMessage3.ListMessagesMatching(portId, path, "*") as TypedList<MimeMessage3>;
				ProxySettings2.SortWithComparer<IComparer, ArrayList>(candidates, new ModifiedTimeComparer(), 511, 396);
				// Manual enumeration with disposal in finally, equivalent to a foreach over the
				// sorted list.
				IEnumerator enumerator = MySqlKeys.GetItemEnumerator<ArrayList>(candidates, 861, 781) as IEnumerator;
				try
				{
					while (enumerator.MoveNext())
					{
						MimeMessage3 message = (MimeMessage3)enumerator.Current;
						// The check comes before the filter, so with singleFile the loop stops as
						// soon as one file has been collected, not after one file has been
						// examined.
						if (singleFile && files.CountItems() >= 1)
						{
							break;
						}
						if (filter.IsBeforeCutoff(source, message.GetFileName()))
						{
							SessionHandler.CollectState<ArrayList, object>(files, message, 612, 513);
						}
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			else if (filter.IsListEmpty() || filter.IsNotListed(source))
			{
				SessionHandler.CollectState<ArrayList, object>(files, MimeMessage3.LoadMessage(portId, path), 738, 647);
			}
			return files;
		}

		/// <summary>
		/// Flattens a condition tree into leaves, depth-first from left to right. A condition
		/// reporting IsEmpty is cast to BinaryCondition2 and appended, and that cast throws if it
		/// is another type. A BinaryCondition with any operator other than AccessMode.Mode2 throws
		/// BusException. Any other condition kind is skipped without error.
		/// </summary>
		public static void CollectLeafConditions(Condition condition, TypedList<BinaryCondition2> leaves)
		{
			if (condition.IsEmpty())
			{
				SessionHandler.CollectState<ArrayList, object>(leaves, (BinaryCondition2)condition, 1002, 911);
			}
			else if (condition is BinaryCondition)
			{
				BinaryCondition logical = (BinaryCondition)condition;
				if (logical.Operator != AccessMode.Mode2)
				{
					throw new BusException("Unsupported operator.");
				}
				CollectLeafConditions(logical.Left, leaves);
				CollectLeafConditions(logical.Right, leaves);
			}
		}

		/// <summary>
		/// Returns a new message with the same id and every header except Filename and
		/// Content-Type, compared case-insensitively. The body and other state are not carried
		/// over.
		/// </summary>
		public static MimeMessage3 CloneWithoutFileHeaders(MimeMessage3 message)
		{
			MimeMessage3 copy = new MimeMessage3(message.GetMessageId());
			TypedTable<string, TypedList<string>> headers = (TypedTable<string, TypedList<string>>)message.GetHeaders();
			ListCursor cursor = FileUtils.CopyMap<string, TypedList<string>>(headers) as ListCursor;
			while (cursor.HasNext())
			{
				string name = (string)cursor.Next();
				if (!(FileUtils.EqualsIgnoreCase(name, "Filename") || FileUtils.EqualsIgnoreCase(name, "Content-Type")))
				{
					copy.SetHeaderValues(name, message.GetHeaderValues(name));
				}
			}
			return copy;
		}

		/// <summary>
		/// Same as StripStatusSuffix; a null context is passed in.
		/// </summary>
		public static string GetBaseFileName(string path)
		{
			return StripStatusSuffix(null, path);
		}

		/// <summary>
		/// Reduces path to its name part and cuts it at a status marker. ".failed." takes
		/// precedence over ".etag.", which takes precedence over ".msgid.", whatever their
		/// positions. For example, "order.edi.msgid.42" becomes "order.edi", while
		/// "a.etag.x.failed.y" becomes "a.etag.x". A name with no marker is returned unchanged.
		/// </summary>
		public static string StripStatusSuffix(RSBContext context, string path)
		{
			path = FileUtils.GetPathName(path);
			int failedIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(path, ".failed.", 916, 1020);
			int etagIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(path, ".etag.", 53, 93);
			int messageIdIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(path, ".msgid.", 998, 910);
			if (failedIndex != -1)
			{
				return TextCodec.Substring(path, 0, failedIndex);
			}
			if (etagIndex >= 0)
			{
				return TextCodec.Substring(path, 0, etagIndex);
			}
			if (messageIdIndex >= 0)
			{
				return TextCodec.Substring(path, 0, messageIdIndex);
			}
			return path;
		}

		/// <summary>
		/// The error message is empty and %filepath% is taken from the client. Because
		/// QuoteIfNeeded wraps empty values, %errormessage% expands to two double quotes here.
		/// </summary>
		public static string ExpandSubjectTemplate(string template, EdiClient2 client, string filePath, Port2 port)
		{
			return ExpandMessageTemplate(template, client, filePath, port, false, "");
		}

		/// <summary>
		/// Null or empty templates are returned as is. client and port must be non-null, because
		/// their getters are called unconditionally. %issynchronous% is true when the client has no
		/// async MDN URL. %filepath% uses the filePath argument unquoted when rawFilePath is set,
		/// and otherwise the client's quoted path. File-level placeholders are expanded afterwards
		/// by ExpandFileTemplate.
		/// </summary>
		public static string ExpandMessageTemplate(string template, EdiClient2 client, string filePath, Port2 port, bool rawFilePath, string errorMessage)
		{
			if (FileUtils.IsNullOrEmpty(template))
			{
				return template;
			}
			template = FileUtils.ReplaceFirst(template, "%as2to%", QuoteIfNeeded(client.GetAs2To()));
			template = FileUtils.ReplaceFirst(template, "%as2from%", QuoteIfNeeded(client.GetAs2From()));
			template = FileUtils.ReplaceFirst(template, "%messageid%", QuoteIfNeeded(client.GetMessageId()));
			template = FileUtils.ReplaceFirst(template, "%errormessage%", QuoteIfNeeded(errorMessage));
			template = FileUtils.ReplaceFirst(template, "%filepath%", rawFilePath ? filePath : QuoteIfNeeded(client.GetFilePath()));
			template = FileUtils.ReplaceFirst(template, "%issynchronous%", QuoteIfNeeded(FileUtils.BoolToString(FileUtils.IsNullOrEmpty(client.GetAsyncMdnUrl()))));
			return ExpandFileTemplate(template, filePath, port);
		}

		/// <summary>
		/// The name is split at its last dot, but only when that dot is past index 0. "invoice.edi"
		/// gets a separate base and extension, while ".profile" or "readme" keep the whole name as
		/// base with an empty extension, which expands to a quoted empty string. The date
		/// placeholders use the current time, read separately for each one.
		/// </summary>
		public static string ExpandFileTemplate(string template, string fileName, Port2 port)
		{
			if (FileUtils.IsNullOrEmpty(template))
			{
				return template;
			}
			template = FileUtils.ReplaceFirst(template, "%portid%", QuoteIfNeeded(FileUtils.DefaultIfEmpty(port.GetPortId(), "")));
			string baseName = fileName;
			string extension = "";
			if (!FileUtils.IsNullOrEmpty(fileName))
			{
				int dotIndex = OpeningParenToken.FindLastIndex<string>(fileName, '.', 940, 'Ϩ');
				if (dotIndex > 0)
				{
					baseName = TextCodec.Substring(fileName, 0, dotIndex);
					extension = TextCodec.TailOfString(fileName, dotIndex);
				}
			}
			template = FileUtils.ReplaceFirst(template, "%filename%", QuoteIfNeeded(fileName));
			template = FileUtils.ReplaceFirst(template, "%filenamenoext%", QuoteIfNeeded(baseName));
			template = FileUtils.ReplaceFirst(template, "%ext%", QuoteIfNeeded(extension));
			template = FileUtils.ReplaceFirst(template, "%shortdate%", QuoteIfNeeded(FlexibleDateTime.Create().FormatWith("yyyy-MM-dd")));
			template = FileUtils.ReplaceFirst(template, "%longdate%", QuoteIfNeeded(FlexibleDateTime.Create().ToLongDateString()));
			template = ExpandRegexFileName(template, fileName);
			return ExpandDateFormat(template);
		}

		/// <summary>
		/// Looks for a %regexfilename:PATTERN% token; group 1 becomes a case-insensitive regex
		/// applied to fileName. The whole token is replaced by the matched text, or by nothing when
		/// the pattern does not match. For example, "%regexfilename:^[^.]+%.out" with "abc.edi"
		/// gives "abc.out". The .+ is greedy, so with several % signs after the token, the pattern
		/// runs to the last one. A null fileName makes Regex.Match throw ArgumentNullException.
		/// </summary>
		protected internal static string ExpandRegexFileName(string template, string fileName)
		{
			Regex pattern = new Regex("%regexfilename:(.+)%", RegexOptions.IgnoreCase);
			Match match = (Match)MelmeTro.help.mft.pg_x12acksrecipient_rst.MatchRegex<Regex, string>(pattern, template, 792, 793);
			if (FileTransfer.IsMatchSuccess<Group>(match, 383, 'ŭ'))
			{
				Regex fileNamePattern = new Regex(NullFeedSource.GetCaptureValue<Capture>(XmlReaderBase.GetGroup<GroupCollection>(Buffers.GetGroups<Match>(match, 58, '^'), 1, '"', '\u0012'), 492, 408), RegexOptions.IgnoreCase);
				Match fileNameMatch = fileNamePattern.Match(fileName);
				template = template.Replace(match.Value, fileNameMatch.Value);
			}
			return template;
		}

		/// <summary>
		/// Replaces a %dateformat:FMT% token with the current timestamp formatted with FMT, which
		/// is taken from group 1. As in ExpandRegexFileName, the greedy .+ extends FMT to the last
		/// % in the template.
		/// </summary>
		protected internal static string ExpandDateFormat(string template)
		{
			Regex pattern = new Regex("%dateformat:(.+)%", RegexOptions.IgnoreCase);
			Match match = (Match)MelmeTro.help.mft.pg_x12acksrecipient_rst.MatchRegex<Regex, string>(pattern, template, 1013, 1012);
			if (FileTransfer.IsMatchSuccess<Group>(match, 781, '̟'))
			{
				return template.Replace(NullFeedSource.GetCaptureValue<Capture>(match, 15, 123), FileUtils.FormatDate(OpmlReader.GetTimestamp(1011, 1013), Buffers.GetGroups<Match>(match, 426, 'ǎ')[1].Value));
			}
			return template;
		}

		/// <summary>
		/// Maps null to empty. It wraps the value in double quotes when it contains a space, '&lt;'
		/// or '&gt;', or is empty: "my file.edi" becomes "\"my file.edi\"" and "" becomes "\"\"".
		/// Quotes already inside the value are not escaped.
		/// </summary>
		private static string QuoteIfNeeded(string value)
		{
			if (value == null)
			{
				value = "";
			}
			if (ConnectionHandlerBase2.FindTextIndex<string, string>(value, " ", 887, 799) >= 0 || ConnectionHandlerBase2.FindTextIndex<string, string>(value, "<", 669, 757) >= 0 || ConnectionHandlerBase2.FindTextIndex<string, string>(value, ">", 288, 328) >= 0 || EncodeStream.GetStringLength<string>(value, 557, 538) == 0)
			{
				value = "\"" + value + "\"";
			}
			return value;
		}

		/// <summary>
		/// Uses the platform's invalid file-name characters, so the result differs by OS. On
		/// Windows, "a:b?.edi" becomes "a_b_.edi".
		/// </summary>
		public static string SanitizeFileName(string fileName)
		{
			char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
			return ReplaceChars(fileName, invalidChars);
		}

		/// <summary>
		/// Each listed character is replaced by '_' in turn, one pass per character.
		/// </summary>
		public static string ReplaceChars(string value, char[] chars)
		{
			foreach (char c in chars)
			{
				value = ServiceClient.ReplaceCharacters<string>(value, c, '_', 311, 'ğ');
			}
			return value;
		}

		/// <summary>
		/// Status 3 records result 1 and saves the raw message to the send folder. Status 1 records
		/// result 2 and saves it to the pending folder. Status 0 does nothing. Any other status
		/// records result 0 and saves to the sent folder; with message logging on, a raw copy is
		/// first saved at targetPath, or when that is null, at the sent subfolder plus the message
		/// id.
		/// </summary>
		public static void ApplySendStatus(Port2 port, MimeMessage3 message, int status, string targetPath)
		{
			if (status == 3)
			{
				message.AddProcessResult(port.GetPortId(), 1);
				message.SaveRaw(port.GetSendFolder());
			}
			else if (status == 1)
			{
				message.AddProcessResult(port.GetPortId(), 2);
				message.SaveRaw(port.GetPendingFolder());
			}
			else if (status != 0)
			{
				message.AddProcessResult(port.GetPortId(), 0);
				if (port.IsLogMessages())
				{
					message.SaveRaw(targetPath != null ? targetPath : FileUtils.CombineRelativePath(port.GetSentSubfolder(), message.GetMessageId()));
					message.SaveWithOptions(port.GetSentFolder(), false, false);
				}
				else
				{
					message.SaveWithRawOption(port.GetSentFolder(), false);
				}
			}
		}

		/// <summary>
		/// Mirrors ApplySendStatus for received messages. Status 1 records result 1 and resets the
		/// message, status 4 records result 2 and saves it to the pending folder, and status 0 does
		/// nothing. Other statuses record result 0 and save to the receive folder using the port's
		/// message-format flag; the extra raw log copy is written only when logging is on and the
		/// port is active.
		/// </summary>
		public static void ApplyReceiveStatus(Port2 port, MimeMessage3 message, int status, string targetPath)
		{
			if (status == 1)
			{
				message.AddProcessResult(port.GetPortId(), 1);
				message.Reset();
			}
			else if (status == 4)
			{
				message.AddProcessResult(port.GetPortId(), 2);
				message.SaveRaw(port.GetPendingFolder());
			}
			else if (status != 0)
			{
				message.AddProcessResult(port.GetPortId(), 0);
				if (port.IsLogMessages() && port.IsActive())
				{
					message.SaveRaw(targetPath != null ? targetPath : FileUtils.CombineRelativePath(port.GetReceivedSubfolder(), message.GetMessageId()));
					message.SaveWithOptions(port.GetReceiveFolder(), port.IsMessageFormat(), false);
				}
				else
				{
					message.SaveWithRawOption(port.GetReceiveFolder(), port.IsMessageFormat());
				}
			}
		}

		public static string ExecuteBeforeSend(RSBContext context, Port2 port, MimeMessage3 message)
		{
			return RunBeforeSendEvent(context, port, message.GetFileName(), message.GetSourcePath());
		}

		/// <summary>
		/// Returns "" without running anything when GetLicenseInfo.IsEnabled() is true. The script
		/// runs only when the configured path names an existing file. Unlike ExecuteAfterEvent,
		/// there is no try/catch here, so an exception from context.Call reaches the caller.
		/// </summary>
		public static string RunBeforeSendEvent(RSBContext context, Port2 port, string fileName, string filePath)
		{
			if (MelmeTro.PortOps.GetLicenseInfo.IsEnabled())
			{
				return "";
			}
			string log = "Execute Before Send Event:";
			string script = port.GetBeforeSendScript();
			if (FileUtils.FileExists(script))
			{
				RSBItem item = context.CreateItem();
				item.SetAttr("PortId", port.GetPortId());
				item.SetAttr("Direction", "Send");
				item.SetAttr("FileName", fileName);
				item.SetAttr("FilePath", filePath);
				context.Call(script, item);
			}
			log = TransferPump.ReplaceText<string, string, string>(log, FileUtils.ValueSeparator, "Event processed successfully.", '\u0001', '\n');
			return log;
		}

		/// <summary>
		/// The four public after-event wrappers differ only in the isSend flag and in whether they
		/// start from a message or from explicit file name, path and id values.
		/// </summary>
		public static string RunAfterSend(RSBContext context, Port2 port, MimeMessage3 message, string errorMessage)
		{
			return RunAfterSendWithArgs(context, port, message, errorMessage, null);
		}

		public static string RunAfterReceive(RSBContext context, Port2 port, MimeMessage3 message, string errorMessage)
		{
			return RunAfterReceiveWithArgs(context, port, message, errorMessage, null);
		}

		public static string RunAfterSendWithArgs(RSBContext context, Port2 port, MimeMessage3 message, string errorMessage, string[] values)
		{
			return RunAfterEvent(context, port, message, errorMessage, values, true);
		}

		public static string RunAfterReceiveWithArgs(RSBContext context, Port2 port, MimeMessage3 message, string errorMessage, string[] values)
		{
			return RunAfterEvent(context, port, message, errorMessage, values, false);
		}

		public static string RunAfterSendWithValues(RSBContext context, Port2 port, string fileName, string filePath, string messageId, string errorMessage, string[] values)
		{
			return ExecuteAfterEvent(context, port, fileName, filePath, messageId, errorMessage, values, true);
		}

		public static string RunAfterReceiveWithValues(RSBContext context, Port2 port, string fileName, string filePath, string messageId, string errorMessage, string[] values)
		{
			return ExecuteAfterEvent(context, port, fileName, filePath, messageId, errorMessage, values, false);
		}

		/// <summary>
		/// For receives on message-format ports, the file name is the message's own name; otherwise
		/// it is the name part of the source path, or empty when there is none. Exceptions raised
		/// while reading the message or port are returned as log text instead of being thrown.
		/// </summary>
		private static string RunAfterEvent(RSBContext context, Port2 port, MimeMessage3 message, string errorMessage, string[] values, bool isSend)
		{
			try
			{
				string fileName = !isSend && port.IsMessageFormat() ? message.GetFileName() : FileUtils.GetPathName(FileUtils.DefaultIfEmpty(message.GetSourcePath(), ""));
				return ExecuteAfterEvent(context, port, fileName, message.GetSourcePath(), message.GetMessageId(), errorMessage, values, isSend);
			}
			catch (Exception ex)
			{
				string[] parts = new string[]
				{
					"Execute After ",
					isSend ? "Send" : "Receive",
					" Event:",
					FileUtils.ValueSeparator,
					"Exception: ",
					FileUtils.ExceptionMessage(ex)
				};
				return MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 214, 233);
			}
		}

		/// <summary>
		/// The log text starts as "Execute After Send/Receive Event:" and gets either a success
		/// note or the exception text appended. The values array is read as name/value pairs:
		/// ["Status","OK","Code","200"] adds Status and Code, but a null, empty or odd-length array
		/// adds none. Exceptions inside the try are logged through "log.service" when that service
		/// exists and are not rethrown.
		/// </summary>
		private static string ExecuteAfterEvent(RSBContext context, Port2 port, string fileName, string filePath, string messageId, string errorMessage, string[] values, bool isSend)
		{
			if (MelmeTro.PortOps.GetLicenseInfo.IsEnabled())
			{
				return "";
			}
			string log = TransferPump.ReplaceText<string, string, string>("Execute After ", isSend ? "Send" : "Receive", " Event:", 'ə', 'ɒ');
			try
			{
				string script = isSend ? port.GetAfterSendScript() : port.GetAfterReceiveScript();
				if (FileUtils.FileExists(script))
				{
					RSBItem item = context.CreateItem();
					item.SetAttr("PortId", port.GetPortId());
					item.SetAttr("Direction", isSend ? "Send" : "Receive");
					item.SetAttr("FileName", fileName);
					item.SetAttr("FilePath", filePath);
					item.SetAttr("MessageId", messageId);
					item.SetAttr("ErrorMessage", FileUtils.IsNullOrEmpty(errorMessage) ? "" : errorMessage);
					if (values != null && values.Length > 0 && values.Length % 2 == 0)
					{
						for (int index = 0; index < values.Length; index += 2)
						{
							item.SetAttr(values[index], values[index + 1]);
						}
					}
					context.Call(script, item);
				}
				log = TransferPump.ReplaceText<string, string, string>(log, FileUtils.ValueSeparator, "Event processed successfully.", 'ϩ', 'Ϣ');
			}
			catch (Exception ex)
			{
				RSBLogService logService = (RSBLogService)context.GetService("log.service");
				if (logService != null)
				{
					logService.LogError(ex);
				}
				log = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(log, FileUtils.ValueSeparator, "Exception: ", FileUtils.ExceptionMessage(ex), '\u0080', 164);
			}
			return log;
		}

		/// <summary>
		/// Uses the mutable static DefaultCulture, so assigning it changes the result of later
		/// calls.
		/// </summary>
		public static string GetLocalizedString(string name, string resourceSet)
		{
			return LookupResource(name, resourceSet, DefaultCulture);
		}

		/// <summary>
		/// Returns "" when name or resourceSet is empty. One ResourceManager per resource set is
		/// created on first use and kept in resourceManagers. An empty culture means the current
		/// culture. Any exception, for example an unknown culture name or a missing resource set,
		/// returns name itself. A key missing from an existing set makes GetString return null
		/// instead.
		/// </summary>
		public static string LookupResource(string name, string resourceSet, string culture)
		{
			if (FileUtils.IsNullOrEmpty(name) || FileUtils.IsNullOrEmpty(resourceSet))
			{
				return "";
			}
			try
			{
				ResourceManager manager;
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(resourceManagers, resourceSet, 502, 'ƭ'))
				{
					manager = (ResourceManager)resourceManagers.Get(resourceSet);
				}
				else
				{
					manager = new ResourceManager(PathAndCryptoSupport.JoinPaths<string, string>("MelmeTro.As2connectOps.resx.", resourceSet, 44, 11), AssemblyLookup.GetTypeAssembly(typeof(As2Connector), '̬', '̌'));
					resourceManagers.Set(resourceSet, manager);
				}
				return manager.GetString(name, FileUtils.IsNullOrEmpty(culture) ? SheetReaderBase.GetCurrentCulture(717, 644) : new CultureInfo(culture));
			}
			catch (Exception)
			{
				return name;
			}
		}

		/// <summary>
		/// The id is the GUID's text with every "-" removed.
		/// </summary>
		public static string CreateMessageId()
		{
			return TransferPump.ReplaceText<string, string, string>(ElementBase.CreateGuid(809, 840).ToString(), "-", "", 'ͼ', 'Ͱ');
		}

		/// <summary>
		/// Classifies a stored file by extension, case-insensitively, and falls back to "Unknown".
		/// A ".xml" file counts as "ACK" only when it ends with "_ack.xml". A ".eml" file ending in
		/// ".data.eml" is "Message Content". Any other .eml file is "Message Header" when a sibling
		/// "&lt;base&gt;.data.eml" exists, and "Message" otherwise or when that lookup throws.
		/// </summary>
		public static string GetFileKind(string path)
		{
			string extension = FileUtils.ToStringOrEmpty(path);
			if (TextCodec.EqualsIgnoreCase(extension, ".mdn"))
			{
				return "MDN";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".log"))
			{
				return "Log";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".req"))
			{
				return "Request";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".headers"))
			{
				return "Headers";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".err"))
			{
				return "Error";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".wrn"))
			{
				return "Warning";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".etag"))
			{
				return "Etag";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".dat"))
			{
				return "Data";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".filename"))
			{
				return "Name";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".attachment"))
			{
				return "Attachment";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".cem"))
			{
				return "CEM";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".eerp"))
			{
				return "EERP";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".nerp"))
			{
				return "NERP";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".ack"))
			{
				return "ACK";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".rct"))
			{
				return "Receipt";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".xml"))
			{
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(TransferEventsBase.EncodeValue<string>(path, ';', 869), "_ack.xml", 354, 'ſ'))
				{
					return "ACK";
				}
				return "Unknown";
			}
			if (TextCodec.EqualsIgnoreCase(extension, ".eml"))
			{
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".data.eml", 406, 'Ƌ'))
				{
					return "Message Content";
				}
				try
				{
					string baseName = FileUtils.GetBaseName(path);
					string dataPath = FileUtils.CombineRelativePath(FileUtils.NormalizePath(path), PathAndCryptoSupport.JoinPaths<string, string>(baseName, ".data.eml", 505, 478));
					if (FileUtils.FileExists(dataPath))
					{
						return "Message Header";
					}
					return "Message";
				}
				catch (Exception)
				{
					return "Message";
				}
			}
			return "Unknown";
		}

		/// <summary>
		/// Public and writable, so it is shared process-wide by every GetLocalizedString call.
		/// </summary>
		public static string DefaultCulture = "en";

		/// <summary>
		/// Cache of ResourceManager per resource-set name; entries are only added, never removed.
		/// </summary>
		private static ObjectTable resourceManagers = new ObjectTable();

		/// <summary>
		/// Orders messages by the timestamp of their source file, earliest first, with null sorting
		/// before any message. Every comparison reads both files' timestamps again, and a
		/// non-MimeMessage3 argument makes the cast throw.
		/// </summary>
		private sealed class ModifiedTimeComparer : IComparer
		{
			public int Compare(object first, object second)
			{
				if (first == null)
				{
					return second == null ? 0 : -1;
				}
				if (second == null)
				{
					return 1;
				}
				DateTime modified = Atan2Function.FileTimestamp<FileSystemInfo>(new FileInfo(((MimeMessage3)first).GetSourcePath()), '\n', 'r');
				long firstTicks = MimeEnvelope.GetTicks(ref modified, 691, 682);
				modified = Atan2Function.FileTimestamp<FileSystemInfo>(new FileInfo(((MimeMessage3)second).GetSourcePath()), 'ė', 'ů');
				long secondTicks = MimeEnvelope.GetTicks(ref modified, 81, 72);
				if (firstTicks == secondTicks)
				{
					return 0;
				}
				return firstTicks < secondTicks ? -1 : 1;
			}
		}

		/// <summary>
		/// Holds the excluded-extension list that GetFilesReadyToSend checks each candidate file
		/// against.
		/// </summary>
		public class ReceiveFileFilter : FileFilterBase
		{
			private LiteralDataPacket.EventQueueHolder holder;

			/// <summary>
			/// Splits the comma-separated list; only non-empty entries that pass the Matches check
			/// are stored.
			/// </summary>
			public ReceiveFileFilter(string excludedExtensions)
			{
				holder = new LiteralDataPacket.EventQueueHolder();
				holder.l = new UntypedList();
				if (!FileUtils.IsNullOrEmpty(excludedExtensions))
				{
					string[] extensions = FileUtils.SplitByString(TransferEventsBase.EncodeValue<string>(excludedExtensions, 'ǳ', 488), true, ",");
					foreach (string extension in extensions)
					{
						if (!FileUtils.IsNullOrEmpty(extension) && TextHelper2.Matches<string, string>(extension, FileUtils.ToStringOrEmpty(extension), 523, 572))
						{
							SessionHandler.CollectState<ArrayList, object>(holder.l, extension, 234, 143);
						}
					}
				}
			}

			/// <summary>
			/// Builds the file from the folder's full path and the name, then applies the same
			/// exclusion test as IsNotListed.
			/// </summary>
			public bool IsBeforeCutoff(FileInfoWrapper folder, string fileName)
			{
				return IsNotListed(new FileInfoWrapper(folder.GetFullPath(), fileName));
			}

			/// <summary>
			/// True when the value derived from the file's path is not in the excluded list; an
			/// empty list makes every file pass.
			/// </summary>
			public bool IsNotListed(FileInfoWrapper file)
			{
				return ListIndexer.IndexOf<object, ArrayList>(holder.l, FileUtils.ToStringOrEmpty(TransferEventsBase.EncodeValue<string>(file.GetPath(), '͜', 839)), 840, '̖') == -1;
			}

			public bool IsListEmpty()
			{
				return holder.l.IsEmpty();
			}
		}
	}
}
