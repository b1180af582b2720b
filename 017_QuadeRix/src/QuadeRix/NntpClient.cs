/*
 * Implements an NNTP news client on top of TransferConnection. Each public operation passes an
 * action number to PerformAction. PerformAction connects when needed and sends one command through
 * SendCommand, which waits for a final 2xx or 3xx status line. For commands with a multi-line
 * reply, ReadResponseLines stores a stage number in Failures and polls until OnDataReceived sees
 * the terminating dot and resets the stage. Along the way OnDataReceived parses header lines, body
 * lines, LIST lines, XOVER lines or XPAT lines, fills the header, group and article lists, and
 * forwards each item to the optional ITransactionSink.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Net.Mail;
using MelmeTro.BeldeVio;
using MelmeTro.ScpportOps;

using MelmeTro;
namespace QuadeRix {
  /// <summary>
  /// Reuses inherited counters with its own meanings: Retries holds the running action number,
  /// Failures the receive stage, Attempts the body byte count, Timeouts the maximum header length,
  /// Successes the maximum kept article lines, and Skips, Hits and Misses the header, article-info
  /// and group-info limits.
  /// </summary>
  internal class NntpClient : TransferConnection {
    /// <summary>
    /// Codes carried by ConnectionException; the sender, subject and busy checks below throw the
    /// literal values 184, 185 and 187, which match these names.
    /// </summary>
    public const int ProtocolErrorCode = 181;
    public const int ConnectionErrorCode = 182;
    public const int ReservedErrorCode = 183;
    public const int SenderErrorCode = 184;
    public const int SubjectErrorCode = 185;
    public const int NewsgroupErrorCode = 186;
    public const int BusyErrorCode = 187;
    /// <summary>
    /// Action numbers match the cases in PerformAction and the arguments the public wrappers pass
    /// to Run; 0 aborts instead of running a command.
    /// </summary>
    private const int ActionNone = 0;
    private const int ActionConnect = 1;
    private const int ActionDisconnect = 2;
    private const int ActionListGroups = 3;
    private const int ActionNewGroups = 4;
    private const int ActionOverview = 5;
    private const int ActionArticle = 6;
    private const int ActionHead = 7;
    private const int ActionBody = 8;
    private const int ActionPost = 9;
    private const int ActionReset = 10;
    private const int ActionSearch = 11;
    private const int ActionCommand = 12;
    private const int ActionGroup = 13;
    /// <summary>
    /// Stage values stored in Failures tell OnDataReceived how to treat each incoming line; stage 0
    /// passes data to the base class and ends the wait in ReadResponseLines.
    /// </summary>
    private const int StageIdle = 0;
    private const int StageHeaders = 1;
    private const int StageBodyStart = 2;
    private const int StageBody = 3;
    private const int StageGroupList = 4;
    private const int StageOverview = 5;
    private const int StageSearch = 6;
    /// <summary>
    /// The constructor picks 563 when hasListener is set and 119 otherwise.
    /// </summary>
    private const int DefaultPort = 119;
    private const int SslPort = 563;
    /// <summary>
    /// Filled from the GROUP reply and read back through getters that report values above
    /// int.MaxValue as -1.
    /// </summary>
    private long firstArticle;
    private long articleCount;
    /// <summary>
    /// Scratch values for the LIST or XOVER line being parsed; each parser sets them back to 0
    /// after reporting the line.
    /// </summary>
    private long groupListLastArticle;
    private long overviewArticleSize;
    private long overviewArticleLines;
    private string replyTo;
    private string subject;
    private string newsgroups;
    private string rawCommand;
    /// <summary>
    /// These two buffers capture the raw header text and body bytes only after
    /// PrepareArticleBuffers creates them; while null, the getters return empty results and nothing
    /// is buffered.
    /// </summary>
    private TextBuffer3 headerText;
    private ByteBuffer5 articleText;
    private string userName;
    private string password;
    private string articleId;
    /// <summary>
    /// Sent unchanged after NEWGROUPS by action 4.
    /// </summary>
    private string newGroupsDate;
    private string headerName;
    private string headerPattern;
    private string date;
    private string messageId;
    /// <summary>
    /// Set only when the owner object implements ITransactionSink; every event method below
    /// forwards to it only when it is non-null.
    /// </summary>
    private ITransactionSink sink;
    private ElementList headers;
    private ValidationSegment.SessionState2 values;

    /// <summary>
    /// Strings start as "" rather than null, so the length checks and concatenations in the posting
    /// and command code never see null.
    /// </summary>
    public NntpClient (Object aa, Object ac) :base(aa, ac) {
      values = new ValidationSegment.SessionState2();
      this.Attempts = 0;

      this.Retries = 0;
      this.Failures = 0;
      this.Successes = 0;
      // Timeouts serves as the maximum header length that PostCurrentArticle passes to each header
      // encoding call.
      this.Timeouts = 80;
      this.firstArticle = 0;
      this.values.H = 0;
      this.articleCount = 0;
      this.values.q = 0;
      this.values.D = 0;
      this.groupListLastArticle = 0;
      this.values.S = 0;
      this.overviewArticleSize = 0;
      this.overviewArticleLines = 0;
      this.values.f = 0;
      this.values.v = "";
      this.replyTo = "";
      this.subject = "";
      this.newsgroups = "";
      this.values.i = "";
      this.values.r = "";
      this.values.C = "";
      this.rawCommand = "";
      this.headerText = null;
      this.articleText = null;
      this.userName = "";
      this.password = "";
      this.values.K = "";
      this.articleId = "";
      this.values.y = "";
      this.newGroupsDate = "000101 000000";
      // The range sent with XOVER defaults to "-".
      this.values.X = "-";
      this.headerName = "";
      this.headerPattern = "";
      this.values.M = "";
      this.values.g = new ByteBuffer5();
      this.values.t = false;
      this.date = "";
      this.messageId = "";
      this.sink = null;
      this.headers = new ElementList();
      this.values.e = new ElementList();
      this.values.w = new ElementList();

      // A value of -1 means no limit on how many headers, article infos and group infos are
      // stored; AddHeader, AddArticleInfo and AddGroupInfo check these values.
      this.Skips = -1;
      this.Hits = -1;
      this.Misses = -1;

      if (aa is ITransactionSink) {
        sink = (ITransactionSink)aa;
      }

      // A ConnectionException from the buffer or port setup is swallowed, so construction still
      // succeeds with the base defaults.
      try {
        this.SetBufferSize(5000);
        this.SetRemotePort(this.hasListener? SslPort : DefaultPort);
      }
      catch (ConnectionException ) {}

      this.ExpectedReply = DefaultPort;
      // Incoming data is split on CRLF, the NNTP line ending.
      this.SetEol(SessionBase.crLfBytes);

      this.ClearArticle();
    }

    /// <summary>
    /// A new sink replaces the old one only when the new object implements ITransactionSink;
    /// otherwise the previous sink stays in place.
    /// </summary>
    public override void SetSettingsObject (Object aa) {
      if(aa is ITransactionSink) {
        sink = (ITransactionSink)aa;
      }
      base.SetSettingsObject(aa);
    }

    /// <summary>
    /// Handles named options: for the limit options, a value request returns the current value as
    /// text and any other request stores the integer. The group and article numbers are read-only
    /// and always return their value. Unknown names go to the base class, and the closing empty
    /// string is returned after a store.
    /// </summary>
    protected internal override string ApplyConfigProperty (OptionSet aa) {
      if (aa.Is("MaxHeaderLength")) {
        if (aa.IsValueRequest()) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.GetMaxHeaderLength(),123,118); } else {
          this.SetMaxHeaderLength(aa.AsInt());
        }
      }
      else if (aa.Is("ArticleInfoLimit")) {
        if (aa.IsValueRequest()) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.Hits,192,205); } else {
          this.Hits = aa.AsInt();
        }
      }
      else if (aa.Is("GroupInfoLimit")) {
        if (aa.IsValueRequest()) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.Misses,890,887); } else {
          this.Misses = aa.AsInt();
        }
      }
      else if (aa.Is("HeaderLimit")) {
        if (aa.IsValueRequest()) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.Skips,964,969); } else {
          this.Skips = aa.AsInt();
        }
      }
      else if (aa.Is("ArticleCount")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.articleCount,319,306); }
      else if (aa.Is("FirstArticle")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.firstArticle,641,652); }
      else if (aa.Is("LastArticle")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.values.H,89,84); }
      else if (aa.Is("GroupListFirstArticle")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.values.D,456,453); }
      else if (aa.Is("GroupListLastArticle")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.groupListLastArticle,19,30); }
      else if (aa.Is("GroupOverviewArticleNumber")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.values.S,233,228); }
      else if (aa.Is("GroupOverviewArticleSize")) { return MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",this.overviewArticleSize,143,130); }
      else if (aa.Is("GroupOverviewArticleLines")) { return "" + (this.overviewArticleLines); }
      else if (aa.Is("GroupSearchArticleNumber")) { return "" + (this.values.f); }
      else { return base.ApplyConfigProperty(aa); }
      return "";
    }

    /// <summary>
    /// Each wrapper only runs the action number it passes, and that number alone picks the command:
    /// 1 connects, 2 disconnects, 3 LIST, 4 NEWGROUPS, 5 XOVER, 6 ARTICLE, 7 HEAD, 8 BODY and 11
    /// XPAT.
    /// </summary>
    public void IsDeliveryMode () {
      this.Run(1);
    }

    public void HasPendingWrite () {
      this.Run(2);
    }

    public void ListenLoop () {
      this.Run(6);
    }

    public void GetTargetFilePath () {
      this.Run(8);
    }

    public void GetOutputStream () {
      this.Run(7);
    }

    public void GetFileSize () {
      this.Run(5);
    }

    public void GetResponseText () {
      this.Run(11);
    }

    public void GetDefaultHost () {
      this.Run(3);
    }

    public void GetState () {
      this.Run(4);
    }

    /// <summary>
    /// Sends nothing to the server; it returns DateTimeHelper.NormalizeToLocal applied to the
    /// argument.
    /// </summary>
    public string ExecuteCommand (string aa) {
      return DateTimeHelper.NormalizeToLocal(aa);
    }

    public void PostArticle () {
      this.Run(9);
    }

    public void Reset () {
      this.Run(10);
    }

    /// <summary>
    /// When a stream is set, the target path is cleared, so the header stage in OnDataReceived does
    /// not also open a file for the body.
    /// </summary>
    public void Process (StreamWrapper aa) {
      this.SetOutputStream(aa);
      if(this.OutputStream != null) {
        this.TargetFilePath = "";
      }
    }

    /// <summary>
    /// A null command sends nothing of its own and only reads the server greeting; a password sent
    /// with AUTHINFO PASS is masked in the log.
    /// </summary>
    private void SendCommand (string aa) {
      if (aa != null) { this.OnMessage(0, aa.StartsWith("AUTHINFO PASS ", StringComparison.Ordinal) ? "AUTHINFO PASS ********" : aa); }
      this.SendFormatted(aa, SessionBase.NewLine);
      // Loops until a final status line arrives. A line whose fourth character is '-' is a
      // continuation and is awaited again. A 1xx reply is informational and also waits. A 2xx or
      // 3xx reply returns. Anything else, for example "500 unknown command", throws
      // ProtocolErrorCode with the reply text.
      while (true) {
        this.OnMessage(1, this.ResponseText);
        int ad = EncodeStream.GetStringLength<string>(this.ResponseText,945,902);
        if (ad <= 3 || '-' != DotStuffedReader.CharAt<string>(this.ResponseText,3,'ƭ',445)) {
          char ae = ad > 0 ? DotStuffedReader.CharAt<string>(this.ResponseText,0,'Ŕ',324) : '\0';
          if (ae == '2' || ae == '3') {
            return;
          }
          if (ae != '1') {
            throw new ConnectionException(ProtocolErrorCode,TransferPump.ReplaceText<string,string,string>("NNTP protocol error. ",this.ResponseText,".",'ʨ','ʣ'));
          }
        }
        this.AwaitResponse();
      }
    }

    /// <summary>
    /// Clears the list that the stage fills: stage 1 headers, stage 4 group infos, stage 5 article
    /// infos. Stages 2 and 6 clear nothing because body data and XPAT results are not stored in a
    /// list.
    /// </summary>
    private void ReadResponseLines (int aa) {
      switch (aa) {
        case (1): ListClearer.ClearList<System.Collections.ArrayList>(headers,'ˈ','ʛ');break;
        case (4): ListClearer.ClearList<System.Collections.ArrayList>(values.w,'ϩ','κ');break;
        case (5): ListClearer.ClearList<System.Collections.ArrayList>(values.e,'*','y');break;
      }
      this.Failures = aa; // stage
      // Resets the byte counter and the partial-line buffer so that progress and line assembly
      // start fresh for this reply.
      this.Attempts = 0;
      this.values.g.ResetCapacity();
      this.SetAcceptData(true);
      // OnDataReceived sets the stage back to 0 when it sees the terminating line; a dropped
      // connection ends the wait with an exception instead of looping forever.
      while (this.Failures != 0) {
        if (!this.IsConnected()) {throw new ConnectionException(ProxyClient.ErrConnectionClosed, "Connection closed."); } else {
          this.WaitRemaining();
        }
      }
      this.SetAcceptData(false);
    }

    /// <summary>
    /// Clears everything describing the current article or post, including the local file path and
    /// both capture buffers. It keeps the article id, group name, XOVER range, credentials and
    /// NEWGROUPS date.
    /// </summary>
    private void ClearArticle () {
      this.values.y = "";
      this.values.M = "";
      this.headerPattern = "";
      this.headerName = "";
      this.rawCommand = "";
      this.LocalFilePath = "";
      this.values.C = "";
      this.values.r = "";
      this.values.i = "";
      this.newsgroups = "";
      this.subject = "";
      this.messageId = "";
      this.date = "";
      this.replyTo = "";
      this.values.v = "";
      this.headerText = null;
      this.articleText = null;
      this.values.q = 0;
    }

    /// <summary>
    /// Does nothing when already connected. The first SendCommand(null) consumes the greeting.
    /// AUTHINFO USER and AUTHINFO PASS are each sent only when their value is non-empty. On any
    /// failure the connection is torn down, with errors from that step ignored, and the original
    /// exception is rethrown.
    /// </summary>
    private void ConnectToServer () {
      if (!this.IsConnected()) {
        this.OnMessage(2, "Connecting to news server.");
        this.GenerateKeyParameters();
        try {
          this.SendCommand(null);
          if (EncodeStream.GetStringLength<string>(this.userName,684,651) > 0) {
            this.SendCommand("AUTHINFO USER " + this.userName);
          }
          if (EncodeStream.GetStringLength<string>(this.password,472,495) > 0) {
            this.SendCommand("AUTHINFO PASS " + this.password);
          }
        }
        catch (ConnectionException dmp) {
          try {
            this.DisconnectFromServer();
          } catch (ConnectionException ) {}
          throw dmp;
        }
      }
    }

    /// <summary>
    /// The finally block marks the connection inactive even when QUIT fails or the server answers
    /// with an error.
    /// </summary>
    private void DisconnectFromServer () {
      if (this.IsConnected()) {
        try {
          this.OnMessage(2, "Forcing disconnection from NNTP server.");
          this.SendCommand("QUIT");
        }
        finally {
          this.SetConnectionActive(false);
        }
      }
    }

    /// <summary>
    /// Checks run in order: sender, then subject, then either Newsgroups or a selected group. The
    /// first missing item throws, before POST is ever sent.
    /// </summary>
    private void PostCurrentArticle () {
      if (EncodeStream.GetStringLength<string>(this.values.v,26,45) == 0) {
        throw new ConnectionException(184, "Please specify a sender (From).");
      }
      else if (EncodeStream.GetStringLength<string>(this.subject,761,718) == 0) {
        throw new ConnectionException(185, "Please specify a subject (Subject).");
      }
      else if (EncodeStream.GetStringLength<string>(this.newsgroups,175,152) == 0 && EncodeStream.GetStringLength<string>(this.values.K,200,255) == 0) {
        throw new ConnectionException(NewsgroupErrorCode, "Please specify at least a newsgroup to post to (CurrentGroup or Newsgroups).");
      }

      // An explicit Newsgroups value takes precedence over the selected group name.
      Object aa = EncodeStream.GetStringLength<string>(this.newsgroups,695,640) > 0? (Object) this.newsgroups : (Object) this.values.K;
      this.SendCommand("POST");
      TextBuffer3 ac = new TextBuffer3();
      ac.AppendString(this.timeoutWaiter.DecodeWithCharset("From: ", this.values.v, this.Timeouts) + SessionBase.NewLine);
      ac.AppendString(this.timeoutWaiter.DecodeWithCharset("Subject: ", this.subject, this.Timeouts) + SessionBase.NewLine);
      ac.AppendString(this.timeoutWaiter.DecodeWord("Newsgroups: " + (string)aa, this.Timeouts) + SessionBase.NewLine);
      // A Content-Type header naming the charset is added only when a charset is set and the extra
      // header text has no content-type header of its own.
      if (EncodeStream.GetStringLength<string>(this.timeoutWaiter.GetCharset(),903,944) > 0) {
        int ad = ConnectionHandlerBase2.FindTextIndex<string,string>(TransferEventsBase.EncodeValue<string>(this.values.C,'ȉ',530),"content-type:",565,605);
        // A match counts as an existing header only at index 0 or right after a line break. For
        // "X-A: 1\r\nContent-Type: ..." the match is at 8, the newline is at 6, and 6+2 equals 8,
        // so no header is added.
        if (ad == -1 || (ad > 0 && HashKeySetter.FindLastIndex<string,string>(this.values.C,SessionBase.NewLine,ad,672,714) + 2 != ad)) {
          ac.AppendString(this.timeoutWaiter.DecodeWord("Content-Type: text/plain; charset=" + this.timeoutWaiter.GetCharset(), this.Timeouts) + SessionBase.NewLine);
        }
      }
      if (EncodeStream.GetStringLength<string>(this.replyTo,428,411) > 0) {
        ac.AppendString(this.timeoutWaiter.DecodeWithCharset("Reply-To: ", this.replyTo, this.Timeouts) + SessionBase.NewLine);
      }
      if (EncodeStream.GetStringLength<string>(this.values.i,656,679) > 0) {
        ac.AppendString(this.timeoutWaiter.DecodeWord("References: " + this.values.i, this.Timeouts) + SessionBase.NewLine);
      }
      if (EncodeStream.GetStringLength<string>(this.values.r,707,756) > 0) {
        ac.AppendString(this.timeoutWaiter.DecodeWithCharset("Organization: ", this.values.r, this.Timeouts) + SessionBase.NewLine);
      }
      // The extra header text is appended unchanged after the generated headers.
      if (EncodeStream.GetStringLength<string>(this.values.C,989,1002) > 0) {
        ac.AppendString(this.values.C);
      }

      // The empty line ends the header block and separates it from the body.
      ac.AppendString(SessionBase.NewLine);
      this.StringToString(ac.ToText());
      // The body size is the base file size plus any in-memory article bytes; when both are zero,
      // no body and no progress events are sent.
      long ae = base.GetFileSize();
      long af = ae;
      if (this.articleText != null) { af += this.articleText.Length(); }
      if (af != 0) {
        this.Chunks[0].total = af;
        this.BytesReceived = 0;
        this.OnProgress(0);
        // In-memory article bytes are dot-stuffed before sending so that a body line starting with
        // "." cannot be read as the end marker.
        if (this.articleText != null) { this.SendRawAll(MailHeaderCodec.DotStuff(this.articleText).ToArray(),2); }
        if (ae != 0) { this.WriteFileRange(this.LocalFilePath,2,1,false); }
        this.OnFinished(0);
      }
      // The final CRLF and the lone "." command end the POST data, and the server's reply to the
      // dot is checked by SendCommand.
      this.SendRaw(SessionBase.crLfBytes);
      this.SendCommand(".");
    }

    /// <summary>
    /// Builds "XPAT header range pattern" with single spaces; the matches arrive as stage 6 lines.
    /// </summary>
    private void SearchHeaders () {
      this.SendCommand("XPAT " + MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {this.headerName," ",this.values.M," ",this.headerPattern},212,235));
    }

    /// <summary>
    /// The reply's first token, the status code, is skipped, and the next three tokens are stored
    /// as count, first and last. For "211 1234 3000 4234 misc.test" the count is 1234, the first
    /// article 3000 and the last 4234.
    /// </summary>
    private void SelectGroup () {
      try {
        this.SendCommand("GROUP " + this.values.K);
        StringTokenizer3 aa = new StringTokenizer3(this.ResponseText," ");
        aa.NextToken();
        this.articleCount = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(aa.NextToken(),'\u000F',100);
        this.firstArticle = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(aa.NextToken(),'ù',146);
        this.values.H = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(aa.NextToken(),'t',31);
      }
      catch (System.FormatException ) {
        // On a parse error or a failed command the group name is cleared, so a later post cannot
        // fall back to a group that was never selected.
        this.values.K = "";
        throw new ConnectionException(ProtocolErrorCode, "NNTP protocol error.");
      }
      catch (ConnectionException ) {
        this.values.K = "";
        throw;
      }
    }

    /// <summary>
    /// The capture buffers exist only when startTicks is non-zero; otherwise headers still reach
    /// the header list and sink, and the body goes only to the file or stream.
    /// </summary>
    private void PrepareArticleBuffers () {
      this.ClearArticle();
      if (this.startTicks != 0L) {
        this.headerText = new TextBuffer3();
        this.articleText = new ByteBuffer5();
      }
    }

    /// <summary>
    /// A LIST line has the form "name last first flag". For "misc.test 4234 3000 y" the code gets
    /// last 4234, first 3000 and posting true, because the flag is compared to "Y" without regard
    /// to case.
    /// </summary>
    private void ParseGroupLine (string aa) {
      StringTokenizer3 ac = new StringTokenizer3(aa, " ");
      string ad = ac.NextToken();
      string ae = ac.NextToken();
      string af = ac.NextToken();
      bool ag = EncodingHelper.EqualsIgnoreCaseText(ac.NextToken(),"Y");
      int ah = 0, ai = 0;
      // A number that fails to parse leaves the reset value 0; values above int.MaxValue are
      // reported as -1.
      try {
        this.values.D = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(af,'¹',210);
        this.groupListLastArticle = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ae,'1',90);
      } catch (System.FormatException ) { }
      ah = (int) this.values.D;
      if (this.values.D > 2147483647L) { ah = -1; }
      ai = (int) this.groupListLastArticle;
      if (this.groupListLastArticle > 2147483647L) { ai = -1; }
      this.AddGroupInfo(ad, ah, ai, ag);
      this.values.D = 0;
      this.groupListLastArticle = 0;
    }

    /// <summary>
    /// XOVER fields are tab-separated: number, subject, from, date, message-id, references, bytes
    /// and lines. Any remaining text is passed whole as the last argument. Subject and from are
    /// MIME-decoded.
    /// </summary>
    private void ParseOverviewLine (string aa) {
      StringTokenizer3 ac = new StringTokenizer3(aa, "\x0009"); // tab
      int ad = 0, ae = 0, af = 0;
      string ag = ac.NextToken(); string ah = this.timeoutWaiter.DecodeHeader(ac.NextToken()); string ai = this.timeoutWaiter.DecodeHeader(ac.NextToken()); string aj = ac.NextToken(); string al = ac.NextToken(); string an = ac.NextToken(); string ao = ac.NextToken(); string ap = ac.NextToken();
      try {
        this.values.S = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ag,'Ǆ',431);this.overviewArticleSize = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ao,'ζ',989);this.overviewArticleLines = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ap,'˿',660);
      } catch (System.FormatException ) { }
      // Each count is narrowed to int, with values above int.MaxValue reported as -1; for example,
      // a size of 3000000000 is reported as -1.
      ad = (int) this.values.S;
      if (this.values.S > 2147483647L) { ad = -1;}
      ae = (int) this.overviewArticleSize;
      if (this.overviewArticleSize > 2147483647L) {ae = -1;}
      af = (int) this.overviewArticleLines;
      if (this.overviewArticleLines > 2147483647L) {af = -1;}
      this.AddArticleInfo(ad, ah, ai, aj, al, an, ae, af, ac.RemainingText());
      this.values.S = 0;
      this.overviewArticleSize = 0;
      this.overviewArticleLines = 0;
    }

    /// <summary>
    /// An XPAT result line holds an article number and the matched text. The pair goes to the sink
    /// through RaiseError, and any failure is wrapped as a ConnectionException for OnDataReceived
    /// to record.
    /// </summary>
    private void ParseSearchLine (string aa) {
      try {
        StringTokenizer2 ac = new StringTokenizer2(aa);
        this.values.f = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ac.NextToken(),'Ù',178);
        int ad = (int) this.values.f;
        if (this.values.f > 2147483647L) {ad = -1;}
        this.RaiseError(ad, ac.NextToken());
      } catch (System.Exception ae) {
        throw new ConnectionException(ae);
      } finally {
        this.values.f = 0;
      }
    }

    internal void Cleanup () {
      this.MarkComplete();
      this.timeoutWaiter.Reset();
    }

    public bool IsIdle () {
      bool aa = this.Retries == 0;
      return aa;
    }

    public void Run (int aa) { this.PerformAction(aa); }

    /// <summary>
    /// Abort (0) runs even while busy. Any other action throws code 187 while another action is
    /// running. Auto-connect happens before Retries is set, so a failed connect leaves the client
    /// idle.
    /// </summary>
    private void PerformAction (int aa) {
      if (aa == 0) { this.AbortInternal(); } else if (this.Retries != 0) {
        throw new ConnectionException(187, "Busy performing current action.");
      } else {
        this.Cleanup();
        if(!this.IsConnected() && aa != 1 && aa != 2) { this.ConnectToServer(); }
        this.Retries = aa;
        try {
          switch (aa) {
            case 1: this.ConnectToServer(); break; // Connect
            case 2: this.DisconnectFromServer(); break; // Disconnect
            case 3: this.SendCommand("LIST"); // GetNewsgroups
                   this.ReadResponseLines(4); break;
            case 4: this.SendCommand("NEWGROUPS " + this.newGroupsDate); // GetNewNewsgroups
                   this.ReadResponseLines(4); break;
            // When the framework label is 1, the charset is forced to ISO-2022-JP before XOVER and
            // BODY replies are decoded.
            case 5: if (this.timeoutWaiter.GetFrameworkLabel() == 1) {
              this.timeoutWaiter.SetCharset("ISO-2022-JP");
            } // GetNewsgroupHeaders
            this.SendCommand("XOVER " + this.values.X);
            this.ReadResponseLines(5); break;
            case 6: this.PrepareArticleBuffers(); // GetArticle
                   this.SendCommand("ARTICLE " + this.articleId);
                   this.ReadResponseLines(1); break;
            case 7: this.PrepareArticleBuffers(); // GetArticleHeaders
                   this.SendCommand("HEAD " + this.articleId);
                   this.ReadResponseLines(1); break;
            case 8: this.PrepareArticleBuffers();
              if (this.timeoutWaiter.GetFrameworkLabel() == 1) {
              this.timeoutWaiter.SetCharset("ISO-2022-JP");
            } // GetArticleBody
            this.SendCommand("BODY " + this.articleId);
            this.ReadResponseLines(2); break;
            case 10: this.ClearArticle(); break; // Reset
            case 9: this.PostCurrentArticle(); break; // PostArticle
            case 11: this.SearchHeaders();
              this.ReadResponseLines(6); break;
            case 13: this.SelectGroup(); break; // SelectNewsgroupArticles
            // An empty raw command is skipped; only the status line of a sent command is consumed,
            // and no multi-line data is collected.
            case 12: if (EncodeStream.GetStringLength<string>(this.rawCommand,565,514) > 0) {
                this.SendCommand(this.rawCommand);
              } break;
          }
        } catch (ConnectionException dmp) { this.SetError(dmp); } finally {
          try {
            if(this.lastError != null) {
              if (this.lastError.ReadErrorCode() == 201) { this.SetConnectionActive(false); }
              this.ThrowPendingErrors();
            }
          } finally {
            // Always reset, even when rethrowing, so one failed action never leaves the client
            // stuck as busy.
            this.Retries = 0;
          }
        }
      }
    }

    public int GetCurrentAction () {
      int aa = this.Retries;
      return aa;
    }

    /// <summary>
    /// Returns the value of GetRemoteHost as a string.
    /// </summary>
    public string GetLastResponse () {
      object aa = this.GetRemoteHost();
      return aa as string;
    }

    /// <summary>
    /// Passes the value to SetHeaderText and rethrows its exceptions unchanged.
    /// </summary>
    public void SetHost (string aa) {
      try {
        this.SetHeaderText(aa);
      } catch (ConnectionException dmp) {
        throw dmp;
      }
    }

    public int GetPort () {
      int aa = this.GetRemotePort();
      return aa;
    }

    public void SetPort (int aa) {
      try {
        this.SetRemotePort(aa);
      } catch (ConnectionException dmp) {
        throw dmp;
      }
    }

    public string GetUserName () {
      object aa = this.userName;
      return aa as string;
    }

    public void SetUserName (string aa) {
      // Like most setters here, null becomes "", so the length checks in ConnectToServer and
      // PostCurrentArticle never see null.
      this.userName = aa != null? aa : "";
    }

    public string GetPassword () {
      object aa = this.password;
      return aa as string;
    }

    public void SetPassword (string aa) {
      this.password = aa != null? aa : "";
    }

    public string GetFrom () {
      object aa = this.values.v;
      return aa as string;
    }

    public void SetFrom (string aa) {
      this.values.v = EncodingHelper.NullToEmptyString(aa);
    }

    public string GetReplyTo () {
      object aa = this.replyTo;
      return aa as string;
    }

    public void SetReplyTo (string aa) {
      this.replyTo = aa != null? aa : "";
    }

    public string GetSubject () {
      object aa = this.subject;
      return aa as string;
    }

    public void SetSubject (string aa) {
      this.subject = EncodingHelper.NullToEmptyString(aa);
    }

    public string GetNewsgroups () {
      object aa = this.newsgroups;
      return aa as string;
    }

    public void SetNewsgroups (string aa) {
      this.newsgroups = aa != null? aa : "";
    }

    public string GetReferences () {
      object aa = this.values.i;
      return aa as string;
    }

    public void SetReferences (string aa) {
      this.values.i = EncodingHelper.NullToEmptyString(aa);
    }

    public string GetOrganization () {
      object aa = this.values.r;
      return aa as string;
    }

    public void SetOrganization (string aa) {
      this.values.r = aa != null? aa : "";
    }

    public string GetContentText () {
      object aa = this.values.C;
      return aa as string;
    }

    /// <summary>
    /// Trailing newlines are trimmed before the text is stored.
    /// </summary>
    public void SetContentText (string aa) {
      this.values.C = EncodingHelper.TrimTrailingNewlines(aa);
    }

    /// <summary>
    /// Returns the header text captured while receiving an article, or "" when capture was off.
    /// </summary>
    public string GetPostText () {
      object aa = this.headerText == null? "" : this.headerText.ToText();
      return aa as string;
    }

    public string GetArticleText () {
      // Decodes with the encoding taken from the received Content-Type, or set by SetArticleText.
      object aa = this.articleText != null? this.articleText.DecodeAll() : "";
      return aa as string;
    }

    internal void SetPostBody (string aa) {
      this.headerText = new TextBuffer3(aa);
    }

    internal string GetPostBodyText () {
      object aa = this.GetPostText();
      return aa as string;
    }

    internal void SetArticleBytes (byte[] aa) {
      this.articleText = new ByteBuffer5().SetBytes(aa);
    }

    internal byte[] GetArticleBytes () {
      object aa = this.articleText == null? SessionBase.emptyBytes : this.articleText.ToArray();
      return aa as byte[];
    }

    /// <summary>
    /// Encodes with the current charset and records that charset on the buffer, so GetArticleText
    /// decodes it the same way.
    /// </summary>
    public void SetArticleText (string aa) {
      if (aa == null) { this.articleText = null; } else {
        this.articleText = new ByteBuffer5().Append(this.timeoutWaiter.EncodeString(aa));
        this.articleText.SetEncoding(this.timeoutWaiter.GetCharset());
      }
    }

    public string GetNewGroupsDate () {
      object aa = this.newGroupsDate;
      return aa as string;
    }

    public void SetNewGroupsDate (string aa) {
      this.newGroupsDate = aa != null? aa : "";
    }

    public string GetGroupName () {
      object aa = this.values.K;
      return aa as string;
    }

    /// <summary>
    /// A non-empty name sends GROUP at once through PerformAction, so this setter can throw busy or
    /// protocol errors; an empty name only clears the value.
    /// </summary>
    public void SetGroupName (string aa) {
      this.values.K = aa != null? aa : "";
      if (EncodeStream.GetStringLength<string>(aa,611,596) > 0) {
        this.PerformAction(13);
      }
    }

    /// <summary>
    /// Values above int.MaxValue are reported as -1; for example, 3000000000 gives -1.
    /// </summary>
    public int GetFirstArticle () {
      int aa = this.firstArticle > 2147483647? -1 : (int) this.firstArticle;
      return aa;
    }

    public int GetLastArticle () {
      int aa = this.values.H > 2147483647? -1 : (int) this.values.H;
      return aa;
    }

    public int GetArticleCount () {
      int aa = this.articleCount > 2147483647? -1 : (int) this.articleCount;
      return aa;
    }

    public string GetArticleId () {
      object aa = this.articleId;
      return aa as string;
    }

    public void SetArticleId (string aa) {
      if (aa == null) { aa = ""; }
      // An unchanged id returns early.
      if (TextHelper2.Matches<string,string>(aa, this.articleId,294,273)) {
        return;
      }
      this.articleId = aa;
    }

    public string GetRange () {
      object aa = this.values.X;
      return aa as string;
    }

    public void SetRange (string aa) {
      this.values.X = aa != null? aa : "";
    }

    public int GetMaxHeaderLength () {
      int aa = this.Timeouts;
      return aa;
    }

    public void SetMaxHeaderLength (int aa) {
      // Negative lengths are stored as 0.
      this.Timeouts = aa > 0? aa : 0;
    }

    public void RunRawCommand (string aa) {
      this.rawCommand = aa != null? aa : "";
      this.PerformAction(12);
    }

    public int GetMaxArticleLines () {
      int aa = this.Successes;
      return aa;
    }

    /// <summary>
    /// A value of 0 keeps every body line; otherwise lines beyond the limit are still written out
    /// but not kept in the article buffer.
    /// </summary>
    public void SetMaxArticleLines (int aa) {
      this.Successes = aa;
    }

    public string GetHeaderName () {
      object aa = this.headerName;
      return aa as string;
    }

    public void SetHeaderName (string aa) {
      this.headerName = aa == null? "" : aa;
    }

    public string GetHeaderPattern () {
      object aa = this.headerPattern;
      return aa as string;
    }

    public void SetHeaderPattern (string aa) {
      this.headerPattern = aa != null? aa : "";
    }

    public string GetXPatRange () {
      object aa = this.values.M;
      return aa as string;
    }

    public void SetXPatRange (string aa) {
      this.values.M = aa != null? aa : "";
    }

    public string GetDate () {
      object aa = this.date;
      return aa as string;
    }

    public string GetMessageId () {
      object aa = this.messageId;
      return aa as string;
    }

    public ElementList GetHeaderList () {
      object aa = this.headers;
      return aa as ElementList;
    }

    public int GetHeaderCount () {
      int aa = this.headers.GetCount();
      return aa;
    }

    public TextAccumulator2 GetHeader (int aa) {
      this.CheckHeaderIndex(aa);
      object ac = this.headers.GetAt(aa);
      return ac as TextAccumulator2;
    }

    internal void CheckHeaderIndex (int aa) {
      if(aa < 0 || aa >= this.headers.GetCount()) {
        throw new ConnectionException(202, "Invalid HeaderIndex.");
      }
    }

    public ElementList GetArticleInfos () {
      object aa = this.values.e;
      return aa as ElementList;
    }

    public int GetArticleInfoCount () {
      int aa = this.values.e.GetCount();
      return aa;
    }

    public ConnectionInfo4 GetArticleInfo (int aa) {
      this.CheckArticleInfoIndex(aa);
      object ac = this.values.e.GetAt(aa);
      return ac as ConnectionInfo4;
    }

    /// <summary>
    /// Besides checking bounds, a null slot gets a new empty entry inserted at that position so the
    /// following GetAt does not return null.
    /// </summary>
    internal void CheckArticleInfoIndex (int aa) {
      if(aa < 0 || aa >= this.values.e.GetCount()) {
        throw new ConnectionException(202, "Invalid ArticleInfoIndex.");
      }
      if(this.values.e.GetAt(aa) == null) {
        this.values.e.InsertBefore(new ConnectionInfo4(),aa);
        return;
      }
    }

    public ElementList GetGroupInfos () {
      object aa = this.values.w;
      return aa as ElementList;
    }

    public int GetGroupInfoCount () {
      int aa = this.values.w.GetCount();
      return aa;
    }

    public FieldSpec GetGroupInfo (int aa) {
      this.CheckGroupInfoIndex(aa);
      object ac = this.values.w.GetAt(aa);
      return ac as FieldSpec;
    }

    internal void CheckGroupInfoIndex (int aa) {
      if(aa < 0 || aa >= this.values.w.GetCount()) {
        throw new ConnectionException(202, "Invalid GroupInfoIndex.");
      }
      if(this.values.w.GetAt(aa) == null) {
        this.values.w.InsertBefore(new FieldSpec(),aa);
        return;
      }
    }

    /// <summary>
    /// Forwards the first three arguments to the sink; the fourth is not used.
    /// </summary>
    public override void OnMessageReceived (string aa, int ac, string ad, string ae) {
      if (this.sink != null) {
        this.sink.OnLogConfigured(aa, ac, ad);
        return;
      }
    }

    /// <summary>
    /// Code 0 is logged as a successful connect; any other code becomes a pending error 182, raised
    /// after the current action.
    /// </summary>
    public override void OnError (int aa, string ac) {
      if (aa == 0) {
        this.OnMessage(2, "Connected.");
      } else {
        this.SetPendingError(new ConnectionException(182, "Error communicating with server."));
      }
    }

    /// <summary>
    /// Like OnError, a non-zero code on close becomes pending error 182.
    /// </summary>
    public override void OnClosed (int aa, string ac) {
      if (aa == 0) {
        this.OnMessage(2, "Disconnected.");
      } else {
        this.SetPendingError(new ConnectionException(182, "Error communicating with server."));
      }
    }

    /// <summary>
    /// The flag ac is true when the chunk ends a line. Stage 1 handles only complete lines. Stages
    /// 2 and 3 append CRLF only after a completed line. The list stages parse a line only once it
    /// is complete.
    /// </summary>
    public override void OnDataReceived (byte[] aa, bool ac) {
      switch (this.Failures) {
        case 0: base.OnDataReceived(aa, ac); // default receive
         break;

        case 1:
          if (ac) {
            // The blank line ends the headers. The target file, if a path is set, is opened here.
            // Body reading then starts at a line start with stage 2.
            if (aa.Length == 0) { // blank line after headers
              if (EncodeStream.GetStringLength<string>(this.TargetFilePath,251,204) != 0) {
                try {this.OpenTargetFile(0L);} catch (ConnectionException dmp) {
                  this.SetError(dmp);
                  this.SetPendingError(dmp);
                }
              }
              this.values.t = true;
              this.Failures = StageBodyStart;
            } else if (aa.Length == 1 && aa[0] == 0x2E) { // . == lone dot, last line of data portion
              this.Failures = StageIdle;
            } else {
              string ad = EncodingHelper.DecodePlatformText(aa);
              // An empty name marks a folded continuation. AddHeader joins it to the previous
              // header, and values.y keeps the last non-empty name so the field matching below
              // attributes the continuation to that header.
              string ae = MessageParser2.ExtractName(ad);
              string af = MessageParser2.ExtractValue(ad);
              this.AddHeader(ae, af);
              if (EncodeStream.GetStringLength<string>(ae,415,424) > 0) { this.values.y = ae; }
              if (this.headerText != null) {
                if (EncodeStream.GetStringLength<string>(ae,887,832) > 0) { this.headerText.AppendString(ae).AppendString(":"); }
                this.headerText.AppendString(" ").AppendString(af).AppendString(SessionBase.NewLine);
              }
              // A Content-Type header updates the charset used to decode the body and later header
              // values.
              if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"Content-Type")) {
                this.timeoutWaiter.ParseCharset(af);
                if (this.articleText != null) { this.articleText.SetEncoding(this.timeoutWaiter.GetValue()); }
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"Subject") || EncodingHelper.EqualsIgnoreCaseText(this.values.y,"From") || EncodingHelper.EqualsIgnoreCaseText(this.values.y,"Reply-To")) {
                af = this.timeoutWaiter.DecodeHeader(af);
              }
              // The matching fields are joined onto their current value rather than replaced, so
              // continuation lines extend the same field; the header list and sink receive the
              // value before MIME decoding.
              if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"from")) {
                this.values.v = PathAndCryptoSupport.JoinPaths<string,string>(this.values.v,af,650,685);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"reply-to")) {
                this.replyTo = PathAndCryptoSupport.JoinPaths<string,string>(this.replyTo,af,36,3);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"newsgroups")) {
                this.newsgroups = PathAndCryptoSupport.JoinPaths<string,string>(this.newsgroups,af,572,539);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"references")) {
                this.values.i = PathAndCryptoSupport.JoinPaths<string,string>(this.values.i,af,526,553);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"organization")) {
                this.values.r = PathAndCryptoSupport.JoinPaths<string,string>(this.values.r,af,888,863);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"subject")) {
                this.subject = PathAndCryptoSupport.JoinPaths<string,string>(this.subject,af,552,527);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"message-id")) {
                this.messageId = PathAndCryptoSupport.JoinPaths<string,string>(this.messageId,af,143,168);
              } else if (EncodingHelper.EqualsIgnoreCaseText(this.values.y,"date")) {
                this.date = PathAndCryptoSupport.JoinPaths<string,string>(this.date,af,508,475);
              }
            }
          }
         break;

        // The first body chunk starts progress reporting and resets the line counter; an empty
        // first chunk is not written.
        case 2:
          this.OnProgress(1);
          this.Failures = StageBody;
          this.values.q = 0;
          if (aa.Length > 0) { this.ReceiveBodyLine(aa, ac); }
          break;

        case 3:
          this.ReceiveBodyLine(aa, ac);
         break;

        default:
          // Bytes are collected until a full line arrives. An empty line or a lone "." ends the
          // listing and returns to stage 0.
          this.values.g.SetOrAppend(aa);
          if(this.values.g.Length() == 0 || (this.values.g.Length() == 1 && (this.values.g.GetBuffer()[0] == 0x2E))) { // .
            this.Failures = StageIdle;
          } else if (ac) {
            try {
              switch (this.Failures) {
                case 4: this.ParseGroupLine(this.values.g.ToText()); break;
                case 5: this.ParseOverviewLine(this.values.g.ToText()); break;
                case 6: this.ParseSearchLine(this.values.g.ToText()); break;
              }
            } catch (ConnectionException dmp) {
              this.SetPendingError(dmp);
            }
            this.values.g.ResetCapacity();
          }
         break;
      }
    }

    /// <summary>
    /// values.t records whether this chunk starts a new line. A lone "." at a line start ends the
    /// body: streams are closed, OnFinished is raised and the stage becomes 0. Any other leading
    /// dot is removed, so "..x" is written as ".x".
    /// </summary>
    private void ReceiveBodyLine (byte[] aa, bool ac) {
      if (this.values.t && aa.Length > 0 && aa[0] == 0x2E) { // .
        if(aa.Length == 1) {
          this.CloseStreams();
          this.OnFinished(1);
          this.Failures = StageIdle;
          return;
        } else {
          aa = EncodingHelper.SliceBytes(aa,1,aa.Length - 1);
        }
      }
      // The next chunk starts a line only if this one ended a line, so a dot in the middle of a
      // line split across chunks is never taken for the end marker.
      this.values.t = ac;
      try {
        this.WriteBlock(aa, ac ? SessionBase.crLfBytes : SessionBase.emptyBytes);
      } catch (ConnectionException dmp) {
        this.SetError(dmp); this.SetPendingError(dmp);
      }
      if (ac) { this.values.q++; }
      if (this.articleText != null && (this.Successes == 0 || this.values.q <= this.Successes)) {
        this.articleText.SetOrAppend(aa);
        if (ac) { this.articleText.Append(SessionBase.crLfBytes); }
      }
      // The progress count adds the two CRLF bytes for every completed line.
      this.Attempts += aa.Length + (ac? 2 : 0);
      this.NotifyProgress(1, (int) this.Attempts, aa, ac);
    }

    /// <summary>
    /// OnProgress forwards to the sink's OnEnd and OnFinished forwards to its OnBegin; posting and
    /// body reception call OnProgress at the start and OnFinished at the end.
    /// </summary>
    public override void OnProgress (int aa) {
      if (this.sink != null) {
        this.sink.OnEnd(aa);
        return;
      }
    }

    public override void OnFinished (int aa) {
      if (this.sink != null) {
        this.sink.OnBegin(aa);
        return;
      }
    }

    /// <summary>
    /// The percentage comes from the chunk entry at index aa, computed with the running byte count.
    /// </summary>
    public void NotifyProgress (int aa, int ac, byte[] ad, bool ae) {
      if (this.sink != null) {
        this.sink.OnWrite(aa, ac, this.Chunks[aa].GetPercent(ac),ad, ae);
        return;
      }
    }

    public override void OnDataBlock (int aa, long ac, byte[] ad) {
      if (this.sink != null) {
        this.sink.OnWrite(aa, ac, this.Chunks[aa].GetPercent(ac), ad, false);
        return;
      }
    }

    public override void OnResult (int aa, string ac) {
      if (this.sink != null) {
        this.sink.OnValue(aa, ac);
        return;
      }
    }

    /// <summary>
    /// An empty name extends the last stored header while the limit allows; a named header is
    /// stored only while the count is below Skips. With Skips 0 nothing is stored. The sink
    /// receives every pair whatever the limit.
    /// </summary>
    public virtual void AddHeader (string aa, string ac) {
      if (EncodeStream.GetStringLength<string>(aa,798,809) == 0 && this.headers.GetCount() > 0 && this.Skips != 0 && (this.Skips == -1 || this.headers.GetCount() <= this.Skips)) {
        ((TextAccumulator2)this.headers.GetLast()).AppendWord(ac);
      } else if (this.Skips == -1 || this.headers.GetCount() < this.Skips) {
        this.headers.AddItem(new TextAccumulator2(aa,ac));
      }
      if (this.sink != null) {
        this.sink.OnPair(aa, ac);
        return;
      }
    }

    /// <summary>
    /// Group infos are stored up to the Misses limit, where -1 means no limit, and the sink is told
    /// about every group.
    /// </summary>
    public virtual void AddGroupInfo (string aa, int ac, int ad, bool ae) {
      if (this.Misses == -1 || this.values.w.GetCount() < this.Misses) {
        Object af = new FieldSpec(aa,ac,ad,ae);
        this.values.w.AddItem((FieldSpec)af);
      }
      if (this.sink != null) {
        this.sink.OnSettingsConfigured(aa, ac, ad, ae);
        return;
      }
    }

    /// <summary>
    /// Article infos are stored up to the Hits limit, where -1 means no limit, and the sink
    /// receives every line.
    /// </summary>
    public virtual void AddArticleInfo (int aa, string ac, string ad, string ae, string af, string ag, int ah, int ai, string aj) {
      if (this.Hits == -1 || this.values.e.GetCount() < this.Hits) {
        this.values.e.AddItem(new ConnectionInfo4(aa, ac, ad, ae, af, ag, ah, ai, aj));
      }
      if (this.sink != null) {
        this.sink.OnGenerate(aa, ac, ad, ae, af, ag, ah, ai, aj);
        return;
      }
    }

    /// <summary>
    /// Used for XPAT results; it only forwards the article number and matched text to the sink's
    /// OnStatus.
    /// </summary>
    public virtual void RaiseError (int aa, string ac) {
      if (this.sink != null) {
        this.sink.OnStatus(aa, ac);
        return;
      }
    }

    /// <summary>
    /// Level 0 carries sent commands, level 1 server replies and level 2 status text, as the calls
    /// in this class pass them.
    /// </summary>
    public override void OnMessage (int aa, string ac) {
      if (this.sink != null) { this.sink.OnProperty(aa, ac); }
    }
  }
}
