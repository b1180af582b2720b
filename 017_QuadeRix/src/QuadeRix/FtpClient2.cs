/*
 * Runs an FTP session over a command connection and a separate data connection held in
 * localTransfer, with optional SSL/TLS on either connection. Public actions such as download,
 * upload, listing, delete and rename all go through PerformAction. PerformAction takes the shared
 * syncObject lock and rejects a second action while BlockSize is non-zero. It then logs on if
 * needed and sends the FTP commands through SendFtpCommandCore and ReadFtpReplyCore. After the
 * data transfer ends, it reads any reply still pending and rethrows the error it collected.
 * OpenDataConnection negotiates passive (PASV/EPSV) or active (PORT/EPRT) data channels. Listing
 * lines go through ParseListingLine into RaiseDirEntry, which stores them in dirEntries and
 * forwards them to the event sink, queueing through options.Target when called off masterThread.
 */
using System;
using System.Collections;
using System.IO;
namespace QuadeRix
{
  /// <summary>
  /// Much of the session state lives in inherited members and in options under names that do not
  /// describe it. BlockSize is the running action code, Separator the password and options.Label
  /// the user name. options.Visible is the passive flag, options.Multiple and options.Selected the
  /// EPSV and EPRT flags, and options.Index the MODE Z level. Description is the HOST name,
  /// StatusCode the local data port, Locale the rename target, HeaderLines the ignorable reply
  /// codes and Preamble the raw DirEntryPattern text.
  /// </summary>
  internal class FtpClient2 : TransferConnection
  {
    /// <summary>
    /// These pieces compose into the three full listing patterns below. The constructor builds
    /// Timer, dosListingRegex and options.Secondary from the same pattern text.
    /// </summary>
    private const string WhitespacePattern = "\\s+";
    private const string RemainderPattern = "(.*)";
    /// <summary>
    /// Group 1 captures the entry type letter d, l or -. Each of the nine permission positions
    /// after it must be its expected letter or a dash.
    /// </summary>
    private const string UnixTypePermissionsPattern = "([dl\\-])(?:(?:[r\\-][w\\-][x\\-]){3})";
    private const string DayPattern = "[ \\d]\\d";
    private const string MonthNamePattern = "[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]";
    private const string ShortNumberPattern = "\\d?\\d";
    private const string DayMonthPattern = "[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]";
    private const string MonthDayPattern = "[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d";
    /// <summary>
    /// A one- or two-digit number followed by one word character, whitespace, then a space-or-digit
    /// pair followed by one word character.
    /// </summary>
    private const string OrdinalDayPattern = "\\d?\\d\\w\\s+[ \\d]\\d\\w";
    /// <summary>
    /// Non-capturing choice among day-then-month, month-then-day, and the two number-plus-suffix
    /// tokens.
    /// </summary>
    private const string DatePattern = "(?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))";
    private const string YearPattern = "(?:\\d\\d\\d\\d\\w?)";
    /// <summary>
    /// A one- or two-digit hour, a colon, two-digit minutes, and an optional space-separated AM or
    /// PM.
    /// </summary>
    private const string TimePattern = "(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)";
    /// <summary>
    /// Captures the whole stamp as one group: one of the date forms, whitespace, then either a
    /// four-digit year (with an optional trailing word character) or a time.
    /// </summary>
    private const string DateTimePattern = "((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))";
    private const string LinkCountPattern = "\\d*";
    /// <summary>
    /// One to three whitespace-separated tokens before the size column.
    /// </summary>
    private const string OwnerGroupPattern = "(?:\\S+\\s+){0,2}\\S+";
    private const string SizePattern = "(\\d+)";
    /// <summary>
    /// Four groups: 1 is the type letter, 2 the byte count, 3 the date-time stamp, and 4 everything
    /// after it, taken as the name. For a line starting "-rw-r--r--  1 owner group 1024", group 1
    /// is "-" and group 2 is "1024".
    /// </summary>
    private const string UnixListingPattern = "([dl\\-])(?:(?:[r\\-][w\\-][x\\-]){3})\\s+\\d*\\s+(?:\\S+\\s+){0,2}\\S+\\s+(\\d+)\\s+((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))\\s+(.*)";
    /// <summary>
    /// Captures dd-dd-dd or dd-dd-dddd, whitespace, then HH:MM with AM or PM written directly after
    /// the minutes.
    /// </summary>
    private const string DosDateTimePattern = "(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)";
    /// <summary>
    /// Either the literal &lt;DIR&gt; marker or a byte count, captured as one group.
    /// </summary>
    private const string DosSizePattern = "(<DIR>|\\d+)";
    /// <summary>
    /// Three groups: 1 is the date-time, 2 is &lt;DIR&gt; or the size, and 3 is the rest of the
    /// line, taken as the name.
    /// </summary>
    private const string DosListingPattern = "(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)\\s+(<DIR>|\\d+)\\s+(.*)";
    /// <summary>
    /// Nine flag positions, each a fixed letter or a dash, then -TCP or -FTP, an A column, one
    /// token and a number. Group 1 captures the size, group 2 a "Mon dd HH:MM" stamp and group 3
    /// the name.
    /// </summary>
    private const string HostListingPattern = "[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)\\s+[A]\\s+[^\\s]+\\s+\\d+\\s+(\\d+)\\s+([A-Z][a-z][a-z]\\s?\\d\\d\\s+\\d\\d:\\d\\d)\\s+(.*)";
    /// <summary>
    /// ConnectionException codes used here: 141 for protocol errors and unexpected replies, 143 for
    /// a call made while an action runs, 145 and 146 for a missing local or remote file, and 148
    /// for a local file that Overwrite forbids replacing.
    /// </summary>
    public const int StatusCodeNotSupported = 141;
    public const int StatusCodeNotConnected = 142;
    public const int StatusCodeBusy = 143;
    public const int StatusCodeInvalidArgument = 144;
    public const int StatusCodeLocalFileMissing = 145;
    public const int StatusCodeRemoteFileMissing = 146;
    public const int StatusCodeCancelled = 147;
    public const int StatusCodeFileExists = 148;
    /// <summary>
    /// PerformAction switches on these codes and keeps the running one in BlockSize, where 0 means
    /// idle. While an action runs, only 0 (close without ABOR) and 1 (ABOR) are accepted. ActionMax
    /// is one more than the highest code.
    /// </summary>
    private const int ActionNone = 0;
    private const int ActionAbort = 1;
    private const int ActionLogon = 2;
    private const int ActionLogoff = 3;
    private const int ActionDownload = 4;
    private const int ActionUpload = 5;
    private const int ActionDelete = 6;
    private const int ActionRename = 7;
    private const int ActionListNames = 8;
    private const int ActionListDirectory = 9;
    private const int ActionMakeDirectory = 10;
    private const int ActionRemoveDirectory = 11;
    private const int ActionAppend = 12;
    private const int ActionStoreUnique = 13;
    private const int ActionTypeAscii = 14;
    private const int ActionTypeBinary = 15;
    private const int ActionChangeDirectory = 16;
    private const int ActionCommand = 17;
    private const int ActionSize = 18;
    private const int ActionModifiedTime = 19;
    private const int ActionModeZ = 20;
    private const int ActionModeStream = 21;
    private const int ActionModeZLevel = 22;
    private const int ActionMax = 23;
    /// <summary>
    /// For transferType: 1 sends TYPE A and 2 sends TYPE I, at logon and when changed while
    /// connected. 0 sends no TYPE command.
    /// </summary>
    public const int TransferTypeDefault = 0;
    public const int TransferTypeAscii = 1;
    public const int TransferTypeBinary = 2;
    /// <summary>
    /// These numbers match the stages PerformAction passes to localTransfer.SetStage: 2 for
    /// uploads, 4 for NLST, 5 for LIST, 6 for MLSD, and 0 once an action ends.
    /// </summary>
    public const int DataModeNone = 0;
    public const int DataModeDownloadFile = 1;
    public const int DataModeUpload = 2;
    public const int DataModeDownloadStream = 3;
    public const int DataModeNameList = 4;
    public const int DataModeList = 5;
    public const int DataModeMachineList = 6;
    /// <summary>
    /// Start modes as returned by GetStartMode. 2 sends AUTH after the greeting, 3 uses no SSL, and
    /// 1 starts SSL before the greeting. OpenDataConnection passes 2 or 3 to the data connection
    /// with the same sense.
    /// </summary>
    private const int SslModeExplicit = 2;
    private const int SslModeNone = 3;
    /// <summary>
    /// ConnectAndNegotiate treats start mode 0 as AUTH-based SSL when the port is 21 and as
    /// immediate SSL on any other port, such as 990.
    /// </summary>
    internal const int DefaultPort = 21;
    internal const int ImplicitSslPort = 990;
    /// <summary>
    /// When true, logon sends CCC after authenticating so that later commands go unencrypted.
    /// </summary>
    private bool clearCommandChannel;
    /// <summary>
    /// When true, logon sends PBSZ 0 and PROT C, and OpenDataConnection opens data connections
    /// without SSL.
    /// </summary>
    private bool clearDataChannel;
    /// <summary>
    /// Sends AUTH SSL instead of AUTH TLS. With AUTH SSL, ConnectAndNegotiate sends neither logon
    /// nor PROT P, and the logon action then logs on.
    /// </summary>
    private bool authSsl;
    /// <summary>
    /// Whether the logon action sends PBSZ 0 and PROT P when SSL started before the greeting (start
    /// mode 1, or mode 0 on a port other than 21).
    /// </summary>
    private bool useProtWhenImplicit;
    private bool stopSslBeforeDisconnecting;
    private bool reuseSslSession;
    /// <summary>
    /// One of the TransferType values. SetTransferType and actions 14 and 15 keep it in step with
    /// the server.
    /// </summary>
    internal int transferType;
    /// <summary>
    /// Restart offset as text, where "0" means none. PerformAction parses it into the data
    /// connection's offset and sends it with REST whenever it is not "0".
    /// </summary>
    private string startByte;
    /// <summary>
    /// When true, Login keeps reading lines after USER until one starts with a digit, so unnumbered
    /// banner lines are skipped.
    /// </summary>
    private bool multilineBanner;
    /// <summary>
    /// User name for the second USER command that Login sends when the first draws a 220- reply.
    /// When empty, the configured user name up to any '@' is used.
    /// </summary>
    private string proxyUser;
    private string account;
    /// <summary>
    /// Set by Login. The logon action clears it before connecting so it can tell whether
    /// ConnectAndNegotiate already logged on during AUTH TLS.
    /// </summary>
    private bool loggedIn;
    /// <summary>
    /// Directory applied at logon when non-empty and through action 16, with CDUP for "..".
    /// ParseWorkingDirectory overwrites it with the PWD result.
    /// </summary>
    private string remotePath;
    /// <summary>
    /// Argument for file actions. Download and every upload except STOU fail with code 146 when it
    /// is empty.
    /// </summary>
    private string remoteFile;
    /// <summary>
    /// Passed to ReadFtpReplyCore for raw commands so that a 1xx reply ends the read instead of
    /// waiting for the final reply.
    /// </summary>
    private bool singleLineCommandResponse;
    private bool overwrite;
    private bool appendToLocalFile;
    /// <summary>
    /// In PASV mode, the data connection goes to the command connection's host rather than to the
    /// four address fields in the reply.
    /// </summary>
    private bool useRemoteHostAddressForPassive;
    /// <summary>
    /// When non-empty, sent unchanged as the PORT or EPRT argument instead of one built from the
    /// listening socket.
    /// </summary>
    private string activeModePortAddress;
    /// <summary>
    /// Cap on the entries RaiseDirEntry stores. -1 stores all, a positive value stores that many,
    /// and 0 or any other negative stores none. Every entry still reaches the event sink.
    /// </summary>
    private int maxDirEntries;
    /// <summary>
    /// Address advertised in active mode in place of the data connection's local host.
    /// </summary>
    private string activeModeIP;
    /// <summary>
    /// Group number of the entry time in a DirEntryPattern match, or -1 when unset. EndOffset,
    /// StartOffset and SeekOffset hold the name, size and directory groups the same way.
    /// </summary>
    private int fileTimeGroup;
    private ListingPatternParser dosListingRegex;
    /// <summary>
    /// Entries from the last listing. They are cleared when a listing starts and on every CWD or
    /// CDUP.
    /// </summary>
    private ElementList dirEntries;
    /// <summary>
    /// Whether sizes are looked up (SIZE, file length or stream length) so that data-block events
    /// carry a percentage.
    /// </summary>
    private bool calculatePercentDone;
    /// <summary>
    /// MLSD replaces NLST and LIST over the data connection. MLST, which answers on the command
    /// connection, is used only when useMlst is set and useMlsd is not.
    /// </summary>
    private bool useMlsd;
    private bool useMlst;
    private MelmeTro.includes.edifactPortAdvancedForm_rst.FormOptions options = new MelmeTro.includes.edifactPortAdvancedForm_rst.FormOptions();
    /// <summary>
    /// Sets every field to its default first. Then SetSettingsObject registers the event sink and
    /// InitializeState creates the data connection and event queue on syncObject.
    /// </summary>
    public FtpClient2(object aa, object ac) : base(aa, ac)
    {
      this.options = new MelmeTro.includes.edifactPortAdvancedForm_rst.FormOptions();
      this.clearCommandChannel = false;
      this.clearDataChannel = false;
      this.authSsl = false;
      this.useProtWhenImplicit = true;
      this.stopSslBeforeDisconnecting = false;
      options.Enabled = false;
      this.reuseSslSession = true;
      options.Required = false;
      options.Title = "";
      base.localTransfer = null;
      this.BlockSize = 0;
      this.transferType = 0;
      this.startByte = "0";
      options.Values = new string[0];
      this.HeaderLines = new string[0];
      this.multilineBanner = false;
      options.Visible = false;
      options.Label = "";
      this.proxyUser = "";
      this.Separator = "";
      this.account = "";
      this.loggedIn = false;
      this.remotePath = "";
      this.remoteFile = "";
      this.Locale = "";
      this.singleLineCommandResponse = false;
      options.ReadOnly = false;
      this.overwrite = true;
      this.appendToLocalFile = false;
      options.Multiple = false;
      options.Selected = false;
      this.IsMultipart = false;
      this.useRemoteHostAddressForPassive = true;
      this.activeModePortAddress = "";
      this.maxDirEntries = -1;
      // Default FileTimeFormat, used by GetModifiedTime to format MDTM results.
      this.BoundaryText = "M/d/yyyy hh:mm:ss tt";
      this.activeModeIP = "";
      options.Editor = (FileEntryParser) null;
      options.Primary = (ListingPatternParser) null;
      this.Preamble = "";
      // -1 marks these DirEntryPattern group numbers as unset.
      this.StartOffset = -1;
      this.fileTimeGroup = -1;
      this.EndOffset = -1;
      this.SeekOffset = -1;
      this.Filename = "";
      // Timer holds the built-in Unix listing pattern and options.Secondary the host-style one.
      // ParseListingLine tries them only when no DirEntryPattern match or DirEntryFormat applies.
      this.Timer = new ListingPatternParser("([dl\\-])(?:(?:[r\\-][w\\-][x\\-]){3})\\s+\\d*\\s+(?:\\S+\\s+){0,2}\\S+\\s+(\\d+)\\s+((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))\\s+(.*)", 5);
      this.dosListingRegex = new ListingPatternParser("(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)\\s+(<DIR>|\\d+)\\s+(.*)", 5);
      options.Secondary = new ListingPatternParser("[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)\\s+[A]\\s+[^\\s]+\\s+\\d+\\s+(\\d+)\\s+([A-Z][a-z][a-z]\\s?\\d\\d\\s+\\d\\d:\\d\\d)\\s+(.*)", 5);
      options.Source = null as IRecordEvents;
      options.Target = (QueuedOperation) null;
      // By default, events raised on threads other than masterThread are queued rather than
      // delivered directly.
      options.Cached = true;
      this.dirEntries = new ElementList();
      this.calculatePercentDone = true;
      base.modeZ = false;
      // Default MODE Z compression level.
      options.Index = 7;
      this.useMlsd = false;
      this.useMlst = false;
      // By default, listing lines that match "total" are skipped.
      options.Disabled = true;
      options.Description = "";
      this.Description = "";
      this.StatusCode = 0;
      // Runs last so that these calls start from the defaults set above.
      this.SetSettingsObject(aa);
      this.InitializeState();
    }
    /// <exclude />
    public override void SetSettingsObject(object aa)
    {
      // Every On* callback forwards to this sink, and each does nothing while it is null.
      if (aa is IRecordEvents)
        this.options.Source = (IRecordEvents) aa;
      base.SetSettingsObject(aa);
    }
    private void InitializeState()
    {
      bool flag;
      // The event queue and the data connection share syncObject with the command connection, so
      // one lock guards all three.
      this.options.Target = new QueuedOperation(this, ((SessionBase) this).syncObject);
      base.localTransfer = new LocalFileTransfer(this, ((SessionBase) this).syncObject);
      // 262144 bytes is 256 KiB, used for both the send and the receive buffer.
      base.localTransfer.SetBufferSize(262144);
      base.localTransfer.SetReceiveBufferSize(262144);
      this.SetPortNumber(21);
      this.SetLineEnd(SessionBase.crLfBytes);
      base.SetOverwriteFlag(true);
      this.BlockSize = 0;
      this.transferType = 0;
      this.options.Visible = false;
      this.overwrite = true;
      this.authSsl = false;
      this.useProtWhenImplicit = true;
      // The chained assignment clears both the EPRT and the EPSV flag.
      this.options.Selected = flag = false;
      this.options.Multiple = flag;
      this.IsMultipart = false;
      this.useRemoteHostAddressForPassive = true;
      this.loggedIn = false;
      this.singleLineCommandResponse = false;
      this.ResetSessionValues();
    }
    /// <exclude />
    public override void DisposeManaged(bool aa)
    {
      // The data connection is disposed before the base class releases the command connection.
      if (base.localTransfer != null)
        base.localTransfer.Dispose();
      base.DisposeManaged(aa);
    }
    /// <summary>Tells whether to drop protection of the command channel (CCC) after logon.</summary>
    public void TryExtractLine(bool aa)
    {
      this.clearCommandChannel = aa;
      if (!aa)
        return;
      // Turning CCC on also passes GracefullyShutDownSSL=true to GetConfigValue.
      // OpenDataConnection uses the same name=value form to copy SSL settings onto the data
      // connection.
      this.GetConfigValue("GracefullyShutDownSSL=true");
    }

    /// <summary>Tells whether to drop protection of the command channel (CCC) after logon.</summary>
    public bool GetAttachments()
    {
      bool aa = this.clearCommandChannel;
      return aa;
    }

    /// <summary>Tells whether the data channel is left unprotected (PROT C).</summary>
    public void SetUseSecureConnection(bool aa)
    {
      this.clearDataChannel = aa;
    }

    /// <summary>Tells whether the data channel is left unprotected (PROT C).</summary>
    public bool GetSigningCertificate()
    {
      bool aa = this.clearDataChannel;
      return aa;
    }

    /// <summary>Tells whether AUTH SSL is sent instead of AUTH TLS.</summary>
    public void SetUseImplicitSsl(bool aa)
    {
      this.authSsl = aa;
    }

    /// <summary>Tells whether AUTH SSL is sent instead of AUTH TLS.</summary>
    public bool HasPendingWrite()
    {
      bool aa = this.authSsl;
      return aa;
    }

    /// <summary>Tells whether the data connection is closed when its SSL transfer completes.</summary>
    public bool GetLocalFilePath()
    {
      bool aa = this.options.Enabled;
      return aa;
    }

    /// <summary>Tells whether the data connection is closed when its SSL transfer completes.</summary>
    public void SetOverwriteFlag(bool aa)
    {
      bool ab;
      this.options.Enabled = ab = aa;
    }

    /// <summary>Tells whether SSL sessions are reused in data connections.</summary>
    public bool GenerateKeyParameters()
    {
      bool aa = this.reuseSslSession;
      return aa;
    }

    /// <summary>Tells whether SSL sessions are reused in data connections.</summary>
    public void SetPrintEnabled(bool aa)
    {
      this.reuseSslSession = aa;
    }

    /// <summary>Tells whether the control channel SSL session is reused in data connections.</summary>
    public bool GetResponseText()
    {
      bool aa = this.options.Required;
      return aa;
    }

    /// <summary>Tells whether the control channel SSL session is reused in data connections.</summary>
    public void SetColumnStrIncluded(bool aa)
    {
      bool ab;
      this.options.Required = ab = aa;
    }

    /// <summary>Sends the ABOR command and waits for the current action to end.</summary>
    public void GetSigningCertificate2()
    {
      // Because code 1 is accepted during another action, this call sends ABOR and waits for the
      // running action to end instead of failing as busy.
      this.PerformAction(1);
    }

    /// <summary>Appends the local data to the remote file (APPE).</summary>
    public void TryReadLine()
    {
      this.PerformAction(12);
    }

    /// <summary>Deletes the given remote file (DELE).</summary>
    public void SetLocalFilePath(string aa)
    {
      // The name stays the current remote file after the call, so a following file action also
      // uses it.
      this.SetRemoteFile(aa);
      this.PerformAction(6);
    }

    /// <summary>Downloads the remote file (RETR).</summary>
    public void GetFileSize()
    {
      this.PerformAction(4);
    }

    /// <exclude />
    public override void Abort()
    {
      // Goes through AbortInternal to PerformAction(0). That closes a running action's connections
      // without ABOR and does nothing when idle.
      this.AbortInternal();
    }

    /// <summary>Lists the names in the remote file or directory (NLST, MLSD or MLST).</summary>
    public void Quit()
    {
      this.PerformAction(8);
    }

    /// <summary>Lists the remote file or directory (LIST, MLSD or MLST).</summary>
    public void GetSignatureAlgorithm()
    {
      this.PerformAction(9);
    }

    /// <summary>Logs off from the server (QUIT).</summary>
    public void Stor()
    {
      this.PerformAction(3);
    }

    /// <summary>Connects and logs on to the server.</summary>
    public void Retr()
    {
      // Any other action except logoff also runs this logon first when the session is not
      // connected.
      this.PerformAction(2);
    }

    /// <summary>Creates a remote directory (MKD).</summary>
    /// <param name="aa">The directory name or path.</param>
    public void ChangeDirectory(string aa)
    {
      this.SetRemoteFile(aa);
      this.PerformAction(10);
    }

    /// <summary>Removes a remote directory (RMD).</summary>
    /// <param name="aa">The directory name or path.</param>
    public void MakeDirectory(string aa)
    {
      this.SetRemoteFile(aa);
      this.PerformAction(11);
    }

    /// <summary>Renames the remote file to the given name (RNFR and RNTO).</summary>
    /// <param name="aa">The new name.</param>
    public void RenameFrom(string aa)
    {
      // Locale carries the new name for RNTO. The old name is the current remote file.
      this.Locale = aa;
      this.PerformAction(7);
    }

    /// <summary>Uploads the local data under a unique name (STOU).</summary>
    public void ListDirectory()
    {
      this.PerformAction(13);
    }

    /// <summary>Uploads the local data to the remote file (STOR).</summary>
    public void ListNames()
    {
      this.PerformAction(5);
    }

    /// <summary>The stream the data to upload is read from.</summary>
    /// <remarks>Setting a stream clears the local file name.</remarks>
    public void UploadStream(StreamWrapper aa)
    {
      // Clearing the path matters for downloads, where a non-empty TargetFilePath takes priority
      // over OutputStream. For uploads a set stream already wins. A null stream leaves the path as
      // it was.
      this.SetLocalStream(aa);
      if (aa == null)
        return;
      this.TargetFilePath = "";
    }

    /// <summary>A byte array the data to upload is read from.</summary>
    public void UploadBytes(byte[] aa)
    {
      // The array is wrapped in a ByteArrayStream and set as the upload stream, which also clears
      // the local file path.
      this.UploadStream((StreamWrapper) new ByteArrayStream(aa));
    }

    /// <summary>The stream downloaded data is written to.</summary>
    /// <remarks>Setting a stream clears the local file name.</remarks>
    public void DownloadStream(StreamWrapper aa)
    {
      this.SetOutputStream(aa);
      if (aa == null)
        return;
      this.TargetFilePath = "";
    }

    /// <exclude />
    protected internal override string ApplyConfigProperty(OptionSet aa)
    {
      // Both names set IsMultipart. In passive mode, OpenDataConnection then waits until the data
      // connection is up before the transfer command is sent.
      if (aa.Is("BlockConnectOnPASV") || aa.Is("ConnectDIFirst"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetBlockConnectOnPasv(), 839, 842);
        this.SetBlockConnectOnPasv(aa.AsBool());
      }
      else if (aa.Is("MultilineBanner"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.multilineBanner, 938, 935);
        this.multilineBanner = aa.AsBool();
      }
      else if (aa.Is("FTPProxyUser"))
      {
        if (aa.IsValueRequest())
          return (string) this.proxyUser;
        this.proxyUser = aa.AsRawText();
      }
      else if (aa.Is("PortRange"))
      {
        // The port range is kept on the data connection object, not on this class.
        if (aa.IsValueRequest())
          return (string) PathAndCryptoSupport.JoinPaths<string, string>("", base.localTransfer.GetSyncObject(), 512, 551);
        base.localTransfer.SetHost(aa.AsRawText());
      }
      else if (aa.Is("UseRemoteHostAddressForPassive"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.useRemoteHostAddressForPassive, 966, 971);
        this.useRemoteHostAddressForPassive = aa.AsBool();
      }
      else if (aa.Is("ActiveModePORTAddress"))
      {
        if (aa.IsValueRequest())
          return (string) PathAndCryptoSupport.JoinPaths<string, string>("", this.activeModePortAddress, 515, 548);
        this.activeModePortAddress = aa.AsString();
      }
      else if (aa.Is("MaxDirEntries"))
      {
        // See maxDirEntries: -1 collects every entry.
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.maxDirEntries, 10, 7);
        this.maxDirEntries = aa.AsInt();
      }
      else if (aa.Is("UseClearChannel") || aa.Is("UseClearCommandChannel"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetAttachments(), 206, 195);
        this.TryExtractLine(aa.AsBool());
      }
      else if (aa.Is("UseClearDataChannel"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetSigningCertificate(), 80, 93);
        this.SetUseSecureConnection(aa.AsBool());
      }
      else if (aa.Is("IgnorableErrors"))
      {
        // Comma-separated reply codes such as 550. ReadFtpReplyCore does not throw for a 4xx or
        // 5xx reply whose first three characters are listed. PerformAction empties the list when
        // any action ends, so a value covers only the next action.
        if (aa.IsValueRequest())
          return (string) EncodingHelper.JoinWithSeparator(this.HeaderLines, ",");
        this.HeaderLines = EncodingHelper.SplitTextDefault(aa.AsString(), ",");
      }
      else if (aa.Is("IgnoreDISSLHandshakeErrors"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) false, 285, 272);
      }
      else if (aa.Is("StopSSLBeforeDisconnecting"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.stopSslBeforeDisconnecting, 50, 63);
        this.stopSslBeforeDisconnecting = aa.AsBool();
      }
      else if (aa.Is(""))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.HasPendingWrite(), 865, 876);
        this.SetUseImplicitSsl(aa.AsBool());
      }
      else if (aa.Is("DisconnectDIWhenSSLComplete"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetLocalFilePath(), 544, 557);
        this.SetOverwriteFlag(aa.AsBool());
      }
      else if (aa.Is("ReuseSSLSessionInDI"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GenerateKeyParameters(), 937, 932);
        this.SetPrintEnabled(aa.AsBool());
      }
      else if (aa.Is("ReusePISSLSessionInDI"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetResponseText(), 724, 729);
        this.SetColumnStrIncluded(aa.AsBool());
      }
      else if (aa.Is("UseProtWhenImplicit"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.useProtWhenImplicit, 359, 362);
        this.useProtWhenImplicit = aa.AsBool();
      }
      else if (aa.Is("UseEPSV"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.options.Multiple, 44, 33);
        this.options.Multiple = aa.AsBool();
      }
      else if (aa.Is("UseEPRT"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.options.Selected, 172, 161);
        this.options.Selected = aa.AsBool();
      }
      else if (aa.Is("SingleLineCommandResponse"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.singleLineCommandResponse, 775, 778);
        this.singleLineCommandResponse = aa.AsBool();
      }
      else if (aa.Is("DirEntryFormat"))
      {
        // A FileEntryParser is built from the format text. ParseListingLine uses it for lines that
        // no DirEntryPattern matches.
        if (aa.IsValueRequest())
          return this.options.Editor != null ? this.options.Editor.GetSource() : "";
        this.options.Editor = new FileEntryParser(aa.AsString());
      }
      else if (aa.Is("DirEntryPattern"))
      {
        // See SetDirEntryPattern for the "groups|regex" layout.
        if (aa.IsValueRequest())
          return this.GetDirEntryPattern();
        this.SetDirEntryPattern(aa.AsString());
      }
      else if (aa.Is("IgnoreEntries"))
      {
        // Listing lines that match any of these comma-separated values are dropped before parsing.
        if (aa.IsValueRequest())
          return (string) EncodingHelper.JoinWithSeparator(this.options.Values, ",");
        this.options.Values = (string[]) EncodingHelper.SplitText(aa.AsString(), ",", true, false);
      }
      else if (aa.Is("CheckTotalEntry"))
      {
        // Stored in options.Disabled. True makes ParseListingLine skip lines that match "total".
        if (aa.IsValueRequest())
          return !this.options.Disabled ? "False" : "True";
        this.options.Disabled = aa.AsBool();
      }
      else if (aa.Is("SynchronizeDIEvents"))
      {
        // Stored in options.Cached. When true, events raised off masterThread are queued to
        // options.Target and delivered on masterThread.
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.options.Cached, 402, 415);
        this.options.Cached = aa.AsBool();
      }
      else if (aa.Is("CalculatePercentDone"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetCalculatePercentDone(), 489, 484);
        this.SetCalculatePercentDone(aa.AsBool());
      }
      else if (aa.Is("FileTimeFormat"))
      {
        // An empty value makes GetModifiedTime return the raw MDTM text.
        if (aa.IsValueRequest())
          return (string) this.BoundaryText;
        this.BoundaryText = aa.AsString();
      }
      else if (aa.Is("UseModeZ"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetModeZ(), 306, 319);
        this.SetModeZ(aa.AsBool());
      }
      else if (aa.Is("ModeZCompressionLevel"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.GetModeZCompressionLevel(), 920, 917);
        this.SetModeZCompressionLevel(aa.AsInt());
      }
      else if (aa.Is("DILinger"))
      {
        // The settings from DILinger through MaxTransferRate live on the data connection object.
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.localTransfer.GetLingerOn(), 136, 133);
        base.localTransfer.SetLingerOn(aa.AsBool());
      }
      else if (aa.Is("DILingerTime"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.localTransfer.GetLingerSeconds(), 753, 764);
        base.localTransfer.SetLingerSeconds(aa.AsInt());
      }
      else if (aa.Is("DIMaxLineLength"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.localTransfer.GetLineLengthLimit(), 202, 199);
        base.localTransfer.SetImportance(aa.AsInt());
      }
      else if (aa.Is("RealTimeUpload"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.localTransfer.GetSigningCertificate(), 850, 863);
        base.localTransfer.SetConnected(aa.AsBool());
      }
      else if (aa.Is("RealTimeUploadAgeLimit"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.localTransfer.GetSignatureAlgorithm(), 1001, 996);
        base.localTransfer.SetBlockSize(aa.AsInt());
      }
      else if (aa.Is("MaxTransferRate"))
      {
        if (aa.IsValueRequest())
          return (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.localTransfer.GetTransferRateLimit(), 328, 325);
        base.localTransfer.SetTransferRateLimit(aa.AsLong());
      }
      else if (aa.Is("AppendToLocalFile"))
      {
        if (aa.IsValueRequest())
          return !this.appendToLocalFile ? "False" : "True";
        this.appendToLocalFile = aa.AsBool();
      }
      else if (aa.Is("UseMLSD"))
      {
        if (aa.IsValueRequest())
          return !this.useMlsd ? "False" : "True";
        this.useMlsd = aa.AsBool();
      }
      else if (aa.Is("UseMLST"))
      {
        if (aa.IsValueRequest())
          return !this.useMlst ? "False" : "True";
        this.useMlst = aa.AsBool();
      }
      else if (aa.Is("ActiveModeIP"))
      {
        if (aa.IsValueRequest())
          return string.Concat("", this.activeModeIP);
        this.activeModeIP = aa.AsString();
      }
      else if (aa.Is("DILocalPort"))
      {
        // Stored in StatusCode, which OpenDataConnection passes to localTransfer.SetLocalPort.
        if (aa.IsValueRequest())
          return string.Concat((object) "", (object) this.StatusCode);
        this.StatusCode = aa.AsInt();
      }
      else if (aa.Is("VirtualHostName"))
      {
        // Stored in Description and sent with HOST during connection.
        if (aa.IsValueRequest())
          return (string) this.Description;
        this.Description = aa.AsString();
      }
      else
        return base.ApplyConfigProperty(aa);
      // Every branch that stores a value ends here with an empty string.
      return "";
    }
    /// <summary>
    /// Sets the local file; a non-empty path replaces any local stream.
    /// </summary>
    /// <param name="aa">The local file path.</param>
    public void SetUser(string aa)
    {
      this.SetTargetFilePath(aa);
      if (EncodeStream.GetStringLength<string>(this.TargetFilePath, 243, 196) == 0)
        return;
      this.LocalStream = (StreamWrapper) null;
    }

    public bool GetCalculatePercentDone()
    {
      bool aa = this.calculatePercentDone;
      return aa;
    }

    public void SetCalculatePercentDone(bool aa)
    {
      this.calculatePercentDone = aa;
    }

    private bool GetBlockConnectOnPasv()
    {
      bool aa = this.IsMultipart;
      return aa;
    }

    private void SetBlockConnectOnPasv(bool aa)
    {
      this.IsMultipart = aa;
    }

    public override void SetTimeout(int aa)
    {
      // Under the session lock, the timeout goes to the data connection (when it exists) and then
      // to the command connection.
      object aa1;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, 'ƥ', 396);
      try
      {
        if (base.localTransfer != null)
          base.localTransfer.SetTimeout(aa);
        base.SetTimeout(aa);
      }
      finally
      {
        ResponseWrapper.ReleaseLock<object>(aa1, '̟', 792);
      }
    }

    public override void SetBufferSize(int aa)
    {
      object aa1;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, 'Ʃ', 384);
      try
      {
        // Keeps the data connection's buffer the same size as the command connection's.
        base.SetBufferSize(aa);
        base.localTransfer.SetBufferSize(aa);
      }
      finally
      {
        ResponseWrapper.ReleaseLock<object>(aa1, 'ͩ', 878);
      }
    }

    public override void SetReceiveBufferSize(int aa)
    {
      object aa1;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, '̀', 809);
      try
      {
        base.SetReceiveBufferSize(aa);
        base.localTransfer.SetReceiveBufferSize(aa);
      }
      finally
      {
        ResponseWrapper.ReleaseLock<object>(aa1, '\x009D', 154);
      }
    }

    private void ResetSessionValues()
    {
      // Clears remote file and path, local path, account, password and, below, user name.
      // Percentage calculation is switched back on.
      this.remoteFile = this.remotePath = this.TargetFilePath = this.account = this.Separator = "";
      this.options.Label = "";
      this.calculatePercentDone = true;
    }
    /// <summary>Tells whether an existing local file may be overwritten by a download.</summary>
    public void SetOverwrite(bool aa)
    {
      this.overwrite = aa;
    }

    /// <summary>Tells whether an existing local file may be overwritten by a download.</summary>
    public bool GetOverwrite()
    {
      bool aa = this.overwrite;
      return aa;
    }

    /// <summary>Current pattern used to parse directory entries.</summary>
    public string GetDirEntryPattern()
    {
      // Returns the raw text last given to SetDirEntryPattern, including the group list before
      // '|'.
      object aa = this.Preamble;
      return (string) aa;
    }

    /// <summary>Current pattern used to parse directory entries.</summary>
    public void SetDirEntryPattern(string aa)
    {
      // The text has the form "name,size,time,dir[=mark]|regex". For "4,2,3,1=d|regex", the name
      // comes from group 4, size from group 2 and time from group 3. An entry is a directory when
      // group 1 matches "d". A group number of -1 leaves that field unparsed.
      if (aa == null || EncodeStream.GetStringLength<string>(aa, 929, 918) == 0)
      {
        // An empty pattern switches back to DirEntryFormat or the built-in patterns. The stored
        // group numbers are left as they were.
        this.options.Primary = (ListingPatternParser) null;
      }
      else
      {
        int num = ConnectionHandlerBase2.FindTextIndex<string, string>(aa, "|", 294, 334);
        string[] strArray = (string[]) EncodingHelper.SplitTextSimple(EncodingHelper.Substring(aa, 0, num), ",", true);
        this.EndOffset = NumberParser.ParseIntValue<string>(strArray[0], 973, 924);
        this.StartOffset = NumberParser.ParseIntValue<string>(strArray[1], 844, 797);
        this.fileTimeGroup = NumberParser.ParseIntValue<string>(strArray[2], 386, 467);
        string[] strArray1 = (string[]) EncodingHelper.SplitTextSimple(strArray[3], "=", true);
        this.SeekOffset = NumberParser.ParseIntValue<string>(strArray1[0], 599, 518);
        this.Filename = "";
        // Without "=mark", Filename stays empty, so group SeekOffset must match an empty string to
        // flag a directory.
        if (strArray1.Length > 1)
          this.Filename = strArray1[1];
        this.options.Primary = new ListingPatternParser(EncodingHelper.SubstringFrom(aa, num + 1), 5);
      }
      // The raw text is kept in both cases for GetDirEntryPattern.
      this.Preamble = aa;
    }

    /// <exclude />
    public bool IsRemoteFileMatch(string aa)
    {
      // The current remote file is saved and restored in finally, so it is unchanged even when the
      // listing fails.
      string remote = this.GetRemoteFile();
      this.SetRemoteFile(aa);
      try
      {
        return this.ReadResponseLoop();
      }
      finally
      {
        this.SetRemoteFile(remote);
      }
    }

    /// <summary>Lists the remote file and tells whether its name appears in the listing.</summary>
    /// <remarks>Logs on first when not connected. Errors count as not found.</remarks>
    public bool ReadResponseLoop()
    {
      // Logs on first when needed, through the logon action.
      if (!this.IsSessionConnected())
        this.Retr();
      int num1 = this.maxDirEntries;
      // Lifting the cap to -1 means a long listing cannot stop collecting before the wanted name.
      // The old cap is restored in finally.
      this.maxDirEntries = -1;
      try
      {
        try
        {
          this.WaitRemaining();
          // Quit runs action 8: NLST, or MLSD or MLST when configured, on the current remote file.
          this.Quit();
          for (int index = 0; index < this.dirEntries.GetCount(); ++index)
          {
            TransferRecord b = (TransferRecord) this.dirEntries.GetAt(index);
            // A match needs the whole value from each entry's GetOsMajorVersion to equal the
            // remote file name, ignoring case.
            if (EncodingHelper.EqualsIgnoreCaseText(this.remoteFile, b.GetOsMajorVersion()))
              return true;
          }
        }
        catch (Exception ex)
        {
        }
      }
      finally
      {
        // Clears the recorded error and the collected entries, so neither a failed nor a
        // successful check leaves them behind.
        this.SetError(null);
        ListClearer.ClearList<ArrayList>(this.dirEntries, 'ɶ', 'ȥ');
        this.maxDirEntries = num1;
      }
      return false;
    }

    private void SendFtpCommand(string aa)
    {
      this.SendFtpCommandCore(aa, (string) null, false, true);
    }

    private void SendFtpCommand(string aa, string ac)
    {
      this.SendFtpCommandCore(aa, ac, false, true);
    }

    private void SendFtpCommand(string aa, string ac, bool ad)
    {
      this.SendFtpCommandCore(aa, ac, ad, true);
    }

    /// <summary>
    /// aa is the command, ac an optional argument, ad whether a 1xx reply ends the read, and ae
    /// whether to read the reply at all.
    /// </summary>
    private void SendFtpCommandCore(string aa, string ac, bool ad, bool ae)
    {
      string command = aa;
      // The argument is joined after a space only when non-empty, so an empty argument sends the
      // bare command.
      if (ac != null && EncodeStream.GetStringLength<string>(ac, 48, 7) > 0)
        command = TransferPump.ReplaceText<string, string, string>(command, " ", ac, 'T', '_');
      // Outgoing commands are reported as message type 0. ReadFtpReplyCore reports replies as type
      // 1.
      this.OnMessage(0, command);
      // options.ReadOnly false marks a reply as still owed. ReadFtpReplyCore sets it back to true,
      // and PerformAction reads any owed reply when the action ends.
      this.options.ReadOnly = false;
      this.StringToString(PathAndCryptoSupport.JoinPaths<string, string>(command, SessionBase.NewLine, 157, 186));
      // With ae false the caller reads the reply itself, as Login does after USER and
      // PerformAction does after ABOR.
      if (!ae)
        return;
      this.ReadFtpReply(ad);
    }

    protected internal override string DecodeBytes(byte[] aa, int ac, int ad)
    {
      return (string) timeoutWaiter.SliceBytes(aa, ac, ad);
    }

    private void ReadFtpReply(bool aa)
    {
      this.ReadFtpReplyCore(aa, true);
    }

    /// <summary>
    /// Reads lines until one completes the reply. aa lets a 1xx reply end the read. ac decides
    /// whether a 4xx, 5xx or unknown reply is thrown. Text inside a multi-line reply is collected
    /// into options.Description.
    /// </summary>
    private void ReadFtpReplyCore(bool aa, bool ac)
    {
      // Holds the three-digit code and a space of an open multi-line reply. A '\0' in the first
      // slot means none is open.
      char[] chArray = new char[5];
      bool flag = false;
      Exception exception = (Exception) null;
      while (!flag)
      {
        do
        {
          // Blank lines are skipped after being reported.
          this.AwaitResponse();
          this.OnMessage(1, this.ResponseText);
        }
        while (EncodeStream.GetStringLength<string>(this.ResponseText, 974, 1017) == 0);
        if (chArray[0] == '\0')
        {
          // A line whose fourth character is '-' opens a multi-line reply. Its code is saved, the
          // collected text is reset, and reading goes on.
          if (EncodeStream.GetStringLength<string>(this.ResponseText, 883, 836) > 3 && DotStuffedReader.CharAt<string>(this.ResponseText, 3, 'Ó', 195) == '-')
          {
            chArray[0] = DotStuffedReader.CharAt<string>(this.ResponseText, 0, 'Κ', 906);
            chArray[1] = DotStuffedReader.CharAt<string>(this.ResponseText, 1, 'ʣ', 691);
            chArray[2] = DotStuffedReader.CharAt<string>(this.ResponseText, 2, 'Ƕ', 486);
            chArray[3] = ' ';
            chArray[4] = '\0';
            this.options.Description = "";
            continue;
          }
        }
        else if (chArray[0] == DotStuffedReader.CharAt<string>(this.ResponseText, 0, 'ħ', 311) && chArray[1] == DotStuffedReader.CharAt<string>(this.ResponseText, 1, 'ϖ', 966) && chArray[2] == DotStuffedReader.CharAt<string>(this.ResponseText, 2, 'C', 83) && (DotStuffedReader.CharAt<string>(this.ResponseText, 3, 'ϻ', 1003) == '\0' || chArray[3] == DotStuffedReader.CharAt<string>(this.ResponseText, 3, 'ε', 933)))
        {
          // A line that starts with the saved code and has a space or '\0' as its fourth character
          // closes the multi-line reply. For "211-" opening a reply, a later "211 End" closes it
          // and is judged by its leading '2'.
          chArray[0] = '\0';
        }
        else
        {
          // Any other line inside a multi-line reply is appended to options.Description with a
          // NewLine. This is the text that MLST parsing reads.
          this.options.Description = TransferPump.ReplaceText<string, string, string>(this.options.Description, this.ResponseText, SessionBase.NewLine, '̡', '̪');
          continue;
        }
        switch (DotStuffedReader.CharAt<string>(this.ResponseText, 0, '̄', 788))
        {
          // A 1xx preliminary reply calls HasPendingWrite on the data connection. Reading
          // continues unless aa allows a 1xx reply to end it.
          case '1':
            base.localTransfer.HasPendingWrite();
            if (aa)
              flag = true;
            break;
          case '2':
          case '3':
            flag = true;
            break;
          // On an error reply, any pending data connect is first waited out and the data
          // connection is closed. Its stage drops to 0 once it is down.
          case '4':
          case '5':
            while (base.localTransfer.IsConnectPending())
              base.localTransfer.WaitRemaining();
            base.localTransfer.SwitchConnection(false, false);
            if (!base.localTransfer.IsSessionConnected())
              base.localTransfer.SetStage(0);
            // Codes listed in IgnorableErrors (HeaderLines) turn off throwing for this reply only.
            string ad1 = EncodingHelper.Substring(this.ResponseText, 0, 3);
            if (EncodingHelper.ContainsItem(this.HeaderLines, (object) ad1))
              ac = false;
            if (ac)
              exception = (Exception) new ConnectionException(141, PathAndCryptoSupport.JoinPaths<string, string>("FTP protocol error: ", this.ResponseText, 772, 803));
            flag = true;
            break;
          // A reply that does not start with 1 to 5 also ends the read, and becomes error 141 when
          // ac is true.
          default:
            if (ac)
              exception = (Exception) new ConnectionException(141, "Unexpected server response: " + this.ResponseText);
            flag = true;
            break;
        }
      }
      // The reply is now consumed, so PerformAction will not read it again.
      this.options.ReadOnly = true;
      if (!ac || exception == null)
        return;
      throw (ConnectionException) exception;
    }

    /// <summary>The user name sent with the USER command.</summary>
    public void SetUserName(string aa)
    {
      this.options.Label = aa != null ? aa : "";
    }

    /// <summary>The user name sent with the USER command.</summary>
    public string GetUserName()
    {
      object aa = this.options.Label;
      return (string) aa;
    }

    /// <summary>Password for the remote server.</summary>
    public void SetPassword(string aa)
    {
      this.Separator = aa != null ? aa : "";
    }

    /// <summary>Password for the remote server.</summary>
    public string GetPassword()
    {
      object aa = this.Separator;
      return (string) aa;
    }

    /// <summary>Account sent with the ACCT command.</summary>
    public void SetAccount(string aa)
    {
      this.account = aa != null ? aa : "";
    }

    /// <summary>Account sent with the ACCT command.</summary>
    public string GetAccount()
    {
      object aa = this.account;
      return (string) aa;
    }

    /// <summary>The remote working directory.</summary>
    /// <remarks>When connected, the server changes to it at once.</remarks>
    public void SetRemotePath(string aa)
    {
      // The path cannot change while an action runs, because that action may be using it.
      if (this.BlockSize != 0)
        throw new ConnectionException(143, "Busy performing current action.");
      if (aa == null)
        aa = "";
      this.remotePath = aa;
      if (!this.IsSessionConnected())
        return;
      // When connected, action 16 changes directory at once. Otherwise the next logon applies the
      // stored path.
      this.PerformAction(16);
    }

    // ig and WO: the remote path and the working directory, iM and Wh: the remote file, as the
    // wrappers call them.
    public void ig(string aa) { this.SetRemotePath(aa); }
    public string WO() { return this.ParseWorkingDirectory(); }
    public void iM(string aa) { this.SetRemoteFile(aa); }
    public string Wh() { return this.GetRemoteFile(); }
    // ib/Wa the user, iV/Wc the password, iD/WR passive mode, as the wrappers call them.
    public void ib(string aa) { this.SetUserName(aa); }
    public string Wa() { return this.GetUserName(); }
    public void iV(string aa) { this.SetPassword(aa); }
    public string Wc() { return this.GetPassword(); }
    public void iD(bool aa) { this.SetPassive(aa); }
    public bool WR() { return this.GetPassive(); }
    // iK/WM the account, iC/WN whether existing files are overwritten, as the wrappers call them.
    public void iK(string aa) { this.SetAccount(aa); }
    public string WM() { return this.GetAccount(); }
    public void iC(bool aa) { this.SetOverwrite(aa); }
    public bool WN() { return this.GetOverwrite(); }

    /// <summary>The remote working directory as reported by PWD.</summary>
    public string ParseWorkingDirectory()
    {
      // The stored path is cleared first, so when not connected this returns an empty string and
      // the next logon sends no CWD.
      this.remotePath = "";
      if (this.IsSessionConnected())
      {
        this.SendFtpCommand("PWD");
        int index1 = 0;
        // Stops just past the first double quote. For the reply 257 "/pub/docs" is current, index1
        // lands on the '/'.
        while (index1 < EncodeStream.GetStringLength<string>(this.ResponseText, 35, 20) && DotStuffedReader.CharAt<string>(this.ResponseText, index1++, 'ʣ', 691) != '"')
          ;
        int Index2;
        // Index2 stops at the closing quote, so the substring is /pub/docs. Quotes inside the name
        // are not unescaped.
        for (Index2 = index1; Index2 < EncodeStream.GetStringLength<string>(this.ResponseText, 874, 861) && DotStuffedReader.CharAt<string>(this.ResponseText, Index2, 'ͽ', 877) != '"'; ++Index2)
          ;
        this.remotePath = EncodingHelper.Substring(this.ResponseText, index1, Index2);
      }
      return (string) this.remotePath;
    }

    /// <summary>The remote file or directory the next action works on.</summary>
    public void SetRemoteFile(string aa)
    {
      this.remoteFile = aa != null ? aa : "";
    }

    /// <summary>The remote file or directory the next action works on.</summary>
    public string GetRemoteFile()
    {
      object aa = this.remoteFile;
      return (string) aa;
    }

    /// <summary>
    /// Turns an MDTM value of the form YYYYMMDDhhmmss with an optional .fraction into local time
    /// formatted with FileTimeFormat.
    /// </summary>
    private string FormatModifiedTime(string aa)
    {
      int num1 = 0;
      // Digits after the '.' become milliseconds as a whole number: ".250" gives 250 ms and ".5"
      // gives 5 ms. A fraction that fails to parse leaves 0.
      int num2 = SocketSupport.IndexOfChar<string>(aa, '.', 874, 812);
      if (num2 > 0)
      {
        try
        {
          num1 = (int) EncodingHelper.ParseDecimalLong(EncodingHelper.SubstringFrom(aa, num2 + 1));
        }
        catch (Exception ex)
        {
        }
        aa = EncodingHelper.Substring(aa, 0, num2);
      }
      // Fields are read at fixed offsets: year 0-3, month 4-5, day 6-7, hour 8-9, minute 10-11,
      // and seconds from 12 to the end once the fraction is removed.
      DateTime time = new DateTime(NumberParser.ParseIntValue<string>(MonthNameProvider.SubstringOf<string>(aa, 0, 4, 294, 368), 451, 402), NumberParser.ParseIntValue<string>(MonthNameProvider.SubstringOf<string>(aa, 4, 2, SessionBase.CodeAborted, 744), 163, 242), NumberParser.ParseIntValue<string>(MonthNameProvider.SubstringOf<string>(aa, 6, 2, 574, 616), 457, 408), int.Parse(MonthNameProvider.SubstringOf<string>(aa, 8, 2, 762, 684)), int.Parse(aa.Substring(10, 2)), int.Parse(aa.Substring(12)), num1);
      // The DateTime has Kind Unspecified, which ToLocalTime treats as UTC before converting to
      // local time.
      return (string) DateTimeHelper.FormatNumericOffset(time.ToLocalTime(), this.BoundaryText);
    }

    /// <summary>The file's last modification time on the server, or an empty string on error.</summary>
    public string GetModifiedTimeSafe()
    {
      string str;
      try
      {
        str = this.GetModifiedTime();
      }
      catch (Exception ex)
      {
        str = "";
      }
      return (string) str;
    }

    /// <summary>The file's last modification time on the server (MDTM).</summary>
    /// <remarks>The value is formatted with FileTimeFormat when that is set.</remarks>
    public string GetModifiedTime()
    {
      this.PerformAction(ActionModifiedTime);
      // Skips the reply code and its space, such as "213 ", to reach the value.
      string iso = EncodingHelper.SubstringFrom(this.ResponseText, 4);
      // Formatting is applied only when FileTimeFormat is non-empty.
      if (this.BoundaryText != null && EncodeStream.GetStringLength<string>(this.BoundaryText, 212, 227) > 0)
        iso = this.FormatModifiedTime(iso);
      return (string) iso;
    }

    /// <summary>File size of the remote file in bytes, or 0 on error.</summary>
    public long GetFileSizeSafe()
    {
      // Any failure, including a missing file or no connection, returns 0, the same as an empty
      // file.
      try
      {
        return this.GetFileSize2();
      }
      catch (Exception ex)
      {
      }
      return 0;
    }

    /// <summary>File size of the remote file in bytes (SIZE).</summary>
    public long GetFileSize2()
    {
      this.PerformAction(ActionSize);
      // The size is the reply text after the code and space.
      return MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(EncodingHelper.SubstringFrom(this.ResponseText, 4), 'ϖ', 957);
    }

    /// <summary>Tells whether passive mode (PASV or EPSV) is used for data connections.</summary>
    public virtual void SetPassive(bool aa)
    {
      // OpenDataConnection reads this flag (options.Visible) to choose PASV/EPSV over PORT/EPRT.
      this.options.Visible = aa;
    }

    /// <summary>Tells whether passive mode (PASV or EPSV) is used for data connections.</summary>
    public bool GetPassive()
    {
      bool aa = this.options.Visible;
      return aa;
    }

    /// <summary>The transfer type: 0 default, 1 ASCII, 2 binary.</summary>
    public void SetTransferType(int aa)
    {
      if (this.IsSessionConnected())
      {
        if (aa == 1)
          this.PerformAction(14);
        else if (aa == 2)
          this.PerformAction(ActionTypeBinary);
      }
      this.transferType = aa;
    }

    /// <summary>The transfer type: 0 default, 1 ASCII, 2 binary.</summary>
    public int GetTransferType()
    {
      int aa = this.transferType;
      return aa;
    }

    /// <summary>TRUE if using MODE Z.</summary>
    public void SetModeZ(bool aa)
    {
      // When connected, MODE Z or MODE S is sent at once. The flag is applied again at logon
      // together with the compression level.
      if (this.IsSessionConnected())
        this.PerformAction(aa ? ActionModeZ : 21);
      base.modeZ = aa;
    }

    /// <summary>TRUE if using MODE Z.</summary>
    public bool GetModeZ()
    {
      bool aa = base.modeZ;
      return aa;
    }

    /// <summary>Mode Z compression level.</summary>
    public void SetModeZCompressionLevel(int aa)
    {
      // The level is stored first and sent with OPTS MODE Z LEVEL only when connected. Logon sends
      // it whenever MODE Z is on.
      this.options.Index = aa;
      if (!this.IsSessionConnected())
        return;
      this.PerformAction(ActionModeZLevel);
    }

    /// <summary>Mode Z compression level.</summary>
    public int GetModeZCompressionLevel()
    {
      int aa = this.options.Index;
      return aa;
    }

    /// <summary>The offset at which the next transfer starts (sent with REST when not 0).</summary>
    public string GetStartByte()
    {
      return (string) this.startByte;
    }

    /// <summary>The offset at which the next transfer starts (sent with REST when not 0).</summary>
    public void SetStartByte(string aa)
    {
      // Null or empty becomes "0", meaning no REST. Other text is parsed as a long when an action
      // starts, and invalid text fails there with code 202.
      this.startByte = aa == null || EncodeStream.GetStringLength<string>(aa, 28, 43) == 0 ? "0" : aa;
    }

    /// <summary>
    /// Prepares the data connection for the next transfer command. It sends PASV or EPSV and
    /// connects out, or listens and sends PORT or EPRT. Callers must run it before RETR, STOR, LIST
    /// and similar commands, and after SetStage.
    /// </summary>
    private void OpenDataConnection()
    {
      base.localTransfer.SwitchConnection(false, false);
      // Waits in 20 ms steps until the previous data connection is fully down.
      while (!base.localTransfer.IsConnectionDown())
      {
        this.WaitRemaining();
        base.localTransfer.WaitForMilliseconds(20);
      }
      base.localTransfer.BeginOperation();
      // Start mode 3 or a clear data channel gives a plain data connection. Otherwise it gets SSL
      // with this session's provider, ciphers, protocols, certificates and SSL settings.
      if (this.GetStartMode() == 3 || this.clearDataChannel)
      {
        base.localTransfer.GetRecipient(3);
      }
      else
      {
        base.localTransfer.GetRecipient(2);
        base.localTransfer.SetSslProviderName(this.GetSslProviderName());
        base.localTransfer.SetCipherStrength(this.GetCipherStrength());
        base.localTransfer.SetEnabledProtocols(this.GetEnabledProtocols());
        base.localTransfer.SetTrustedServerCertificate(this.GetPeerCertificate());
        base.localTransfer.SetSslClientCertificate(this.GetSslClientCertificate());
        base.localTransfer.GetConfigValue(PathAndCryptoSupport.JoinPaths<string, string>("SSLIncludeCertChain=", this.GetConfigValue("SSLIncludeCertChain"), 908, 939));
        base.localTransfer.GetConfigValue(PathAndCryptoSupport.JoinPaths<string, string>("SSLSecurityFlags=", this.GetConfigValue("SSLSecurityFlags"), 793, 830));
        base.localTransfer.GetConfigValue(PathAndCryptoSupport.JoinPaths<string, string>("SSLAlgorithmList=", this.GetConfigValue("SSLAlgorithmList"), 868, 835));
      }
      base.localTransfer.SetClientMode(true);
      base.localTransfer.SetAutoRetry(((ProxyClient) this).GetResponseText());
      bool flag1 = this.options.Multiple;
      bool flag2 = this.options.Selected;
      // This case forces the extended EPSV and EPRT commands. In active mode it also uses EPRT
      // protocol 2 (IPv6) and drops any '%' zone suffix from the address.
      if (this.GetDefaultHost())
      {
        flag1 = flag2 = true;
        ((ProxyClient) base.localTransfer).SetConnected(true);
      }
      // A configured local host is used for the data connection too.
      if (!EncodingHelper.IsNullOrEmpty(this.localHost))
        base.localTransfer.SetLocalHost(this.GetLocalHost());
      // Passes the MODE Z flag and level to the data connection.
      base.localTransfer.SetProgress(base.modeZ, this.options.Index);
      base.localTransfer.SetLocalPort(this.StatusCode);
      try
      {
        if (this.options.Visible)
        {
          if (flag1)
            this.SendFtpCommand("EPSV");
          else
            this.SendFtpCommand("PASV");
          // Only a reply starting "22" (227 for PASV, 229 for EPSV) is parsed. Any other reply is
          // reported through OnResult without throwing.
          if (DotStuffedReader.CharAt<string>(this.ResponseText, 0, '0', 32) == '2' && DotStuffedReader.CharAt<string>(this.ResponseText, 1, 'ɟ', 591) == '2')
          {
            // The data connection gets its own copy of the firewall settings. When cloning fails,
            // it keeps whatever it had.
            if (((ProxyClient) this).firewallSettings == null)
            {
              base.localTransfer.ChangeFirewall((FirewallSettings) null);
            }
            else
            {
              try
              {
                base.localTransfer.ChangeFirewall((FirewallSettings) ((ProxyClient) this).firewallSettings.Clone());
              }
              catch (Exception ex)
              {
              }
            }
            // num1 points just past '(' and num2 at ')'. When '(' is missing, FindTextIndex's -1
            // becomes 0 here.
            int num1 = ConnectionHandlerBase2.FindTextIndex<string, string>(this.ResponseText, "(", 249, 145) + 1;
            int num2 = EventSinkBase6.FindIndexOf<string, string>(this.ResponseText, ")", num1, 916, 'Ϭ');
            if (!flag1)
            {
              // For PASV without parentheses, scanning starts after the "227 " code. Both ends are
              // then trimmed to the first and last digit.
              if (num1 == 0)
                num1 = 4;
              if (num2 == -1)
                num2 = EncodeStream.GetStringLength<string>(this.ResponseText, 785, 806);
              while (num1 < EncodeStream.GetStringLength<string>(this.ResponseText, 427, 412) && !MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(this.ResponseText, num1, 'ɐ', 576), 1019, 942))
                ++num1;
              while (num2 > num1 && !MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(this.ResponseText, num2 - 1, 'Ǳ', 481), 390, 467))
                --num2;
            }
            string IP = EncodingHelper.Substring(this.ResponseText, num1, num2);
            int port = 0;
            string str = "";
            if (flag1)
            {
              // For "(|||6446|)" the second field is empty, so the command connection's host is
              // used, and the fourth field gives port 6446. Fewer than four fields is a protocol
              // error.
              string[] expressionResult = (string[]) EncodingHelper.SplitText(IP, "|", true, true);
              if (expressionResult.Length < 4)
                throw new ConnectionException(141, "FTP protocol error: invalid server response to EPSV command.");
              if (EncodeStream.GetStringLength<string>(expressionResult[1], 811, 796) > 0)
                str = expressionResult[2];
              else
                str = this.GetRemoteHostText();
              try
              {
                port = NumberParser.ParseIntValue<string>(expressionResult[3], 773, 852);
              }
              catch (FormatException ex)
              {
                object reason = (object) TransferPump.ReplaceText<string, string, string>("FTP protocol error: cannot parse port (", ConnectionException.GetExceptionText(ex), ").", 'å', 'î');
                throw new ConnectionException(141, (string) reason);
              }
            }
            else
            {
              string[] expressionResult = (string[]) EncodingHelper.SplitTextSimple((string) IP, ",", true);
              // PASV gives h1,h2,h3,h4,p1,p2. The port is p1*256+p2, so 19,137 gives 19*256+137 =
              // 5001.
              if (expressionResult.Length < 6)
                throw new ConnectionException(141, "FTP protocol error: invalid server response to PASV command.");
              try
              {
                for (int index = 0; index < 2; ++index)
                {
                  port = port * 256 + NumberParser.ParseIntValue<string>(expressionResult[4 + index], 127, 46);
                }
              }
              catch (FormatException ex)
              {
                object reason = (object) TransferPump.ReplaceText<string, string, string>("FTP protocol error: cannot parse port (", ConnectionException.GetExceptionText(ex), ").", 'Ȣ', 'ȩ');
                throw new ConnectionException(141, (string) reason);
              }
              // The host is either the command connection's host or the four address fields joined
              // with dots.
              if (this.useRemoteHostAddressForPassive)
                str = this.GetRemoteHostText();
              else
                str = EncodingHelper.JoinRange(".", expressionResult, 0, 4);
            }
            base.localTransfer.SetHeaderText((string) str);
            base.localTransfer.SetPortNumber(port);
            try
            {
              // When binding to the configured local host fails, the failure is reported and the
              // connect is retried with an empty local host.
              base.localTransfer.GenerateKeyParameters();
            }
            catch (ConnectionException ex)
            {
              this.OnResult(ex.ReadErrorCode(), "Could not open a connection bound to a specific interface, trying INADDR_ANY.");
              base.localTransfer.SetLocalHost("");
              base.localTransfer.GenerateKeyParameters();
            }
            // With BlockConnectOnPASV, the transfer command waits until the data connection is
            // actually up.
            if (this.IsMultipart)
            {
              while (!base.localTransfer.IsSessionConnected())
                this.WaitRemaining();
            }
          }
          else
            this.OnResult(141, "Unexpected server reply.");
        }
        else
        {
          // Active mode: the data connection starts listening first, so its local port is known
          // for PORT or EPRT.
          base.localTransfer.Start(true);
          string obj = this.activeModePortAddress;
          // activeModePortAddress, when set, replaces the generated argument.
          if (obj == null || EncodeStream.GetStringLength<string>(obj, 201, 254) == 0)
          {
            int num = base.localTransfer.GetLocalPort();
            string expressionResult = EncodingHelper.IsNullOrEmpty(this.activeModeIP) ? base.localTransfer.GetLocalHost() : this.activeModeIP;
            // EPRT's argument is "|proto|address|port|", with proto 1, or 2 when the extended form
            // is forced.
            if (flag2)
            {
              int num1 = 1;
              if (this.GetDefaultHost())
              {
                num1 = 2;
                int num2 = ConnectionHandlerBase2.FindTextIndex<string, string>(expressionResult, "%", 169, 193);
                if (num2 > -1)
                  expressionResult = EncodingHelper.Substring(expressionResult, 0, num2);
              }
              object[] objArray = new object[7];
              objArray[0] = (object) "|";
              objArray[1] = (object) num1;
              objArray[2] = (object) "|";
              objArray[3] = (object) expressionResult;
              objArray[4] = (object) "|";
              objArray[5] = (object) num;
              objArray[6] = (object) "|";
              obj = (string) MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(objArray, 284, 'ş');
            }
            else
            {
              // PORT uses the address's dot-separated parts joined by commas, then port/256 and
              // port%256. Port 5001 ends in ",19,137".
              string[] expressionResult1 = (string[]) EncodingHelper.SplitTextSimple(expressionResult, ".", true);
              object[] objArray = new object[5];
              objArray[0] = (object) EncodingHelper.JoinStrings(",", expressionResult1);
              objArray[1] = (object) ",";
              objArray[2] = (object) (num / 256);
              objArray[3] = (object) ",";
              objArray[4] = (object) (num % 256);
              obj = string.Concat(objArray);
            }
          }
          if (flag2)
            this.SendFtpCommand("EPRT", obj);
          else
            this.SendFtpCommand("PORT", obj);
        }
      }
      catch (Exception ex)
      {
        // Any failure drops the data connection's stage back to 0 and is rethrown as a
        // ConnectionException.
        base.localTransfer.SetStage(0);
        throw new ConnectionException(ex);
      }
    }

    /// <exclude />
    internal override void WaitForMilliseconds(int aa)
    {
      try
      {
        base.WaitForMilliseconds(aa);
      }
      finally
      {
        // On masterThread, each wait also runs events that worker threads queued in
        // options.Target. This is how queued events reach the sink.
        if ((object) NetworkHelper.CreateWorkerThread() == (object) this.masterThread && !this.options.Target.IsIdle())
          this.options.Target.Execute();
      }
    }

    /// <summary>
    /// Called by a worker thread that has just queued an event. It calls ReleaseObjectTimed on
    /// syncObject in 20 ms steps until masterThread has drained the queue, so events arrive in
    /// order before the worker continues.
    /// </summary>
    private void WaitForQueuedEvents()
    {
      object aa1;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, '˙', 752);
      try
      {
        NetworkHelper.ReleaseObject(((SessionBase) this).syncObject);
        while (!this.options.Target.IsIdle())
        {
          NetworkHelper.ReleaseObjectTimed(((SessionBase) this).syncObject, 20);
        }
        NetworkHelper.ReleaseObject(((SessionBase) this).syncObject);
      }
      finally
      {
        ResponseWrapper.ReleaseLock<object>(aa1, 'ʼ', 699);
      }
    }

    /// <exclude />
    internal override void UpdateState()
    {
      this.negotiationMode = 3;
    }

    /// <summary>
    /// Opens the command connection through base.GenerateKeyParameters and sets up SSL as the start
    /// mode requires. flag1 records that the greeting was already read and flag2 that HOST was
    /// already sent.
    /// </summary>
    private void ConnectAndNegotiate()
    {
      base.GenerateKeyParameters();
      bool flag1 = false;
      bool flag2 = false;
      int mode = this.GetStartMode();
      // Start mode 0 resolves by port: 21 gives 2 (AUTH after greeting), and 990 or any other port
      // gives 1 (SSL before greeting).
      if (mode == 0)
        mode = this.GetPortNumber() == 21 ? 2 : 1;
      switch (mode)
      {
        case 1:
          this.BeginSsl();
          break;
        case 2:
          // The greeting must be read before AUTH, so that AUTH's reply is not mistaken for it.
          this.ReadFtpReply(false);
          flag1 = true;
          this.SendFtpCommand("AUTH", this.authSsl ? "SSL" : "TLS");
          this.BeginSsl();
          if (!this.authSsl)
          {
            // With AUTH TLS, HOST and logon run here over the encrypted channel, followed by PBSZ
            // 0 and PROT P unless the data channel is to stay clear.
            if (!EncodingHelper.IsNullOrEmpty(this.Description))
            {
              this.SendFtpCommand("HOST", this.Description);
              flag2 = true;
            }
            this.Login();
            if (!this.clearDataChannel)
            {
              this.SendFtpCommand("PBSZ 0");
              this.SendFtpCommand("PROT P");
            }
          }
          break;
        case 3:
          break;
      }
      // In modes 1 and 3 the greeting is read only here, after any SSL handshake.
      if (!flag1)
        this.ReadFtpReply(false);
      // HOST is sent once, either here or inside the AUTH TLS path.
      if (!flag2 && !EncodingHelper.IsNullOrEmpty(this.Description))
        this.SendFtpCommand("HOST", this.Description);
    }

    /// <summary>
    /// Sends USER, PASS and ACCT as configured. USER's reply is read by hand so that a banner or a
    /// second USER prompt can be handled.
    /// </summary>
    private void Login()
    {
      if (EncodeStream.GetStringLength<string>(this.options.Label, 198, 241) > 0)
      {
        this.SendFtpCommandCore("USER", this.options.Label, false, false);
        // Reads until a non-empty line arrives. With MultilineBanner, reading also goes on past
        // lines that do not start with a digit.
        do
        {
          this.AwaitResponse();
          this.SetAcceptingData(false);
          this.OnMessage(1, this.ResponseText);
        }
        while (EncodeStream.GetStringLength<string>(this.ResponseText, 813, 794) == 0 || this.multilineBanner && !MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(this.ResponseText, 0, '˚', 714), 346, 271));
        // A 220- reply to USER gets a second USER with FTPProxyUser, or with the user name cut at
        // '@'. For "user@target" that sends "user".
        if (TextHelper2.Matches<string, string>(this.ResponseText, "220-", 719, 759))
        {
          string iso = this.proxyUser;
          if (EncodeStream.GetStringLength<string>(iso, 660, 675) == 0)
          {
            int num = ConnectionHandlerBase2.FindTextIndex<string, string>(this.options.Label, "@", 465, 441);
            if (num > -1)
              iso = EncodingHelper.Substring(this.options.Label, 0, num);
            else
              iso = this.options.Label;
          }
          this.SendFtpCommandCore("USER", iso, false, true);
        }
        else
        {
          // A multi-line reply to USER is read through ReadFtpReply. A single-line reply is marked
          // consumed.
          if (DotStuffedReader.CharAt<string>(this.ResponseText, 3, 'Ψ', 952) == '-')
          {
            this.ReadFtpReply(false);
          }
          else
          {
            this.options.ReadOnly = true;
          }
        }
      }
      // PASS is sent when a password is set or when the server answered USER with 331, even if the
      // password is empty.
      if (EncodeStream.GetStringLength<string>(this.Separator, 290, 277) > 0 || TextHelper2.Matches<string, string>(this.ResponseText, "331", 361, 337))
        this.SendFtpCommand("PASS", this.Separator);
      if (this.account.Length > 0)
        this.SendFtpCommand("ACCT", this.account);
      // loggedIn is set even when no USER was sent, so the logon action will not call Login a
      // second time.
      this.loggedIn = true;
    }

    /// <summary>
    /// Connecting does nothing when already connected. Disconnecting closes both the command and
    /// the data connection.
    /// </summary>
    public void ConnectOrDisconnect(bool aa)
    {
      if (aa)
      {
        if (this.IsSessionConnected())
          return;
        this.OnMessage(2, "Connecting to FTP server.");
        this.SetKeepAlive(true);
        this.ConnectAndNegotiate();
      }
      else
      {
        this.ToggleConnection(aa);
        base.localTransfer.SwitchConnection(false, false);
      }
    }

    /// <summary>Sends the given raw command and reads the reply.</summary>
    /// <param name="aa">The command to send; when empty, only a reply is read.</param>
    public void SetFileName(string aa)
    {
      // A null command is stored as empty, and action 17 then only reads a reply.
      this.options.Title = aa != null ? aa : "";
      this.PerformAction(17);
    }

    /// <exclude />
    internal override void AbortInternal()
    {
      // Code 0 closes a running action's connections without ABOR. When idle, PerformAction
      // returns at once.
      this.PerformAction(0);
    }

    /// <summary>
    /// True unless an action is in progress.
    /// </summary>
    public bool IsIdle()
    {
      bool aa = this.BlockSize == 0;
      return aa;
    }

    /// <summary>
    /// Returns the action in progress.
    /// </summary>
    public int GetCurrentAction()
    {
      int aa = this.BlockSize;
      return aa;
    }

    /// <exclude />
    public void StartAction(int aa)
    {
      this.PerformAction(aa);
    }

    private void ChangeToRemotePath()
    {
      // ".." becomes CDUP and any other path becomes CWD.
      if (TextHelper2.Matches<string, string>(this.remotePath, "..", 282, 301))
        this.SendFtpCommand("CDUP");
      else
        this.SendFtpCommand("CWD", this.remotePath);
      // The collected entries describe the old directory, so they are dropped.
      ListClearer.ClearList<ArrayList>(this.dirEntries, 'ϯ', 'μ');
    }

    /// <summary>
    /// Runs one action to completion. Under the lock it handles abort requests and rejects a second
    /// action. It logs on when needed, marks BlockSize, and sends the action's commands while
    /// collecting any error in ex1. It then closes the data connection, flushes streams, reads any
    /// owed reply, resets state to idle, and reports the first error through SetError and
    /// ThrowPendingErrors.
    /// </summary>
    private void PerformAction(int aa)
    {
      object aa1;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, 'ι', 912);
      try
      {
        if (this.BlockSize != 0)
        {
          // Any action other than 0 or 1 during a running action fails with code 143.
          if (aa != 1 && aa != 0)
            throw new ConnectionException(143, "Busy performing current action.");
          bool waitForIdle = aa == 1;
          bool flag = false;
          if (aa == 1)
          {
            try
            {
              // Telnet IAC IP, IAC DM, sent as urgent data ahead of ABOR.
              byte[] aa2 = new byte[4]
              {
                byte.MaxValue,
                (byte) 244,
                byte.MaxValue,
                (byte) 242
              };
              this.SetTcpNoDelay(true);
              this.SendUrgentData(aa2);
              // ABOR's reply is not read here. It is read below once the running action has ended.
              this.SendFtpCommandCore("ABOR", (string) null, false, false);
              flag = true;
            }
            catch (ConnectionException ex)
            {
              this.OnResult(141, PathAndCryptoSupport.JoinPaths<string, string>("Failed to send ABOR command: ", ConnectionException.GetExceptionText(ex), 182, 145));
              // If ABOR cannot be sent, the request falls back to code 0 and closes the
              // connections instead.
              aa = 0;
            }
          }
          if (aa == 0)
          {
            // Closes the command connection's current operation and the data connection at once.
            base.AbortInternal();
            base.localTransfer.SwitchConnection(false, false);
          }
          if (waitForIdle)
          {
            NetworkHelper.ReleaseObject(((SessionBase) this).syncObject);
            // The lock is released so that the running action can finish. The wait is
            // timeoutSeconds multiplied by timeoutMilliseconds, or 10000 ms when timeoutSeconds is
            // 0 or less, and exceeding it throws code 201.
            DateTimeHelper deadline = (DateTimeHelper) new DateTimeHelper().AddMilliseconds(this.timeoutSeconds > 0 ? this.timeoutSeconds * ((ExpectSession) this).timeoutMilliseconds : 10000);
            while (this.BlockSize != 0)
            {
              if (deadline.CompareTo2(DateTimeHelper.Create()) < 0)
                throw new ConnectionException(201, "Timeout.");
              NetworkHelper.ReleaseObjectTimed(((SessionBase) this).syncObject, 20);
            }
          }
          if (flag)
            this.ReadFtpReply(false);
          return;
        }
        // Abort requests with no running action do nothing.
        if (aa == 0 || aa == 1)
          return;
        this.MarkComplete();
      }
      finally
      {
        ResponseWrapper.ReleaseLock<object>(aa1, 'æ', 225);
      }
      // The logon runs as a full nested action outside the lock. It leaves BlockSize at 0 before
      // this action sets its own code.
      if (!this.IsSessionConnected() && aa != 2 && aa != 3)
        this.PerformAction(2);
      this.BlockSize = aa;
      StreamWrapper uploadStream = (StreamWrapper) null;
      StreamWrapper downloadStream = (StreamWrapper) null;
      FileWrapper localFile = (FileWrapper) null;
      // A non-empty TargetFilePath makes a local file the source or target. Streams are used
      // otherwise.
      if (EncodeStream.GetStringLength<string>(this.TargetFilePath, 80, 103) > 0)
        localFile = new FileWrapper(this.TargetFilePath);
      // closeStream starts from closeStreamAfterTransfer and becomes true for streams opened here.
      bool closeStream = this.closeStreamAfterTransfer;
      long offset = 0;
      try
      {
        if (this.startByte != null && EncodeStream.GetStringLength<string>(this.startByte, 753, 710) > 0)
          offset = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(this.startByte, 'Ï', 164);
      }
      catch (FormatException ex2)
      {
        object reason = (object) PathAndCryptoSupport.JoinPaths<string, string>("Invalid StartByte: ", ConnectionException.GetExceptionText(ex2), 522, 557);
        throw new ConnectionException(202, (string) reason);
      }
      // The offset goes to the data connection for every action, including ones that send no REST.
      base.localTransfer.SetOffset(offset);
      ConnectionException ex1 = (ConnectionException) null;
      try
      {
        MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, 'ʶ', 671);
        try
        {
          switch (aa)
          {
            case 2:
              // Cleared so that the check below can tell whether ConnectAndNegotiate already
              // logged on.
              this.loggedIn = false;
              this.ConnectOrDisconnect(true);
              if (!this.loggedIn)
                this.Login();
              // PROT C for a clear data channel. Otherwise PROT P follows only when SSL started
              // before the greeting and useProtWhenImplicit is set. Start mode 0 on port 990 gets
              // PROT P here, while AUTH TLS sent it during negotiation.
              if (this.clearDataChannel)
              {
                this.SendFtpCommand("PBSZ 0");
                this.SendFtpCommand("PROT C");
              }
              else if (this.useProtWhenImplicit && (this.GetStartMode() == 1 || this.GetStartMode() == 0 && this.GetPortNumber() != 21))
              {
                this.SendFtpCommand("PBSZ 0");
                this.SendFtpCommand("PROT P");
              }
              // CCC is sent after logon and PROT, and CancelNegotiation then drops SSL from the
              // command connection.
              if (this.clearCommandChannel)
              {
                this.SendFtpCommand("CCC");
                this.CancelNegotiation();
              }
              if (this.transferType == 1)
                this.SendFtpCommand("TYPE", "A");
              else if (this.transferType == 2)
                this.SendFtpCommand("TYPE", "I");
              // MODE Z at logon is always followed by the stored compression level.
              if (base.modeZ)
              {
                this.SendFtpCommand("MODE", "Z");
                this.SendFtpCommand("OPTS MODE Z LEVEL", (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.options.Index, 287, 274));
              }
              if (EncodeStream.GetStringLength<string>(this.remotePath, 466, 485) != 0)
                this.ChangeToRemotePath();
              break;
            case 16:
              this.ChangeToRemotePath();
              break;
            case 3:
              if (this.IsSessionConnected())
              {
                try
                {
                  // QUIT failures are recorded through SetError but do not stop the disconnect in
                  // finally.
                  this.SendFtpCommand("QUIT");
                }
                catch (ConnectionException ex2)
                {
                  // Code 301 is reported as a forced disconnection.
                  if (ex2.ReadErrorCode() == 301)
                    this.OnMessage(2, "Forcing disconnection from FTP server.");
                  this.SetError(ex2);
                }
                finally
                {
                  if (this.stopSslBeforeDisconnecting && this.connectRetryCount == 3)
                    this.CancelNegotiation();
                  this.ConnectOrDisconnect(false);
                }
              }
              break;
            case 4:
              // An existing local file blocks the download only when Overwrite is false and
              // AppendToLocalFile is off.
              if (!this.overwrite && localFile != null && localFile.Exists() && !this.appendToLocalFile)
                throw new ConnectionException(StatusCodeFileExists, "LocalFile already exists and Overwrite is False.");
              if (this.remoteFile == null || EncodeStream.GetStringLength<string>(this.remoteFile, 821, 770) == 0)
                throw new ConnectionException(146, "Please specify a remote file for download.");
              if (localFile != null)
              {
                // Resuming with REST or appending needs the local file to exist already.
                if (offset > 0L && !localFile.Exists())
                  throw new ConnectionException(145, "Local file does not exist and StartByte > 0");
                if (this.appendToLocalFile && !localFile.Exists())
                  throw new ConnectionException(145, "Local file does not exist and AppendToLocalFile=True");
                // The file opens for appending when resuming or appending, and is overwritten
                // otherwise.
                downloadStream = (StreamWrapper) (Stream) new BufferedStream((Stream) new FileWriteStream(localFile, offset > 0L || this.appendToLocalFile));
                closeStream = true;
              }
              else
                downloadStream = this.OutputStream;
              // Chunks[1] holds the download total and Chunks[0] the upload total. OnDataBlock
              // picks one by its first argument for the percentage.
              this.Chunks[1].total = 0L;
              if (this.calculatePercentDone)
              {
                try
                {
                  // A failed SIZE leaves the total at 0 and does not stop the download.
                  this.SendFtpCommand("SIZE", this.remoteFile);
                  this.Chunks[1].total = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(EncodingHelper.SubstringFrom(this.ResponseText, 4), '΄', 1007);
                }
                catch (ConnectionException ex2)
                {
                }
              }
              // The stage is set and the data connection opened before REST and RETR, because PASV
              // or PORT must come before the transfer command.
              base.localTransfer.SetStage(downloadStream != null ? 3 : 1);
              this.OpenDataConnection();
              base.localTransfer.SetReader(downloadStream);
              if (EncodeStream.GetStringLength<string>(this.startByte, 915, 932) > 0 && !TextHelper2.Matches<string, string>(this.startByte, "0", 414, 425))
                this.SendFtpCommand("REST", this.startByte);
              this.SendFtpCommand("RETR", this.remoteFile);
              // Waits while the data connection's GetTimeoutValue is non-zero, which is how the
              // transfer's end is detected here and after uploads and listings.
              while (base.localTransfer.GetTimeoutValue() != 0)
                this.WaitRemaining();
              break;
            case 5:
            case 12:
            case 13:
              // STOU needs no remote name. STOR and APPE fail with code 146 without one.
              if (aa != 13 && (this.remoteFile == null || EncodeStream.GetStringLength<string>(this.remoteFile, 345, 366) == 0))
                throw new ConnectionException(146, "Please specify a remote file for upload.");
              if (localFile == null && this.LocalStream == null)
                throw new ConnectionException(145, "Please specify a local file for upload.");
              // A set LocalStream takes priority over the local file for uploads.
              uploadStream = this.LocalStream;
              this.Chunks[1].total = 0L;
              if (uploadStream == null)
              {
                uploadStream = (StreamWrapper) (Stream) new BufferedReadStream2((Stream) new FileReadStream(localFile));
                closeStream = true;
                if (this.calculatePercentDone)
                  this.Chunks[0].total = localFile.Length;
              }
              else if (this.calculatePercentDone)
              {
                try
                {
                  this.Chunks[0].total = this.LocalStream.GetAvailable();
                }
                catch (IOException ex2)
                {
                }
              }
              // The upload source is positioned at the StartByte offset before transfer, for files
              // and streams alike.
              if (offset != 0L)
                uploadStream.SeekTo(offset);
              base.localTransfer.SetStage(2);
              this.OpenDataConnection();
              base.localTransfer.SetSource(uploadStream);
              if (EncodeStream.GetStringLength<string>(this.startByte, 329, 382) > 0 && !TextHelper2.Matches<string, string>(this.startByte, "0", 215, 224))
                this.SendFtpCommand("REST", this.startByte);
              switch (aa)
              {
                case 5:
                  this.SendFtpCommand("STOR", this.remoteFile);
                  break;
                case 12:
                  this.SendFtpCommand("APPE", this.remoteFile);
                  break;
                case 13:
                  this.SendFtpCommand("STOU", this.remoteFile);
                  break;
              }
              while (base.localTransfer.GetTimeoutValue() != 0)
                this.WaitRemaining();
              break;
            case 6:
              this.SendFtpCommand("DELE", this.remoteFile);
              break;
            case 7:
              this.SendFtpCommand("RNFR", this.remoteFile);
              this.SendFtpCommand("RNTO", this.Locale);
              break;
            case 8:
              ListClearer.ClearList<ArrayList>(this.dirEntries, 'X', '\v');
              // Action 8 takes names only: NLST, or MLSD when set. MLST alone answers on the
              // command connection.
              if (!this.useMlst || this.useMlsd)
              {
                base.localTransfer.SetStage(this.useMlsd ? 6 : 4);
                this.OpenDataConnection();
                this.SendFtpCommand(this.useMlsd ? "MLSD" : "NLST", this.remoteFile);
                while (base.localTransfer.GetTimeoutValue() != 0)
                  this.WaitRemaining();
              }
              else
              {
                this.SendFtpCommand("MLST", this.remoteFile);
                // MLST's fact line arrives inside the multi-line reply that ReadFtpReplyCore
                // collected into options.Description. It starts with a space, and that space and
                // the trailing NewLine are cut before parsing in mode 6.
                if (EncodeStream.GetStringLength<string>(this.options.Description, 788, 803) > 3 && DotStuffedReader.CharAt<string>(this.options.Description, 0, 'ʽ', 685) == ' ')
                  this.ParseListingLine(EncodingHelper.Substring(this.options.Description, 1, EncodeStream.GetStringLength<string>(this.options.Description, 179, 132) - EncodeStream.GetStringLength<string>(SessionBase.NewLine, 94, 105)), 6);
              }
              break;
            case 9:
              ListClearer.ClearList<ArrayList>(this.dirEntries, 'ˍ', 'ʞ');
              if (!this.useMlst || this.useMlsd)
              {
                base.localTransfer.SetStage(this.useMlsd ? 6 : 5);
                this.OpenDataConnection();
                this.SendFtpCommand(this.useMlsd ? "MLSD" : "LIST", this.remoteFile);
                while (base.localTransfer.GetTimeoutValue() != 0)
                  this.WaitRemaining();
              }
              else
              {
                this.SendFtpCommand("MLST", this.remoteFile);
                if (EncodeStream.GetStringLength<string>(this.options.Description, 258, 309) > 3 && DotStuffedReader.CharAt<string>(this.options.Description, 0, '΅', 917) == ' ')
                  this.ParseListingLine(EncodingHelper.Substring(this.options.Description, 1, EncodeStream.GetStringLength<string>(this.options.Description, 1002, 989) - EncodeStream.GetStringLength<string>(SessionBase.NewLine, 285, 298)), 6);
              }
              break;
            case 10:
              this.SendFtpCommand("MKD", this.remoteFile);
              break;
            case 11:
              this.SendFtpCommand("RMD", this.remoteFile);
              break;
            case 14:
              this.SendFtpCommand("TYPE", "A");
              this.transferType = 1;
              break;
            case 15:
              this.SendFtpCommand("TYPE", "I");
              this.transferType = 2;
              break;
            case 18:
              this.SendFtpCommand("SIZE", this.remoteFile);
              break;
            case 19:
              this.SendFtpCommand("MDTM", this.remoteFile);
              break;
            case 20:
              this.SendFtpCommand("MODE", "Z");
              break;
            case 21:
              this.SendFtpCommand("MODE", "S");
              break;
            case 22:
              this.SendFtpCommand("OPTS MODE Z LEVEL", (string) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.options.Index, 113, 124));
              break;
            case 17:
              if (this.options.Title != null && EncodeStream.GetStringLength<string>(this.options.Title, 985, 1006) > 0)
              {
                this.SendFtpCommand((string) this.options.Title, (string) null, this.singleLineCommandResponse);
                break;
              }
              else
              {
                // With no command text, this only reads a reply, honouring
                // SingleLineCommandResponse.
                this.ReadFtpReply(this.singleLineCommandResponse);
                break;
              }
          }
        }
        finally
        {
          ResponseWrapper.ReleaseLock<object>(aa1, 'ʠ', 679);
        }
      }
      catch (IOException ex2)
      {
        // File I/O failures while opening or reading local data are reported as "Could not open
        // LocalFile".
        ex1 = new ConnectionException(SessionBase.CodeRecordError, PathAndCryptoSupport.JoinPaths<string, string>("Could not open LocalFile: ", ConnectionException.GetExceptionText(ex2), 652, 683));
      }
      catch (ConnectionException ex2)
      {
        ex1 = new ConnectionException((Exception) ex2);
      }
      catch (Exception ex2)
      {
        ex1 = new ConnectionException(ex2, 0, PathAndCryptoSupport.JoinPaths<string, string>("Unknown error: ", ConnectionException.GetExceptionText(ex2), 136, 175));
      }
      // With no exception from the action, the result of SessionBase.GenerateKeyParameters becomes
      // the error candidate, and SetError(null) clears the stored one.
      if (ex1 == null)
        ex1 = (ConnectionException) ((SessionBase) this).GenerateKeyParameters();
      this.SetError(null);
      try
      {
        try
        {
          MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(aa1 = ((SessionBase) this).syncObject, 'ș', 560);
          try
          {
            // The data connection is always wound down, even after an error. An error here is kept
            // only if none came earlier.
            while (base.localTransfer.IsConnectPending())
              this.WaitRemaining();
            base.localTransfer.SwitchConnection(false, false);
            base.localTransfer.HasPendingWrite();
            while (base.localTransfer.GetTimeoutValue() != 0)
              this.WaitRemaining();
          }
          finally
          {
            ResponseWrapper.ReleaseLock<object>(aa1, 'ɳ', 628);
          }
        }
        catch (Exception ex2)
        {
          if (ex1 == null)
            ex1 = new ConnectionException(ex2);
        }
      }
      finally
      {
        // Streams that this method opened, or was told to close, are flushed. Flush failures are
        // ignored.
        if (downloadStream != null && closeStream)
        {
          try
          {
            downloadStream.Flush();
          }
          catch (IOException ex2)
          {
          }
          downloadStream = (StreamWrapper) null;
        }
        try
        {
          if (uploadStream != null && closeStream)
            uploadStream.Flush();
          uploadStream = (StreamWrapper) null;
        }
        catch (Exception ex2)
        {
        }
      }
      if (ex1 != null)
      {
        // A failed download that left an empty local file removes it. A file with resumed or
        // appended content is kept.
        if (aa == 4 && localFile != null && localFile.Length == 0L)
          localFile.TryRemove();
        // Code 301 is relabelled "Interrupted." while still connected and "Timeout." after the
        // connection dropped.
        if (ex1.ReadErrorCode() == 301)
        {
          string b = this.IsSessionConnected() ? "Interrupted." : "Timeout.";
          ex1 = new ConnectionException((Exception) ex1, ex1.ReadErrorCode(), b);
        }
      }
      if (ex1 == null)
        ex1 = (ConnectionException) ((SessionBase) this).GenerateKeyParameters();
      this.SetError(null);
      try
      {
        // Reads a reply still owed, such as after ABOR or a read cut short by an exception. It
        // throws only when no earlier error exists, so the first error wins.
        if (!this.options.ReadOnly && this.IsSessionConnected())
          this.ReadFtpReplyCore(false, ex1 == null);
      }
      catch (Exception ex2)
      {
        if (ex1 == null)
          ex1 = new ConnectionException(ex2);
      }
      finally
      {
        this.ThrowPendingErrors();
        // IgnorableErrors lasts one action and is emptied here.
        this.HeaderLines = new string[0];
        base.localTransfer.SetStage(0);
        // BlockSize returns to 0 in finally so that a failed action never leaves the client marked
        // busy.
        this.BlockSize = 0;
      }
      // A failed logon disconnects so that the next action starts a fresh connection.
      if (ex1 != null && aa == 2 && this.IsSessionConnected())
        this.ConnectOrDisconnect(false);
      this.SetError(ex1);
      ((SessionBase) this).ThrowPendingErrors();
    }

    /// <summary>The entries collected by the last directory listing.</summary>
    public ElementList GetDirEntries()
    {
      object aa = this.dirEntries;
      return (ElementList) aa;
    }
    /// <summary>Returns the number of collected directory entries.</summary>
    public int GetDirEntryCount()
    {
      int aa = this.dirEntries.GetCount();
      return aa;
    }

    /// <summary>Returns a specific entry of the collected directory entries.</summary>
    /// <param name="aa">The index to access in the collection.</param>
    public TransferRecord GetDirEntry(int aa)
    {
      // A null slot is filled with an empty TransferRecord, so callers always get an object.
      this.EnsureDirEntry(aa);
      EdiNodeBase mj = (TransferRecord) this.dirEntries.GetAt(aa);
      return (TransferRecord) mj;
    }

    internal void EnsureDirEntry(int aa)
    {
      // Indexes outside 0 to count-1 fail with code 202.
      if (aa < 0 || aa >= this.dirEntries.GetCount())
        throw new ConnectionException(202, "Invalid DirEntry index.");
      if (this.dirEntries.GetAt(aa) != null)
        return;
      this.dirEntries.InsertBefore((object) new TransferRecord(), aa);
    }

    /// <summary>Parses a directory listing line into name, size, time and directory flag and raises it as an entry.</summary>
    /// <param name="aa">The listing line.</param>
    /// <param name="ac">4 for a bare file name, 6 for MLSD/MLST facts; other values use the configured or built-in listing patterns.</param>
    /// <remarks>Lines matching IgnoreEntries are skipped; a line that cannot be parsed is raised with its full text as the name.</remarks>
    public void ParseListingLine(string aa, int ac)
    {
      // Lines matching an IgnoreEntries value are dropped without raising an entry.
      for (int index = 0; index < this.options.Values.Length; ++index)
      {
        if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(aa, 'ȿ', 548), TransferEventsBase.EncodeValue<string>(this.options.Values[index], '\x008F', 148), 398, 438))
          return;
      }
      try
      {
        // A "total" line is skipped only while CheckTotalEntry is on.
        if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(aa, 'ť', 382), "total", SessionBase.CodeAborted, 646) && this.options.Disabled)
          return;
        string iso1 = "";
        string iso2 = "";
        long num1 = 0;
        bool flag = false;
        MatchEnumerator dMg = (MatchEnumerator) null;
        // Mode 4 (NLST) treats the whole line as the name, with size 0 and no time.
        if (ac == 4)
        {
          iso1 = aa;
        }
        else if (ac == 6)
        {
          // Mode 6 reads ';'-separated facts up to the name. For "type=dir;size=4096; docs", the
          // entry is a directory of size 4096 named "docs".
          string iso3 = aa;
          int num2;
          do
          {
            num2 = ConnectionHandlerBase2.FindTextIndex<string, string>(iso3, ";", 498, 410);
            // The loop ends at a segment starting with a space or when no ';' is left. The name is
            // that remainder minus its first character.
            if (num2 < 0 || DotStuffedReader.CharAt<string>(iso3, 0, 'M', 93) == ' ')
            {
              iso1 = EncodingHelper.SubstringFrom(iso3, 1);
              break;
            }
            string Entry = EncodingHelper.Substring(iso3, 0, num2);
            iso3 = EncodingHelper.SubstringFrom(iso3, num2 + 1);
            int Index1 = ConnectionHandlerBase2.FindTextIndex<string, string>(Entry, "=", 262, 366);
            if (Index1 > 0)
            {
              string input1 = TransferEventsBase.EncodeValue<string>(EncodingHelper.Substring(Entry, 0, Index1), 'ƺ', 417);
              string input2 = TransferEventsBase.EncodeValue<string>(EncodingHelper.SubstringFrom(Entry, Index1 + 1), 'Ē', 265);
              if (TextHelper2.Matches<string, string>(input1, "type", 1016, 975))
                flag = TextHelper2.Matches<string, string>(input2, "dir", 746, 733);
              else if (TextHelper2.Matches<string, string>(input1, "modify", 379, 332))
                iso2 = input2;
              else if (TextHelper2.Matches<string, string>(input1, "size", 304, 263))
                num1 = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(input2, 'Ő', 315);
            }
          }
          while (num2 >= 0);
        }
        else
        {
          // Order of attempts: the DirEntryPattern regex, then DirEntryFormat, then the Unix, DOS
          // and host patterns. IsFinished returning true is treated as a match.
          bool noMatch = true;
          if (this.options.Primary != null)
          {
            dMg = this.options.Primary.b(aa);
            noMatch = !dMg.IsFinished();
          }
          if (!noMatch)
          {
            // The directory flag is set when group SeekOffset matches the mark text from the
            // pattern.
            if (this.SeekOffset != -1)
              flag = TextHelper2.Matches<string, string>(dMg.GetGroupValue(this.SeekOffset), this.Filename, 136, 191);
            if (this.StartOffset != -1)
            {
              object expressionResult = (object) dMg.GetGroupValue(this.StartOffset);
              if (expressionResult is string && EncodeStream.GetStringLength<string>(expressionResult as string, 720, 743) > 0)
                num1 = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ListingPatternParser.b(expressionResult as string, ",", ""), 'Ž', 278);
            }
            if (this.fileTimeGroup != -1)
              iso2 = dMg.GetGroupValue(this.fileTimeGroup);
            if (this.EndOffset != -1)
              iso1 = dMg.GetGroupValue(this.EndOffset);
          }
          else if (this.options.Editor != null)
          {
            // DirEntryFormat supplies all five fields from its own parse.
            this.options.Editor.ParseFields(aa);
            flag = this.options.Editor.IsReady();
            num1 = this.options.Editor.GetFileSize();
            iso2 = this.options.Editor.GetFileTime();
            iso1 = this.options.Editor.GetFileName();
          }
          else
          {
            dMg = this.Timer.b(aa);
            if (dMg.IsFinished())
            {
              // Only a "d" type letter marks a directory. Links ("l") and files ("-") do not.
              flag = EncodingHelper.EqualsIgnoreCaseText(dMg.GetGroupValue(1), "d");
              num1 = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(dMg.GetGroupValue(2), 'ȿ', 596);
              iso2 = dMg.GetGroupValue(3);
              iso1 = dMg.GetGroupValue(4);
            }
            else
            {
              dMg = this.dosListingRegex.b(aa);
              if (dMg.IsFinished())
              {
                iso2 = dMg.GetGroupValue(1);
                // The <DIR> marker marks a directory, and its size stays 0.
                flag = EncodingHelper.EqualsIgnoreCaseText(dMg.GetGroupValue(2), "<DIR>");
                if (!flag)
                  num1 = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ListingPatternParser.b(dMg.GetGroupValue(2), ",", ""), '\x0097', 252);
                iso1 = dMg.GetGroupValue(3);
              }
              else
              {
                // Host-style entries are never flagged as directories.
                dMg = this.options.Secondary.b(aa);
                if (dMg.IsFinished())
                {
                  iso1 = dMg.GetGroupValue(3);
                  object expressionResult = (object) dMg.GetGroupValue(1);
                  if (expressionResult is string && ((string) expressionResult).Length > 0)
                    num1 = long.Parse(ListingPatternParser.b(expressionResult as string, ",", ""));
                  iso2 = dMg.GetGroupValue(2);
                  flag = false;
                }
              }
            }
          }
        }
        // When no pattern matches, the entry is still raised, with an empty name, size 0 and an
        // empty time.
        this.RaiseDirEntry(aa, iso1, flag, num1, iso2);
      }
      catch (Exception ex)
      {
        // Any parse exception raises the entry with the whole line as its name, size 0 and no
        // time.
        this.RaiseDirEntry(aa, aa, false, 0L, "");
      }
    }

    /// <exclude />
    public override void OnMessageReceived(string aa, int ac, string ad, string ae)
    {
      if (this.options.Source == null)
        return;
      this.options.Source.WriteRecord(aa, ac, ad);
    }

    /// <exclude />
    public override void OnProgress(int aa)
    {
      // Delivered directly when queueing is off, when masterThread is unset, or when called on
      // masterThread. Otherwise the event is queued and the caller waits until masterThread has
      // delivered it.
      if (!this.options.Cached || this.masterThread == null || (object) NetworkHelper.CreateWorkerThread() == (object) this.masterThread)
      {
        if (this.options.Source == null)
          return;
        this.options.Source.RemoveColumn(aa);
      }
      else
      {
        this.options.Target.SetPosition(aa);
        this.WaitForQueuedEvents();
      }
    }

    /// <exclude />
    public override void OnDataBlock(int aa, long ac, byte[] ad)
    {
      if (!this.options.Cached || this.masterThread == null || (object) NetworkHelper.CreateWorkerThread() == (object) this.masterThread)
      {
        if (this.options.Source == null)
          return;
        // The percentage comes from the Chunks total for direction aa. It is 0 when
        // CalculatePercentDone is off.
        this.options.Source.WriteBlock(aa, ac, this.calculatePercentDone ? this.Chunks[aa].GetPercent(ac) : 0, ad);
      }
      else
      {
        this.options.Target.SetData(aa, ac, ad);
        this.WaitForQueuedEvents();
      }
    }

    /// <exclude />
    public override void OnFinished(int aa)
    {
      if (!this.options.Cached || this.masterThread == null || (object) NetworkHelper.CreateWorkerThread() == (object) this.masterThread)
      {
        if (this.options.Source == null)
          return;
        this.options.Source.ClearRow(aa);
      }
      else
      {
        this.options.Target.Complete(aa);
        this.WaitForQueuedEvents();
      }
    }

    /// <exclude />
    public override void OnResult(int aa, string ac)
    {
      if (this.options.Source == null)
        return;
      this.options.Source.OnResult(aa, ac);
    }

    /// <exclude />
    public override void OnMessage(int aa, string ac)
    {
      if (this.options.Source == null)
        return;
      this.options.Source.SetColumn(aa, ac);
    }

    /// <summary>Raised for each directory entry that is parsed from a listing.</summary>
    /// <remarks>The entry is also collected unless MaxDirEntries has been reached.</remarks>
    public virtual void RaiseDirEntry(string aa, string ac, bool ad, long ae, string af)
    {
      // Off masterThread, the entry is only queued here, and neither stored nor sent to the sink
      // directly.
      if (this.options.Cached && this.masterThread != null && (object) NetworkHelper.CreateWorkerThread() != (object) this.masterThread)
      {
        this.options.Target.SetName(aa, ac, ad, ae, af);
        this.WaitForQueuedEvents();
      }
      else
      {
        // With maxDirEntries at 2, the third entry is not stored but still reaches the sink.
        if (this.maxDirEntries == -1 || this.maxDirEntries > 0 && this.dirEntries.GetCount() < this.maxDirEntries)
        {
          TransferRecord paramObj = new TransferRecord(aa, ac, ad, ae, af);
          this.dirEntries.AddItem((object) paramObj);
        }
        if (this.options.Source == null)
          return;
        this.options.Source.WriteRow(aa, ac, ad, ae, af);
      }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct SinkHolder
    {
      internal IDataWriter h;
    }
  }
}
