/*
 * Defines the settings, transfer steps and helpers for an S3 port, and an operation that fills a
 * port's send folder with test files. S3Profile keeps its settings under lowercase keys, maps them
 * to stored property names and fills in defaults when loading or saving. SendFile takes the files
 * waiting in the port's send folder, uploads each one through ConnectionString.PutObject, records
 * a status, log and trail entry per file, and throws one S3 error at the end if any upload failed.
 * The X12 CreateTestFiles override can wrap test content in ISA/GS headers and GE/IEA trailers
 * built from the port's X12 settings.
 */
using System;
using System.Collections;
using System.IO;
using MelmeTro.Channels;
using MelmeTro;
namespace QuadeRix
{
public class S3Profile : Port2
{
	public S3Profile(String dataPath, String portId) : base(dataPath, portId)
	{
		// Every S3 port created through this constructor is tagged with the "S3" port type before
		// any value is read.
		SetPortType("S3");
	}
	/// <summary>
	/// Maps each lowercase setting key to the property name that MapKey returns for it; keys not
	/// listed here fall through to the base mapping.
	/// </summary>
	public static TypedTable<string, string> PropertyNames;
	/// <summary>
	/// Holds the default text for each key; after the static constructor runs, every key in
	/// PropertyNames has an entry here, and keys with no explicit default get "".
	/// </summary>
	public static TypedTable<string, string> DefaultValues;
	static S3Profile()
	{
		PropertyNames = new TypedTable<string, string>();
		DefaultValues = new TypedTable<string, string>();
		PropertyNames.Put("bucketname", "BucketName");
		PropertyNames.Put("timeout", "Timeout");
		PropertyNames.Put("sslclientcertpassword", "SSLClientCertPassword");
		PropertyNames.Put("uploaddirectory", "UploadDirectory");
		PropertyNames.Put("downloaddirectory", "DownloadDirectory");
		PropertyNames.Put("downloadfilemask", "DownloadFileMask");
		PropertyNames.Put("overwritelocal", "OverwriteLocal");
		PropertyNames.Put("deletedownloaded", "DeleteDownloaded");
		PropertyNames.Put("automationupload", "AutomationUpload");
		PropertyNames.Put("automationdownload", "AutomationDownload");
		PropertyNames.Put("automationdownloadinterval", "AutomationDownloadInterval");
		PropertyNames.Put("usessl", "UseSSL");
		PropertyNames.Put("sslservercert", "SSLServerCert");
		PropertyNames.Put("uploadsyncmodel", "UploadSyncModel");
		PropertyNames.Put("downloadsyncmodel", "DownloadSyncModel");
		PropertyNames.Put("accesskey", "AccessKey");
		PropertyNames.Put("secretkey", "SecretKey");
		PropertyNames.Put("accesspolicy", "AccessPolicy");
		PropertyNames.Put("region", "Region");
		PropertyNames.Put("usevirtualhosting", "UseVirtualHosting");
		PropertyNames.Put("encryptionpassword", "EncryptionPassword");
		PropertyNames.Put("localfilescheme", "LocalFileScheme");
		PropertyNames.Put("maxfilestoupload", "MaxFilesToUpload");
		PropertyNames.Put("recursesubdirectories", "RecurseSubDirectories");
		DefaultValues.Put("timeout", "60");
		DefaultValues.Put("overwritelocal", "False");
		DefaultValues.Put("deletedownloaded", "False");
		DefaultValues.Put("automationupload", "False");
		DefaultValues.Put("automationdownload", "False");
		DefaultValues.Put("automationdownloadinterval", "60");
		DefaultValues.Put("uploadsyncmodel", "None");
		DefaultValues.Put("downloadsyncmodel", "None");
		DefaultValues.Put("accesspolicy", "Private");
		DefaultValues.Put("recursesubdirectories", "False");
		DefaultValues.Put("usessl", "False");
		DefaultValues.Put("usevirtualhosting", "False");
		// Walks a copy of the PropertyNames keys so that any key without an explicit default gets
		// an empty one. For example, "bucketname" has no default above and ends up mapped to "".
		object keys = FileUtils.CopyMap<string, string>(PropertyNames);
		while (((ListCursor)keys).HasNext())
		{
			string key = (string)((ListCursor)keys).Next();
			if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(DefaultValues, key, 532, 'ɏ'))
			{
				DefaultValues.Put(key, "");
			}
		}
	}
	public string BucketName()
	{
		// Returns "" when the bucket name is not set.
		return FileUtils.DefaultIfEmpty(GetValue("bucketname"), "");
	}
	public new int GetPendingInfoFolder()
	{
		// Reads the "timeout" setting as an integer, falling back to 60 when it is missing or not
		// numeric.
		return FileUtils.ParseIntOrDefault(GetValue("timeout"), 60);
	}
	public bool UseSsl()
	{
		return FileUtils.ParseBool(GetValue("usessl"), false);
	}
	public string SslServerCert()
	{
		// A value matching "*" is passed through unchanged. Any other value, including "", is
		// resolved as a path relative to the port's data directory.
		string cert = FileUtils.DefaultIfEmpty(GetValue("sslservercert"), "");
		if (TextHelper2.Matches<string, string>(cert, "*", 137, 190))
		{
			cert = "*";
		}
		else
		{
			// Uses base.DataDirectory because this class hides DataDirectory with a member that
			// returns an int.
			cert = DbHelper.ResolvePath(base.DataDirectory(), cert);
		}
		return cert;
	}
	public string EncryptionPassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("encryptionpassword"), "");
	}
	public string ResolveBlankSetting()
	{
		return FileUtils.DefaultIfEmpty(GetValue(""), "");
	}
	public new int GetPendingFolder()
	{
		// A result of -1 means no MaxFilesToUpload value was given; SendFile applies a limit only
		// when this is above zero.
		return FileUtils.ParseIntOrDefault(GetValue("maxfilestoupload"), -1);
	}
	public new bool GetSendFolder()
	{
		// Reads RecurseSubDirectories and returns false unless it parses as true; it hides a Port2
		// member of the same name.
		return FileUtils.ParseBool(GetValue("recursesubdirectories"), false);
	}
	public new int DataDirectory()
	{
		// Returns the automation download interval in the same units as stored, defaulting to 60.
		// This hides Port2's DataDirectory, so base code that needs the path must call it through
		// base.
		return FileUtils.ParseIntOrDefault(GetValue("automationdownloadinterval"), 60);
	}
	public void SetLastDownloadTimestamp(FlexibleDateTime timestamp)
	{
		// The timestamp is stored under "lastdownloadtimestamp", which is not in PropertyNames, so
		// its key is mapped by the base class.
		SetValue("lastdownloadtimestamp", EdiHelpers.FormatAsString<object>(timestamp, 'Ù', 159));
	}
	public new string GetReceiveFolder()
	{
		return FileUtils.DefaultIfEmpty(GetValue("uploadsyncmodel"), "");
	}
	public string DownloadSyncModel()
	{
		return FileUtils.DefaultIfEmpty(GetValue("downloadsyncmodel"), "");
	}
	public new string GetSettings()
	{
		// An empty mask becomes "*", so every file matches when no mask is set.
		return FileUtils.DefaultIfEmpty(GetValue("downloadfilemask"), "*");
	}
	public new bool GetSentFolder()
	{
		// Reads DeleteDownloaded, defaulting to false.
		return FileUtils.ParseBool(GetValue("deletedownloaded"), false);
	}
	public new string GetSentSubfolder()
	{
		// Reads DownloadDirectory. SendFile calls Port2's own GetSentSubfolder through a Port2
		// cast, so it does not reach this member.
		return FileUtils.DefaultIfEmpty(GetValue("downloaddirectory"), "");
	}
	public string UploadDirectory()
	{
		return FileUtils.DefaultIfEmpty(GetValue("uploaddirectory"), "");
	}
	public string LocalFileScheme()
	{
		return FileUtils.DefaultIfEmpty(GetValue("localfilescheme"), "");
	}
	public bool OverwriteLocal()
	{
		return FileUtils.ParseBool(GetValue("overwritelocal"), false);
	}
	public bool AutomationUpload()
	{
		return FileUtils.ParseBool(GetValue("automationupload"), false);
	}
	public bool AutomationDownload()
	{
		return FileUtils.ParseBool(GetValue("automationdownload"), false);
	}
	public FlexibleDateTime LastDownloadTimestamp()
	{
		// A missing or unparsable value gives FlexibleDateTime(0L) rather than null, so callers
		// always get a timestamp to compare against.
		return (FlexibleDateTime)FileUtils.ParseFlexibleDateOrDefault(GetValue("lastdownloadtimestamp"), new FlexibleDateTime(0L));
	}
	public string AccessKey()
	{
		return FileUtils.DefaultIfEmpty(GetValue("accesskey"), "");
	}
	public string SecretKey()
	{
		return FileUtils.DefaultIfEmpty(GetValue("secretkey"), "");
	}
	public string AccessPolicy()
	{
		return FileUtils.DefaultIfEmpty(GetValue("accesspolicy"), "");
	}
	public string Region()
	{
		return FileUtils.DefaultIfEmpty(GetValue("region"), "");
	}
	public bool UseVirtualHosting()
	{
		return FileUtils.ParseBool(GetValue("usevirtualhosting"), false);
	}
	protected override string MapKey(string key)
	{
		// Null or empty keys are returned unchanged. Listed lowercase keys map to their property
		// name, for example "usessl" to "UseSSL", and any other key goes to the base mapping.
		if (FileUtils.IsNullOrEmpty(key))
		{
			return key;
		}
		else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(PropertyNames, key, 104, '3'))
		{
			return PropertyNames.Get(key);
		}
		return base.MapKey(key);
	}
	protected override void PrepareSave()
	{
		// Defaults are merged before the base save runs, so a saved profile carries every known
		// key.
		AddMissing(DefaultValues);
		base.PrepareSave();
	}
	protected override void OnLoaded()
	{
		// Defaults are also merged after loading, before base OnLoaded runs, so getters see a
		// value for every key even in files saved without them.
		AddMissing(DefaultValues);
		base.OnLoaded();
	}
	protected override string GetSectionName()
	{
		// Returns null for the section name; base code decides what that means.
		return null;
	}
}
/// <summary>
/// Holds one object listing entry; the trailing comments on each field give its meaning.
/// </summary>
internal sealed class S3Entity
{
	internal String ObjectName; //Object Name.
	internal String ObjectModifiedDate; //Object modified date.
	internal long ObjectSize; //Object size.
	internal String ETag; //ETag
	internal String OwnerId; //Owner Id
	internal String OwnerName; //Owner name
	internal String UploadId; //UploadId
	internal String OtherData; //Other data.
	/// <summary>
	/// Declared with new rather than override, so this text form is used only when it is called on
	/// an S3Entity-typed reference. It lists every field in the form S3Entity{objectName='...',
	/// ...}.
	/// </summary>
	public new string ToString()
	{
		object[] parts = new object[] { "S3Entity{objectName='", ObjectName, '\'', ", objectModifiedDate='", ObjectModifiedDate, '\'', ", objectSize=", ObjectSize, ", ETag='", ETag, '\'', ", ownerId='", OwnerId, '\'', ", ownerName='", OwnerName, '\'', ", uploadId='", UploadId, '\'', ", otherData='", OtherData, '\'', '}' };
		return MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 518, 'Ʌ') as string;
	}
}
}
namespace MelmeTro.S3portOps
{
using QuadeRix;
public class SendFile : S3TransferBase, RSBOperation
{
	public SendFile()
	{
		// "upload" also becomes part of the error code built by S3Helpers.CreateS3Exception,
		// giving "s3:upload".
		OperationName = "upload";
		DisplayName = "Upload";
	}
	public string Info()
	{
		return "<rsb:info desc='Upload a file from the MelmeTro server to the remote SFTP server.'><input name=portid desc='Port ID' required=true /><input name='file' desc='The file name.'><input name='isauto' desc='Is automation.' def='false'><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
	}
	public void Exec(RSBContext context)
	{
		// License information is gathered before the port is read or any transfer starts.
		MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
		RSBLogService logService = (RSBLogService)context.GetService("log.service");
		logService.Log("debug", "S3 upload executing.");
		// The port must be an S3Profile, or the cast throws.
		S3Profile profile = (S3Profile)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
		bool isAuto = FileUtils.ParseBool(context.GetInput("isauto"), false);
		// Automated calls are refused when the profile has AutomationUpload turned off. Manual
		// calls (isauto false or missing) skip this check.
		if (isAuto && !profile.AutomationUpload())
		{
			throw new BusException("This partner profile does not support file uploads!");
		}
		Initialize(context);
	}
	protected internal override void ExecuteCore()
	{
		// The cast to Port2 picks Port2's send-folder member, not S3Profile's bool member of the
		// same name.
		string folder = ((Port2)PortSettings).GetSendFolder();
		object file = Context.GetInput("file");
		// A specific file name narrows the scan to that file. An empty name or one matching "*"
		// keeps the whole send folder.
		if (!(FileUtils.IsNullOrEmpty((string)file) || TextHelper2.Matches<string, string>((string)file, "*", 726, 737)))
		{
			string sendFolder = folder;
			folder = FileUtils.CombineRelativePath(folder, (string)file);
			// Rejects names such as "..\\other.txt" that would resolve outside the send folder.
			if (!IsWithinFolder(sendFolder, folder))
			{
				throw new BusException("The file [" + (string)file + "] is not inside the send folder of the port.");
			}
		}
		// The returned list decides the upload order; excluded extensions and the license flag are
		// applied when the list is built.
		TypedList<MimeMessage3> files = (TypedList<MimeMessage3>)As2Connector.GetFilesReadyToSend(PortId, folder, PortSettings.GetExcludedExtensions(), IsLicensed);
		int maxFiles = PortSettings.GetPendingFolder();
		int successCount = 0; //Success file count.
		string errorMessage = null;
		// The remote prefix is normalized before the loop: a value that matches "/" has its first
		// character dropped, and a trailing "/" is added when the suffix check fails, so file
		// names can be joined straight onto it. An empty setting stays empty and files go to the
		// bucket root.
		object remoteDirectory = PortSettings.UploadDirectory();
		if (!FileUtils.IsNullOrEmpty((string)remoteDirectory))
		{
			remoteDirectory = FileUtils.FirstNonEmpty((string)remoteDirectory, "\\", "/");
			if (TextHelper2.Matches<string, string>(remoteDirectory as string, "/", 195, 251))
			{
				remoteDirectory = TextCodec.Substring((string)remoteDirectory, 1, EncodeStream.GetStringLength<string>((string)remoteDirectory, 522, 573));
			}
			if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>((string)remoteDirectory, "/", 739, '˾'))
			{
				remoteDirectory = PathAndCryptoSupport.JoinPaths<string, string>((string)remoteDirectory, "/", 951, 912);
			}
		}
		for (int index = 0; index < files.CountItems(); index++)
		{
			// Only successful uploads count toward the limit. For example, with MaxFilesToUpload 2
			// and the first of three files failing, files two and three are still tried. A limit
			// of 0 or -1 never stops the loop.
			if (maxFiles > 0 && successCount == maxFiles) //If it's uploaded MaxFilesToUpload files, finish.
			{
				break;
			}
			MimeMessage3 message = files.PeekAt(index);
			// In automation runs, files still inside the safe interval, or not yet due for another
			// attempt, are skipped without a status, log or output row.
			if (IsAutomation && !As2Connector.IsTimedOut(message.GetSourcePath(), PortSettings.GetSafeInterval()))
			{
				continue;
			}
			// The retry interval setting is multiplied by 60 before it is passed on.
			if (IsAutomation && !As2Connector.ShouldRetryDelivery(message, PortSettings.GetAutomationMaxAttempts(), PortSettings.GetAutomationRetryInterval() * 60, 1))
			{
				continue;
			}
			object lockFile = FileLockHelper.ReadLockedFile(Context, PortSettings.GetLockFolder(), message.GetSourcePath());
			// An empty lock result is taken to mean another process is handling the file. A
			// "sending" row is output and the file is left alone, so no status or trail is written
			// for it.
			if (FileUtils.IsNullOrEmpty((string)lockFile))
			{
				string skipMessage = TransferPump.ReplaceText<string, string, string>("[", message.GetSourcePath(), "] is translating already, so skip.", 'Ä', 'Ï') as string;
				RSBLogService logService = (RSBLogService)Context.GetService("log.service");
				if (logService != null)
				{
					logService.Log("Debug", skipMessage);
				}
				Context.SetOutput("result", "sending");
				Context.SetOutput("exmessage", skipMessage);
				Context.PushItem();
				continue;
			}
			// Status stays 0 until the upload either succeeds (2) or throws (3); the finally block
			// writes whichever value applies.
			int status = 0;
			string errorText = "";
			try
			{
				ConnectionString.SetContentType(message.GetContentType());
				WriteLog(As2Connector.ExecuteBeforeSend(Context, (Port2)PortSettings, message));
				WriteLog(TransferPump.ReplaceText<string, string, string>("Start to upload ", message.GetFileName(), " ...", 'Ǿ', 'ǵ'));
				Stream body = message.GetBodyStream();
				// The inner finally closes the body stream whether PutObject succeeds or throws.
				try
				{
					ConnectionString.SetContentStream(body);
					// The object key is the normalized remote prefix joined with the local file
					// name.
					ConnectionString.PutObject(PathAndCryptoSupport.JoinPaths<string, string>(remoteDirectory as string, message.GetFileName(), 616, 591));
				}
				finally
				{
					IoHelper.CloseStream<Stream>(body, '1', 58);
				}
				status = 2;
				successCount++;
				WriteLog(PathAndCryptoSupport.JoinPaths<string, string>(message.GetFileName(), " uploaded successfully.", 625, 598));
			}
			catch (Exception ex)
			{
				status = 3;
				errorText = FileUtils.ExceptionMessage(ex);
				WriteLog(errorText);
				// Only the last failure's text is kept. The loop goes on to the next file, and
				// this text is thrown once all files are done.
				errorMessage = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Error sending to [", PortId, "]: ", errorText, '\u0080', 164) as string;
				// The finally block below still runs for a failed file, so its status, trail log,
				// after-send hook, lock release and output row are all written.
				continue;
			}
			finally
			{
				As2Connector.ApplySendStatus(PortSettings, message, status, null);
				// The cast to Port2 again picks Port2's GetSentSubfolder, not S3Profile's
				// same-named member that returns the download directory.
				WriteTrailLog(((Port2)PortSettings).GetSentSubfolder(), message, 1, status);
				WriteLog(As2Connector.RunAfterSend(Context, (Port2)PortSettings, message, errorText));
				// Only a lock that was actually taken is released.
				if (!FileUtils.IsNullOrEmpty(lockFile as string))
				{
					FileLockHelper.ReleaseLock(Context, lockFile as string);
				}
				Context.SetOutput("result", FileUtils.IntToString(status));
				Context.SetOutput("messageid", message.GetMessageId());
				Context.PushItem();
			}
		}
		// The exception is thrown only after every file has been tried and had its output row
		// pushed.
		if (!FileUtils.IsNullOrEmpty(errorMessage))
		{
			throw S3Helpers.CreateS3Exception(OperationName, errorMessage);
		}
	}
	private static bool IsWithinFolder(string baseFolder, string path)
	{
		char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		// Both paths are made full and given exactly one trailing separator, and the result must
		// start with the root, ignoring case. For example, root "C:\\send" and path "C:\\sendx\\a"
		// become "C:\\send\\" and "C:\\sendx\\a\\", which do not match, so the path is rejected.
		// An empty argument stands for the current directory.
		string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators) + Path.DirectorySeparatorChar;
		return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
	}
	protected internal override void OnBeforeExecute()
	{
		// Opens the operation's log file before execution starts.
		CreateLogFile(1);
	}
	internal sealed class TransferState
	{
		internal IFactory Profile;
	}
}
}
namespace QuadeRix
{
public class S3Helpers
{
	public const string PortIdInputDefinition = "<input name=portid desc='Port ID' required=true />";
	public const string S3Prefix = "s3";
	public const string SyncNone = "None";
	public const string SyncNormal = "Normal";
	public const string SyncMirror = "Mirror";
	public static MelmeTro.RSBException CreateS3Exception(string operation, string message)
	{
		// The error code is "s3:" followed by the operation name, so a failed upload raises
		// "s3:upload" with the collected message.
		object exception = new MelmeTro.RSBException(PathAndCryptoSupport.JoinPaths<string, string>("s3:", operation, 215, 240), message);
		return (MelmeTro.RSBException)exception;
	}
	public static void ConfigureProxy(CloudConnection connection, ConnectionProfile profile, S3Profile s3Profile)
	{
		object proxyType = TransferEventsBase.EncodeValue<string>(profile.ProxyType(), 'ã', 248);
		string proxyHost = profile.ProxyHost();
		object proxyUser = profile.ProxyUser();
		object proxyPassword = profile.ProxyPassword();
		// An empty proxy type or one matching "none" leaves the connection untouched. The proxy
		// type, and a default port when none is configured, are set only for tunnel (type 1, port
		// 80), socks4 (type 2, port 1080) and socks5 (type 3, port 1080). Any other non-empty type
		// still gets the host, user and password.
		if (!FileUtils.IsNullOrEmpty((string)proxyType) && !TextHelper2.Matches<string, string>("none", proxyType as string, 874, 861))
		{
			if (TextHelper2.Matches<string, string>("tunnel", proxyType as string, 575, 520))
			{
				connection.SetProxyType(1);
				connection.SetProxyPort(profile.ProxyPort(80));
			}
			else if (TextHelper2.Matches<string, string>("socks4", (string)proxyType, 917, 930))
			{
				connection.SetProxyType(2);
				connection.SetProxyPort(profile.ProxyPort(1080));
			}
			else if (TextHelper2.Matches<string, string>("socks5", proxyType as string, 860, 875))
			{
				connection.SetProxyType(3);
				connection.SetProxyPort(profile.ProxyPort(1080));
			}
			connection.SetProxyServer(proxyHost);
			connection.SetProxyUser((string)proxyUser);
			connection.SetProxyPassword(proxyPassword as string);
		}
	}
	public S3Helpers()
	{
	}
}
}
namespace MelmeTro.S3portOps
{
using QuadeRix;
public class WebStart : RSBOperation
{
	public string Info()
	{
		return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
	}
	/// <summary>
	/// Does nothing when the web application starts.
	/// </summary>
	public void Exec(RSBContext context)
	{
	}
}
}
namespace MelmeTro.PortOps
{
using QuadeRix;
public class CreateTestFiles : RSBOperation
{
	public virtual string Info()
	{
		return "<rsb:info title=\"CreateTestFiles\"  description=\"Create a set of test files for a port. The resulting path of the created file will be supplied in the output of the service.\">\n    <input  name=\"PortId\"          desc=\"The id of the port.\" required=\"true\" />\n    <output name=\"SourceFile\"      desc=\"The full path of the source file.\" />\n    <output name=\"DestinationFile\" desc=\"The full path of the destination file.\" />\n  </rsb:info>";
	}
	public virtual void Exec(RSBContext context)
	{
		Port2 port = Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
		// A port with an empty send folder gets no test files and no output rows.
		if (!FileUtils.IsNullOrEmpty(port.GetSendFolder()))
		{
			// Ports deriving from ConnectionSettingsBase are passed to a per-type operation whose
			// name is built from the port type and "portCreateTestFiles", and this method then
			// returns without writing anything itself.
			if (port is ConnectionSettingsBase)
			{
				context.Call(PathAndCryptoSupport.JoinPaths<string, string>(TransferEventsBase.EncodeValue<string>(port.GetPortType(), 'κ', 929), "portCreateTestFiles", 900, 931));
				return;
			}
			ExecuteFor(context, port as Port2);
		}
	}
	protected internal virtual void ExecuteFor(RSBContext context, Port2 port)
	{
		// A null port is loaded from the "portid" input, as the X12 override's Exec requires.
		if (port == null)
		{
			port = Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
		}
		object testFolder = port.GetTestFolder();
		// The test folder is resolved relative to the web application's root path.
		object testPath = FileUtils.CombineRelativePath(context.MapPath("~/"), (string)testFolder);
		try
		{
			// Each file found by this call is copied into the send folder under its own file name.
			// Its content comes from BuildFileName, and its last-modified time is copied from the
			// source. One output row with both full paths is pushed per file.
			object files = FileUtils.SplitString((string)testPath, "*.*");
			for (int index = 0; index < ((string[])files).Length; index++)
			{
				IComparable destination = FileUtils.CombineRelativePath(port.GetSendFolder(), FileUtils.GetFileName3(context, ((string[])files)[index]));
				object content = BuildFileName((files as string[])[index], port);
				FileUtils.WriteText(context, content as string, (string)destination, false);
				object sourceInfo = new FileInfoWrapper(((string[])files)[index]);
				object destinationInfo = new FileInfoWrapper((string)destination);
				(destinationInfo as FileInfoWrapper).SetLastModified((sourceInfo as FileInfoWrapper).GetLastModified());
				context.SetOutput("sourcefile", (sourceInfo as FileInfoWrapper).GetPath());
				context.SetOutput("destinationfile", (destinationInfo as FileInfoWrapper).GetPath());
				context.PushItem();
			}
		}
		catch (Exception ex)
		{
			// Any failure, including one partway through the file list, is rethrown as a
			// BusException carrying only the message, and files already written stay in place.
			throw new BusException(FileUtils.ExceptionMessage((Exception)ex));
		}
	}
	protected internal virtual string BuildFileName(string file, Port2 port)
	{
		// By default the file is copied unchanged; subclasses can rewrite the content here.
		return FileUtils.ReadAllText(file);
	}
}
}
namespace MelmeTro.X12portOps
{
using QuadeRix;
using MelmeTro.PortOps;
public class CreateTestFiles : MelmeTro.PortOps.CreateTestFiles, RSBOperation
{
	public override string Info()
	{
		return base.Info();
	}
	public override void Exec(RSBContext context)
	{
		// Skips the base Exec's send-folder check and per-type dispatch, and loads the port inside
		// ExecuteFor.
		ExecuteFor(context, null);
	}
	protected internal override string BuildFileName(string file, Port2 port)
	{
		// The port must be X12Settings, or the as-cast gives null and this call throws. Content is
		// wrapped in envelopes only when the automation mode is 1; any other mode returns the file
		// text unchanged.
		if ((port as X12Settings).GetAutomationMode() == 1)
		{
			object content = FileUtils.ReadAllText(file);
			// The text taken from the content starting at index 3 is used to look up the
			// functional identifier code for the GS segment.
			IEnumerable transactionCode = TextCodec.Substring((string)content, 3, 6);
			object authQualifier = (port as X12Settings).DataDirectory();
			IEnumerable authInfo = (port as X12Settings).Save();
			IComparable securityQualifier = ((X12Settings)port).IsaSecurityQualifier();
			IComparable securityInfo = (port as X12Settings).GetSentFolder();
			IEnumerable senderQualifier = ((X12Settings)port).GetDataElementSeparator();
			IComparable senderId = (port as X12Settings).GetXmlSuffix();
			IEnumerable receiverQualifier = (port as X12Settings).IsaReceiverIdQualifier();
			IComparable receiverId = ((X12Settings)port).GetRouteAcksToPort();
			IComparable interchangeDate = (port as X12Settings).GetPortType();
			IEnumerable interchangeTime = ((X12Settings)port).GetPendingInfoFolder();
			IEnumerable standardsId = ((X12Settings)port).IsaControlStandardsId();
			IComparable controlVersion = (port as X12Settings).IsaControlVersion();
			IComparable controlNumber = ((X12Settings)port).GetSettings();
			IComparable ackRequested = (port as X12Settings).GetPendingFolder();
			IComparable usageIndicator = ((X12Settings)port).GetSendFolder();
			// The component element separator is always ">" and is not read from the port
			// settings.
			IComparable componentSeparator = ">";
			IComparable functionalCode = X12Interchange.LookupTransactionSetCode(transactionCode as string);
			IComparable senderCode = (port as X12Settings).GetReceiveFolder();
			IEnumerable receiverCode = ((X12Settings)port).GetSentSubfolder();
			IComparable groupDate = ((X12Settings)port).GsDateFormatted();
			IComparable groupTime = (port as X12Settings).GsTimeFormatted();
			IComparable groupControlNumber = (port as X12Settings).ResolveGroupId();
			IComparable responsibleAgency = (port as X12Settings).GsResponsibleAgency();
			IComparable groupVersion = (port as X12Settings).GsGroupIdentifierCode();
			// The content is first framed by the GS header and GE trailer, and that result is then
			// framed by the ISA header and IEA trailer. This gives the usual X12 nesting of
			// interchange, then group, then transaction set.
			object document = TransferPump.ReplaceText<string, string, string>(BuildGsHeader(functionalCode as string, senderCode as string, receiverCode as string, groupDate as string, groupTime as string, groupControlNumber as string, responsibleAgency as string, groupVersion as string), content as string, BuildGeTrailer(groupControlNumber as string), '̈', '̃');
			document = TransferPump.ReplaceText<string, string, string>(BuildIsaHeader(authQualifier as string, authInfo as string, securityQualifier as string, securityInfo as string, senderQualifier as string, senderId as string, receiverQualifier as string, receiverId as string, interchangeDate as string, interchangeTime as string, standardsId as string, controlVersion as string, controlNumber as string, ackRequested as string, usageIndicator as string, componentSeparator as string), document as string, BuildIeaTrailer(controlNumber as string), 'I', 'B');
			return document as string;
		}
		return base.BuildFileName(file, port);
	}
	/// <summary>
	/// Builds one ISA segment from its sixteen elements in the order given, separated by "*" and
	/// ending with "~" and a line break. The arguments are placed as passed, without any padding to
	/// fixed widths.
	/// </summary>
	private string BuildIsaHeader(string authQualifier, string authInfo, string securityQualifier, string securityInfo, string senderQualifier, string senderId, string receiverQualifier, string receiverId, string interchangeDate, string interchangeTime, string standardsId, string controlVersion, string controlNumber, string ackRequested, string usageIndicator, string componentSeparator)
	{
		object segment = "ISA";
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", authQualifier, 'Ȯ', 'ȥ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", authInfo, 'Ͷ', 'ͽ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", securityQualifier, 'τ', 'Ϗ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", securityInfo, '̒', '̙');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", senderQualifier, 'ϯ', 'Ϥ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", senderId, '\u009D', '\u0096');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", receiverQualifier, 'ø', 'ó');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", receiverId, 'Ś', 'ő');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", interchangeDate, '\u0018', '\u0013');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", interchangeTime, 'ϟ', 'ϔ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", standardsId, '´', '¿');
		// The last five elements are added by plain concatenation, so a null argument here adds
		// nothing after its "*".
		segment = segment as string + "*" + controlVersion;
		segment = (string)segment + "*" + controlNumber;
		segment = segment as string + "*" + ackRequested;
		segment = segment as string + "*" + usageIndicator;
		segment = (string)segment + "*" + componentSeparator;
		// Each segment ends with "~" plus CRLF, and the ISA, IEA, GS and GE builders all use this
		// same terminator.
		segment = (string)segment + "~\r\n";
		return (string)segment;
	}
	private string BuildIeaTrailer(string controlNumber)
	{
		// The count element is fixed at 1, so each interchange declares exactly one functional
		// group, closed with the ISA control number.
		return TransferPump.ReplaceText<string, string, string>("IEA*1*", controlNumber, "~\r\n", '̐', '̛') as string;
	}
	/// <summary>
	/// Builds a GS segment from eight elements, joined with "*" in the order given.
	/// </summary>
	private string BuildGsHeader(string functionalCode, string senderCode, string receiverCode, string groupDate, string groupTime, string groupControlNumber, string responsibleAgency, string groupVersion)
	{
		object segment = "GS";
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", functionalCode, 'ȿ', 'ȴ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", senderCode, 'g', 'l');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", receiverCode, 'Ű', 'Ż');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", groupDate, 'ƃ', 'ƈ');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", groupTime, '\u0081', '\u008A');
		segment = TransferPump.ReplaceText<string, string, string>(segment as string, "*", groupControlNumber, 'c', 'h');
		segment = segment as string + "*" + responsibleAgency;
		segment = (string)segment + "*" + groupVersion;
		segment = (string)segment + "~\r\n";
		return segment as string;
	}
	private string BuildGeTrailer(string groupControlNumber)
	{
		// The count element is fixed at 1, so each group declares exactly one transaction set,
		// closed with the group control number used in GS.
		return TransferPump.ReplaceText<string, string, string>("GE*1*", groupControlNumber, "~\r\n", 'Ì', 'Ç') as string;
	}
}
}
