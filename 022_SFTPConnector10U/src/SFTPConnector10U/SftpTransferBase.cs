/*
 * Base class for SFTP transfers. Connect takes the context and applies licensing and settings to a
 * new SftpClient. It sets up host-key checking and credentials, then calls the subclass's Execute;
 * success or failure, CompleteOperation logs off, settles the per-transfer log file and pushes
 * output. The class is also the client's event sink: it gathers directory listings into
 * FileEntries and can accept an unverified server key. Helpers run scripted remote commands with
 * %macro% expansion, test local file dates and sizes, measure clock skew with an upload, and write
 * timestamped lines to a log file. CreateLogFile, WriteLog, DeleteLogFile and WriteTransferAudit
 * all use logWriter and logName, so CreateLogFile must run before the others can find the file.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web;
using System.Data;
using Microsoft.VisualBasic;
using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U
{
    /// <summary>
    /// Subclasses supply Execute and may set UsesOwnOutput with a RunOwnOutput override. Callers
    /// enter through Connect, which fixes the order: configure the client, run Execute, then
    /// CompleteOperation in a finally block.
    /// </summary>
    public abstract class SftpTransferBase : ITransferEvents
    {
        /// <summary>
        /// Compared with "download" and "upload" in CompleteOperation to pick the file table and
        /// log location, and passed to every wrapped exception.
        /// </summary>
        protected internal string TransferType = "";
        protected internal string ActionName = "";
        protected internal string ItemName = "";
        /// <summary>
        /// When true, CompleteOperation calls RunOwnOutput instead of PushLogItem.
        /// </summary>
        protected internal bool UsesOwnOutput = false;
        /// <summary>
        /// Set in Connect from the level the license call reports (2 or more). LogOn runs the
        /// AfterConnect commands only when it is true.
        /// </summary>
        protected internal bool VerboseLogging = false;
        protected internal bool ConnectionInitialized = false;
        protected internal bool IsDisposed = false;
        protected internal string StatusText = "";
        /// <summary>
        /// Cleared by ListFiles and filled by AddListedFile while the client lists a directory.
        /// </summary>
        protected internal ItemList FileEntries = new ItemList();
        /// <summary>
        /// CompleteOperation uses this table for downloads; if it is empty, the log file is deleted
        /// unless Proxy.LogDebug is set.
        /// </summary>
        protected internal PropertyTable DownloadedFiles = new PropertyTable();
        protected internal PropertyTable UploadedFiles = new PropertyTable();
        /// <summary>
        /// Switches AddListedFile to storing bare names instead of full entries.
        /// </summary>
        protected internal bool ListingMode = false;
        protected internal SftpSettings Settings;
        protected internal SelfFeedSettings Crypto;
        protected internal LocalSettingsFeed Proxy;
        /// <summary>
        /// Keys are looked up in upper case by ExpandMacros; FillDateMacros writes the DATE and
        /// DATETIME keys.
        /// </summary>
        protected internal PropertyTable Macros = new PropertyTable();
        protected internal SftpClient Client = null;
        protected internal MelmeTro.RSBContext Context = null;
        /// <summary>
        /// Sent as the remote file before ListDirectory, so it selects the entries ListFiles
        /// returns.
        /// </summary>
        protected internal string FilePattern = "";
        protected internal long TransferredBytes = 0L;
        protected internal bool DebugEnabled = false;

        /// <summary>
        /// Opened lazily through OnLogWriterNeeded and reset to null by CloseLogFile, so the next
        /// WriteLog asks for a writer again.
        /// </summary>
        private FileStreamWriter logWriter = null;
        /// <summary>
        /// Timestamp-based base name set by CreateLogFile. DeleteLogFile and WriteTransferAudit
        /// rebuild their paths from it.
        /// </summary>
        private string logName = "";
        /// <summary>
        /// Set in Connect's catch before the finally block runs, so CompleteOperation can see that
        /// the upload failed.
        /// </summary>
        private bool hasFailed = false;

        internal string ConnectionId;

        /// <summary>
        /// IsValid makes VerifyServerCertificate accept any server key. Label names the probe file
        /// MeasureTimeDifference uploads, and Length is the offset added to the server's file time.
        /// </summary>
        private ElGamalKeyData.KeyMetadata probe = new ElGamalKeyData.KeyMetadata();

        /// <summary>
        /// Called by Connect only after the client is fully configured. It runs inside Connect's
        /// try, so its exceptions are logged, wrapped with TransferType and followed by
        /// CompleteOperation.
        /// </summary>
        protected internal abstract void Execute();

        /// <summary>
        /// The default always throws, so any subclass that sets UsesOwnOutput must override this.
        /// </summary>
        protected internal virtual void RunOwnOutput()
        {
            throw SftpHelpers.CreateException(TransferType, "Unknown own output method.");
        }

        /// <summary>
        /// Pushes one output item whose text is built from b, " log for ", c and "."; it is pushed
        /// with a null second argument.
        /// </summary>
        protected internal void PushLogItem(string b, string c)
        {
            Context.PushItem(ConcatHelper.Concat(b, " log for ", c, ".", '\u0001', '2'), null);
        }

        protected internal virtual void Connect(RSBContext b)
        {
            try
            {
                Context = b;
                // The license call writes the level into array2[0]; it starts at 0, so
                // VerboseLogging stays false if nothing is written.
                string[] array = new string[1];
                int[] array2 = new int[1]
                  {
                        0
                  };
                LicenseManager.ApplyLicense(b, array, array2);
                VerboseLogging = (array2[0] >= 2);
                // The client gets this object as its event sink, so listing, status and server-key
                // callbacks land in the methods below.
                Client = new SftpClient(this);
                Settings = new SftpSettings(b);
                Crypto = new SelfFeedSettings(b);
                // FIPS-compliant mode is on unless the crypto settings allow non-FIPS algorithms.
                Client.SetConfig(RandomSource.JoinValues<object, object>("UseFipsCompliantAPI=", !Crypto.AllowNonFipsAlgorithms(), 'Ȅ', 605));
                Client.SetConfig(RandomSource.JoinValues<object, object>("LogSSHPackets=", Settings.ShouldLogPackets(), '̟', 838));
                // DebugEnabled takes its value from RecurseSubdirectories.
                DebugEnabled = Settings.RecurseSubdirectories();
                Client.SetAuthMode(Settings.GetAuthMode());
                SftpHelpers.ConfigureFirewall(Client, Crypto, Settings);
                Proxy = new LocalSettingsFeed(b);
                // The local host is applied only when the local settings are in upload mode and
                // name a non-empty host.
                if (Proxy.IsUploadMode() && !StringHelper.IsNullOrEmpty(Proxy.Localhost()))
                {
                    Client.SetLocalHost(Proxy.Localhost());
                }

                // The MAC algorithm list and the port below are applied only when Settings is in
                // upload mode and the value is non-empty; otherwise the client keeps its defaults.
                if (((ConnectorBase)Settings).IsUploadMode() && !StringHelper.IsNullOrEmpty(Settings.GetMacAlgorithms()))
                {
                    Client.SetConfig(StringJoiner.JoinStrings<string, string>("SSHMacAlgorithms=", Settings.GetMacAlgorithms(), 289, 'œ'));
                }

                if (((ConnectorBase)Settings).IsUploadMode() && !StringHelper.IsNullOrEmpty(Settings.GetPort()))
                {
                    Client.SetPort(Settings.GetPort());
                }

                // The host-key setting picks one of five cases. Empty means nothing is set. "*"
                // accepts any key through probe.IsValid, and "TRUSTED" sets nothing. An existing
                // file path is loaded as a key store. Text matching HostKeyPattern is sent as an
                // accepted fingerprint. Anything else is passed as the US-ASCII bytes of the key.
                object hostKey = StringHelper.Normalize(Settings.GetLocalFileScheme());
                if (!StringHelper.IsNullOrEmpty(hostKey as string))
                {
                    if (CodeLengthEncoder.AreStringsEqual(hostKey as string, "*", '\u0081', 181))
                    {
                        bool flag = true;
                        this.probe.IsValid = flag;
                    }
                    else if (!CodeLengthEncoder.AreStringsEqual((string)hostKey, "TRUSTED", 'ʌ', 696))
                    {
                        if (StringHelper.FileExists((string)hostKey))
                        {
                            Client.SetServerKeyStore(LocalizationLookup.GetStoreType((string)hostKey), (string)hostKey, null, "");
                        }
                        else if (MessageBlock.MatchesPattern<string, Regex>(LocalizationLookup.HostKeyPattern, (string)hostKey, 'ȵ', 'Ɇ'))
                        {
                            Client.SetConfig(StringJoiner.JoinStrings<string, string>("SSHAcceptServerHostKeyFingerprint=", hostKey as string, 247, '\u0085'));
                        }
                        else
                        {
                            Client.SetServerKey(StringHelper.GetBytes((string)hostKey, "US-ASCII"));
                        }
                    }
                }

                // Auth modes map as follows: FirewallSocks5 loads the private key, FirewallSocks4
                // sets the password, and FirewallTunnel does both.
                Client.SetUser(Settings.GetUser());
                if (Client.GetAuthMode() == SftpHelpers.FirewallSocks5 || Client.GetAuthMode() == SftpHelpers.FirewallTunnel)
                {
                    WriteLog("Attempting to load private key for authentication.");
                    // The key store type is derived from the same path that is loaded, and "*" is
                    // passed as the subject.
                    Client.SetClientCert(LocalizationLookup.GetStoreType(Settings.GetUploadDir()), Settings.GetUploadDir(), Settings.GetClientCertPassword(), "*");
                    WriteLog("Private key loaded successfully.");
                }

                if (Client.GetAuthMode() == SftpHelpers.FirewallSocks4 || Client.GetAuthMode() == SftpHelpers.FirewallTunnel)
                {
                    Client.SetPassword(Settings.GetPassword());
                }

                // Execute runs last, so transfers always see the user, key and host-key settings
                // made above.
                Execute();
            }
            catch (System.Exception ex)
            {
                // Set before the finally block runs, so CompleteOperation's upload branch can
                // rebuild the file list after a failure.
                this.hasFailed = true;
                // The error goes to the log service only if one is registered; the wrapped
                // exception is thrown either way.
                RSBLogService logService = (RSBLogService)b.GetService("log.service");
                if (logService != null)
                {
                    logService.LogError(ex);
                }

                throw SftpHelpers.CreateException(TransferType, StringHelper.GetMessage(ex));
            }
            finally
            {
                // Runs on success and on failure. An exception thrown from CompleteOperation here
                // replaces the one already being thrown.
                this.CompleteOperation();
            }
        }

        protected internal virtual void CompleteOperation()
        {
            // Logging off comes first, so the session-end lines are written before the log file is
            // closed or deleted.
            LogOff();

            if (((ConnectorBase)Settings).IsUploadMode())
            {
                object logLocation = "";
                int type = 0;
                PropertyTable files = new PropertyTable();
                // Type 2 (download) and 1 (upload) are the same codes CreateLogFile and
                // DeleteLogFile use to choose the log location; any other TransferType leaves type
                // 0 and an empty table.
                if (CodeLengthEncoder.AreStringsEqual(TransferType, "download", '`', 84))
                {
                    logLocation = ((ITransferPaths)Settings).ShouldLogPackets();
                    type = 2;
                    files = DownloadedFiles;
                }
                else if (CodeLengthEncoder.AreStringsEqual(TransferType, "upload", 'ɜ', 616))
                {
                    logLocation = ((ITransferPaths)Settings).GetPassword();
                    type = 1;
                    files = UploadedFiles;
                    // A failed upload that recorded nothing rebuilds the table from the configured
                    // local paths, so the log is kept instead of being deleted as empty.
                    if (this.hasFailed && files.GetSize() == 0)
                    {
                        bool isAuto = StringHelper.ToBoolean(Context.GetInput("isauto"), false);
                        string[] array = StringHelper.SplitList(Settings.GetLocalPaths(), true);
                        if (array != null)
                        {
                            for (int i = 0; i < array.Length; i++)
                            {
                                ItemList fileInfos = LocalizationLookup.ListLocalFiles(Context, Proxy, array[i]);
                                for (int j = 0; j < fileInfos.CountItems(); j++)
                                {
                                    object objFile = ObjectStack.ConvertToStringOrNull<object>(fileInfos.ValueAt(j), 935, 'Ι');
                                    // For automatic runs, a file failing CheckFileAge is recorded
                                    // with LocalizationLookup.arg. Otherwise it is recorded with
                                    // an empty value and, when automatic, passed to
                                    // MarkTransferred. The interval is multiplied by 60, so 5
                                    // becomes 300.
                                    if (isAuto && !LocalizationLookup.CheckFileAge(Context, (string)objFile, Settings.GetIncrementalStore(), Settings.GetIncrementalInterval() * 60))
                                    {
                                        files.ReplaceValue(objFile as string, LocalizationLookup.arg);
                                    }
                                    else
                                    {
                                        files.ReplaceValue(objFile as string, "");
                                        if (isAuto)
                                        {
                                            LocalizationLookup.MarkTransferred(Context, Proxy, objFile as string);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Closed before the delete check, because DeleteLogFile removes the file from
                // disk.
                CloseLogFile();
                // A run with no recorded files leaves no log file unless LogDebug is on.
                if (files.GetSize() == 0 && !Proxy.LogDebug())
                {
                    DeleteLogFile(type);
                }
            }

            // The default RunOwnOutput throws, so this path needs a subclass override.
            if (UsesOwnOutput)
            {
                RunOwnOutput();
                return;
            }
            PushLogItem(ActionName, ItemName);
        }

        /// <summary>
        /// Sets the timeout before Logon so it applies to the connect attempt, and writes log lines
        /// before and after it.
        /// </summary>
        protected internal void LogOn()
        {
            try
            {
                object host = Settings.GetHost();
                int port = ((FtpConnectionSettings)Settings).GetPort();
                Client.SetTimeout(Settings.GetTimeout());
                WriteLog(KeyValueEncoder.JoinStrings(new string[] { "Logging on to ", (string)host, " at port ", StringHelper.FormatInt(port), "." }, 'ɶ', 'ȇ'));
                Client.Logon((string)host, port);
                WriteLog(StringJoiner2.Concat<string, string, string>("Successfully logged in to ", host as string, ".", 106, 126));
            }
            catch (System.Exception ex)
            {
                // Wraps any logon error with the client's host, then a newline and tab, then the
                // original message.
                throw SftpHelpers.CreateException(TransferType, ConcatHelper.Concat("Error establishing connection to ", Client.GetHost(), "\r\n\t", StringHelper.GetMessage(ex), '̥', '̖'));
            }
            finally
            {
                // Being in finally, the AfterConnect commands run even when logon failed. If they
                // throw, that exception replaces the connection error.
                if (((ConnectorBase)Settings).IsUploadMode() && VerboseLogging)
                {
                    try
                    {
                        ExecuteCommands(Settings.AfterConnect(), "AfterConnect");
                    }
                    catch (System.Exception ex)
                    {
                        throw SftpHelpers.CreateException(TransferType, StringHelper.GetMessage(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when Client is null, which happens when Connect failed before the client
        /// was created.
        /// </summary>
        protected internal void LogOff()
        {
            if (Client != null)
            {
                WriteLog(StringJoiner2.Concat("Logging off of ", Client.GetHost(), ".", 212, 192));
                Client.Logoff();
                WriteLog("SFTP session complete.");
            }
        }

        /// <summary>
        /// Runs a CSV script of remote commands labelled c, one record per command: onerror, cd,
        /// mkdir, rn/move (source then target), del/rm and rmdir. Unknown names are only logged.
        /// The starting directory is restored afterwards. For example, with "onerror,fail",
        /// "cd,/missing", "mkdir,x", the cd fails, the loop stops before mkdir, the directory is
        /// restored and the error is thrown.
        /// </summary>
        protected internal void ExecuteCommands(string b, string c)
        {
            if (b != null && HttpFileReceiver.GetStringLength(b, 405, 'ǀ') > 0)
            {
                WriteLog(StringJoiner2.Concat("Executing SFTP \"", c, "\" command(s).", 190, 170));
                object objCommands = new CsvRecordParser(b);
                System.Collections.IEnumerator enumerator = (objCommands as CsvRecordParser).GetEnumerator();
                object startDirectory = Client.GetCurrentDirectory();
                Exception exception = null;
                // Starts false, so failures are only logged until an "onerror,fail" record
                // appears. Any other onerror value switches back to logging.
                bool onError = false;
                object command;
                while (enumerator.MoveNext())
                {
                    try
                    {
                        // A record missing its argument throws inside this try and is handled like
                        // any other failed command.
                        string[] array = (string[])enumerator.Current;
                        command = SetOfAttributeEntries.ReadEnvironmentVariable(array[0], 853, 801);
                        WriteLog(StringJoiner2.Concat("Executing the command: ", StringHelper.Join(" ", array), "", 37, 49));
                        if (CodeLengthEncoder.AreStringsEqual(command as string, "onerror", '\u00A0', 148))
                        {
                            if (CodeLengthEncoder.AreStringsEqual(SetOfAttributeEntries.ReadEnvironmentVariable(ExpandMacros(array[1]), 48, 68), "fail", 'Ȓ', 550))
                            {
                                onError = true;
                            }
                            else
                            {
                                onError = false;
                            }
                        }
                        else if (CodeLengthEncoder.AreStringsEqual((string)command, "cd", 'Ƒ', 421))
                        {
                            Client.ChangeDirectory(ExpandMacros(array[1]));
                        }
                        else if (CodeLengthEncoder.AreStringsEqual((string)command, "mkdir", 'ƴ', 384))
                        {
                            Client.MakeDirectory(ExpandMacros(array[1]));
                        }
                        else if (CodeLengthEncoder.AreStringsEqual((string)command, "rn", 'ˈ', 764) || CodeLengthEncoder.AreStringsEqual(command as string, "move", 'ƿ', 395))
                        {
                            Client.SetRemoteFile(ExpandMacros(array[1]));
                            Client.RenameFile(ExpandMacros(array[2]));
                        }
                        else if (CodeLengthEncoder.AreStringsEqual((string)command, "del", '\\', 104) || CodeLengthEncoder.AreStringsEqual(command as string, "rm", 'ǆ', 498))
                        {
                            Client.DeleteFile(ExpandMacros(array[1]));
                        }
                        else if (CodeLengthEncoder.AreStringsEqual(command as string, "rmdir", '̆', 818))
                        {
                            Client.RemoveDirectory(ExpandMacros(array[1]));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The message keeps the label c and the inner message, and the original
                        // exception stays as the inner exception.
                        ex = new System.Exception("Error executing FTP \"" + c + "\"  command(s): " + CRas.GetMessage(ex, 550, 557), ex);
                        if (!onError)
                        {
                            WriteLog(ex.ToString());
                            continue;
                        }
                        exception = ex;
                        break;
                    }
                }
                // Undoes any cd from the script before an error is rethrown, so the transfer
                // starts in the directory it had before.
                Client.ChangeDirectory(startDirectory as string);
                if (exception != null)
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Copies b character by character, replacing %NAME% with the upper-cased key from Macros.
        /// With JOB mapped to A1, "x%job%y" becomes "xA1y". A trailing unclosed macro is kept as
        /// typed: "50%off" puts "off" in temp2, and the end appends "%" then "off", giving
        /// "50%off". Null or empty input returns an empty string.
        /// </summary>
        public string ExpandMacros(string b)
        {
            if (b == null || HttpFileReceiver.GetStringLength(b, 931, '϶') == 0)
            {
                string text = "";
                return text;
            }

            object fullyPopulated = new TextBuilder();
            object temp2 = new TextBuilder();
            bool flag = false;
            char[] array = FileStreamBase.ConvertToCharArray(b, 'Ʈ', 404);
            for (int i = 0; i < array.Length; i++)
            {
                char c = array[i];
                if (flag)
                {
                    if (c == '%')
                    {
                        object macroItem;
                        flag = false;
                        // temp2 holds the text between the two '%' characters and is cleared for
                        // the next macro.
                        macroItem = ObjectStack.ConvertToStringOrNull<object>((TextBuilder)temp2, 419, 'Ɲ');
                        ((TextBuilder)temp2).Truncate(0);
                        object datetimestr;
                        if (PrefixedTerminatedBlock.ContainsKeyOf<Hashtable, object>(Macros, AesTransform.GetUpperExtension<string>((string)macroItem, 761, 'ʿ'), 99, 2))
                        {
                            ((TextBuilder)fullyPopulated).AppendString((string)Macros.GetValue(AesTransform.GetUpperExtension<string>(macroItem as string, 648, 'ˎ')));
                        }
                        else if (NameComponent.CheckPrefix<string, string>(AesTransform.GetUpperExtension<string>((string)macroItem, 44, 'j'), "DATETIME:", '͙', '̖'))
                        {
                            // "DATETIME:" is 9 characters, so a format must follow it;
                            // "%DATETIME:%" throws. The format is cut from the original text, so
                            // its case is kept: "%datetime:yyyyMMdd%" formats with "yyyyMMdd".
                            if (HttpFileReceiver.GetStringLength((macroItem as string), 912, 'υ') > 9)
                            {
                                macroItem = PemEncoding.SubstringFrom((string)macroItem, 9);
                                // Reads the value FillDateMacros stored; if it is empty, nothing
                                // is appended for this macro.
                                datetimestr = (string)Macros.GetValue("DATETIME");
                                if (!StringHelper.IsNullOrEmpty((string)datetimestr))
                                {
                                    object formatter;
                                    formatter = DateHelper.Parse((string)datetimestr);
                                    (fullyPopulated as TextBuilder).AppendString(((DateHelper)formatter).Format((macroItem as string)));
                                }
                            }
                            else
                            {
                                throw new MelmeTro.RSBException("fillMacros", "Invalid DateTime format.");
                            }
                        }
                        else if (NameComponent.CheckPrefix<string, string>(AesTransform.GetUpperExtension<string>((string)macroItem, 642, '˄'), "REGEXFILENAME:", '\u0014', '['))
                        {
                            (fullyPopulated as TextBuilder).AppendString(LocalizationLookup.MatchRegex(DsaPrivateKeySpec.Describe<object, object, object>('%', StringHelper.ReplaceIgnoreCase(macroItem as string, "regexfilename", "regexfilename"), '%', 'ͫ', 889), (string)Macros.GetValue("SOURCEFILENAME")));
                        }
                        else
                        {
                            ((TextBuilder)fullyPopulated).AppendString(DsaPrivateKeySpec.Describe<object, object, object>('%', (macroItem as string), '%', 'ʬ', 702));
                        }
                    }
                    else
                    {
                        ((TextBuilder)temp2).AppendChar(c);
                    }
                    // While inside a macro, every character goes to temp2 or closes the macro and
                    // is never copied straight to the output.
                    continue;
                }

                if (c == '%')
                {
                    flag = true;
                }
                else
                {
                    (fullyPopulated as TextBuilder).AppendChar(c);
                }
            }

            if (flag)
            {
                ((TextBuilder)fullyPopulated).AppendChar('%');
            }

            if (((TextBuilder)temp2).GetLength() > 0)
            {
                ((TextBuilder)fullyPopulated).AppendString(((TextBuilder)temp2).ToString());
            }

            b = (fullyPopulated as TextBuilder).ToString();
            return b;
        }

        /// <summary>
        /// Sets all five date keys, to empty strings when c is empty, so values from a previous
        /// file never carry over. DATETIME is stored in ISO form, which ExpandMacros later parses
        /// back.
        /// </summary>
        protected internal void FillDateMacros(PropertyTable b, string c)
        {
            DateHelper datetime = null;
            if (!StringHelper.IsNullOrEmpty(c))
            {
                datetime = DateHelper.Parse(c);
            }

            b.ReplaceValue("DATE", ((datetime == null) ? "" : datetime.Format("yyyy-MM-dd")));
            b.ReplaceValue("DATETIME", (datetime is DateHelper) ? (datetime as DateHelper).Format("yyyy-MM-dd'T'HH:mm:ss") : "");
            b.ReplaceValue("TIME", (datetime is DateHelper) ? (datetime as DateHelper).Format("") : "");
            b.ReplaceValue("DATETIME.TZ", (datetime is DateHelper) ? datetime.Format("") : "");
            b.ReplaceValue("TIME.TZ", (datetime == null) ? "" : (datetime as DateHelper).Format(""));
        }

        /// <summary>
        /// Returns true if any condition triggers, checked in order. With h set, a missing file
        /// triggers at once, and a file older than date c triggers. Without h, a file newer than c
        /// triggers. In both cases a size d that differs from the file size triggers. p shifts the
        /// file's time before comparing: with h false and p zero, a last write after c's ticks
        /// returns true.
        /// </summary>
        protected internal bool CheckFileConditions(string b, string c, string d, bool h, long p)
        {
            if (h && !StringHelper.FileExists(b))
            {
                return true;
            }

            if (!StringHelper.IsNullOrEmpty(c))
            {
                object cmStart = DateHelper.FromString(c, false);
                long startTimeLong = (cmStart as DateHelper).GetTicks();
                DateTime lastWrite = ParseDate.GetLastWriteTime<string>(b, 253, 251);
                long endTimeLong = CSystemException.ComputeTicks(ref lastWrite, 933, 925) + p;
                if (h)
                {
                    if (endTimeLong < startTimeLong)
                    {
                        return true;
                    }
                }
                else if (endTimeLong > startTimeLong)
                {
                    return true;
                }
            }

            // d is parsed as a float (0 if unparsable) and compared with the file size, so "1024"
            // matches a 1024-byte file.
            if (!StringHelper.IsNullOrEmpty(d) && StringHelper.ParseFloat(d, 0f) != StringHelper.GetFileSize(b))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes an empty local file named probe.Label in b, logs on, removes any earlier remote
        /// copy, and uploads it. It then returns remote minus local ticks, so a positive result
        /// means the server's time is later. Both copies are deleted on success and on failure.
        /// </summary>
        protected internal long MeasureTimeDifference(string b)
        {
            string b2 = StringHelper.CombinePath(b, probe.Label);
            try
            {
                LogOn();
                if (StringHelper.FileExists((string)b2))
                {
                    StringHelper.DeleteFile((string)b2);
                }

                StringHelper.WriteFile(Context, "", (string)b2);
                Client.SetRemoteFile(probe.Label);
                if (Client.RemoteFileExists())
                {
                    Client.DeleteFile(probe.Label);
                    WriteLog("Removing file '.rssbus' from the server. This file is used to compare the file times.");
                }

                Client.SetLocalFile((string)b2);
                WriteLog("Creating 0 byte file '.rssbus' on the server to inspect the time difference between the server and the local machine.");
                Client.Upload();
                long tLocal = DateHelper.Now().GetTicks();
                // The server's file time is multiplied by 10000 and the fixed offset in
                // probe.Length is added before building the remote time.
                DateHelper tRemote = new DateHelper(probe.Length + Client.GetFileTime() * 10000L);
                long remote = tRemote.GetTicks();
                WriteLog("Removing '.rssbus' file from remote server.");
                Client.DeleteFile(probe.Label);
                StringHelper.DeleteFile((string)b2);
                WriteLog(SftpConnectorException.JoinToString(new object[] { "LocalTimeTicks: ", tLocal, " RemoteTimeTicks: ", remote }, 590, 518));
                WriteLog(RandomSource.JoinValues<object, object>("TimeDiff: ", remote - tLocal, '\u0382', 987));
                return remote - tLocal;
            }
            catch (System.Exception ex)
            {
                // Every failure, including a failed logon, is reported with the same
                // delete-permission message after cleanup is attempted.
                if (Client.RemoteFileExists())
                {
                    Client.DeleteFile(probe.Label);
                }

                StringHelper.DeleteFile((string)b2);
                throw new SftpConnectorException("Get time diff failed, the account doesn't have permission to delete file. Error Message: " + StringHelper.GetMessage(ex));
            }
        }

        /// <summary>
        /// The client fills FileEntries through AddListedFile callbacks while ListDirectory runs,
        /// so the count is logged afterwards. The list returned is FileEntries itself, so the next
        /// call clears what the caller holds.
        /// </summary>
        protected internal ItemList ListFiles()
        {
            CompressedOutputStream.ClearList<ArrayList>(FileEntries, 512, 561);
            Client.SetRemoteFile(FilePattern);
            Client.ListDirectory();
            ArrayList ret;
            WriteLog(KeyValueEncoder.JoinStrings(new string[] { "Found ", StringHelper.FormatInt(FileEntries.CountItems()), " files and folders matching pattern ", FilePattern, "." }, '̻', '͊'));
            ret = FileEntries;
            return ret as ItemList;
        }

        /// <summary>
        /// Deletes directory b only when it has no files and no subdirectories; a non-empty
        /// directory is left untouched.
        /// </summary>
        protected internal void CreateDirectory(string b)
        {
            string[] a = StringHelper.GetFiles(b, "*");
            string[] array = StringHelper.GetDirectories(b, "*");
            if (a.Length == 0 && array.Length == 0)
            {
                StringHelper.DeleteDirectory(b);
            }
        }

        /// <summary>
        /// Each line is written as "[sortable timestamp] message" plus a newline and flushed at
        /// once, so the file is readable during a transfer.
        /// </summary>
        protected internal void WriteLog(string b)
        {
            try
            {
                if (logWriter == null)
                {
                    OnLogWriterNeeded();
                }
                b = KeyValueEncoder.JoinStrings(new string[] { "[", DateHelper.Now().Format("s"), "] ", b, StringHelper.NewLine }, '˺', 'ʋ');
                logWriter.WriteBytes(StringHelper.ToBytes(b));
                logWriter.Flush();
            }
            catch (System.Exception ex)
            {
                // A failed write is reported to the log service if one is registered. The writer
                // is then closed, so the next call asks OnLogWriterNeeded again.
                object logSvc = (RSBLogService)Context.GetService("log.service");
                if (logSvc != null)
                {
                    ((RSBLogService)logSvc).LogError(StringJoiner2.Concat<string, string, string>("(SFTP) Unable to write log file (", StringHelper.GetMessage(ex), " ).", 218, 206));
                }

                CloseLogFile();
            }
        }

        /// <summary>
        /// The base does nothing, so unless an override assigns logWriter (CreateLogFile does), the
        /// first write fails into WriteLog's catch.
        /// </summary>
        protected internal virtual void OnLogWriterNeeded()
        {
        }

        /// <summary>
        /// Works only in upload mode. The name is a timestamp, with "-sent" added for type 1, and
        /// ".actuallog" is appended. Type 1 uses the GetPassword location and other types use
        /// ShouldLogPackets. The directory is created first if needed.
        /// </summary>
        protected internal void CreateLogFile(int type)
        {
            if (((ConnectorBase)Settings).IsUploadMode())
            {
                logName = StringJoiner.JoinStrings<string, string>(DateHelper.Now().Format(""), (type == 1) ? "-sent" : "", 632, 'Ȋ');
                try
                {
                    object logLocation;
                    logLocation = (type == 1) ? ((ITransferPaths)Settings).GetPassword() : ((ITransferPaths)Settings).ShouldLogPackets();
                    StringHelper.EnsureDirectory(Context, (object)logLocation as string);
                    object logfilename = StringJoiner.JoinStrings<string, string>(StringHelper.CombinePath((string)logLocation, logName), ".actuallog", 712, 'ʺ');
                    logWriter = new FileStreamWriter(logfilename as string, true);
                }
                catch (Exception)
                {
                    throw new SftpConnectorException("unable to create logfile" + logName);
                }
            }
        }

        /// <summary>
        /// Errors from Close are swallowed; in that case logWriter keeps its old value.
        /// </summary>
        protected internal void CloseLogFile()
        {
            if (logWriter != null)
            {
                try
                {
                    logWriter.Close();
                    logWriter = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Rebuilds the same path as CreateLogFile from type and logName, so it finds the file only
        /// when given the same type used to create it.
        /// </summary>
        protected internal void DeleteLogFile(int type)
        {
            try
            {
                object logLocation;
                logLocation = (type == 1) ? ((ITransferPaths)Settings).GetPassword() : ((ITransferPaths)Settings).ShouldLogPackets();
                object logfilename = StringJoiner.JoinStrings<string, string>(StringHelper.CombinePath((string)logLocation, logName), ".actuallog", 843, '̹');
                if (StringHelper.FileExists(logfilename as string))
                {
                    StringHelper.DeleteFile(logfilename as string);
                }
            }
            catch (System.Exception)
            {
                throw new SftpConnectorException(StringJoiner.JoinStrings<string, string>("Exception happens during delete log: ", logName, 328, 'ĺ'));
            }
        }

        /// <summary>
        /// Records one file's outcome and pushes an output item with "realfilename" and "logfile".
        /// Without a mapping, the mapped path follows logName. With mapping "/data", separator "/"
        /// and file "/data/in/a.txt", realfilename is "in/a.txt" and the name becomes
        /// "&lt;logName&gt;.in.a.txt.log", or ".err" on error.
        /// </summary>
        protected internal void WriteTransferAudit(string logLocation, string completeFileName, bool error, string mapping)
        {
            try
            {
                object logBackFile = logName;
                if (StringHelper.IsNullOrEmpty(mapping))
                {
                    logBackFile = StringJoiner2.Concat<string, string, string>(logBackFile as string, ".", StringHelper.MapPath(Context, completeFileName), 666, 654);
                    Context.SetOutput("realfilename", StringHelper.MapPath(Context, completeFileName));
                }
                else
                {
                    completeFileName = StringHelper.Replace(completeFileName, mapping, "");
                    if (NameComponent.CheckPrefix<string, string>(completeFileName, FileHandle.GetSeparator(), 'ǔ', 'ƛ'))
                    {
                        completeFileName = PemEncoding.SubstringFrom(completeFileName, 1);
                    }
                    Context.SetOutput("realfilename", completeFileName);

                    completeFileName = StringHelper.Replace(completeFileName, FileHandle.GetSeparator(), ".");
                    logBackFile = StringJoiner2.Concat<string, string, string>(logBackFile as string, ".", completeFileName, 127, 107);
                }
                logBackFile = StringJoiner.JoinStrings<string, string>(logBackFile as string, error ? ".err" : ".log", 458, 'Ƹ');
                logBackFile = StringHelper.CombinePath(logLocation, (string)logBackFile);
                // The audit file itself is created only when recovery logs are enabled; the
                // outputs are set and pushed either way.
                if (Proxy.EnableRecoveryLogs())
                {
                    object backup;
                    backup = new FileHandle((string)logBackFile);
                    ((FileHandle)backup).TryCreate();
                }

                Context.SetOutput("logfile", StringHelper.MapPath(Context, (string)logBackFile));
                Context.PushItem();
            }
            catch (Exception ex)
            {
                ((RSBLogService)(object)Context.GetService("log.service")).LogError("Unable to create a PI trail log for file transfer: " + StringHelper.GetMessage(ex));
            }
        }

        /// <summary>
        /// Reply codes, prompts and most other client notices are ignored; only listings, SSH
        /// status and server-key checks are acted on.
        /// </summary>
        public void OnReplyCode(int b, string c)
        {
        }

        public void OnPromptReply(string b, int c, string d)
        {
        }

        /// <summary>
        /// Entries named "." or ".." and those that fail the EvaluateState test against "/" are
        /// skipped. In listing mode the filter tests b but stores only the name c. Otherwise the
        /// filter tests c, and parent, size, path and directory flag are kept too.
        /// </summary>
        public void AddListedFile(string b, string c, bool d, long h, string p)
        {
            if (ListingMode)
            {
                if (!(CodeLengthEncoder.AreStringsEqual(".", b, '»', 143) || CodeLengthEncoder.AreStringsEqual("..", b, 'ϴ', 960) || TcpConnection.EvaluateState<string, string>(b, "/", 725, 738)))
                {
                    object item = new RemoteFileInfo();
                    (item as RemoteFileInfo).Name = c;
                    CipherDecryptor.AppendItem<ArrayList, object>(FileEntries, (RemoteFileInfo)item, 'ī', 'ĕ');
                }
                return;
            }
            if (CodeLengthEncoder.AreStringsEqual(".", c, 'x', 76) || CodeLengthEncoder.AreStringsEqual("..", c, ' ', 20) || TcpConnection.EvaluateState<string, string>(c, "/", 329, 382))
            {
                return;
            }
            object item2 = new RemoteFileInfo();
            (item2 as RemoteFileInfo).Parent = b;
            ((RemoteFileInfo)item2).Name = c;
            (item2 as RemoteFileInfo).IsDirectory = d;
            ((RemoteFileInfo)item2).Size = h;
            ((RemoteFileInfo)item2).Path = p;
            FileEntries.Add(item2 as RemoteFileInfo);
        }


        public void OnIoCode(int b, string c)
        {
        }

        public void OnAuthRequest(int b, string c, string d)
        {
        }

        public void OnTransferNotice(int b, string c, string d, string h)
        {
        }

        public void OnDirectoryEntry(string b, string c, string d, string[] h, bool p)
        {
        }

        /// <summary>
        /// Accepts the server key by setting h[0] only when the host-key setting was "*", and logs
        /// the thumbprint as a warning. Otherwise h[0] is left as the client passed it.
        /// </summary>
        public void VerifyServerCertificate(byte[] b, string c, string d, bool[] h)
        {
            if (this.probe.IsValid)
            {
                h[0] = true;
                WriteLog(StringJoiner2.Concat<string, string, string>("WARNING! Server certificate not authenticated. Server certificate thumbprint: ", c, ".", 689, 677));
            }
        }

        /// <summary>
        /// SSH status text from the client goes into the transfer log.
        /// </summary>
        public void OnSshStatus(string b)
        {
            WriteLog(StringJoiner.JoinStrings<string, string>("SSH Status:", b, 392, 'Ǻ'));
        }

        public void OnSessionNotice(int b, string c, string d)
        {
        }

        public void OnDataBlock(int b, string c, string d, long h, int p, byte[] u, bool[] z)
        {
        }

        public void OnNameList(string[] b)
        {
        }

        /// <summary>
        /// Returns the entry's AddressList only when c XOR d equals 2, and null otherwise. For
        /// example, c = 5 and d = 7 give 5 ^ 7 = 2, so the list is returned.
        /// </summary>
        internal static IPAddress[] ResolveAddresses<T0>(T0 b, short c, short d) where T0 : IPHostEntry
        {
            IPAddress[] array = null;
            if (((c ^ d) - 2) == 0)
            {
                array = b.AddressList;
            }

            return array;
        }

        /// <summary>
        /// Repeats the field initializers. It also fixes the probe file name and the time offset
        /// that MeasureTimeDifference uses, and sets probe.IsValid to false, so server keys are not
        /// auto-accepted until Connect sees "*".
        /// </summary>
        protected SftpTransferBase()
        {
            this.probe = new ElGamalKeyData.KeyMetadata();
            this.TransferType = "";
            this.ActionName = "";
            this.ItemName = "";
            this.UsesOwnOutput = false;
            this.VerboseLogging = false;
            this.ConnectionInitialized = false;
            this.IsDisposed = false;
            this.StatusText = "";
            this.FileEntries = new ItemList();
            this.DownloadedFiles = new PropertyTable();
            this.UploadedFiles = new PropertyTable();
            this.ListingMode = false;
            this.Macros = new PropertyTable();
            this.Client = null;
            this.Context = null;
            this.FilePattern = "";
            this.TransferredBytes = 0L;
            this.DebugEnabled = false;
            this.logWriter = null;
            this.logName = "";
            bool flag = false;
            this.probe.IsValid = flag;
            this.hasFailed = false;
            string text = ".rssbus";
            this.probe.Label = text;
            long value = 621356256000000000L;
            this.probe.Length = value;
        }
    }
}
