/*
 * Runs an IMAP client session on top of TransferConnection. Each public operation stores its
 * inputs in the shared settings object or in fields, then calls DoAction, which reaches
 * ExecuteAction. ExecuteAction holds syncObject so only one action runs at a time, connects on
 * demand, records currentAction, and passes the built protocol command to SendCommand. SendCommand
 * writes the tagged line and reads replies until its tag comes back. It routes each untagged line
 * by currentAction, and by settings.gxl during sorts and per-result fetches, to a Process method
 * that parses it into fields, lists and EventSink callbacks. ExecuteAction's finally block resets
 * currentAction, raises stored errors and closes output streams after text and part fetches.
 */
namespace QuadeRix {
using System;
using System.Threading;

/// <summary>
/// IMAP client connection.
/// </summary>
internal partial class ImapClient : QuadeRix.TransferConnection {

    /// <summary>
    /// Error codes carried by ConnectionException: ErrProtocol for a tagged reply other than OK,
    /// ErrBusy when another action is running, ErrNoMailbox before a mailbox is selected,
    /// ErrInvalidArgument for an empty MessageSet or a missing PartId, ErrUnknownEncoding reported
    /// through OnResult, and ErrFileExists when the target file exists and Overwrite is false.
    /// </summary>
    public const int ErrProtocol = 311;
    public const int ErrBusy = 312;
    public const int ErrReserved = 313;
    public const int ErrNoMailbox = 314;
    public const int ErrInvalidArgument = 315;
	public const int ErrUnknownEncoding = 317;
	public const int ErrFileExists = 318;

    /// <summary>
    /// Action codes held in currentAction while ExecuteAction runs; SendCommand routes untagged
    /// replies by this code. ActionNone (0) means nothing is running, and passing it to
    /// ExecuteAction aborts instead of starting an action. ActionSort and ActionSearchFetch are
    /// also stored in settings.gxl to change reply routing during a sort or a per-result fetch.
    /// </summary>
    private const int ActionNone = 0;
    internal const int ActionNoop = 1;
	private const int ActionConnect = 2;
	private const int ActionLogout = 3;
	private const int ActionSelect = 4;
	private const int ActionExamine = 5;
	private const int ActionCreate = 6;
	private const int ActionDelete = 7;
	private const int ActionRename = 8;
	private const int ActionSearch = 9;
	private const int ActionAppend = 10;
	private const int ActionCopy = 11;
	private const int ActionCheck = 12;
	private const int ActionExpunge = 13;
	private const int ActionClose = 14;
	private const int ActionList = 15;
	private const int ActionListSubscribed = 16;
	private const int ActionSubscribe = 17;
	private const int ActionUnsubscribe = 18;
	private const int ActionFetchInfo = 19;
	private const int ActionFetchHeaders = 20;
	private const int ActionFetchText = 21;
	private const int ActionFetchPart = 22;
	private const int ActionSetFlags = 23;
	private const int ActionAddFlags = 24;
	private const int ActionRemoveFlags = 25;
	private const int ActionMove = 26;
	private const int ActionMarkDeleted = 27;
	private const int ActionCustom = 28;
	private const int ActionSearchFetch = 29;
	private const int ActionSort = 30;
	private const int ActionGetAcl = 31;
	private const int ActionDeleteAcl = 32;
	private const int ActionSetAcl = 33;
	private const int ActionReserved = 34;
	/// <summary>
	/// These three are started from inside other calls: the MIME-header and part-header fetches
	/// from the part and text fetch methods, and ActionIdle from SendCustomCommand when EnableIdle
	/// is set.
	/// </summary>
	private const int ActionFetchMimeHeaders = 50;
	private const int ActionFetchPartHeaders = 51;
	internal const int ActionIdle = 52;

    /// <summary>
    /// Values compared against Phase when the connect action authenticates; AuthPlain and
    /// AuthSaslPlain share one branch. Setting AuthKerberos through SetPhase also sets
    /// useSystemSspi.
    /// </summary>
    public const int AuthLogin = 0;
    public const int AuthCramMd5 = 1;
    public const int AuthNtlm = 2;
    public const int AuthPlain = 3;
	public const int AuthSaslPlain = 4;
	public const int AuthDigestMd5 = 5;
	public const int AuthKerberos = 6;
	public const int AuthXOAuth2 = 7;

	/// <summary>
	/// Modes returned by GetSslStartMode and switched on in the connect action. SslAutomatic on
	/// port 143 is turned into SslExplicit. On any other port it starts TLS at once, like
	/// SslImplicit.
	/// </summary>
	private const int SslAutomatic = 0;
	private const int SslImplicit = 1;
	private const int SslExplicit = 2;
	private const int SslNone = 3;

	internal const int DefaultPort = 143;
	internal const int DefaultSslPort = 993;

	internal const string OpenParen = "(";
	internal const string CloseParen = ")";

    /// <summary>
    /// Recipient kinds stored into each DisplayText with SetCount by ParseEnvelope; GetToAddresses
    /// and GetCcAddresses pass them to JoinNames to pick the matching entries.
    /// </summary>
    private const int RecipientTo = 0;
    private const int RecipientCc = 1;
    private const int RecipientBcc = 2;
    private string aclUser;
    /// <summary>
    /// Code of the running action, read by SendCommand, AwaitResponse and the Process methods to
    /// decide how to treat replies. ExecuteAction sets it under syncObject and resets it to
    /// ActionNone in its finally block.
    /// </summary>
    private int currentAction;
    private string mailboxFlags;
    private string contentType;
    private int messageCount;
    private string internalDate;
    private string messageUid;
    private string inReplyTo;
    private string sender;
    private long messageSize;
    private string password;
    private string partHeaders;
    private string user;
    private bool autoDecodeHeaders;
    private bool alwaysReturnUids;
    private bool extraFlag;
    /// <summary>
    /// Incremented before each command; its formatted value becomes the tag that SendCommand waits
    /// for to end the command.
    /// </summary>
    private int tagCounter;
    /// <summary>
    /// Body parts collected by usePeek while a BODYSTRUCTURE is parsed; ParseBodyStructure clears
    /// it at the start of each structure.
    /// </summary>
    private ElementList messageParts;
    /// <summary>
    /// Per-message results added by OnMessageInfo; cleared at the start of the search and
    /// fetch-info actions.
    /// </summary>
    private ElementList messageInfos;
    /// <summary>
    /// Date sent after the flag list in APPEND when not empty; quotes are added where missing.
    /// </summary>
    private string appendDateTime;
    /// <summary>
    /// When storeFlagName is empty, BuildFlagsArgument sends FLAGS with settings.MessageFlags;
    /// otherwise it sends storeFlagName with storeFlagList. SetCulture and SetTargetFilePath set
    /// these two.
    /// </summary>
    protected internal string storeFlagName;
    protected internal string storeFlagList;
	/// <summary>
	/// When true and a write target is pending, headers are written to the output ahead of the
	/// message text or part.
	/// </summary>
	private bool includeHeaders;

	/// <summary>
	/// Holds most per-session inputs and results; the parse methods write into it and the getters
	/// read from it.
	/// </summary>
	private ImapClientData.ImapSettings settings;

	/// <summary>
	/// Sets defaults for every field and setting and takes the owner as event sink when it
	/// implements IMetadataWriter. It then prepares CRLF line endings, a large receive buffer and
	/// port 143.
	/// </summary>
	public ImapClient(object owner, object settingsObject) : base(owner, settingsObject) {
		settings = new ImapClientData.ImapSettings();
		this.aclUser = string.Empty;
		settings.AclRights = string.Empty;
		this.currentAction = 0;
		settings.gxl = 0;
		settings.CustomCommand = string.Empty;
		// Default mailbox for select, examine, list and the other mailbox commands when none is
		// set.
		settings.Mailbox = "Inbox";
		this.mailboxFlags = string.Empty;
		settings.MessageContentEncoding = string.Empty;
		this.Caption = string.Empty;
		this.contentType = string.Empty;
		this.messageCount = 0;
		settings.MessageDate = string.Empty;
		this.internalDate = string.Empty;
		settings.MessageFlags = string.Empty;
		settings.MessageFrom = string.Empty;
		// -1 means AddHeader keeps every header.
		settings.HeaderLimit = -1;
		settings.MessageHeaders = new ElementList();
		this.messageUid = string.Empty;
		this.inReplyTo = string.Empty;
		settings.MessageId = string.Empty;
		settings.MessageReplyTo = string.Empty;
		this.sender = string.Empty;
		settings.MessageSet = string.Empty;
		settings.GmailMessageId = string.Empty;
		settings.GmailThreadId = string.Empty;
		settings.GmailLabels = string.Empty;
		settings.MessageSize = 0L;
		this.messageSize = 0L;
		this.Footer = string.Empty;
		settings.MessageText = new ByteBuffer5();
		settings.MessageTextCharset = string.Empty;
		settings.NewMailboxName = string.Empty;
		this.Url = string.Empty;
		this.password = string.Empty;
		this.TotalSize = 0;
		this.partHeaders = string.Empty;
		settings.SearchCriteria = string.Empty;
		settings.SortCriteria = string.Empty;
		// Default item list for FETCH in the fetch-info action and in searches that fetch each
		// result; the FetchOption config property replaces it.
		this.Origin = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
		settings.EnableIdle = false;
		settings.UidMode = false;
		settings.PeekMode = false;
		this.user = string.Empty;
		this.Target = null;
		settings.MailboxSelected = false;
		settings.Overwrite = false;
		settings.StartByte = 0L;
		settings.EndByte = 0L;
		settings.IgnoreEmptyHeaderFields = false;
		settings.AutoDecodeParts = false;
		this.autoDecodeHeaders = true;
		this.alwaysReturnUids = false;
		settings.UidValidity = string.Empty;
		this.IsVerified = false;
		this.Greeting = string.Empty;
		this.extraFlag = false;
		this.Response = string.Empty;
		this.Request = string.Empty;
		this.tagCounter = 0;
		settings.EventSink = null;
		// ThreadCount, MessageInfoLimit and ThreadLimit cap how many message parts, message infos
		// and mailboxes are stored. -1 stores all of them, 0 stores none, and the events fire
		// either way.
		this.ThreadCount = -1;
		settings.MessageInfoLimit = -1;
		this.ThreadLimit = -1;
		settings.Recipients = new ElementList();
		this.messageParts = new ElementList();
		this.messageInfos = new ElementList();
		settings.MailboxList = new ElementList();
		settings.Utf7MailboxNames = true;
		// Codec shared by mailbox-name conversion and quoted-printable decoding; modified UTF-7 is
		// turned on for it below.
		settings.Codec = new MultiFormatCodec(null, new object());
		this.appendDateTime = string.Empty;
		settings.UseAttachmentNameParam = true;
		this.storeFlagName = string.Empty;
		this.storeFlagList = string.Empty;
		this.includeHeaders = false;
		// An owner that implements IMetadataWriter receives every event raised by this class.
		if ((owner is IMetadataWriter)) {
			settings.EventSink = (IMetadataWriter) owner;
		}
		// IMAP lines end with CRLF. AwaitResponse swaps this end marker out only while it reads a
		// literal.
		SetLineEnd(SessionBase.crLfBytes);

		settings.Codec.SetUseModifiedUtf7(true);
		// Setting the buffer size and port may raise ConnectionException; the constructor swallows
		// it so creating the object does not fail.
		try {
			SetBufferSize(262144);
			SetPortNumber(ImapClient.DefaultPort);
		} catch (ConnectionException) {
			/* ignore errors */
		}
		this.ExpectedReply = ImapClient.DefaultPort;
	}

	/// <summary>
	/// Updates the event sink when the new settings object implements IMetadataWriter, then lets
	/// the base store the value. A value of another type leaves the old sink in place.
	/// </summary>
	public override void SetSettingsObject(object value) {
		if ((value is IMetadataWriter)) {
			settings.EventSink = (IMetadataWriter) value;
		}
		base.SetSettingsObject(value);
	}

	/// <summary>
	/// Choosing Kerberos also sets useSystemSspi before the base stores the phase; other values
	/// leave useSystemSspi as it was.
	/// </summary>
	public override void SetPhase(int value) {
		if (value == AuthKerberos) {
			this.useSystemSspi = true;
		}
		base.SetPhase(value);
	}

	/// <summary>
	/// After the base stores the value, 0 clears the charset of timeoutWaiter and 1 sets it to
	/// ISO-2022-JP; other values leave the charset unchanged.
	/// </summary>
	public override void SetTimeoutValue(int value) {
		base.SetTimeoutValue(value);
		if (value == 0) {
			timeoutWaiter.SetCharset((string) null);
		} else if (value == 1) {
			timeoutWaiter.SetCharset("ISO-2022-JP");
		}
	}

	/// <summary>
	/// Handles named config options. A value request returns the current setting as text; otherwise
	/// the option's value is stored and an empty string is returned. Unknown names go to the base
	/// class.
	/// </summary>
	protected internal override string ApplyConfigProperty(OptionSet option) {
		if (option.Is("AlwaysReturnUIDs")) {
			if (option.IsValueRequest()) {
				return "" + alwaysReturnUids;
			}
			this.alwaysReturnUids = option.AsBool();
		} else if (option.Is("PrivateSimpleSearch")) {
			if (option.IsValueRequest()) {
				// PrivateSimpleSearch can only be read; reading it runs a search and returns the
				// ids.
				return SimpleSearch();
			}
		} else if (option.Is("FetchOption")) {
			if (option.IsValueRequest()) {
				return this.Origin;
			}
			this.Origin = option.AsString();
		} else if (option.Is("EnableIMAPIDLE")) {
			if (option.IsValueRequest()) {
				return "" + settings.EnableIdle;
			}
			settings.EnableIdle = option.AsBool();
		} else if (option.Is("MessagePartLimit")) {
			if (option.IsValueRequest()) {
				// MessagePartLimit, MailboxLimit and AuthorizationIdentity are kept in
				// ThreadCount, ThreadLimit and Greeting.
				return "" + this.ThreadCount;
			}
			this.ThreadCount = option.AsInt();
		} else if (option.Is("MessageInfoLimit")) {
			if (option.IsValueRequest()) {
				return "" + settings.MessageInfoLimit;
			}
			settings.MessageInfoLimit = option.AsInt();
		} else if (option.Is("MailboxLimit")) {
			if (option.IsValueRequest()) {
				return "" + this.ThreadLimit;
			}
			this.ThreadLimit = option.AsInt();
		} else if (option.Is("HeaderLimit")) {
			if (option.IsValueRequest()) {
				return "" + settings.HeaderLimit;
			}
			settings.HeaderLimit = option.AsInt();
		} else if (option.Is("IgnoreEmptyHeaderFields")) {
			if (option.IsValueRequest()) {
				return "" + settings.IgnoreEmptyHeaderFields;
			}
			settings.IgnoreEmptyHeaderFields = option.AsBool();
		} else if (option.Is("AuthorizationIdentity")) {
			if (option.IsValueRequest()) {
				return "" + this.Greeting;
			}
			this.Greeting = option.AsString();
		} else if (option.Is("AutoDecodeHeaders")) {
			if (option.IsValueRequest()) {
				return "" + GetAutoDecodeHeaders();
			}
			SetAutoDecodeHeaders(option.AsBool());
		} else if (option.Is("FetchAfterSearch")) {
			// FetchAfterSearch is stored inverted in IsVerified. True here makes the search action
			// fetch each result; false makes it only report ids.
			if (option.IsValueRequest()) {
				return "" + !this.IsVerified;
			}
			this.IsVerified = !option.AsBool();
		} else if (option.Is("MessageSizeLong")) {
			if (option.IsValueRequest()) {
				return "" + this.messageSize;
			}
			this.messageSize = option.AsLong();
		} else if (option.Is("FetchMessageMIMEPartHeaders")) {
			if (option.IsValueRequest()) {
				return string.Empty;
			}
			// Setting this option runs a part-header fetch for the given part id and returns the
			// fetched headers instead of an empty string.
			FetchPartHeaders(option.AsRawText());
			return this.partHeaders;
		} else if (option.Is("UTF7MailboxNames")) {
			if (option.IsValueRequest()) {
				return "" + settings.Utf7MailboxNames;
			}
			settings.Utf7MailboxNames = option.AsBool();
		} else if (option.Is("AppendToMailboxDateTime")) {
			if (option.IsValueRequest()) {
				return this.appendDateTime;
			}
			this.appendDateTime = option.AsString();
		} else if (option.Is("UseAttachmentNameParam")) {
			if (option.IsValueRequest()) {
				return "" + settings.UseAttachmentNameParam;
			}
			settings.UseAttachmentNameParam = option.AsBool();
		} else if (option.Is("AuthMechanism")) {
			if (option.IsValueRequest()) {
				return "" + GetAttachments();
			}
			// Setting AuthMechanism goes through SetPhase, so Kerberos also enables SSPI; reading
			// it returns GetAttachments().
			SetPhase(option.AsInt());
		} else if (option.Is("IncludeHeaders")) {
			if (option.IsValueRequest()) {
				return "" + this.includeHeaders;
			}
			this.includeHeaders = option.AsBool();
		} else {
			return base.ApplyConfigProperty(option);
		}
		// Reached only after a value was stored.
		return string.Empty;
	}

    /// <summary>
    /// Appends the message to the selected mailbox.
    /// </summary>
    public void GetLocalFilePath() {
        // Runs the APPEND action, which needs a selected mailbox and builds the message from
        // MessageHeaders and the message text.
        DoAction(ActionAppend);
    }

    /// <summary>
    /// Requests a checkpoint of the selected mailbox.
    /// </summary>
    public void Check() {
        // Sends CHECK; fails with ErrNoMailbox when no mailbox is selected.
        DoAction(ActionCheck);
    }

    /// <summary>
    /// Closes the currently selected mailbox.
    /// </summary>
    public void GetSigningCertificate() {
        DoAction(ActionClose);
    }

    /// <summary>
    /// Connects and logs in to the server.
    /// </summary>
    public void MarkComplete() {
        // Runs the connect action: opens the socket and TLS when not connected, then authenticates
        // with the mechanism in Phase.
        DoAction(ActionConnect);
    }

    /// <summary>
    /// Copies messages to another mailbox.
    /// </summary>
    public void GetSyncObject() {
        // Copies the messages in MessageSet to settings.Mailbox. When SortCriteria is set, a sort
        // runs first.
        DoAction(ActionCopy);
    }

    /// <summary>
    /// Creates a mailbox.
    /// </summary>
    public void GetEncryptionType() {
        DoAction(ActionCreate);
    }

    /// <summary>
    /// Deletes the mailbox.
    /// </summary>
    public void GetTargetFilePath() {
        // Sends DELETE for settings.Mailbox.
        DoAction(ActionDelete);
    }

    /// <summary>
    /// Marks messages as deleted.
    /// </summary>
    public void ListenLoop() {
        // Adds the \Deleted flag to the messages in MessageSet; an EXPUNGE is still needed to
        // remove them.
        DoAction(ActionMarkDeleted);
    }

    /// <summary>
    /// Deletes the access rights of a user for the mailbox.
    /// </summary>
    public void ParseIntValue2(string aclUserName) {
        // The user name is kept in aclUser for the DELETEACL command built by ExecuteAction.
        this.aclUser = aclUserName;
        DoAction(ActionDeleteAcl);
    }

    /// <summary>
    /// Gets the access rights for the mailbox.
    /// </summary>
    public void ThrowPendingErrors() {
        DoAction(ActionGetAcl);
    }

    /// <summary>
    /// Sets the access rights of a user for the mailbox.
    /// </summary>
    public void DecodeString(string aclUserName, string rights) {
        // ExecuteAction builds the SETACL argument as aclUser, a space and these rights.
        aclUser = aclUserName;
        settings.AclRights = rights;
        DoAction(ActionSetAcl);
    }

    /// <summary>
    /// Runs a search without per-message fetches and returns the ids from the untagged reply.
    /// </summary>
    private string SimpleSearch() {
    	// IsVerified true makes the search action report ids through OnMessageInfo instead of
    	// sending a FETCH for each one.
    	this.IsVerified = true;

    	try {
            Search(settings.SearchCriteria);
            // Target holds the raw untagged line, and skipping past its second space drops the
            // prefix. Example: '* SEARCH 2 5 9' gives '2 5 9'; a line with fewer than two spaces
            // gives an empty string.
            int index = this.Target.IndexOf(" ");
            if (index == -1) {
                return string.Empty;
            }
            index = this.Target.IndexOf(" ", index + 1);
            if (index == -1) {
                return string.Empty;
            }

            return EncodingHelper.SubstringFrom(this.Target, index + 1);
    	} finally {
            // Set back to false rather than to the earlier value, so FetchAfterSearch reads true
            // after this call.
            this.IsVerified = false;
        }
    }

    /// <summary>
    /// Logs out from the server.
    /// </summary>
    public void GenerateKeyParameters() {
       DoAction(ActionLogout);
    }

    /// <summary>
    /// Examines a mailbox.
    /// </summary>
    public void HasValidHeader() {
       DoAction(ActionExamine);
    }

    /// <summary>
    /// Permanently removes messages marked as deleted.
    /// </summary>
    public void Expunge() {
        DoAction(ActionExpunge);
    }

    /// <summary>
    /// Fetches the message headers.
    /// </summary>
    public void FetchMessageHeaders() {
        DoAction(ActionFetchHeaders);
    }

    /// <summary>
    /// Fetches information about the messages.
    /// </summary>
    public void FetchMessageInfo() {
        // Caption and Request hold the charset taken from the body structure and from MIME
        // headers. Clearing them keeps a charset from an earlier message out of later text
        // decoding.
        this.Caption = string.Empty;
        this.Request = string.Empty;
        DoAction(ActionFetchInfo);
    }

    /// <summary>
    /// Fetches a message part.
    /// </summary>
    /// <param name="partId">Id of the part to fetch.</param>
    public void StringToString(string partId) {
        // Refuses to replace an existing target file unless Overwrite is set. With no file path,
        // output goes to the stream or to the message text.
        if (!settings.Overwrite && !string.IsNullOrEmpty(this.TargetFilePath)) {
            FileWrapper file = new FileWrapper(this.TargetFilePath);
            if (file.Exists()) {
                throw new ConnectionException(ImapClient.ErrFileExists, "LocalFile already exists and Overwrite is False.");
            }
        }

	    // The part id is kept in Url, which the fetch actions place inside BODY[...].
	    SetPartId(partId);
        // With AutoDecodeParts, the part's MIME headers are fetched first. This way
        // ProcessTextLine knows the transfer encoding, kept in Response, and ProcessTextResponse
        // knows the charset, kept in Request.
        if (settings.AutoDecodeParts) {
            this.Response = string.Empty;
            this.Request = string.Empty;
            DoAction(ActionFetchMimeHeaders);
        }

        try {
            // When headers are to be included, the target file is opened at offset 0 here and the
            // part headers are written ahead of the body. ProcessTextResponse skips its own open
            // when includeHeaders is set. A failure to open is recorded and reported, and the
            // fetch still runs.
            if (HasPendingWrite() && includeHeaders) {
                try {
                    if (!string.IsNullOrEmpty(this.TargetFilePath)) {
                        this.OpenTargetFile(0L);
                    }
                } catch (ConnectionException ex) {
                    this.SetError(ex);
                    ReportResult(ex);
                }

                // ExecuteAction is called directly with the part id, because DoAction passes an
                // empty one.
                ExecuteAction(ActionFetchPartHeaders, partId);
            }
            DoAction(ActionFetchPart);
        } finally {
            // Streams are closed even when the fetch throws; ExecuteAction also closes them after
            // a part fetch.
            this.CloseStreams();
        }
    }

    /// <summary>
    /// Fetches the message text.
    /// </summary>
    public void FetchMessageText() {
        if (!settings.Overwrite && !string.IsNullOrEmpty(this.TargetFilePath)) {
            FileWrapper file = new FileWrapper(this.TargetFilePath);
            if (file.Exists()) {
                throw new ConnectionException(ImapClient.ErrFileExists, "LocalFile already exists and Overwrite is False.");
            }
        }
        try {
            // Same header-first path as the part fetch, except that the full message headers come
            // from the headers action.
            if (HasPendingWrite() && includeHeaders) {
                try {
                    if (!string.IsNullOrEmpty(this.TargetFilePath)) {
                        this.OpenTargetFile(0L);
                    }
                } catch (ConnectionException ex) {
                    this.SetError(ex);
                    ReportResult(ex);
                }
                DoAction(ActionFetchHeaders);
            }
            DoAction(ActionFetchText);
        } finally {
            this.CloseStreams();
        }
    }

    /// <summary>
    /// Lists mailboxes.
    /// </summary>
    public void ListMailboxes() {
       // Clears MailboxList and sends LIST with an empty reference and settings.Mailbox as the
       // pattern; each reply goes through OnMailboxListed.
       DoAction(ActionList);
    }

    /// <summary>
    /// Lists subscribed mailboxes.
    /// </summary>
    public void ListSubscribedMailboxes() {
       // LSUB results are added to MailboxList without clearing it first.
       DoAction(ActionListSubscribed);
    }

    /// <summary>
    /// Converts a date to local time.
    /// </summary>
    public string FormatLocalDate(string date) {
        return DateTimeHelper.NormalizeToLocal(date);
    }

    /// <summary>
    /// Moves messages to another mailbox.
    /// </summary>
    public void MoveToMailbox() {
        // Copies the messages and then flags the originals \Deleted; they stay in the mailbox
        // until EXPUNGE.
        DoAction(ActionMove);
    }

    /// <summary>
    /// Sends a NOOP command.
    /// </summary>
    public void Noop() {
       DoAction(ActionNoop);
    }

    /// <summary>
    /// Renames the mailbox.
    /// </summary>
    public void RenameMailbox(string newName) {
        // The new name is sent as the second RENAME argument, after settings.Mailbox.
        settings.NewMailboxName = newName;
        DoAction(ActionRename);
    }

    /// <summary>
    /// Sets the flags of messages.
    /// </summary>
    public void SetFlags() {
        DoAction(ActionSetFlags);
    }

    /// <summary>
    /// Searches for messages on the selected mailbox.
    /// </summary>
    public void Search(string criteria) {
        // Null becomes empty. When SortCriteria is set, empty criteria are sent as ALL.
        settings.SearchCriteria = ((criteria == null) ? string.Empty : criteria);
        DoAction(ActionSearch);
    }

    /// <summary>
    /// Selects a mailbox.
    /// </summary>
    public void Select() {
        DoAction(ActionSelect);
    }

    /// <summary>
    /// Adds flags to messages.
    /// </summary>
    public void AddMessageFlags(string flags) {
        // The flags replace MessageFlags and are sent as '+FLAGS (...)' unless storeFlagName is
        // set.
        settings.MessageFlags = flags;
        DoAction(ActionAddFlags);
    }

    /// <summary>
    /// Subscribes to a mailbox.
    /// </summary>
    public void Subscribe() {
        DoAction(ActionSubscribe);
    }

    /// <summary>
    /// Removes flags from messages.
    /// </summary>
    public void RemoveMessageFlags() {
        // Removes the flags in MessageFlags, or storeFlagList when storeFlagName is set, with a
        // '-' prefixed STORE item.
        DoAction(ActionRemoveFlags);
    }

    /// <summary>
    /// Unsubscribes from a mailbox.
    /// </summary>
    public void Unsubscribe() {
        DoAction(ActionUnsubscribe);
    }

    /// <summary>
    /// Sets the output stream.
    /// </summary>
    public void SetMessageStream(StreamWrapper value) {
        // Once a stream is set, TargetFilePath is cleared so fetched data goes to the stream
        // rather than to a file.
        SetOutputStream(value);
        if (this.OutputStream != null) {
            this.TargetFilePath = string.Empty;
        }
    }

    /// <summary>
    /// Fetches the MIME headers of a message part.
    /// </summary>
    public void FetchPartHeaders(string partId) {
        ExecuteAction(ActionFetchPartHeaders, partId);
    }

    public bool IsPeekMode() { return settings.PeekMode; }
    /// <summary>
    /// PeekMode selects BODY.PEEK items for header, text and part fetches; when off, RFC822 items
    /// or plain BODY are used.
    /// </summary>
    public void SetPlainText(bool value) {
        settings.PeekMode = value;
    }

    public string GetAuthorizationIdentity() { return this.Greeting; }
    public void SetAuthorizationIdentity(string value) {
        this.Greeting = value;
    }

    public int GetCurrentAction() { return this.currentAction; }

    public void SetStartByte(long value) {
        settings.StartByte = value;
    }
    public long GetStartByte() { return settings.StartByte; }

    public void SetEndByte(long value) {
        settings.EndByte = value;
    }
    public long GetEndByte() { return settings.EndByte; }

    /// <summary>
    /// Stored in storeFlagName, which BuildFlagsArgument uses as the STORE item name in place of
    /// FLAGS.
    /// </summary>
    public void SetCulture(string value) {
        this.storeFlagName = value;
    }

    /// <summary>
    /// Stored in storeFlagList, the value list sent with storeFlagName.
    /// </summary>
    public void SetTargetFilePath(string value) {
        this.storeFlagList = value;
    }

    /// <summary>
    /// Sends a custom command.
    /// </summary>
    public void SendCustomCommand(string value) {
        // Null becomes empty. The word IDLE, in any case, starts the IDLE action only when
        // EnableIdle is on; otherwise the text is sent as a plain command.
        settings.CustomCommand = value == null ? "" : value;

        if (settings.EnableIdle && EncodingHelper.EqualsIgnoreCaseText(value, "IDLE")) {
            DoAction(ActionIdle);
        } else {
            DoAction(ActionCustom);
        }
    }

    public string GetMailbox() { return settings.Mailbox; }
    public void SetMailbox(string value) {
        settings.Mailbox = value == null ? "" : value;
    }

    public string GetMailboxFlags() { return mailboxFlags; }

    /// <summary>
    /// Gets an item from the recipients collection.
    /// </summary>
    public DisplayText GetRecipient(int index) {
        // EnsureRecipient checks the range and puts a new DisplayText at a null slot before the
        // cast.
        EnsureRecipient(index);
        return (DisplayText) settings.Recipients.GetAt(index);
    }
    internal void EnsureRecipient(int index) {
        // Valid indexes run from 0 to count-1; others throw code 202.
        if (index < 0 || index >= settings.Recipients.GetCount()) {
            throw new ConnectionException(202, "Invalid RecipientIndex.");
        }

        if (settings.Recipients.GetAt(index) == null) {
            settings.Recipients.InsertBefore(new DisplayText(), index);
        }
    }

    public ElementList GetRecipients() { return settings.Recipients; }

    public string GetToAddresses() {
        return (string) TypeSignatureParser.JoinNames(settings.Recipients, RecipientTo);
    }

    public string GetCcAddresses() {
        return (string) TypeSignatureParser.JoinNames(settings.Recipients, RecipientCc);
    }

    public int GetRecipientCount() {
        return settings.Recipients.GetCount();
    }

    /// <summary>
    /// Negative values are ignored. A smaller count trims the list, and a larger one pads it with
    /// empty DisplayText entries. Example: count 2 set to 4 adds two entries.
    /// </summary>
    public void SetRecipientCount(int value) {
        if (value >= 0) {
            if (value <= settings.Recipients.GetCount()) {
                settings.Recipients.TrimTo(value);
            } else {
                for (int i = settings.Recipients.GetCount(); i < value; i++) {
                    settings.Recipients.Add(new DisplayText());
                }
            }
        }
    }

    public ElementList GetMessageInfoList() { return this.messageInfos; }

    public int GetMessageInfoCount() { return this.messageInfos.GetCount(); }

    public ElementList GetMessagePartList() { return this.messageParts; }

    public int GetMessagePartCount() { return this.messageParts.GetCount(); }

    /// <summary>
    /// Gets an item from the mailboxes collection.
    /// </summary>
    public KeyedValue GetMailboxItem(int index) {
        // Same range check and null-slot fill as the recipient list, applied to MailboxList.
        EnsureMailboxItem(index);
        return (KeyedValue) settings.MailboxList.GetAt(index);
    }
    internal void EnsureMailboxItem(int index) {
        if (index < 0 || index >= settings.MailboxList.GetCount()) {
            throw new ConnectionException(202, "Invalid MailboxIndex.");
        }

        if (settings.MailboxList.GetAt(index) == null) {
            settings.MailboxList.InsertBefore(new KeyedValue(), index);
        }
    }

    public ElementList GetMailboxList() { return settings.MailboxList; }

    public int GetMailboxCount() { return settings.MailboxList.GetCount(); }

    public void SetMailboxCount(int value) {
        if (value >= 0) {
            if (value <= settings.MailboxList.GetCount()) {
                settings.MailboxList.TrimTo(value);
            } else {
                for (int i = settings.MailboxList.GetCount(); i < value; i++) {
                    settings.MailboxList.Add(new KeyedValue());
                }
            }
        }
    }

    public int GetMailPort() { return GetPortNumber(); }

    public void SetMailPort(int value) {
        SetPortNumber(value);
    }

    public string GetMailServer() {
        return (string) this.GetRemoteHost();
    }

    public void SetMailServer(string value) {
        SetHeaderText(value);
    }

    public string GetMessageContentEncoding() { return settings.MessageContentEncoding; }

    public string GetMessageContentType() { return contentType; }

    public int GetMessageCount() { return messageCount; }

    public string GetMessageDate() {
        return settings.MessageDate;
    }

    public string GetMessageInternalDate() { return this.internalDate; }

    public string GetMessageFlags() { return settings.MessageFlags; }

    public void SetMessageFlags(string value) {
        settings.MessageFlags = ((value == null) ? string.Empty : value);
    }

    public string GetMessageFrom() { return settings.MessageFrom; }

    public ElementList GetMessageHeaders() {
        return settings.MessageHeaders;
    }

    public string GetMessageHeadersString() {
        return BuildHeadersString(false);
    }

    public void SetMessageHeadersString(string value) {
        MessageParser2.ParseLines(settings.MessageHeaders, value);
    }

    public string GetMessageUid() { return this.messageUid; }

    public string GetMessageInReplyTo() { return this.inReplyTo; }

    public string GetMessageId() { return settings.MessageId; }

    public string GetMessageReplyTo() {
        return settings.MessageReplyTo;
    }

    public string GetMessageSender() { return this.sender; }

    public string GetMessageSet() { return settings.MessageSet; }

    public void SetMessageSet(string value) {
        settings.MessageSet = ((value == null) ? string.Empty : value);
    }

    public long GetMessageSize() { return settings.MessageSize; }

    public string GetMessageSubject() { return this.Footer; }

    public string GetMessageText() {
        // Uses the charset learned during the fetch when there is one; otherwise timeoutWaiter
        // decodes the bytes.
        return (!string.IsNullOrEmpty(settings.MessageTextCharset) ? EncodingHelper.DecodeWithCharset(settings.MessageText.ToArray(), settings.MessageTextCharset) : timeoutWaiter.DecodeBytes(settings.MessageText.ToArray()));
    }

    public void SetMessageText(string value) {
        // Text is encoded with timeoutWaiter and the charset is cleared, so GetMessageText decodes
        // it the same way.
        settings.MessageText.SetBytes(timeoutWaiter.EncodeString(value == null ? "" : value));
        settings.MessageTextCharset = string.Empty;
    }

    public void SetAutoDecodeParts(bool value) {
        settings.AutoDecodeParts = value;
    }

    public bool GetAutoDecodeParts() {
        return settings.AutoDecodeParts;
    }

    public void SetAutoDecodeHeaders(bool value) {
        this.autoDecodeHeaders = value;
    }

    public bool GetAutoDecodeHeaders() { return this.autoDecodeHeaders; }

    public bool GetOverwrite() { return settings.Overwrite; }

    public void SetOverwrite(bool value) {
        settings.Overwrite = value;
    }

    public string GetPartId() {
        return this.Url;
    }

    public void SetPartId(string value) {
        this.Url = ((value == null) ? string.Empty : value);
    }

    public string GetPassword() {
        return this.password;
    }

    public void SetPassword(string value) {
        password = ((value == null) ? string.Empty : value);
    }

    public int GetRecentMessageCount() { return this.TotalSize; }

    public string GetSortCriteria() {
        return settings.SortCriteria;
    }

    public void SetSortCriteria(string value) {
        // Strips enclosing parentheses before storing, since SORT and RunSort add their own.
        // Example: '((ARRIVAL))' becomes '(ARRIVAL)' and then 'ARRIVAL'. A value that opens with
        // '(' but lacks a closing ')' loses only its leading parenthesis on each pass.
        int endingPos;

        if (value == null) {
            value = string.Empty;
        }
        while (value.StartsWith("(")) {
            endingPos = value.Length;
            if (value[endingPos - 1] == ')') {
                endingPos--;
            }
            value = EncodingHelper.Substring(value, 1, endingPos);
        }

        settings.SortCriteria = value;
    }

    public bool GetUidMode() {
        return settings.UidMode;
    }

    public string GetUidValidity() {
        return settings.UidValidity;
    }

    public void SetUidMode(bool value) {
        settings.UidMode = value;
    }

    public string GetUser() {
        return user;
    }

    public void SetUser(string value) {
        user = ((value == null) ? string.Empty : value);
    }

    protected internal override string DecodeBytes(byte[] data, int offset, int length) {
        return timeoutWaiter.SliceBytes(data, offset, length);
    }

    protected internal override int GetDefaultEncoding() {
        return 0;
    }

    /// <summary>
    /// Hook for subclasses to rewrite SEARCH criteria; it is not applied to SORT.
    /// </summary>
    protected internal virtual string BuildSearchCriteria(string criteria) {
        return criteria;
    }

    protected internal void SetFetchOption(string value) {
        Origin = value;
    }

    /// <summary>
    /// Reads one reply. For text and part fetches it also reads any literal announced by a trailing
    /// {n} and joins it into ResponseText. Example: '* 1 FETCH (BODY[TEXT] {120}' makes it take 120
    /// more bytes. Blocking mode is on during the read and turned off afterward.
    /// </summary>
    internal override void AwaitResponse() {
        try {
            socketWrapper.SetBlocking(true);
            // Other actions read one reply as the base does.
            if (this.currentAction != ActionFetchText && this.currentAction != ActionFetchPart) {
                base.AwaitResponse();
                return;
            }

            TextBuffer3 response = new TextBuffer3();
            while (true) {
                base.AwaitResponse();

                response.AppendString(this.ResponseText);
                // A line that does not end in '}' has no literal, so the joined text is complete.
                if (!this.ResponseText.EndsWith("}")) {
                    break;
                }
                // The number between the last '{' and the closing brace is the literal length in
                // bytes.
                int start = this.ResponseText.LastIndexOf("{") + 1;
                int fileSize = int.Parse(EncodingHelper.Substring(this.ResponseText, start, this.ResponseText.Length - 1));

                response.AppendString(SessionBase.NewLine);
                // Chunks[1] tracks incoming progress; its total lets OnTransfer report
                // percentages.
                this.Chunks[1].total = fileSize;
                if (fileSize > 0) {
                    if (this.currentAction != ActionFetchInfo) {
                        this.OnProgress(1);
                    }
                    // The end-of-line marker is emptied so the literal's raw bytes, including CR
                    // and LF, count as data; CRLF is restored afterward.
                    this.SetEol(SessionBase.emptyBytes);

                    lock (((SessionBase) this).syncObject) {
                        int bytesRead = 0;

                        // Reads until fileSize bytes are taken. On each pass the remaining count
                        // is passed as the receive limit, and each chunk is removed from
                        // ReceiveBuffer and reported through OnTransfer.
                        while (bytesRead < fileSize) {
                            int remainingSize = fileSize - bytesRead;
                            this.socketWrapper.SetReceiveLimit(remainingSize);
                            this.SetAcceptData(true);
                            this.WaitRemaining();

                            if (this.ReceiveBuffer.Length() > 0) {
                                // Takes no more than the remaining literal bytes, even when the
                                // buffer holds more.
                                int bytesToRead = Math.Min(remainingSize, this.ReceiveBuffer.Length());
                                bytesRead += bytesToRead;
                                string text = this.ReceiveBuffer.GetText(0, bytesToRead);
                                this.ReceiveBuffer.RemoveRange(0, bytesToRead);
                                if (this.currentAction != ActionFetchInfo) {
                                    this.OnTransfer(1, bytesRead, text);
                                }
                                response.AppendString(text);
                            }
                        }
                        this.SetAcceptData(false);
                    }

                    if (this.currentAction != ActionFetchInfo) {
                        this.OnFinished(1);
                    }
                    // Receive limit 0 and CRLF are restored before the next line of the reply is
                    // read.
                    this.socketWrapper.SetReceiveLimit(0);
                    this.SetEol(SessionBase.crLfBytes);
                }
            }

            // ResponseText now holds the first line, a NewLine, the literal and any following
            // lines together.
            this.ResponseText = response.ToText();
        } finally {
            this.socketWrapper.SetBlocking(false);
        }
	}

	/// <summary>
	/// Returns 0 for text that int.Parse rejects, including null, so a bad count from the server
	/// does not stop parsing.
	/// </summary>
	internal static int ToInt32Safe(string value) {
		try {
			return int.Parse(value);
		} catch (Exception) {
			return 0;
		}
	}

	internal static long ToInt64Safe(string value) {
        try {
		    return long.Parse(value);
        } catch (Exception) {
			return 0L;
        }
	}

    /// <summary>
    /// Looks up a name in a list of name/value pairs such as '"CHARSET" "utf-8"', comparing names
    /// without case, and returns the decoded value. A name with no value after it ends the search
    /// with an empty result.
    /// </summary>
    private string GetParameterValue(string parameters, string name) {
        Tokenizer tokens = new Tokenizer(parameters, true);
        while (tokens.H()) {
            string key = tokens.A();
            if (!tokens.H()) {
                return string.Empty;
            }
            string value = tokens.A();
            if (EncodingHelper.EqualsIgnoreCaseText(key, name)) {
                return DecodeHeaderValue(value);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Skips the leading parenthesized child parts of a multipart structure and returns the token
    /// that follows them; with none, an empty string.
    /// </summary>
    private string GetMultipartSubtype(string structure) {
        string token = null;
        TextBuffer3 result = new TextBuffer3();
        Tokenizer tokens = new Tokenizer(structure, true);
        while (tokens.H() && (token == null || token.StartsWith("("))) {
            token = tokens.T(false);
        }

        if (token != null) {
            Tokenizer.A(token, 0, result);
        }

        return result.ToText();
    }

    /// <summary>
    /// Handles untagged replies to SELECT, EXAMINE, NOOP and IDLE. '* FLAGS (...)' stores the
    /// mailbox flags, '* n EXISTS' the message count and '* n RECENT' TotalSize. '* OK [UIDVALIDITY
    /// v]' stores the text between the keyword and ']'.
    /// </summary>
    private void ProcessSelectResponse() {
        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();

        string first = tokens.A();
        string second = tokens.A();
        if (EncodingHelper.EqualsIgnoreCaseText(first, "FLAGS")) {
            mailboxFlags = second;
        }

        else if (EncodingHelper.EqualsIgnoreCaseText(second, "EXISTS")) {
            messageCount = ImapClient.ToInt32Safe(first);
        }

        else if (EncodingHelper.EqualsIgnoreCaseText(second, "RECENT")) {
            this.TotalSize = ImapClient.ToInt32Safe(first);
        }

        else if (EncodingHelper.EqualsIgnoreCaseText(first, "OK")) {
            // Example: '* OK [UIDVALIDITY 42] ok' stores '42'. The method returns early when the
            // keyword or the ']' is missing.
            int start = this.ResponseText.ToLower().IndexOf("uidvalidity");
            if (start == -1) {
		        return;
            }
            start += "uidvalidity".Length;
            int end = this.ResponseText.IndexOf("]", start);
            if (end == -1) {
		        return;
            }
            settings.UidValidity = EncodingHelper.Substring(this.ResponseText, start, end).Trim();
        }
    }

    /// <summary>
    /// Skips EXISTS, RECENT and EXPUNGE updates. For '* LIST (flags) "/" name' it passes the
    /// decoded name, the delimiter and the flags to OnMailboxListed.
    /// </summary>
    private void ProcessListResponse() {
        if (IsUntaggedUpdate()) {
            return;
        }

        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();
        tokens.A();

        string flags = tokens.A();
        string delimiter = tokens.A();
        string mailbox = DecodeMailboxName(tokens.A());

        OnMailboxListed(mailbox, delimiter, flags);
    }

    /// <summary>
    /// Builds a DisplayText from one IMAP address structure (name, route, mailbox, host). The route
    /// is skipped, and the address is the mailbox and host joined with '@'.
    /// </summary>
    private DisplayText ParseAddress(string address) {
        Tokenizer tokens = new Tokenizer(address, true);
        string name = DecodeHeaderValue(tokens.A());
        tokens.A();
        string email = tokens.A() + "@" + tokens.A();
        return new DisplayText(name, email, "", 0);
    }

    /// <summary>
    /// NIL or an empty list '()' gives an empty string; otherwise each address is shown by
    /// BuildDisplay and joined with ', '.
    /// </summary>
    private string ParseAddressList(string list) {
        list = NilToEmpty(list);
        if (list.Length <= 0 || list.StartsWith("()")) {
            return string.Empty;
        }
        Tokenizer tokens = new Tokenizer(list, true);
        string item = tokens.T(false);
        TextBuffer3 result = new TextBuffer3(ParseAddress(item).BuildDisplay());
        while (!string.IsNullOrEmpty(item = tokens.T(false))) {
            result.AppendString(", ").AppendString(ParseAddress(item).BuildDisplay());
        }

        return result.ToText();
    }

    /// <summary>
    /// Same input handling as ParseAddressList, but returns the DisplayText objects so the caller
    /// can tag them as To, Cc or Bcc.
    /// </summary>
    private ElementList ParseAddresses(string list) {
        ElementList result = new ElementList();
        list = NilToEmpty(list);
        if (list.Length <= 0 || list.StartsWith("()")) {
            return result;
        }
        Tokenizer tokens = new Tokenizer(list, true);
        string item = tokens.T(false);
        result.AddItem(ParseAddress(item));
        while (!string.IsNullOrEmpty(item = tokens.T(false))) {
            result.AddItem(ParseAddress(item));
        }

        return result;
    }

    /// <summary>
    /// Reads the envelope fields in protocol order: date, subject, from, sender, reply-to, to, cc,
    /// bcc, in-reply-to and message id. Recipients are appended to settings.Recipients, which
    /// ParseFetchItems replaced with a new list before this call.
    /// </summary>
    private void ParseEnvelope(string envelope) {
        Tokenizer tokens = new Tokenizer(envelope, true);
        settings.MessageDate = NilToEmpty(tokens.A());
        // The subject is kept in Footer, which GetMessageSubject returns.
        this.Footer = DecodeHeaderValue(tokens.A());

        settings.MessageFrom = ParseAddressList(tokens.T(false));
        this.sender = ParseAddressList(tokens.T(false));
        settings.MessageReplyTo = ParseAddressList(tokens.T(false));
        // SetCount marks each recipient with its kind for the JoinNames filters.
        ElementList to = ParseAddresses(tokens.T(false));
        for (int i = 0; i < to.GetCount(); i++) {
            DisplayText recipient = (DisplayText) to.GetAt(i);
            recipient.SetCount(RecipientTo);
            settings.Recipients.Add(recipient);
        }

        ElementList cc = ParseAddresses(tokens.T(false));
        for (int i = 0; i < cc.GetCount(); i++) {
            DisplayText recipient = (DisplayText) cc.GetAt(i);
            recipient.SetCount(RecipientCc);
            settings.Recipients.Add(recipient);
        }
        ElementList bcc = ParseAddresses(tokens.T(false));
        for (int i = 0; i < bcc.GetCount(); i++) {
            DisplayText recipient = (DisplayText) bcc.GetAt(i);
            recipient.SetCount(RecipientBcc);
            settings.Recipients.Add(recipient);
        }

        inReplyTo = NilToEmpty(tokens.A());
        settings.MessageId = NilToEmpty(tokens.A());
    }

    private bool IsUntaggedUpdate() {
        return IsUntaggedUpdate("");
    }

    /// <summary>
    /// Checks whether the current untagged line is a mailbox update. EXISTS and RECENT also refresh
    /// messageCount and TotalSize; EXPUNGE is only recognized. A non-empty keywords string adds
    /// more words, and the line's keyword is looked up in it as a substring.
    /// </summary>
    private bool IsUntaggedUpdate(string keywords) {
        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();
        string number = tokens.A();
        string keyword = tokens.A();

        if (EncodingHelper.EqualsIgnoreCaseText(keyword, "EXISTS")) {
            messageCount = ImapClient.ToInt32Safe(number);
            return true;
        }

        if (EncodingHelper.EqualsIgnoreCaseText(keyword, "RECENT")) {
            this.TotalSize = ImapClient.ToInt32Safe(number);
            return true;
        }

        if (EncodingHelper.EqualsIgnoreCaseText(keyword, "EXPUNGE")) {
            return true;
        }

        return !EncodingHelper.IsNullOrEmpty(keywords) && keywords.IndexOf(keyword) >= 0;
    }

    /// <summary>
    /// Resets messageParts and reads a BODYSTRUCTURE value. A leading '(' means multipart:
    /// contentType becomes multipart/&lt;subtype&gt;, and the children are numbered 1, 2, ...
    /// through ParseBodyPart. Otherwise it is a single part whose type, CHARSET parameter, encoding
    /// and size are stored directly.
    /// </summary>
    private void ParseBodyStructure(string structure) {
        Tokenizer tokens = new Tokenizer(structure, true);
        messageParts.Clear();
        string token = tokens.T(false);
        if (token.StartsWith("(")) {
            string subtype = GetMultipartSubtype(structure);
            this.contentType = "multipart/" + subtype;
            int part = 1;

            while (token.StartsWith("(")) {
                this.ParseBodyPart(token, "" + part++, subtype);
                token = tokens.T(false);
            }

        }
        else {
            this.contentType = token + "/" + tokens.A();
            // Caption keeps the charset for GetMessageText after a full text fetch.
            this.Caption = GetParameterValue(tokens.A(), "CHARSET");
            // The two fields skipped here are the body id and the description of the single-part
            // layout.
            tokens.A();
            tokens.A();
            settings.MessageContentEncoding = tokens.A();
            token = tokens.A();
            long size = ImapClient.ToInt64Safe(token);
            messageSize = size;
            settings.MessageSize = size;
        }
    }

    /// <summary>
    /// Parses one part and reports it through usePeek; multipart parts recurse with dotted ids.
    /// </summary>
    private void ParseBodyPart(string part, string partId, string parentSubtype) {
        Tokenizer tokens = new Tokenizer(part, true);
        string token = tokens.T(false);
        if (token.StartsWith("(")) {
            string subtype = GetMultipartSubtype(part);
            int index = 1;
            while (token.StartsWith("(")) {
                // Child ids extend the parent id with a dot. Example: children of part '2' get
                // '2.1' and '2.2'; with an empty parent id they get '1' and '2'.
                string prefix = partId.Length != 0 ? partId + "." : partId;
                this.ParseBodyPart(token, prefix + index++, subtype);
                token = tokens.T(false);
            }
            return;
        }

        // Basic fields in order: type, subtype, parameters, id (kept as contentId), description
        // (skipped), encoding and size.
        string type = token.ToLower() + "/" + tokens.A().ToLower();
        string parameters = tokens.A();
        string contentId = NilToEmpty(tokens.A());
        tokens.A();
        string encoding = tokens.A();
        long size = ImapClient.ToInt64Safe(tokens.A());
        string disposition = "";
        // A message/rfc822 part carries an envelope, a nested body structure and a line count
        // after its size. The part itself is reported first, and the nested structure is parsed
        // after it.
        if (EncodingHelper.EqualsIgnoreCaseText(type, "message/rfc822")) {
            tokens.A();
            string nested = tokens.T(false);
            tokens.A();
            if (tokens.H()) {
                tokens.A();
            }

            if (tokens.H()) {
                disposition = NilToEmpty(tokens.A());
            }

            usePeek(partId, size, type, "", encoding, parameters, parentSubtype, contentId, disposition);
            if (nested.Length == 0) {
                return;
            }
            string nestedId;
            // A nested body whose second character is '(' is multipart, so its children use this
            // part id directly; a single nested body gets id plus '.1'. Example: part '3' holding
            // a plain message yields '3.1'.
            if (nested.Length <= 1 || nested[1] == '(') {
                nestedId = partId;
            }
            else {
                nestedId = partId + ".1";
            }
            ParseBodyPart(nested, nestedId, "");
        }
        else {
            // Strips the outer parentheses from the parameter list. If the substring fails,
            // parameterList stays empty.
            string parameterList = "";
            try {
                parameterList = EncodingHelper.Substring(parameters, 1, parameters.Length - 1);
            } catch (Exception) {
                /* ignore errors */
            }
            if (type.StartsWith("text/")) {
                tokens.A();
            }

            if (tokens.H()) {
                tokens.A();
            }

            if (tokens.H()) {
                disposition = NilToEmpty(tokens.A());
            }

            // The file name comes from the NAME content-type parameter first.
            string fileName = GetParameterValue(parameterList, "NAME");

            // When UseAttachmentNameParam is off, or NAME is missing and a disposition exists, the
            // disposition is searched for FILENAME and then FILENAME*. A value found there
            // replaces the NAME value.
            if (!settings.UseAttachmentNameParam || (fileName.Length == 0 && disposition.Length > 0)) {
                string value = "";
                bool extended = false;
                while (true) {
                    Tokenizer dispositionTokens = new Tokenizer(disposition, true);
                    while (dispositionTokens.H() && value.Length == 0) {
                        value = GetParameterValue(dispositionTokens.A(), "FILENAME" + (extended ? "*" : ""));
                    }
                    if (value.Length > 0) {
                        // Only the extended FILENAME* form is percent-decoded, and only while
                        // autoDecodeHeaders is on.
                        if (extended && autoDecodeHeaders) {
                            value = DecodeRfc2231Value(value);
                        }
                        break;
                    }
                    if (extended) {
                        break;
                    }
                    extended = true;
                }
                if (value.Length > 0) {
                    fileName = value;
                }
            }

            usePeek(partId, size, type, fileName, encoding, parameters, parentSubtype, contentId, disposition);
        }
    }

    /// <summary>
    /// Decodes an RFC 2231 value of the form charset'language'text. The part before the first quote
    /// is the charset, and the text after the last quote is percent-decoded byte by byte and then
    /// decoded with that charset. With fewer than two quotes the charset stays empty and the whole
    /// value is decoded.
    /// </summary>
    private string DecodeRfc2231Value(string value) {
        if (EncodingHelper.IsNullOrEmpty(value)) {
            return value;
        }
        int first = value.IndexOf("'");
        int last = value.LastIndexOf("'");
        string charset = "";
        if (first != last && first != -1 && last != -1) {
            charset = EncodingHelper.Substring(value, 0, first);
            value = EncodingHelper.SubstringFrom(value, last + 1);
        }

        if (EncodingHelper.IsNullOrEmpty(value)) {
            return value;
        }
        byte[] bytes = EncodingHelper.EncodeWithCharset(value, timeoutWaiter.GetValue());
        ByteBuffer5 buffer = new ByteBuffer5();
        for (int i = 0; i < bytes.Length; i++) {
            byte current = bytes[i];
            // A '%' needs two following bytes to be decoded; near the end it is copied as is.
            // Example: in 'ab%4' the '%' is at index 2, and 2+2 is not below 4, so it stays.
            if (current == '%' && i + 2 < bytes.Length) {
                buffer.AppendByte((byte)(EncodingHelper.ParseHexLongStyles(timeoutWaiter.SliceBytes(bytes, i + 1, 2)) & 255L));
                i += 2;
            } else {
                buffer.AppendByte(current);
            }
        }

        return EncodingHelper.DecodeWithCharset(buffer.ToArray(), charset);
    }

    /// <summary>
    /// Handles untagged FETCH replies for fetch-info, MIME-header fetches and per-result fetches in
    /// search. Mailbox updates are skipped, and the parenthesized item list is parsed.
    /// </summary>
    private void ProcessFetchResponse() {
        if (IsUntaggedUpdate()) {
            return;
        }
        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();
        // The number after '*' is the sequence number; it becomes the default id, and a UID item
        // in the list replaces it.
        string id = tokens.A();
        tokens.A();
        Tokenizer items = new Tokenizer(tokens.T(false), true);
        if (this.currentAction != ActionFetchMimeHeaders) {
            //not all implementations return the body text when retrieving flags, etc., so skip it
            if (this.Origin.Contains("BODY") && !this.ResponseText.Contains("BODY")) {
                return;
            }
            ParseFetchItems(id, items);
        }
        else {
            ParseMimeHeaderResponse(items);
        }
    }

    /// <summary>
    /// Scans name/value items for BODY[&lt;part&gt;.MIME]. With AutoDecodeParts on, it keeps
    /// Content-Transfer-Encoding in Response and the Content-Type charset in Request; the part
    /// fetch clears both before this runs.
    /// </summary>
    private void ParseMimeHeaderResponse(Tokenizer items) {
        string name;
        while (!string.IsNullOrEmpty(name = items.A())) {
            string value = items.T(false);
            if (settings.AutoDecodeParts && EncodingHelper.EqualsIgnoreCaseText(name, "BODY[" + this.Url + ".MIME]")) {
                MessageParser2 parser = new MessageParser2(value);
                for (int i = 0; i < parser.Count(); i++) {
                    string header = parser.GetName(i);
                    if (EncodingHelper.EqualsIgnoreCaseText(header, "Content-Transfer-Encoding")) {
                        this.Response = parser.GetValue(i);
                    }

                    else if (EncodingHelper.EqualsIgnoreCaseText(header, "Content-Type")) {
                        ElementList parameters = ParamEntry.ParseList(parser.GetValue(i));
                        for (int j = 0; j < parameters.GetCount(); j++) {
                            ParamEntry entry = (ParamEntry) parameters.GetAt(j);
                            if (entry.MatchesName("charset")) {
                                this.Request = entry.GetValue();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears MessageHeaders and parses the first BODY item of a '* n FETCH (...)' reply. The
    /// trimmed header text stays in partHeaders for the FetchMessageMIMEPartHeaders option.
    /// </summary>
    private void ProcessPartHeadersResponse() {
        settings.MessageHeaders.Clear();
        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();
        tokens.A();
        tokens.A();
        Tokenizer items = new Tokenizer(tokens.T(false), true);
        string name;
        while ((name = items.A()).Length > 0) {
            if (name.StartsWith("BODY")) {
                this.partHeaders = items.T(false).Trim();
                ParseHeaders(partHeaders);
                break;
            }
        }
    }

    /// <summary>
    /// Every per-message field is reset first so values from the previous FETCH line do not carry
    /// into this one. Each known item name then fills its field, and unknown items are ignored.
    /// OnMessageInfo is raised once per line with the result.
    /// </summary>
    private void ParseFetchItems(string uid, Tokenizer items) {
        messageUid = uid;
        Footer = string.Empty;
        contentType = string.Empty;
        settings.MessageContentEncoding = string.Empty;
        inReplyTo = string.Empty;
        settings.MessageId = string.Empty;
        settings.MessageFlags = string.Empty;
        settings.MessageFrom = string.Empty;
        sender = string.Empty;
        settings.MessageReplyTo = string.Empty;
        settings.MessageDate = string.Empty;
        internalDate = string.Empty;
        settings.MessageText = new ByteBuffer5();
        settings.MessageTextCharset = string.Empty;
        settings.GmailMessageId = string.Empty;
        settings.GmailThreadId = string.Empty;
        settings.GmailLabels = string.Empty;
        settings.MessageHeaders.Clear();
        settings.MessageSize = 0L;
        // A new list is created instead of clearing the old one, so a list handed out earlier by
        // GetRecipients keeps its contents.
        settings.Recipients = new ElementList();
        string name;
        while (!string.IsNullOrEmpty(name = items.A())) {
            string value = items.T(false);
            if (EncodingHelper.EqualsIgnoreCaseText(name, "UID")) {
                messageUid = value;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "FLAGS")) {
                settings.MessageFlags = NilToEmpty(value);
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "INTERNALDATE")) {
                internalDate = NilToEmpty(value);
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "RFC822.SIZE")) {
                // RFC822.SIZE values that fail to parse become 0.
                long size = ImapClient.ToInt64Safe(value);
                messageSize = size;
                settings.MessageSize = size;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "ENVELOPE")) {
                ParseEnvelope(value);
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "BODY") || EncodingHelper.EqualsIgnoreCaseText(name, "BODYSTRUCTURE")) {
                ParseBodyStructure(value);
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "X-GM-THRID")) {
                settings.GmailThreadId = NilToEmpty(value);
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "X-GM-MSGID")) {
                settings.GmailMessageId = NilToEmpty(value);
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(name, "X-GM-LABELS")) {
                // Gmail labels go through the same mailbox-name conversion as LIST results.
                settings.GmailLabels = this.DecodeMailboxName(NilToEmpty(value));
            }
        }
        // Trigger the event
        this.OnMessageInfo(messageUid, Footer, settings.MessageDate, settings.MessageFrom, settings.MessageFlags, settings.MessageSize, settings.GmailMessageId, settings.GmailThreadId, settings.GmailLabels);
    }

    /// <summary>
    /// Handles the reply to a header fetch. Mailbox updates are skipped and MessageHeaders is
    /// cleared; UID items then set the message uid, and BODY or RFC822 items supply the header
    /// text. Item names are upper-cased, so the checks ignore case.
    /// </summary>
    private void ProcessHeadersResponse() {
        if (IsUntaggedUpdate()) {
            return;
        }
        settings.MessageHeaders.Clear();
        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();
        tokens.A();
        tokens.A();
        tokens = new Tokenizer(tokens.T(false), true);
        string name;
        while ((name = tokens.A().ToUpper()).Length > 0) {
            string value = tokens.T(false);
            if (name.StartsWith("UID")) {
                this.messageUid = value;
            }

            else if (name.StartsWith("BODY") || name.StartsWith("RFC822")) {
                ParseHeaders(value.Trim());
            }
        }
    }

    /// <summary>
    /// Splits header text into lines and adds each one as a header or as a continuation of the
    /// last. When includeHeaders is set and output is pending, each line is also written with CRLF
    /// and progress is reported, with the total set to the text length plus 4.
    /// </summary>
    private void ParseHeaders(string headers) {
        int bytes = 0;
        if (includeHeaders && HasPendingWrite()) {
            this.Chunks[1].total = headers.Length + 4;
            this.OnProgress(1);
        }
        string text = EncodingHelper.TrimTrailingNewlines(headers);
        string[] lines = EncodingHelper.SplitTextDefault(text, SessionBase.NewLine);
        for (int n = 0; n < lines.Length; n++) {
            if (includeHeaders && HasPendingWrite()) {
                try {
                    this.WriteBlock(EncodingHelper.EncodeWithCharset(lines[n], timeoutWaiter.GetValue()), SessionBase.crLfBytes);
                } catch (ConnectionException ex) {
                    SetError(ex);
                    ReportResult(ex);
                }
                // The running count adds each line's length plus 2 for the CRLF written after it.
                bytes = bytes + lines[n].Length + 2;
                this.OnTransfer(1, bytes, lines[n] + SessionBase.NewLine);
            }
            // Lines that pass the SignerInfoParser.IsDelimiter check keep an empty name and the
            // whole line as value, which AddHeader joins to the previous header.
            string name = "";
            string value = lines[n];
            if (!SignerInfoParser.IsDelimiter(DotStuffedReader.CharAt(lines[n], 0, '\u00B2', 162), 15, 98)) {
                // Other lines split at the first colon. A line starting with ':' becomes a field
                // named by the text after the colon, with an empty value, only when
                // IgnoreEmptyHeaderFields is set; otherwise it keeps an empty name and joins the
                // previous header.
                int colon = lines[n].IndexOf(":");
                if (colon > 0) {
                    name = EncodingHelper.Substring(value, 0, colon);
                    value = EncodingHelper.SubstringFrom(value, colon + 1);
                } else if (colon == 0 && settings.IgnoreEmptyHeaderFields) {
                    name = EncodingHelper.SubstringFrom(value, colon + 1).Trim();
                    value = "";
                }
            }
            string decoded = DecodeHeaderValue(value);
            // The third argument tells AppendWordIf whether the decoded text still starts with the
            // raw value.
            AddHeader(name, decoded, decoded.StartsWith(value));
        }
        // A final empty line ends the written header block, followed by the finish event.
        if (includeHeaders && HasPendingWrite()) {
            try {
                this.WriteBlock(SessionBase.emptyBytes, SessionBase.crLfBytes);
            } catch (ConnectionException ex) {
                SetError(ex);
                ReportResult(ex);
            }
            bytes = bytes + 2;
            OnTransfer(1, bytes, SessionBase.NewLine);
            this.OnFinished(1);
        }
    }

    /// <summary>
    /// Mode 1 is base64 and is decoded directly; other modes go through the shared codec, and
    /// ProcessTextLine passes 2 for quoted-printable. A codec failure yields no bytes for the line
    /// instead of an error.
    /// </summary>
    private byte[] DecodeContent(int mode, string text) {
        if (mode == 1) {
            return EncodingHelper.DecodeBase64ToBytes(text);
        }

        this.settings.Codec.SetHandleProgress(false);
        this.settings.Codec.SetOutputBytes(timeoutWaiter.EncodeString(text));
        this.settings.Codec.SetMode(mode);
        try {
            this.settings.Codec.GetSyncObject();
        } catch (ConnectionException) {
            // The received string is not encoded
            return SessionBase.emptyBytes;
        }
        return settings.Codec.GetInputBytes();
    }

    /// <summary>
    /// Turns one line of fetched text into bytes, decoding it when AutoDecodeParts names a transfer
    /// encoding. The bytes are written to the pending output or appended to MessageText, and
    /// progress is reported with the running count.
    /// </summary>
    private void ProcessTextLine(string line, int received) {
        byte[] data = null;
        bool appendNewLine = true;

        try {
            string encoding = "";
            if (settings.AutoDecodeParts) {
                // The message text uses the encoding from the body structure; a part uses the one
                // read from its MIME headers.
                encoding = (currentAction == ActionFetchText) ? settings.MessageContentEncoding : this.Response;
            }
            if (!string.IsNullOrEmpty(encoding)) {
                if (EncodingHelper.EqualsIgnoreCaseText(encoding, "quoted-printable")) {
                    data = DecodeContent(2, line);
                    // A quoted-printable line ending in '=' is a soft break, so no CRLF is added
                    // after it.
                    appendNewLine = !line.EndsWith("=");
                }
                else if (EncodingHelper.EqualsIgnoreCaseText(encoding, "base64")) {
                    data = DecodeContent(1, line);
                    // Decoded base64 gets no CRLF added; line breaks come only from the decoded
                    // bytes.
                    appendNewLine = false;
                }
                else if (!EncodingHelper.EqualsIgnoreCaseText(encoding, "7bit") && !EncodingHelper.EqualsIgnoreCaseText(encoding, "8bit") && !EncodingHelper.EqualsIgnoreCaseText(encoding, "binary")) {
                    // An unknown encoding is reported, but the raw line is still kept; 7bit, 8bit
                    // and binary pass through unchanged.
                    OnResult(ErrUnknownEncoding, "Unknown content encoding \"" + encoding + "\".");
                }
            }
        } catch (ConnectionException ex) {
            // On an exception the line is dropped after the error is recorded.
            ReportResult(ex);
            SetError(ex);
            return;
        }

        if (data == null) {
            data = timeoutWaiter.EncodeString(line);
        }
        // Both the bytes and the progress text get CRLF.
        if (appendNewLine) {
            byte[] withNewLine = new byte[data.Length + 2];
            UtilityHelpers.CopyArray(data, 0, withNewLine, 0, data.Length);
            UtilityHelpers.CopyArray(SessionBase.crLfBytes, 0, withNewLine, data.Length, 2);
            data = withNewLine;
            line = line + SessionBase.NewLine;
        }

        if (HasPendingWrite()) {
            try {
                WriteBlock(data, SessionBase.emptyBytes);
            } catch (ConnectionException ex) {
                SetError(ex);
                ReportResult(ex);
            }
        }

        else {
            settings.MessageText.SetOrAppend(data);
        }

        OnTransfer(1, received, line);
    }

    /// <summary>
    /// Handles the untagged reply that carries message text or a part. A trailing {n} gives the
    /// literal size, and reply lines are read until n bytes, counting CRLF per line, are consumed.
    /// Without a literal, a quoted value is used when the parentheses balance. Afterward the
    /// charset for GetMessageText is chosen.
    /// </summary>
    private void ProcessTextResponse() {
        if (IsUntaggedUpdate()) {
            return;
        }
        int size = -1;
        int received = 0;
        if (this.ResponseText.EndsWith("}")) {
            size = int.Parse(EncodingHelper.Substring(this.ResponseText, this.ResponseText.LastIndexOf("{") + 1, this.ResponseText.Length - 1));
        }
        else {
            // Counts parenthesis depth outside quoted strings, skipping escaped characters, to see
            // whether the reply closes on this line.
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < this.ResponseText.Length; i++) {
                char current = this.ResponseText[i];
                if (current == '"') {
                    quoted = !quoted;
                }

                else if (quoted && current == '\\') {
                    i++;
                }

                else if (current == '(') {
                    depth++;
                }

                else if (current == ')') {
                    depth--;
                }
            }

            Tokenizer tokens = new Tokenizer(this.ResponseText);
            string last = tokens.T(true);
            // With balanced parentheses, the last token is kept only when a quote comes right
            // before it in the reply; otherwise there is no text to store. An unbalanced line
            // falls through with the whole reply as its text.
            if (depth == 0) {
                if (EncodingHelper.IsNullOrEmpty(last)) {
                    return;
                }
                int index = this.ResponseText.LastIndexOf(last);
                if (index > 0 && this.ResponseText[index - 1] == '"') {
                    this.ResponseText = last;
                } else {
                    return;
                }
            }
        }

        // MessageText starts empty for each text reply.
        settings.MessageText = new ByteBuffer5();
        // The file is opened here only when headers were not already written, because the header
        // path has opened it.
        if (HasPendingWrite() && !includeHeaders) {
            try {
                if (!string.IsNullOrEmpty(this.TargetFilePath)) {
                    this.OpenTargetFile(0L);
                }
            } catch (ConnectionException ex) {
                SetError(ex);
                ReportResult(ex);
            }
        }

        Chunks[1].total = size;
        OnProgress(1);
        if (size < 0) {
            ProcessTextLine(ResponseText, received);
        }

        else {
            while (received < size) {
                this.AwaitResponse();
                // The last line is cut to the bytes still owed. Example: with size 10, a first
                // line 'abcd' brings received to 6; a next line of 8 characters is cut to 4,
                // received becomes 12, and the loop ends.
                if (received + ResponseText.Length > size) {
                    ResponseText = EncodingHelper.Substring(ResponseText, 0, size - received);
                }
                received = received + ResponseText.Length + 2;
                ProcessTextLine(ResponseText, received);
            }
        }
        OnFinished(1);
        // Charset choice: the CHARSET from the body structure for a full text fetch, else the
        // MIME-header charset when AutoDecodeParts set one, else none.
        if (this.currentAction == ActionFetchText && !string.IsNullOrEmpty(Caption)) {
            settings.MessageTextCharset = Caption;
        }

        else if (settings.AutoDecodeParts && Request.Length > 0) {
            settings.MessageTextCharset = Request;
        }

        else {
            settings.MessageTextCharset = "";
        }
    }

    /// <summary>
    /// Parses '* ACL mailbox id rights id rights ...' and raises OnMailboxAcl for each identifier
    /// and rights pair.
    /// </summary>
    private void ProcessAclResponse() {
        if (IsUntaggedUpdate()) {
            return;
        }
        Tokenizer tokens = new Tokenizer(this.ResponseText);
        tokens.A();
        tokens.A();

        string mailbox = this.DecodeMailboxName(tokens.A());
        while (tokens.H()) {
            string identifier = tokens.A();
            string rights = tokens.A();
            this.OnMailboxAcl(mailbox, identifier, rights);
        }
    }

    /// <summary>
    /// Sends one SASL continuation line, and the log shows '****' instead of the data. With
    /// checkResponse, the reply must be the tagged OK, or ErrProtocol is thrown.
    /// </summary>
    private void SendContinuation(string data, bool checkResponse) {
        this.OnMessage(0, "****");
        SendFormatted(data, SessionBase.NewLine);
        OnMessage(1, ResponseText);
        if (checkResponse && !ResponseText.StartsWith(tagCounter + " OK ")) {
            throw new ConnectionException(ErrProtocol, "IMAP protocol error. " + this.ResponseText + ".");
        }
    }

    /// <summary>
    /// Builds and sends a tagged command, then reads replies until the tagged completion. Null
    /// arguments are left out, and empty ones are sent as a pair of quotes. A non-null literal is
    /// announced as {n} with its encoded byte length and sent after the command line.
    /// </summary>
    private void SendCommand(string command, string argument1, string argument2, string literal) {
        string tag = EncodingHelper.FormatHexInt(++tagCounter);
        TextBuffer3 line = new TextBuffer3();
        line.AppendString(tag).AppendChar(' ');
        line.AppendString(command);

        if (argument1 != null) {
            line.AppendString(" ").AppendString(((argument1.Length > 0) ? argument1 : "\"\""));
        }
        if (argument2 != null) {
            line.AppendString(" ").AppendString(((argument2.Length > 0) ? argument2 : "\"\""));
        }
        if (literal != null) {
            int length = timeoutWaiter.EncodeString(literal).Length;
            // Example: a literal that encodes to 250 bytes adds ' {250}' to the line.
            line.AppendString(" {").AppendObject(length).AppendString("}");
        }

        string text = line.ToText();
        string logged = text;
        // Passwords and tokens are masked only in the logged copy; the full text is sent.
        if (command == "LOGIN") {
            logged = tag + " LOGIN " + argument1 + " ****";
        } else if (command == "AUTHENTICATE XOAUTH2") {
            logged = tag + " " + command + " ****";
        }
        this.OnMessage(0, logged);
        this.SendFormatted(text, SessionBase.NewLine);

        // The current reply is logged, then the literal and a closing CRLF are sent.
        if (literal != null) {
            this.OnMessage(1, this.ResponseText);
            this.OnMessage(0, literal);
            base.StringToString(literal);
            this.SendBytes(SessionBase.crLfBytes);
        }

        // Each pass handles ResponseText and then reads the next reply. Untagged lines are routed,
        // and a '+' ends the wait only during connect, for SASL challenges. A line with this tag
        // ends the command: OK returns, anything else throws ErrProtocol.
        while (true) {
            this.OnMessage(1, this.ResponseText);
            if (this.ResponseText.StartsWith("*")) {
                // During RunSort, gxl is ActionSort, and the '* SORT' line becomes a comma list in
                // MessageSet. Example: '* SORT 4 2 5' gives '4,2,5'; other untagged lines clear
                // MessageSet.
                if (settings.gxl == ActionSort) {
                    if (this.currentAction == ActionSearch) {
                        this.Target = this.ResponseText;
                    }

                    else {
                        this.SetMessageSet(this.ResponseText.StartsWith("* SORT ") ? EncodingHelper.SubstringFrom(ResponseText, 7).Replace(' ', ',') : "");
                    }
                }

                else {
                    switch (this.currentAction) {
                        case ActionNoop:
                        case ActionSelect:
                        case ActionExamine:
                        case ActionIdle:
                            this.ProcessSelectResponse();
                            break;
                        case ActionSearch:
                            // While the search action fetches each result, gxl is
                            // ActionSearchFetch, and FETCH lines are parsed as message info.
                            // Otherwise any line other than a mailbox update or FETCH is kept in
                            // Target as the search result.
                            if (settings.gxl == ActionSearchFetch) {
                                this.ProcessFetchResponse();
                            } else if (!this.IsUntaggedUpdate("FETCH")) {
                                this.Target = this.ResponseText;
                            }
                            break;
                        case ActionList:
                        case ActionListSubscribed:
                            this.ProcessListResponse();
                            break;
                        case ActionFetchInfo:
                        case ActionFetchMimeHeaders:
                            this.ProcessFetchResponse();
                            break;
                        case ActionFetchHeaders:
                            this.ProcessHeadersResponse();
                            break;
                        case ActionFetchText:
                        case ActionFetchPart:
                            this.ProcessTextResponse();
                            break;
                        case ActionGetAcl:
                            this.ProcessAclResponse();
                            break;
                        case ActionFetchPartHeaders:
                            this.ProcessPartHeadersResponse();
                            break;
                        default:
                            break;
                    }
                }
            } else if (this.ResponseText.StartsWith("+")) {
                // The SASL branches read their challenge from ResponseText after this return.
                if (this.currentAction == ActionConnect) {
                    return;
                }
            } else if (this.ResponseText.StartsWith(tag)) {
                if (this.ResponseText.StartsWith(tag + " OK ")) {
                    return;
                }
                throw new ConnectionException(ErrProtocol, "IMAP protocol error. " + this.ResponseText + ".");
            }

            AwaitResponse();
        }
    }

    private void SendCommand(string command) {
        this.SendCommand(command, null, null, null);
    }

    private void SendCommand(string command, string argument) {
        this.SendCommand(command, argument, null, null);
    }

    private void SendCommand(string command, string argument1, string argument2) {
        this.SendCommand(command, argument1, argument2, null);
    }

    /// <summary>
    /// MailboxSelected is set by SELECT and EXAMINE and cleared on connect.
    /// </summary>
    internal void CheckMailboxSelected() {
        if (!settings.MailboxSelected) {
            throw new ConnectionException(ImapClient.ErrNoMailbox, "Please select a mailbox first.");
        }
    }

    /// <summary>
    /// Runs a sort first when SortCriteria is set, which may replace MessageSet with the sorted
    /// ids; an empty set then fails with ErrInvalidArgument.
    /// </summary>
    private void CheckMessageSet() {
        RunSort();
        if (string.IsNullOrEmpty(settings.MessageSet)) {
            throw new ConnectionException(ImapClient.ErrInvalidArgument, "MessageSet cannot be empty for this Action.");
        }
    }

    /// <summary>
    /// Example: '\Seen' becomes '(\Seen)'; '(\Seen)' is kept as is.
    /// </summary>
    private string EnsureParentheses(string value) {
        return value.StartsWith("(") ? value : ("(" + value + ")");
    }

    /// <summary>
    /// Adds UID to the fetch item list when alwaysReturnUids is on and Origin lacks it. Example:
    /// the default list becomes '(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE UID)'. A
    /// list without a closing ')' gets ' UID)' appended as is.
    /// </summary>
    private string GetFetchItems() {
        if (!this.alwaysReturnUids) {
            return Origin;
        }
        if (Origin.IndexOf("UID") != -1) {
            return Origin;
        }
        string items = Origin;
        if (items.EndsWith(")")) {
            items = EncodingHelper.Substring(items, 0, items.Length - 1);
        }
        return items + " UID)";
    }

    /// <summary>
    /// Returns true when no action is in progress.
    /// </summary>
    public bool IsIdle() { return this.currentAction == ActionNone; }

    /// <summary>
    /// Performs the given action.
    /// </summary>
    public void DoAction(int action) {
        // Public entry for any action code; it always passes an empty part id.
        ExecuteAction(action);
    }

    internal override void UpdateState() {
        negotiationMode = 3;
    }

    private void ExecuteAction(int action) {
        ExecuteAction(action, "");
    }

    /// <summary>
    /// partId is used only by ActionFetchPartHeaders.
    /// </summary>
    private void ExecuteAction(int action, string partId) {
        // ActionNone aborts whatever is running instead of starting anything.
        if (action == ActionNone) {
            AbortInternal();
            return;
        }
        lock (((SessionBase) this).syncObject) {
	        // Only one action runs at a time; a second call while one is running throws ErrBusy,
	        // except during IDLE.
	        if (this.currentAction != ActionNone && action != ActionNone && this.currentAction != ActionIdle) {
	    	    throw new ConnectionException(ErrBusy, "Busy performing current action.");
	        }

	        // While IDLE is running, any action request only sends DONE, which makes the server
	        // end IDLE; the requested action itself is not run by this call.
	        if (this.currentAction == ActionIdle) {
	    	    base.StringToString("DONE\r\n");
	    	    this.OnMessage(0, "DONE");
	    	    return;
	        }
            base.MarkComplete();
            // Actions other than connect and logout connect first. The nested call runs inside
            // this lock, which the same thread can take again, and its finally block resets
            // currentAction before this call sets its own.
            if (!this.IsConnected() && action != ActionConnect && action != ActionLogout) {
                this.ExecuteAction(ActionConnect);
            }
            this.currentAction = action;
            // gxl starts at ActionNone for each action; search and RunSort change it while they
            // run.
            settings.gxl = ActionNone;
        }
        try {
            string items;
            switch (action) {
            case ActionNoop: {
                SendCommand("NOOP");
                break;
            }
            case ActionIdle: {
                // The timeout is set to 0 while IDLE waits and is restored afterward, even on
                // failure; masterThread is saved before and pushed back after.
                int timeout = GetTimeoutSeconds();
                SetTimeout(0);
                object thread = masterThread;
                base.ThrowPendingErrors();
                try {
                    SendCommand("IDLE");
                } finally {
                    SetTimeout(timeout);
                    PushThread((Thread) thread);
                }
                break;
            }

            case ActionConnect: {
                // The socket and TLS steps run only when not connected, but the authentication
                // below runs on every connect action.
                if (!this.IsConnected()) {
		            this.OnMessage(2, "Connecting to IMAP server.");

                    settings.MailboxSelected = false;
                    base.GenerateKeyParameters();
		            bool greeted = false;
		            int sslMode = this.GetSslStartMode();
		            // Example: automatic mode on port 143 becomes explicit (greeting, then a
		            // command, then TLS). Automatic mode on any other port starts TLS before the
		            // greeting is read.
		            if (sslMode == SslAutomatic && GetPortNumber() == ImapClient.DefaultPort) {
		                sslMode = SslExplicit;
		            }
		            switch (sslMode) {
			        case SslAutomatic:
			        case SslImplicit:
				        BeginSsl();
				        break;
			        // In explicit mode the greeting is read before TLS, so greeted skips the
			        // second read below.
			        case SslExplicit:
				        AwaitResponse();
				        greeted = true;
				        OnMessage(1, ResponseText);
				        SendCommand("");
				        BeginSsl();
				        break;
			        case SslNone:
				        break;
		            }

		            if (!greeted) {
		   	            AwaitResponse();
		   	            OnMessage(1, ResponseText);
		            }
                }

                switch (this.Phase) {
                case AuthLogin: {
                    // LOGIN sends the user and the password as two arguments, each passed through
                    // Tokenizer.A first.
                    SendCommand("LOGIN", Tokenizer.A(user, true), Tokenizer.A(password, false));
                    break;
                }

                case AuthCramMd5: {
                    // The challenge is the text after the first space of the '+' reply; the
                    // computed response is sent back as a continuation and must end in OK.
                    SendCommand("AUTHENTICATE CRAM-MD5");
                    string challenge = EncodingHelper.SubstringFrom(ResponseText, ResponseText.IndexOf(" ") + 1);
                    string response = EncodingHelper.DecodePlatformText(ComputeSignature(EncodingHelper.EncodeDefault(challenge), user, password));
                    SendContinuation(response, true);
                    break;
                }

                case AuthNtlm: {
                    // NTLM takes two rounds: a first message, then a reply built from the server's
                    // challenge after the first space.
                    SendCommand("AUTHENTICATE NTLM");
                    SendContinuation(this.BuildAuthHeader("NTLM", user, password, this.GetRemoteHost(), ""), false);
                    SendContinuation(this.BuildAuthHeader("NTLM", user, password, this.GetRemoteHost(), EncodingHelper.SubstringFrom(ResponseText, ResponseText.IndexOf(" "))), true);
                    break;
                }

                case AuthPlain: case AuthSaslPlain: {
                    SendCommand("AUTHENTICATE PLAIN");
                    // The PLAIN response is built from the user, the password and the
                    // authorization identity kept in Greeting.
                    LoginAuthenticator plain = new LoginAuthenticator();
                    plain.SetSessionId(1);
                    SendContinuation(plain.BuildResponse(user, password, Greeting), true);
                    break;
                }

                case AuthXOAuth2: {
                    // The XOAUTH2 response is sent with the command itself. A '+ ' reply carries
                    // an error in base64; it is decoded for the exception text after an empty
                    // continuation is sent.
                    BearerAuthenticator bearer = new BearerAuthenticator();
                    bearer.SetSessionId(1);
                    SendCommand("AUTHENTICATE XOAUTH2", bearer.BuildResponse(user, password, Greeting));
                    if (ResponseText.StartsWith("+ ")) {
                        string error = EncodingHelper.SubstringFrom(ResponseText, 2);
                        error = error.Trim();
                        error = EncodingHelper.DecodePlatformText(EncodingHelper.DecodeBase64ToBytes(error));
                        SendContinuation(SessionBase.NewLine, false);
                        throw new ConnectionException(ErrProtocol, "IMAP protocol error.  Invalid SASL XOAUTH2 credentials. " + error + ".");
                    }
                    break;
                }

                case AuthDigestMd5: {
                    // The digest URI is 'imap/' plus the mail server name. The challenge after the
                    // first space is parsed and the response is sent, then an empty continuation
                    // finishes with the tagged OK check.
                    DigestAuthenticator digest = new DigestAuthenticator();
                    digest.SetSessionId(1);
                    digest.SetDigestUri("imap/" + GetMailServer());
                    SendCommand("AUTHENTICATE DIGEST-MD5");
                    digest.ProcessChallenge(EncodingHelper.SubstringFrom(ResponseText, ResponseText.IndexOf(" ") + 1));
                    string response = digest.BuildResponse(user, password, Greeting);
                    SendContinuation(response + SessionBase.NewLine, false);
                    SendContinuation("", true);
                    break;
                }

                case AuthKerberos: {
                    SendCommand("AUTHENTICATE GSSAPI");

                    // The SPN falls back to IMAP4/<host> when none is configured.
                    string servicePrincipal = this.GetKerberosSpn();
                    if (string.IsNullOrEmpty(servicePrincipal)) {
                        servicePrincipal = "IMAP4/" + this.GetRemoteHost();
                    }

                    SendContinuation(this.BuildAuthHeader("Kerberos", user, password, servicePrincipal, ""), false);
                    SendContinuation(this.BuildSealedAuth(EncodingHelper.SubstringFrom(ResponseText, ResponseText.IndexOf(" ") + 1), user), true);
                    break;
                }
                }
                break;
            }

            // Logs out and forces the connection closed; when not connected, nothing is sent.
            case ActionLogout: {
                if (this.IsConnected()) {
                    SendCommand("LOGOUT");
                    OnMessage(2, "Forcing disconnection from IMAP server.");
                    ToggleConnection(false);
                }
                break;
            }

            // Counters and flags are cleared before SELECT so the replies from the new mailbox
            // fill them; MailboxSelected is set only after the command returns OK.
            case ActionSelect: {
                mailboxFlags = "";
                messageCount = TotalSize = 0;
                settings.UidValidity = "";
                SendCommand("SELECT", EncodeMailboxName(settings.Mailbox));
                settings.MailboxSelected = true;
                break;
            }

            // EXAMINE clears the same values, except UidValidity.
            case ActionExamine: {
                mailboxFlags = "";
                messageCount = TotalSize = 0;
                SendCommand("EXAMINE", EncodeMailboxName(settings.Mailbox));
                settings.MailboxSelected = true;
                break;
            }

            case ActionCreate: {
                SendCommand("CREATE", EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionDelete: {
                SendCommand("DELETE", EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionRename: {
                SendCommand("RENAME", EncodeMailboxName(settings.Mailbox), EncodeMailboxName(settings.NewMailboxName));
                break;
            }

            // Search needs a selected mailbox; the untagged result collects in Target, and
            // messageInfos is cleared.
            case ActionSearch: {
                CheckMailboxSelected();
                Target = "";
                this.messageInfos.Clear();

                string command = "";
                string criteria = settings.SearchCriteria;

                // With SortCriteria set, SORT is sent with the sort keys, a charset (UTF-8 when
                // none is set) and ALL for empty criteria; otherwise SEARCH is sent with criteria
                // passed through BuildSearchCriteria. Example: SortCriteria 'ARRIVAL' with empty
                // criteria gives 'SORT (ARRIVAL) UTF-8 ALL'.
                if (!string.IsNullOrEmpty(settings.SortCriteria)) {
                    string charset = ((SessionBase) this).GetSigningCertificate();
                    if (string.IsNullOrEmpty(charset)) {
                        charset = "UTF-8";
                    }
                    command = "SORT (" + settings.SortCriteria + ") " + charset;
                    if (string.IsNullOrEmpty(criteria)) {
                        criteria = "ALL";
                    }
                }

                else {
                    command = "SEARCH";
                    criteria = BuildSearchCriteria(criteria);
                }

                // UID mode or alwaysReturnUids makes the returned ids UIDs.
                if (settings.UidMode || alwaysReturnUids) {
                    command = "UID " + command;
                }

                SendCommand(command, criteria);

                // With IsVerified set, the message fields are cleared, and OnMessageInfo is raised
                // with only the id for each id listed in Target after its '* SEARCH' prefix. An
                // empty Target raises none.
                if (this.IsVerified) {
                    settings.GmailLabels = "";
                    settings.GmailThreadId = "";
                    settings.GmailMessageId = "";
                    internalDate = "";
                    settings.MessageDate = "";
                    settings.MessageReplyTo = "";
                    sender = "";
                    settings.MessageFrom = "";
                    settings.MessageFlags = "";
                    settings.MessageId = "";
                    inReplyTo = "";
                    messageUid = "";
                    settings.MessageContentEncoding = "";
                    contentType = "";
                    Footer = "";
                    SetMessageText("");
                    settings.MessageSize = 0L;
                    settings.MessageHeaders.Clear();
                    settings.Recipients.Clear();
                    Tokenizer tokens = new Tokenizer(Target);
                    tokens.A();
                    tokens.A();
                    string id;
                    while (!string.IsNullOrEmpty(id = tokens.A())) {
                        messageUid = id;
                        this.OnMessageInfo(messageUid, string.Empty, string.Empty, string.Empty, string.Empty, 0L, string.Empty, string.Empty, string.Empty);
                    }

                    messageUid = string.Empty;
                }
                else {
                    // Otherwise each id gets its own FETCH of the Origin items, and gxl makes
                    // SendCommand parse those replies into message info.
                    Tokenizer tokens = new Tokenizer(Target);
                    tokens.A();
                    tokens.A();
                    settings.gxl = ActionSearchFetch;
		            string fetch = ((settings.UidMode || alwaysReturnUids) ? "UID FETCH" : "FETCH");
                    string id;
                    while (!string.IsNullOrEmpty(id = tokens.A())) {
                        SendCommand(fetch, id, Origin);
                    }
                }
                break;
            }

            // The literal is the folded headers, with a blank line after them, plus the message
            // text; flags and an optional quoted date form the second argument. Example:
            // MessageFlags '\Seen' and an unquoted date give '(\Seen) "<date>"'.
            case ActionAppend: {
                CheckMailboxSelected();
                string message = (settings.MessageHeaders.GetCount() > 0 ? (this.BuildHeadersString(true) + SessionBase.NewLine) : "") + GetMessageText();
                string flags = null;
                if (!string.IsNullOrEmpty(settings.MessageFlags)) {
                    flags = EnsureParentheses(settings.MessageFlags);
                }
                if (!string.IsNullOrEmpty(appendDateTime)) {
                    if (!string.IsNullOrEmpty(flags)) {
                        flags = flags + " ";
                    } else {
                        flags = "";
                    }
                    if (!appendDateTime.StartsWith("\"")) {
                        flags = flags + "\"";
                    }
                    flags = flags + appendDateTime;
                    if (!appendDateTime.EndsWith("\"")) {
                        flags = flags + "\"";
                    }
                }
                SendCommand("APPEND", EncodeMailboxName(settings.Mailbox), flags, message);
                break;
            }

            case ActionCopy: {
                CheckMailboxSelected();
                CheckMessageSet();
                SendCommand(settings.UidMode ? "UID COPY" : "COPY", settings.MessageSet, EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionMove: {
                CheckMailboxSelected();
                CheckMessageSet();
                SendCommand(settings.UidMode ? "UID COPY" : "COPY", settings.MessageSet, EncodeMailboxName(settings.Mailbox));
                SendCommand(settings.UidMode ? "UID STORE" : "STORE", settings.MessageSet, "+FLAGS (\\Deleted)");
                break;
            }

            case ActionMarkDeleted: {
                CheckMailboxSelected();
                CheckMessageSet();
                SendCommand(settings.UidMode ? "UID STORE" : "STORE", settings.MessageSet, "+FLAGS (\\Deleted)");
                break;
            }

            case ActionCheck: {
                CheckMailboxSelected();
                SendCommand("CHECK");
                break;
            }

            case ActionExpunge: {
                CheckMailboxSelected();
                SendCommand("EXPUNGE");
                break;
            }

            case ActionClose: {
                CheckMailboxSelected();
                SendCommand("CLOSE");
                break;
            }

            // Only LIST clears MailboxList; LSUB adds to whatever is already there.
            case ActionList: {
                settings.MailboxList.Clear();
                SendCommand("LIST \"\"", EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionListSubscribed: {
                SendCommand("LSUB \"\"", EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionSubscribe: {
                SendCommand("SUBSCRIBE", EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionUnsubscribe: {
                SendCommand("UNSUBSCRIBE", EncodeMailboxName(settings.Mailbox));
                break;
            }

            // Clears earlier message infos and runs a sort if needed, then fetches the Origin
            // items, plus UID when asked, for MessageSet.
            case ActionFetchInfo: {
                this.messageInfos.Clear();
                CheckMailboxSelected();
                CheckMessageSet();
                items = GetFetchItems();
                SendCommand(settings.UidMode ? "UID FETCH" : "FETCH", settings.MessageSet, items);
                break;
            }

            case ActionFetchHeaders: {
                CheckMailboxSelected();
                CheckMessageSet();
                // PeekMode uses BODY.PEEK[HEADER]; otherwise RFC822.HEADER.
                items = settings.PeekMode ? "BODY.PEEK[HEADER]" : "RFC822.HEADER";
                if (alwaysReturnUids) {
                    items = "(" + items + " UID)";
                }
                SendCommand(settings.UidMode ? "UID FETCH" : "FETCH", settings.MessageSet, items);
                break;
            }

            case ActionFetchText: {
                CheckMailboxSelected();
                CheckMessageSet();
                // A byte range becomes a partial fetch <origin.length>, with StartByte counted
                // from 1 and EndByte inclusive. Example: StartByte 1 and EndByte 100 give <0.100>;
                // StartByte 10 and EndByte 0 give <9.0>.
                if (settings.StartByte > 0L || settings.EndByte > 0L) {
                    items = "BODY.PEEK[]<" + (settings.StartByte == 0L ? 0L : settings.StartByte - 1L) + "." + (settings.EndByte > 0L ? settings.EndByte - settings.StartByte + 1L : 0L) + ">";
                } else {
                    items = settings.PeekMode ? "BODY.PEEK[TEXT]" : "RFC822.TEXT";
                }

                if (alwaysReturnUids) {
                    items = "(" + items + " UID)";
                }

                SendCommand(settings.UidMode ? "UID FETCH" : "FETCH", settings.MessageSet, items);
                break;
            }

            case ActionFetchMimeHeaders: {
                CheckMailboxSelected();
                // A part id is required, and EndByte below StartByte is rejected with the same
                // error.
                if (string.IsNullOrEmpty(Url) || settings.EndByte < settings.StartByte) {
                    throw new ConnectionException(ErrInvalidArgument, "A valid PartId is required for this Action.");
                }
                items = "BODY[" + Url + ".MIME]";
                SendCommand(settings.UidMode ? "UID FETCH" : "FETCH", settings.MessageSet, items);
                break;
            }

            case ActionFetchPart: {
                CheckMailboxSelected();
                if (string.IsNullOrEmpty(Url) || settings.EndByte < settings.StartByte) {
                    throw new ConnectionException(ErrInvalidArgument, "A valid PartId is required for this Action.");
                }
                // Without peek, BODY[part] lets the server set \Seen on the message.
                items = "BODY" + (settings.PeekMode ? ".PEEK" : "") + "[" + Url + "]";
                if (settings.StartByte > 0L || settings.EndByte > 0L) {
                    items = items + "<" + (settings.StartByte == 0L ? 0L : settings.StartByte - 1L) + "." + (settings.EndByte > 0L ? settings.EndByte - settings.StartByte + 1L : 0L) + ">";
                }
                SendCommand(settings.UidMode ? "UID FETCH" : "FETCH", settings.MessageSet, items);
                break;
            }

            // The STORE argument comes from BuildFlagsArgument: FLAGS replaces the flags, +FLAGS
            // adds and -FLAGS removes.
            case ActionSetFlags: {
                CheckMailboxSelected();
                CheckMessageSet();
                SendCommand(settings.UidMode ? "UID STORE" : "STORE", settings.MessageSet, this.BuildFlagsArgument(ActionSetFlags));
                break;
            }

            case ActionAddFlags: {
                CheckMailboxSelected();
                CheckMessageSet();
                SendCommand(settings.UidMode ? "UID STORE" : "STORE", settings.MessageSet, this.BuildFlagsArgument(ActionAddFlags));
                break;
            }

            case ActionRemoveFlags: {
                CheckMailboxSelected();
                CheckMessageSet();
                SendCommand(settings.UidMode ? "UID STORE" : "STORE", settings.MessageSet, this.BuildFlagsArgument(ActionRemoveFlags));
                break;
            }

            case ActionGetAcl: {
                SendCommand("GETACL", EncodeMailboxName(settings.Mailbox));
                break;
            }

            case ActionDeleteAcl: {
                SendCommand("DELETEACL", EncodeMailboxName(settings.Mailbox), aclUser);
                break;
            }

            case ActionSetAcl: {
                SendCommand("SETACL", EncodeMailboxName(settings.Mailbox), aclUser + " " + settings.AclRights);
                break;
            }

            // Requires a MessageSet like the other fetches, and clears partHeaders before the
            // reply fills it.
            case ActionFetchPartHeaders: {
                CheckMailboxSelected();
                CheckMessageSet();
                partHeaders = "";
                items = "BODY[" + partId + ".MIME]";
                SendCommand(settings.UidMode ? "UID FETCH" : "FETCH", settings.MessageSet, items);
                break;
            }

            // The custom text is sent as the whole command after the tag.
            case ActionCustom: {
                SendCommand(settings.CustomCommand);
                break;
            }
            }
        } finally {
            // Clears currentAction and gxl under the lock and raises errors kept from the action.
            // For error code 201 it first drops the connection, ignoring failures.
            lock (((SessionBase) this).syncObject) {
                this.currentAction = ActionNone;
                base.ThrowPendingErrors();
                settings.gxl = ActionNone;
                if (((SessionBase) this).lastError != null) {
                    if (((SessionBase) this).lastError.ReadErrorCode() == 201) {
                        try {
                            this.ChangeConnection(false, false);
                        } catch (ConnectionException) {
                            /* ignore errors */
                        }
                    }
                    ((SessionBase) this).ThrowPendingErrors();
                }
                // Text and part fetches also close their output streams here.
                switch (action) {
                case ActionFetchText:
                case ActionFetchPart:
                    this.CloseStreams();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Example: adding with MessageFlags '\Seen' gives '+FLAGS (\Seen)'; setting with storeFlagName
    /// 'X' and storeFlagList 'a b' gives 'X (a b)'.
    /// </summary>
    private string BuildFlagsArgument(int action) {
        string result = "";

    	if (action == ActionAddFlags) {
    		result = result + "+";
    	}

    	else if (action == ActionRemoveFlags) {
    		result = result + "-";
    	}

		if (string.IsNullOrEmpty(storeFlagName)) {
    		result = result + "FLAGS " + EnsureParentheses(settings.MessageFlags);
    	}

    	else {
    		result = result + storeFlagName + " " + EnsureParentheses(storeFlagList);
    	}

    	return result;
    }

    /// <summary>
    /// Prepares a mailbox name for a command: it passes through Tokenizer.A with true, then, when
    /// Utf7MailboxNames is on, through the codec set to modified UTF-7. Codec I/O errors become
    /// ConnectionException.
    /// </summary>
    private string EncodeMailboxName(string name) {
        name = Tokenizer.A(name, true);

        if (settings.Utf7MailboxNames) {
            try {
                name = settings.Codec.DecodeUrl(name);
            } catch (System.IO.IOException ex) {
                throw new ConnectionException(ex);
            }
        }
        return name;
    }

    /// <summary>
    /// Converts names read from the server in the other direction; with Utf7MailboxNames off, the
    /// name is returned unchanged.
    /// </summary>
    private string DecodeMailboxName(string name) {
        if (settings.Utf7MailboxNames) {
            try {
                name = settings.Codec.EncodeUrl(name);
            } catch (System.IO.IOException ex) {
                throw new ConnectionException(ex);
            }
        }
        return name;
    }

    /// <summary>
    /// Sorts MessageSet, or else SearchCriteria, or else ALL, by SortCriteria before an action that
    /// needs a message set. With no SortCriteria it does nothing. SendCommand puts the '* SORT'
    /// reply into MessageSet.
    /// </summary>
    private void RunSort() {
        if (string.IsNullOrEmpty(settings.SortCriteria)) {
            return;
        }
        CheckMailboxSelected();
        Target = "";
        // Adds parentheses only where they are missing. Example: SortCriteria 'DATE', MessageSet
        // '1:10' and no charset give 'SORT (DATE) UTF-8 1:10'.
        string criteria = (GetSortCriteria().StartsWith("(") ? "" : "(") + settings.SortCriteria + (GetSortCriteria().EndsWith(")") ? "" : ")");
        string charset = !string.IsNullOrEmpty(((SessionBase) this).GetSigningCertificate()) ? ((SessionBase) this).GetSigningCertificate() : "UTF-8";
        string search = !string.IsNullOrEmpty(GetMessageSet()) ? settings.MessageSet : (!string.IsNullOrEmpty(settings.SearchCriteria) ? settings.SearchCriteria : "ALL");
        // gxl routes the untagged SORT reply to MessageSet. It is reset here on success and in
        // ExecuteAction's finally block otherwise.
        settings.gxl = ActionSort;
        SendCommand(settings.UidMode ? "UID SORT" : "SORT", criteria + " " + charset + " " + search);
        settings.gxl = ActionNone;
    }

    /// <summary>
    /// Builds 'Name: value' lines from MessageHeaders, each ending with NewLine. With fold true,
    /// the name and value go through timeoutWaiter.DecodeWithCharset with 72, as APPEND uses; with
    /// false they are joined as they are for GetMessageHeadersString.
    /// </summary>
    internal string BuildHeadersString(bool fold) {
        string result = "";
        for (int i = 0; i < settings.MessageHeaders.GetCount(); i++) {
            TextAccumulator2 header = (TextAccumulator2) settings.MessageHeaders.GetAt(i);
            if (fold) {
                result = result + timeoutWaiter.DecodeWithCharset(header.GetFrameworkLabel() + ": ", header.GetBuffer(), 72) + SessionBase.NewLine;
            }

            else {
                result = result + header.GetFrameworkLabel() + ": " + header.GetBuffer() + SessionBase.NewLine;
            }
        }

        return result;
    }

    /// <summary>
    /// NIL or empty gives an empty string. With autoDecodeHeaders on, the value is decoded by
    /// timeoutWaiter and its lines normalized; otherwise it is returned raw.
    /// </summary>
    private string DecodeHeaderValue(string value) {
        value = NilToEmpty(value);
        if (value.Length <= 0) {
            return string.Empty;
        }

        if (autoDecodeHeaders) {
            return MessageParser2.NormalizeLines(timeoutWaiter.DecodeHeader(value));
        }

        return value;
    }

    /// <summary>
    /// Sets the message content.
    /// </summary>
    public void SetMessageBytes(byte[] data) { this.SetMessageBytes(data, true); }
    /// <summary>
    /// resetCharset false keeps MessageTextCharset, so GetMessageText decodes the bytes with the
    /// charset already set.
    /// </summary>
    public void SetMessageBytes(byte[] data, bool resetCharset) {
        settings.MessageText.SetBytes(data);
        if (resetCharset) {
            settings.MessageTextCharset = "";
        }
    }

    /// <summary>
    /// Gets the message content.
    /// </summary>
    public byte[] GetMessageBytes() { return settings.MessageText.ToArray(); }

    /// <summary>
    /// The event methods below forward to EventSink when one is set and do nothing otherwise.
    /// </summary>
    public override void OnMessageReceived(string name, int code, string text, string extra) {
        if (settings.EventSink != null) {
            settings.EventSink.OnMessageEvent(name, code, text);
        }
    }

    public override void OnProgress(int direction) {
        if (settings.EventSink != null) {
            settings.EventSink.OnIndexChanged(direction);
        }
    }

    public override void OnFinished(int direction) {
        if (settings.EventSink != null) {
            settings.EventSink.OnCountChanged(direction);
        }
    }

    public virtual void OnHeader(string name, string value) {
        if (settings.EventSink != null) {
            settings.EventSink.OnTextChanged(name, value);
        }
    }

    /// <summary>
    /// Adds a header or, for a line with an empty name, appends it to the last header.
    /// Continuations are dropped once the list is over HeaderLimit, and new headers are added only
    /// below it; -1 means no limit. OnHeader fires for every line either way.
    /// </summary>
    private void AddHeader(string name, string value, bool unchanged) {
        if (string.IsNullOrEmpty(name) && settings.MessageHeaders.GetCount() > 0 && !(settings.HeaderLimit != -1 && settings.MessageHeaders.GetCount() > settings.HeaderLimit)) {
            ((TextAccumulator2) settings.MessageHeaders.GetLast()).AppendWordIf(value, unchanged);
        } else if (settings.HeaderLimit == -1 || settings.MessageHeaders.GetCount() < settings.HeaderLimit) {
            settings.MessageHeaders.AddItem(new TextAccumulator2(name, value));
        }

        OnHeader(name, value);
    }

    /// <summary>
    /// CheckTimeout(0) runs before each logged protocol line.
    /// </summary>
    public override void OnMessage(int direction, string text) {
        CheckTimeout(0);
        if (settings.EventSink != null) {
            settings.EventSink.OnItemNamed(direction, text);
        }
    }

    public void OnMailboxAcl(string mailbox, string identifier, string rights) {
        if (settings.EventSink != null) {
            settings.EventSink.OnMailboxEvent(mailbox, identifier, rights);
        }
    }

    public virtual void OnMailboxListed(string mailbox, string delimiter, string flags) {
        // ThreadLimit -1 keeps every mailbox, 0 keeps none, and a positive value keeps that many;
        // the event fires regardless.
        if (ThreadLimit == -1 || (ThreadLimit > 0 && GetMailboxCount() < ThreadLimit)) {
            KeyedValue item = new KeyedValue(mailbox, delimiter, flags);
            settings.MailboxList.AddItem(item);
        }
        if (settings.EventSink != null) {
            settings.EventSink.OnDeliveryEvent(mailbox, delimiter, flags);
        }
    }

    public virtual void OnMessageInfo(string uid, string subject, string date, string from, string flags, long size, string messageId, string threadId, string labels) {
        // MessageInfoLimit applies the same rule to messageInfos: -1 keeps all, 0 keeps none, and
        // a positive value is a cap.
        if (settings.MessageInfoLimit == -1 || (settings.MessageInfoLimit > 0 && GetMessageInfoCount() < settings.MessageInfoLimit)) {
            RecordEntry info = new RecordEntry(uid, subject, date, from, flags, size, messageId, threadId, labels);
            this.messageInfos.AddItem(info);
        }
        if (settings.EventSink != null) {
            settings.EventSink.OnFetchEvent(uid, subject, date, from, flags, size);
        }
    }

    public virtual void usePeek(string partId, long size, string type, string fileName, string encoding, string parameters, string multipartMode, string contentId, string disposition) {
        // ThreadCount applies the same rule to messageParts; the part event fires even when the
        // part is not stored.
        if (ThreadCount == -1 || (ThreadCount > 0 && GetMessagePartCount() < ThreadCount)) {
            DataRecord part = new DataRecord(partId, size, type, fileName, encoding, parameters, multipartMode, contentId, disposition);
            this.messageParts.AddItem(part);
        }

        if (settings.EventSink != null) {
            settings.EventSink.OnHeaderEvent(partId, size, type, fileName, encoding, parameters, multipartMode, contentId, disposition);
        }
    }

    public virtual void OnTransfer(int direction, int bytesTransferred, string text) {
        if (settings.EventSink != null) {
            // The percent comes from Chunks[direction], whose total the fetch code sets before
            // transferring.
            settings.EventSink.OnProgress(direction, bytesTransferred, Chunks[direction].GetPercent(bytesTransferred), text);
        }
    }

    /// <summary>
    /// The IMAP NIL atom, in any case, and null both become an empty string.
    /// </summary>
    private string NilToEmpty(string value) {
        return (value == null || EncodingHelper.EqualsIgnoreCaseText(value, "NIL")) ? "" : value;
    }
}
}
