/*
 * Static helpers that track outgoing files through send, retry and failure by renaming them with
 * status suffixes, run external commands after macro expansion, and build request URLs and
 * localized strings. A file's name carries its state: ".etag.<tag>" or ".msgid.<tag>" after a send
 * step, ".failed[.<tag>].<n>" after n failed attempts. MarkFileAsFailed stamps the renamed file's
 * last write time, which IsRetryDue then uses as the start of the retry wait. ProcessPendingFiles
 * reads "*.rcv" and "*.fail" marker files and moves the matching data files to the success or
 * failure folder through MoveFileToFolder. Command hooks pass argument strings through the
 * Replace*Macros chain, where every inserted value is quoted by QuoteValue, before StartProcess
 * launches the program.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MelmeTro;

namespace AS2Connector34y
{
	public class As2Helper
	{
	public static Regex MacAddressPattern = new Regex(@"(\w{2}:){15}\w{2}", RegexOptions.Compiled);
	public static string OptionalValue = null;
	public static string ContinueMode = "continue";
	public static string DefaultCulture = "en";
	/// <summary>
	/// Cache of ResourceManager instances keyed by resource file name, shared by every call to
	/// GetResourceString for the life of the process.
	/// </summary>
	private static ObjectHashtable resourceManagers = new ObjectHashtable();

	public static HttpRequest GetHttpRequest(RSBContext context)
	{
		// A direct cast, so a request object of another type throws InvalidCastException here,
		// whereas GetHttpResponse uses "as" and yields null instead.
		return (HttpRequest) FileHelper.ResolveContext(context).GetRequest();
	}

	public static HttpResponse GetHttpResponse(RSBContext context)
	{
		return FileHelper.ResolveContext(context).GetResponse() as HttpResponse;
	}

	public static void WriteAsciiFile(RSBContext context, string filePath, string text, bool append)
	{
		// Null text writes nothing; other text is encoded as US-ASCII and handed to
		// WriteBytesFile.
		if (text == null)
			return;
		byte[] bytes = FileHelper.GetBytes(text, "US-ASCII");
		WriteBytesFile(context, filePath, bytes, append);
	}

	public static void WriteBytesFile(RSBContext context, string filePath, byte[] data, bool append)
	{
		// Null data or an empty path is ignored without error.
		if (data == null || FileHelper.IsEmpty(filePath))
			return;
		try
		{
			// The append flag is passed twice: append true sends (false, true), append false sends
			// (true, false). Any failure is rethrown as TaskException.
			FileHelper.WriteFile(context, data, filePath, !append, append);
		}
		catch (Exception ex)
		{
			throw new TaskException(ex);
		}
	}

	public static bool IsExpired(string filePath, int daysBack)
	{
		ManagedFile file = new ManagedFile(filePath);
		// The date check runs only when ManagedFile reports the path accessible and IsDirectory
		// true; otherwise the result is false.
		if (file.IsAccessible() && file.IsDirectory())
		{
			// Last write time plus daysBack is compared with now, so a path written 10 days ago
			// with daysBack 7 gives a moment 3 days in the past and returns true.
			DateTime compareDate = FileHelper.AddDays(new DateTime(EpochConverter.FromEpochMillis(file.GetLastWriteTime())), daysBack);
			if (compareDate.CompareTo(FileHelper.Now()) <= 0)
				return true;
		}
		return false;
	}

	public static int GetAttemptCount(RSBContext context, string filePath)
	{
		try
		{
			string name = FileHelper.GetFileName(context, filePath);
			// Only names carrying ".failed." have an attempt count; all others count as zero
			// attempts.
			int num = name.IndexOf(".failed.");
			if (num == -1)
				return 0;
			// The count is the last extension without its dot: "order.xml.failed.3" gives ".3",
			// then "3", parsed by FileHelper.ToInt with 1 as the second argument.
			return FileHelper.ToInt(FileHelper.GetExtension(name).Substring(1), 1);
		}
		catch (Exception)
		{
			// Any failure, including a null path, becomes an RSBException naming the file.
			throw new RSBException(null, "Attempts for file " + filePath + " could not be returned.");
		}
	}

	public static bool CanProcessFile(RSBContext context, string filePath, int maxAttempts, int daysRetry)
	{
		bool response = false;
		try
		{
			int attempt = GetAttemptCount(context, filePath);
			//No retry attempts recorded.
			if (attempt == 0)
			{
				response = true;
			}
			else
			{
				// A file with recorded failures can run again only when IsRetryDue agrees; an
				// exception from either call leaves the result false.
				response = IsRetryDue(context, filePath, maxAttempts, daysRetry);
			}
		}
		catch
		{
		}
		return response;
	}

	public static bool IsRetryDue(RSBContext context, string filePath, int maxAttempts, int daysRetry)
	{
		try
		{
			int attempt = GetAttemptCount(context, filePath);
			ManagedFile file = new ManagedFile(filePath);
			//Already tried maximum number of times
			if (!(maxAttempts == 0 || attempt < maxAttempts))
			{
				return false;
			}
			if (file.IsAccessible() && file.IsDirectory())
			{
				// The wait counts from the last write time that MarkFileAsFailed set when it
				// renamed the file, so daysRetry days must pass after the latest failure.
				DateTime compareDate = FileHelper.AddDays(new DateTime(EpochConverter.FromEpochMillis(file.GetLastWriteTime())), daysRetry);
				if (compareDate.CompareTo(FileHelper.Now()) <= 0)
					return true;
			}
		}
		catch
		{
		}
		return false;
	}

	public static string MarkFileSent(RSBContext context, string filePath, string directory)
	{
		FileHelper.EnsureDirectory(context, directory);
		// Everything from ".failed." onward is cut, so "order.xml.failed.2" returns to "order.xml"
		// before it is placed in the target directory.
		string path = filePath.IndexOf(".failed.") > 0 ? StringUtil.SubstringRange(filePath, 0, filePath.IndexOf(".failed.")) : filePath;
		path = FileHelper.MoveToFolder(context, path, directory);
		// The original path, failure suffix included, is renamed to the path
		// FileHelper.MoveToFolder produced.
		FileHelper.Rename(filePath, path);
		return path;
	}

	public static string MarkFileAsFailed(RSBContext context, LocalSettingsFeed settings, string filePath, string tag)
	{
		// Attempt starts at 1 so a file failing for the first time gets the suffix ".1".
		int attempt = 1;
		string failedPath = "";
		try
		{
			string name = FileHelper.GetFileName(context, filePath);
			string tagName = FileHelper.IsEmpty(tag) ? "" : "." + tag;
			int failedIndex = name.IndexOf(".failed.");
			int etagIndex = name.IndexOf(".etag" + tagName);
			int msgidIndex = name.IndexOf(".msgid" + tagName);
			// First failure: any ".etag<tag>" or ".msgid<tag>" part is replaced. With tag "abc",
			// "order.xml.etag.abc" becomes "order.xml.failed.abc.1"; a plain "order.xml" with no
			// tag becomes "order.xml.failed.1".
			if (failedIndex == -1)
			{
				if (etagIndex > -1)
				{
					failedPath = FileHelper.Combine(FileHelper.GetDirectory(filePath), StringUtil.SubstringRange(name, 0, etagIndex) + ".failed" + tagName + ".1");
				}
				else if (msgidIndex > -1)
				{
					failedPath = FileHelper.Combine(FileHelper.GetDirectory(filePath), StringUtil.SubstringRange(name, 0, msgidIndex) + ".failed" + tagName + ".1");
				}
				else
				{
					failedPath = FileHelper.Combine(FileHelper.GetDirectory(filePath), name + ".failed" + tagName + ".1");
				}
			}
			else
			{
				// Later failures only raise the trailing number: "order.xml.failed.abc.1" has
				// extension ".1", so attempt becomes 2 and the name "order.xml.failed.abc.2".
				attempt = FileHelper.ToInt(FileHelper.GetExtension(filePath).Substring(1), 1);
				++attempt;
				failedPath = FileHelper.Combine(FileHelper.GetDirectory(filePath), string.Concat(FileHelper.GetNameWithoutExtension(context, name), ".", attempt));
			}
			FileHelper.Rename(filePath, failedPath);
			ManagedFile failedFile = new ManagedFile(failedPath);
			DateTime now = FileHelper.Now();
			// Stamping the current time restarts the retry clock that IsRetryDue and IsExpired
			// read.
			failedFile.SetLastWriteTime(EpochConverter.ToEpochMillis(now.Ticks));
			return failedPath;
		}
		catch (Exception ex)
		{
			RSBLogService ls = (RSBLogService)context.GetService("log.service");
			ls.LogError("File could not be marked as failed: " + FileHelper.GetErrorMessage(ex) + "\r\n\t" + filePath + " is unchanged.");
			// After logging, the original path is returned when no new name was built or the
			// original file still exists, so the caller gets whichever name is on disk.
			return FileHelper.IsEmpty(failedPath) || FileHelper.FileExists(filePath) ? filePath : failedPath;
		}
	}

	public static string GetEtag(RSBContext context, string filePath, string etag)
	{
		return MarkFileWithTag(context, filePath, etag, "etag");
	}

	public static string GetMessageId(RSBContext context, string filePath, string etag)
	{
		return MarkFileWithTag(context, filePath, etag, "msgid");
	}

	public static string MarkFileWithTag(RSBContext context, string filePath, string etag, string step)
	{
		string newFileName = "";
		try
		{
			string name = FileHelper.GetFileName(context, filePath);
			string etagName = FileHelper.IsEmpty(etag) ? "" : "." + etag;
			// A name that already holds ".<tag>" past its first character is left as it is. An
			// empty tag gives "", whose index is 0, so that case always goes on to rename.
			if (name.IndexOf(etagName) > 0)
				return filePath;
			if (name.IndexOf(".failed.") > -1 || name.IndexOf("." + step + ".") > -1)
				name = StripStatusSuffix(context, name);

			// StripStatusSuffix returns a bare file name, so the directory of the original path is
			// joined back on.
			newFileName = FileHelper.Combine(FileHelper.GetDirectory(filePath), name + "." + step + etagName);
			FileHelper.Rename(filePath, newFileName);
			return newFileName;
		}
		catch (Exception ex)
		{
			RSBLogService ls = (RSBLogService)context.GetService("log.service");
			ls.LogError("File could not marked as sent with ETag: " + FileHelper.GetErrorMessage(ex) + "\r\n\t" + filePath + " is unchanged.");
			// On failure the caller gets the new name only if one was built, else the original
			// path.
			return FileHelper.IsEmpty(newFileName) ? filePath : newFileName;
		}
	}

	public static RecordList CollectFiles(RSBContext context, LocalSettingsFeed settings, string path)
	{
		RecordList files = new RecordList();
		try
		{
			// Files held by the SharePoint file service are passed on as they are.
			object service = context.GetService("file.service");
			if (service != null && service.GetType().Assembly.FullName.StartsWith("RSSBus.SharePoint"))
			{
				files.Add(path);
			}
			else
			{
				ManagedFile file = new ManagedFile(path);
				if (!file.IsAccessible())
				{
					// Thrown inside the try, so it is logged like any other error and surfaces as
					// a TaskException.
					throw new RSBException("sendfile", "File or directory not found.");
				}
				if (file.IsDirectory())
				{
					files.Add(file.GetPath());
				}
				else if (file.Exists())
				{
					string[] entries = Directory.GetFiles(path);
					for (int i = 0; i < entries.Length; i++)
					{
						if (File.Exists(entries[i]))
							files.Add(entries[i]);
					}
				}
			}
		}
		catch (Exception ex)
		{
			RSBLogService ls = (RSBLogService)context.GetService("log.service");
			ls.LogError(ex);
			throw new TaskException(ex);
		}
		return files;
	}

	public static void SendMessage(string command, string arguments, ProtocolClient client, string filePath, FeedItemCallback item)
	{
		// Both shortcuts end in SendMessageAndExecute, with no event log flag and an empty error
		// message.
		SendMessageWithOptions(command, arguments, client, filePath, item, false);
	}

	public static void SendMessageWithOptions(string command, string arguments, ProtocolClient client, string filePath, FeedItemCallback item, bool writeEventLog)
	{
		SendMessageAndExecute(command, arguments, client, filePath, item, writeEventLog, "");
	}

	public static void SendMessageAndExecute(string command, string arguments, ProtocolClient client, string filePath, FeedItemCallback item, bool writeEventLog, string errorMessage)
	{
		arguments = ReplaceMessageMacros(arguments, client, filePath, item, writeEventLog, errorMessage);
		// Arguments are placed in StartProcess's first parameter and the expanded arguments in its
		// second, so "command" is the program path that gets launched.
		StartProcess(command, arguments);
	}

	public static void ExecuteWithMacros(string command, string arguments, MailboxClient client, string filePath, FeedItemCallback item)
	{
		arguments = ReplaceMacrosForMessage(arguments, client, filePath, item);
		StartProcess(command, arguments);
	}

	private static void StartProcess(string fullFilePath, string command)
	{
		// An empty program path skips the launch silently.
		if (!FileHelper.IsEmpty(fullFilePath))
		{
			try
			{
				var p = new Process();
				p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				FileInfo f = new FileInfo(fullFilePath);
				// The program starts in its own folder, with no window and without the shell, and
				// the call returns at once without waiting for it to exit.
				p.StartInfo.WorkingDirectory = f.Directory.FullName;
				if (command != null && command != "")
				{
					p.StartInfo.Arguments = command;
				}
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.FileName = fullFilePath;
				p.StartInfo.UseShellExecute = false;
				p.Start();
			}
			catch (Exception e)
			{
				var eMsg = "{0} could not be run: {1}";
				// Any launch error is rethrown as a plain Exception whose message names the
				// program and the cause.
				throw new Exception(FileHelper.FormatString(eMsg, new string[] { fullFilePath, FileHelper.GetErrorMessage(e) }));
			}
		}
	}

	public static string StripStatusSuffix(RSBContext context, string file)
	{
		file = FileHelper.GetFileName(context, file);
		// Each search finds the first occurrence; ".failed." wins over ".etag." and ".etag." over
		// ".msgid.", and the name is cut at the winning index, so "a.txt.msgid.77" becomes
		// "a.txt".
		int s1 = file.IndexOf(".failed.");
		int s2 = file.IndexOf(".etag.");
		int s3 = file.IndexOf(".msgid.");

		//if the file has the failed extension return it without the failed extension
		if (s1 != -1)
		{
			return StringUtil.SubstringRange(file, 0, s1);
		}
		//if the file has an etag return the file without the etag extension
		if (s2 >= 0)
		{
			return StringUtil.SubstringRange(file, 0, s2);
		}
		//if the file has a msgid return the file without the msgid extension
		else if (s3 >= 0)
		{
			return StringUtil.SubstringRange(file, 0, s3);
		}
		return file;
	}

	public static string EvaluateMacros(string command, ProtocolClient client, string filePath, FeedItemCallback item)
	{
		return ReplaceMessageMacros(command, client, filePath, item, false, "");
	}

	public static string ReplaceMessageMacros(string command, ProtocolClient client, string filePath, FeedItemCallback item, bool writeEventLog, string errorMessage)
	{
		// An empty or null command is returned unchanged, so no client value is read.
		if (FileHelper.IsEmpty(command))
			return command;

		//Replace standard macros
		command = FileHelper.ReplaceMacro(command, "%as2to%", QuoteValue(client.GetAuthToken()));
		command = FileHelper.ReplaceMacro(command, "%as2from%", QuoteValue(client.GetVersion()));
		command = FileHelper.ReplaceMacro(command, "%messageid%", QuoteValue(client.GetTargetState()));
		command = FileHelper.ReplaceMacro(command, "%errormessage%", QuoteValue(errorMessage));
		command = FileHelper.ReplaceMacro(command, "%filepath%", QuoteValue(client.GetLabelText()));
		command = FileHelper.ReplaceMacro(command, "%filesent%", QuoteValue(filePath));
		// %issynchronous% becomes the boolean text for "client.GetSource() is empty".
		command = FileHelper.ReplaceMacro(command, "%issynchronous%", QuoteValue(FileHelper.BoolToString(FileHelper.IsEmpty(client.GetSource()))));

		try
		{
			// Only the bare file name of filePath reaches %filename%; errors from the file and
			// date macros are rethrown as RSBException tagged "EvalMacros".
			return ReplaceFileMacros(command, FileHelper.GetFileNameOnly(filePath), item);
		}
		catch (Exception ex)
		{
			throw new RSBException("EvalMacros", FileHelper.GetErrorMessage(ex), ex);
		}
	}

	public static string ReplaceMacrosForMessage(string command, MailboxClient client, string filePath, FeedItemCallback item)
	{
		if (FileHelper.IsEmpty(command))
			return command;
		//Replace standard macros
		command = FileHelper.ReplaceMacro(command, "%as2to%", QuoteValue(client.GetPassword()));
		command = FileHelper.ReplaceMacro(command, "%as2from%", QuoteValue(client.GetUserName()));
		command = FileHelper.ReplaceMacro(command, "%messageid%", QuoteValue(client.GetContentType()));
		command = FileHelper.ReplaceMacro(command, "%logname%", QuoteValue(client.GetSubject()));
		command = FileHelper.ReplaceMacro(command, "%organization%", QuoteValue(FileHelper.Coalesce(item.ReadString("a2p:friendlyname"), "")));
		try
		{
			// These two macros are filled only when GetRawData is not null, and any exception
			// while reading them is ignored so the rest of the expansion still runs.
			if (client.GetRawData() != null)
			{
				command = FileHelper.ReplaceMacro(command, "%filenamewritten%", QuoteValue(client.GetLabel()));
				command = FileHelper.ReplaceMacro(command, "%filepath%", QuoteValue(client.GetLabel()));
			}
		}
		catch
		{
		}
		if (command.IndexOf("%subject%") >= 0)
		{
			int count = client.GetEntryCount();
			for (int i = 0; i < count; i++)
			{
				// The first entry whose name is exactly "subject", compared by case, supplies the
				// value; later entries with that name are ignored.
				if (String.Equals(client.GetEntryName(i), "subject"))
				{
					command = FileHelper.ReplaceMacro(command, "%subject%", QuoteValue(client.GetEntryValue(i)));
					break;
				}
			}
		}
		if (command.IndexOf("%attachments%") >= 0)
		{
			string fileNames = "";
			for (int i = 0; i < client.GetMessageCount(); i++)
			{
				// Each value is quoted on its own and followed by a space, and the final Trim
				// drops the trailing space, so two entries give "a.txt" "b c.txt" with quotes only
				// around the second.
				fileNames = fileNames + QuoteValue(client.GetMessageBody(i)) + " ";
			}
			command = FileHelper.ReplaceMacro(command, "%attachments%", fileNames.Trim());
		}

		// Unlike ReplaceMessageMacros, the full filePath is passed on, so %filename% receives the
		// whole path here.
		return ReplaceFileMacros(command, filePath, item);
	}

	public static string ReplaceFileMacros(string command, string file, FeedItemCallback item)
	{
		if (FileHelper.IsEmpty(command))
			return command;

		//Replace standard macros
		command = FileHelper.ReplaceMacro(command, "%organization%", QuoteValue(FileHelper.Coalesce(item.ReadString("a2p:friendlyname"), FileHelper.Coalesce(item.ReadString("a2p:orgname"), ""))));
		command = FileHelper.ReplaceMacro(command, "%filename%", QuoteValue(file));
		command = FileHelper.ReplaceMacro(command, "%shortdate%", QuoteValue(FileHelper.FormatShortDate(FileHelper.Now())));
		command = FileHelper.ReplaceMacro(command, "%longdate%", QuoteValue(FileHelper.FormatLongDate(FileHelper.Now())));
		// The regex macro runs before the date macro, and both read their parameter from the
		// string as it stands after the fixed macros above.
		command = ReplaceRegexFilename(command, file);
		// Date conversions.
		return ReplaceDateFormat(command);
	}

	public static string ReplaceRegexFilename(string wstr, string file)
	{
		// Only the first macro is handled, and the greedy group runs to the last "%" in the
		// string, so the string should hold at most one such macro.
		Regex rx = new Regex("%regexfilename:(.+)%");
		Match m = rx.Match(wstr);
		if (m.Success)
		{
			var rxFile = new Regex(m.Groups[1].Value);
			var mFile = rxFile.Match(file);
			// The group is used as a pattern against the file name: "%regexfilename:^\w+%" with
			// "order42.xml" yields "order42". No match inserts an empty string and the macro
			// disappears.
			wstr = wstr.Replace(m.Value, mFile.Value);
		}
		return wstr;
	}

	protected internal static string ReplaceDateFormat(string wstr)
	{
		Regex rx = new Regex("%dateformat:(.+)%");
		Match m = rx.Match(wstr);
		if (m.Success)
		{
			// The format text between "dateformat:" and the last "%" is applied to the local
			// current time through FileHelper.FormatDate; the value is not quoted.
			return wstr.Replace(m.Value, FileHelper.FormatDate(DateTime.Now, m.Groups[1].Value));
		}
		else
		{
			return wstr;
		}
	}

	private static string QuoteValue(string value)
	{
		if (value == null)
			value = "";
		// Quotes are added for empty values and for values holding "<", ">", a double quote or any
		// whitespace.
		bool quote = value.Length == 0 || value.IndexOf("<") >= 0 || value.IndexOf(">") >= 0 || value.IndexOf("\"") >= 0;
		for (int i = 0; !quote && i < value.Length; i++)
			quote = char.IsWhiteSpace(value[i]);
		StringBuilder sb = new StringBuilder();
		int slashes = 0;
		// Backslashes are counted and written only once the next character is known: before a
		// double quote each is doubled and one more escapes the quote, otherwise they stay as they
		// are. "a\"b" comes from a"b.
		foreach (char c in value)
		{
			if (c == '\\')
			{
				slashes++;
				continue;
			}
			if (c == '"')
				sb.Append('\\', slashes * 2 + 1);
			else
				sb.Append('\\', slashes);
			slashes = 0;
			sb.Append(c);
		}
		// Trailing backslashes are doubled only when a closing quote follows, so "C:\my dir\"
		// becomes "C:\my dir\\" inside quotes, while "C:\dir\" is left unquoted and unchanged.
		sb.Append('\\', quote ? slashes * 2 : slashes);
		value = sb.ToString();
		if (quote)
			value = "\"" + value + "\"";

		return value;
	}

	public static void SetSslUrl(string initPath, string certPath)
	{
		// A new client is built for each call and not kept; the certificate path is passed only
		// when given.
		ProtocolClient client = new ProtocolClient();
		client.SetLimit(300);
		if (!FileHelper.IsEmpty(certPath))
		{
			client.AppendText(certPath);
		}
		client.ReadAlias("GetSSLURL=" + initPath);
	}

	public static string GetRequestUrl(RSBContext context, string inSuffix)
	{
		try
		{
			HttpRequest r = GetHttpRequest(context);
			string InPath = "";
			string p = "80";
			string secureP = "443";
			string suffix = "";
			string result = "";

			// The URL is rebuilt from the current request: scheme, optional user info followed by
			// "@", host, then the port unless it is 80 or 443, whatever the scheme.
			string scheme = r.Url.Scheme;
			string port = r.Url.Port.ToString();
			string host = r.Url.Host;
			string id = r.Url.UserInfo;
			string requestPath = r.Path;
			// The directory keeps its trailing slash, so "/app/sub/page.aspx" gives "/app/sub/".
			string directory = StringUtil.SubstringRange(requestPath, 0, requestPath.LastIndexOf("/") + 1);
			InPath = scheme + "://";
			//Add ID to URL if specified.
			if (!FileHelper.IsEmpty(id))
			{
				InPath = InPath + id + "@";
			}
			InPath = InPath + host;
			//Leave out the default ports.
			if (!(port == p || port == secureP))
			{
				InPath = InPath + ":" + port;
			}
			if (FileHelper.IsEmpty(inSuffix))
			{
				result = InPath + directory;
			}
			else
			{
				suffix = inSuffix;
				if (suffix.StartsWith("~"))
				{
					InPath = InPath + r.ApplicationPath;
					if (!InPath.EndsWith("/"))
					{
						InPath = InPath + "/";
					}
					suffix = FileHelper.Replace(suffix, "~/", "");
				}
				else
				{
					// Any other suffix is relative to the current request directory, with one
					// leading slash removed first.
					if (suffix.StartsWith("/"))
					{
						suffix = StringUtil.SubstringFrom(suffix, 1);
					}
					InPath = InPath + directory;
				}
				string[] valueParts = FileHelper.Split(suffix, false, "?");
				result = InPath + valueParts[0];
				if (valueParts.Length > 1)
				{
					result = result + "?" + valueParts[1];
				}
			}
			return result;
		}
		catch (Exception)
		{
			// Every error, including no current request, is reported with this message.
			throw new TaskException("The HttpContext cannot be null.");
		}
	}

	public static string BuildXmlElement(string tag, string text)
	{
		return "<" + tag + ">" + text + "</" + tag + ">" + FileHelper.NewLine;
	}

	public static string MoveFileToFolder(RSBContext context, bool passed, string filePath, string successDirectory, string otherDirectory, string failureDirectory, string trackerDirectory, LocalSettingsFeed settings)
	{
		string newFilePath = "";
		string name = "";
		try
		{
			name = FileHelper.GetFileName(context, filePath);
			// Everything up to the first dot of the name is dropped as the tracker prefix:
			// "abc.order.xml" goes to the success or failure folder as "order.xml".
			newFilePath = FileHelper.MoveToFolder(context, StringUtil.SubstringFrom(name, name.IndexOf(".") + 1), passed ? successDirectory : failureDirectory);
			FileHelper.Rename(filePath, newFilePath);
			if (!passed)
			{
				string etag = null;
				int etagIndex = newFilePath.IndexOf(".etag.");
				int msgidIndex = newFilePath.IndexOf(".msgid.");
				// The tag is the text after ".etag." (6 characters) or ".msgid." (7 characters),
				// so "order.xml.msgid.77" gives "77" and MarkFileAsFailed renames it
				// "order.xml.failed.77.1".
				if (etagIndex > -1)
				{
					etag = StringUtil.SubstringFrom(newFilePath, etagIndex + 6);
				}
				else if (msgidIndex > -1)
				{
					etag = StringUtil.SubstringFrom(newFilePath, msgidIndex + 7);
				}
				newFilePath = MarkFileAsFailed(context, settings, newFilePath, etag);
				// The tracker file named by the dropped prefix ("abc") is removed from
				// trackerDirectory after a failure.
				string trackerName = StringUtil.SubstringRange(name, 0, name.IndexOf("."));
				new ManagedFile(FileHelper.Combine(trackerDirectory, trackerName)).TryDelete();
			}
			else
			{
				string statusMarkedFilePath = newFilePath;
				// On success the ".failed." and then ".msgid." suffixes are cut off; an ".etag."
				// suffix stays in the name.
				int index = newFilePath.IndexOf(".failed.");
				if (index > -1)
				{
					statusMarkedFilePath = StringUtil.SubstringRange(statusMarkedFilePath, 0, index);
				}
				index = statusMarkedFilePath.IndexOf(".msgid.");
				if (index > -1)
				{
					statusMarkedFilePath = StringUtil.SubstringRange(statusMarkedFilePath, 0, index);
				}
				FileHelper.Rename(newFilePath, statusMarkedFilePath);
				newFilePath = statusMarkedFilePath;
			}
			return newFilePath;
		}
		catch (Exception ex)
		{
			RSBLogService ls = (RSBLogService)context.GetService("log.service");
			ls.LogError(FileHelper.FormatString("ERROR: {0}", new string[] { FileHelper.GetErrorMessage(ex) }));
			if (settings.IsLogDebug())
			{
				RSBLogService debugLog = (RSBLogService)context.GetService("log.service");
				debugLog.Log("debug", "File " + name + " could not be moved to " + newFilePath + ": " + FileHelper.GetErrorMessage(ex));
			}
			// Null tells ProcessPendingFiles that the move failed, so it keeps the marker file.
			return null;
		}
	}

	public static void ProcessPendingFiles(RSBContext context, string location, string searchDirectory, string successDirectory, string otherDirectory, string failureDirectory, LocalSettingsFeed settings)
	{
		string[] inboundFiles = FileHelper.ListFiles(location, "*.rcv");
		for (int i = 0; i < inboundFiles.Length; i++)
		{
			// The marker's name up to its first dot is the tracker prefix: "abc.rcv" gives "abc",
			// which selects "abc.*" in searchDirectory.
			string extensionLess = FileHelper.GetNameWithoutExtension(context, inboundFiles[i]);
			if (extensionLess.IndexOf(".") >= 0)
			{
				extensionLess = StringUtil.SubstringRange(extensionLess, 0, extensionLess.IndexOf("."));
			}
			string[] matches = FileHelper.ListFiles(searchDirectory, extensionLess + ".*");
			try
			{
				bool moved = true;
				for (int j = 0; j < matches.Length; j++)
				{
					if (MoveFileToFolder(context, true, matches[j], successDirectory, otherDirectory, failureDirectory, location, settings) == null)
						moved = false;
				}
				// The marker is deleted only when every matching file was moved; a thrown error is
				// swallowed so the remaining markers are still processed.
				if (moved)
					FileHelper.DeleteFile(inboundFiles[i]);
			}
			catch
			{
			}
		}
		// "*.fail" markers follow the same steps but send their files down the failure path of
		// MoveFileToFolder.
		string[] outboundFiles = FileHelper.ListFiles(location, "*.fail");
		for (int i = 0; i < outboundFiles.Length; i++)
		{
			string extensionLess = FileHelper.GetNameWithoutExtension(context, outboundFiles[i]);
			if (extensionLess.IndexOf(".") >= 0)
			{
				extensionLess = StringUtil.SubstringRange(extensionLess, 0, extensionLess.IndexOf("."));
			}
			string[] matches = FileHelper.ListFiles(searchDirectory, extensionLess + ".*");
			try
			{
				bool moved = true;
				for (int j = 0; j < matches.Length; j++)
				{
					if (MoveFileToFolder(context, false, matches[j], successDirectory, otherDirectory, failureDirectory, location, settings) == null)
						moved = false;
				}
				if (moved)
					FileHelper.DeleteFile(outboundFiles[i]);
			}
			catch
			{
			}
		}
	}

	public static int GetCertificateType(string path)
	{
		string extension = FileHelper.GetExtension(path);
		// Extensions are compared ignoring case; ".pem" and every unmatched extension give the
		// same code, 6.
		if (StringUtil.EqualsIgnoreCase(extension, ".pfx") || StringUtil.EqualsIgnoreCase(extension, ".p12"))
			return 2;
		if (StringUtil.EqualsIgnoreCase(extension, ".crt") || StringUtil.EqualsIgnoreCase(extension, ".cer"))
			return 8;
		if (StringUtil.EqualsIgnoreCase(extension, ".p7b"))
			return 11;
		if (StringUtil.EqualsIgnoreCase(extension, ".pem"))
			return 6;
		return 6;
	}

	public static string GetResourceString(string name, string resourceFile, string culture)
	{
		if (FileHelper.IsEmpty(name) || FileHelper.IsEmpty(resourceFile))
			return "";
		string key = resourceFile;
		try
		{
			ResourceManager manager = null;
			// Each resource file gets one ResourceManager, created on first use from this assembly
			// and reused afterwards.
			if (resourceManagers.ContainsKey(key))
			{
				manager = (ResourceManager)resourceManagers.GetValue(key);
			}
			else
			{
				manager = new ResourceManager("RSSBus.As2connectOps.resx." + resourceFile, typeof(As2Helper).Assembly);
				resourceManagers.SetValue(key, manager);
			}
			// An empty culture uses the current UI culture; any error, such as an unknown culture
			// name or a missing resource set, returns the requested name itself.
			return manager.GetString(name, FileHelper.IsEmpty(culture) ? CultureInfo.CurrentUICulture : new CultureInfo(culture));
		}
		catch (Exception)
		{
			return name;
		}
	}
	}
}
