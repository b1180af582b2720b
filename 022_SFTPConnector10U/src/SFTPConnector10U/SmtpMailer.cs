/*
 * Sends mail over SMTP on top of TransferChannel. RunAction is the entry point: it claims
 * CurrentAction under SyncRoot, connects and authenticates through ConnectAndLogin when needed,
 * and dispatches to the send, expand, verify, reset or raw-command steps. A send first has
 * BuildMessage assemble the header block from the message fields and the Recipients list.
 * SendMessage then drives the MAIL, RCPT and DATA exchange, with SendAndReadReply checking each
 * reply unless settings.Owner is set, in which case commands are only written to that stream.
 * ApplyConfig reaches the same fields by name, and events go to the IPromptSink taken from the
 * constructor, if there is one.
 */
using System;
using System.Collections;
using System.IO;

namespace SFTPConnector10U {
#nullable disable
  /// <summary>
  /// Each Recipients entry carries a flag read by GetFlags. Flag 0 entries make up the To header
  /// and flag 1 entries the Cc header. Flag 2 entries fall under the StopOnBccErrors setting kept
  /// in Indent and get no header line.
  /// </summary>
  internal sealed class SmtpMailer : TransferChannel {
    /// <summary>
    /// Fold width for headers, applied only while FoldHeaders (settings.Enabled) is on. The EXPN
    /// and VRFY arguments always use it.
    /// </summary>
    private int maxHeaderLength;
    private bool useEhlo;
    /// <summary>
    /// When false, a failed RCPT for a flag 0 recipient is reported through ReportError and sending
    /// goes on; the same applies to stopOnCcErrors for flag 1.
    /// </summary>
    private bool stopOnToErrors;
    private bool stopOnCcErrors;
    private string from;
    private string messageText;
    private string helloHost;
    /// <summary>
    /// Sent by action 10 only when it is non-empty.
    /// </summary>
    private string rawCommand;
    private bool keepQueue;
    private string readReceiptTo;
    private IPromptSink sink;
    private bool allowEmptyTo;
    /// <summary>
    /// Header block cached by BuildMessage and parsed into settings.Parent; UpdateElapsed returns
    /// it.
    /// </summary>
    private string messageHeaders;
    /// <summary>
    /// Holds several message and login values under generic names: Name and Path are the login name
    /// and secret, Value the return path, Owner an optional output stream, Label Return-Receipt-To,
    /// Length importance, Offset sensitivity, Tag and Flag the cached Date and Message-Id, Prefix
    /// the Message-Id override, Enabled FoldHeaders and Description the authorization identity.
    /// </summary>
    private ProxyLocator.ConnectionSettings settings;
    /// <summary>
    /// Set only for the duration of SendSecret, so the log shows "***" in place of the command.
    /// </summary>
    private bool maskCommandLog;

    public SmtpMailer(
      object provider,
      object service)
      : base(provider, service) {
      this.settings = new ProxyLocator.ConnectionSettings();
      this.CurrentAction = 0;
      this.maxHeaderLength = 72;
      this.useEhlo = true;
      this.stopOnToErrors = true;
      this.stopOnCcErrors = true;
      this.Indent = false;
      this.from = "";
      this.ReplyTo = "";
      this.Subject = "";
      this.OtherHeaders = "";
      this.messageText = "";
      this.helloHost = "";
      this.rawCommand = "";
      this.settings.Name = "";
      this.settings.Path = "";
      this.settings.Value = "";
      this.settings.Owner = (ChainedStream) null;
      this.keepQueue = false;
      // MessageData starts non-null, so GetMessageData returns it as is; messageText is encoded
      // only after MessageData has been set to null.
      this.MessageData = SFTPConnector10U.SftpConnectionBase.EmptyBytes;
      this.settings.Label = "";
      this.readReceiptTo = "";
      this.Priority = 0;
      this.settings.Length = 0;
      this.settings.Offset = 0;
      this.sink = (IPromptSink) null;
      // "*" in DateValue and settings.Prefix means BuildMessage generates the Date and Message-Id
      // values.
      this.DateValue = "*";
      this.settings.Tag = "";
      this.settings.Prefix = "*";
      this.settings.Flag = "";
      this.allowEmptyTo = false;
      this.Recipients = new ObjectList();
      this.settings.Parent = new ObjectList();
      this.messageHeaders = "";
      this.settings.Enabled = true;
      this.SendReset = true;
      this.settings.Description = "";
      this.MessageIdAlgorithm = "MD5";
      // With no sink, every event override below returns without doing anything.
      if (provider is IPromptSink)
        this.sink = (IPromptSink) provider;
      this.SetProxyPreamble(SFTPConnector10U.SftpConnectionBase.CrLfBytes);
      // A failure while setting the buffer sizes or the port is swallowed, so construction still
      // completes with whatever settings took effect.
      try {
        this.SetInBufferSize(4096);
        this.SetOutBufferSize(262144);
        this.SetRemotePort(25);
      } catch (SftpException2 ex) {
      }
      // ResetMessage clears the message fields and the recipient list again, after which
      // StatusCode is set.
      this.ResetMessage();
      this.StatusCode = 25;
    }

    public override void OnStateChanged(int index) {
      if (index == 6)
        this.UseSystemSspi = true;
      base.OnStateChanged(index);
    }

    /// <summary>
    /// Handles the named settings. A get returns the current value as text, a set stores it and
    /// returns "", and unknown names go to the base class.
    /// </summary>
    protected internal override string ApplyConfig(ConfigEntry e) {
      if (e.Is("KeepQueue")) {
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.keepQueue, 'ˑ', 648);
        this.keepQueue = e.GetBool();
      } else if (e.Is("MaxHeaderLength")) {
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.GetMaxHeaderLength(), 'ʇ', 734);
        this.SetMaxHeaderLength(e.GetInt());
      } else if (e.Is("AllowEmptyTo")) {
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.GetAllowEmptyTo(), 'ȼ', 613);
        this.SetAllowEmptyTo(e.GetBool());
      } else if (e.Is("Hello")) {
        if (e.IsGet())
          return (string) StringJoiner.JoinStrings<string, string>("", this.GetHelloHost(), 776, 'ͺ');
        this.SetHelloHost(e.GetString());
      } else if (e.Is("StopOnBccErrors")) {
        // StopOnBccErrors is stored in Indent and governs failed RCPT for flag 2 recipients.
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.Indent, 'ʩ', 752);
        this.Indent = e.GetBool();
      } else if (e.Is("StopOnToErrors")) {
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.stopOnToErrors, '$', 125);
        this.stopOnToErrors = e.GetBool();
      } else if (e.Is("StopOnCcErrors")) {
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.stopOnCcErrors, 'ψ', 913);
        this.stopOnCcErrors = e.GetBool();
      } else if (e.Is("OtherHeaders")) {
        // OtherHeaders is read back through Reset and written through SetBody, which normalizes
        // the text before storing it.
        if (e.IsGet())
          return this.Reset();
        this.SetBody(e.GetRawValue());
      } else if (e.Is("ReturnPath")) {
        if (e.IsGet())
          return this.GetReturnPath();
        this.SetReturnPath(e.GetRawValue());
      } else if (e.Is("FoldHeaders")) {
        if (e.IsGet())
          return RandomSource.JoinValues<object, object>("", (object) this.settings.Enabled, 'ǿ', 422);
        this.settings.Enabled = e.GetBool();
      } else if (e.Is("AuthorizationIdentity")) {
        if (e.IsGet())
          return (string) StringJoiner.JoinStrings<string, string>("", this.settings.Description, 62, 'L');
        this.settings.Description = e.GetString();
      } else if (e.Is("MessageIdAlgorithm")) {
        if (e.IsGet())
          return this.MessageIdAlgorithm;
        this.MessageIdAlgorithm = e.GetString();
      } else {
        // Unknown names reach this point, so base.ApplyConfig sees only names not matched above.
        if (!e.Is("SendRSET"))
          return base.ApplyConfig(e);
        if (e.IsGet())
          return this.SendReset.ToString();
        this.SendReset = e.GetBool();
      }
      return "";
    }

    /// <summary>
    /// Action 3 sends the message with the MAIL verb.
    /// </summary>
    public void GetUseMasterThread() => this.RunAction(3);

    /// <summary>
    /// Writes a line and logs ReceivedText without checking the reply code; ConnectAndLogin uses it
    /// to end a failed XOAUTH2 exchange.
    /// </summary>
    private void SendRawLine(string s) {
      this.OnLog(0, s);
      this.WriteLine(s, "\r\n");
      this.OnLog(1, this.ReceivedText);
    }

    internal void SendCommand(string s) => this.SendAndReadReply(s, (ChainedStream) null);

    /// <summary>
    /// The finally block clears the mask even when the command throws, so later commands are logged
    /// normally.
    /// </summary>
    private void SendSecret(string s) {
      this.maskCommandLog = true;
      try {
        this.SendCommand(s);
      } finally {
        this.maskCommandLog = false;
      }
    }

    /// <summary>
    /// Writes a command and checks the SMTP reply by its first digit. When w is given, the line is
    /// written to w as UTF-8 and no reply is read. An IOException from that write becomes error
    /// 304.
    /// </summary>
    internal void SendAndReadReply(string s, ChainedStream w) {
      if (s != null)
        this.OnLog(0, this.maskCommandLog ? "***" : s);
      // With an output stream the command goes out at once, so MAIL, RCPT, DATA and "." get no
      // reply check on this path.
      if (w != null) {
        try {
          w.Write(PemCodec.EncodeUtf8((string) StringJoiner.JoinStrings<string, string>(s, "\r\n", 399, 'ǽ')));
        } catch (IOException ex) {
          throw new SftpException2(304, nsoftware.Sys.Internal.Public.CRas.S<Exception>(ex, 74, 65));
        }
        return;
      }
      this.WriteLine(s, "\r\n");
      while (true) {
        this.OnLog(1, this.ReceivedText);
        // An empty reply is treated as a protocol error (161).
        int num = HttpFileReceiver.GetStringLength<string>(this.ReceivedText, 700, '˩');
        bool flag = num <= 0;
        if (!flag) {
          char code = SocketChannelBase.ReadCharAt<string>(this.ReceivedText, 0, '\n', 92);
          // A 3xx reply such as 334 or 354 returns at once, leaving the caller to send the next
          // part.
          if (code == '3')
            return;
          if (code == '2') {
            if (num <= 3)
              return;
            // While EXPN (action 5) runs, each 2xx line's text after its first four characters is
            // passed to OnResponse.
            if (this.CurrentAction == 5)
              this.OnResponse(PemCodec.SubstringFrom(this.ReceivedText, 4));
            // A fourth character of '-' marks a continued multiline reply, so "250-SIZE" keeps the
            // loop reading while "250 OK" returns. Any first digit other than 1, 2 or 3, as in
            // "550 No", throws 161.
            if (SocketChannelBase.ReadCharAt<string>(this.ReceivedText, 3, 'ȗ', 577) != '-')
              return;
          } else if (code != '1')
            flag = true;
        }
        if (flag)
          throw new SftpException2(161, "SMTP protocol error. " + this.ReceivedText + ".");
        // After a 1xx or continued 2xx line the loop calls GetTimeout and checks ReceivedText
        // again.
        this.GetTimeout();
      }
    }

    private string ExtractAddress(string un) {
      int startIndex = CharFinder.FindChar<string>(un, '<', 36, 125) + 1;
      int num = CharFinder.FindChar<string>(un, '>', 12, 85);
      if (num == -1)
        num = HttpFileReceiver.GetStringLength<string>(un, 486, 'Ƴ');
      // Caps the address at 256 characters.
      if (num - startIndex > 256)
        num = startIndex + 256;
      return PemCodec.Substring(un, startIndex, num);
    }

    private ObjectList ParseHeaderList(string s) {
      ArrayList list = new ObjectList();
      HeaderCollection.ParseHeaders(list as ObjectList, s);
      object obj = (object) list;
      return obj as ObjectList;
    }

    /// <summary>
    /// Passes false so the cached Date and Message-Id are reused; only RunSend regenerates them.
    /// </summary>
    public string UpdateElapsed() {
      this.BuildMessage(false);
      string s = this.messageHeaders;
      return s as string;
    }

    private string FormatHeader(string s1, string s2, bool bl) {
      // With FoldHeaders off the width is int.MaxValue, so headers are never folded. With bl true
      // the name and value go to FormatField separately; otherwise the joined line is folded.
      int num = this.settings.Enabled ? this.maxHeaderLength : int.MaxValue;
      return bl ? HeaderFormatter.FormatField(s1, s2, num) as string : HeaderFormatter.Fold((string) StringJoiner.JoinStrings<string, string>(s1, s2, 419, 'Ǒ'), num) as string;
    }

    public void BuildMessage(bool bl) {
      // Custom headers that begin with CRLF replace the whole generated block, with those two
      // characters dropped.
      if (NameComponent.CheckPrefix<string, string>(this.Reset(), "\r\n", '9', 'v')) {
        this.messageHeaders = ConfigEntry.SkipChars<string>(this.Reset(), 2, 'Ĺ', 'Ŵ');
        this.settings.Parent = this.ParseHeaderList(this.messageHeaders);
      } else {
        TextBuffer blog = new TextBuffer();
        IConvertible convertible1 = (IConvertible) this.GetLabel();
        // The To header lists flag 0 recipients and is skipped when there are none.
        if (HttpFileReceiver.GetStringLength<string>(convertible1 as string, 996, 'α') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("To: ", convertible1 as string, true), "\r\n", 17, 'c'));
        if (HttpFileReceiver.GetStringLength<string>(this.from, 210, '\u0087') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("From: ", this.from, true), "\r\n", 711, 'ʵ'));
        // A text/plain Content-Type with the charset is added only when a charset is set and the
        // custom headers carry no content-type line of their own.
        if (HttpFileReceiver.GetStringLength<string>(HeaderFormatter.GetCharset(), 346, 'ď') > 0) {
          int index = TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(this.Reset(), 518, 626), "content-type:", 938, 960);
          // The check counts a match only at the very start or right after a CRLF. For "X-A:
          // b\r\nContent-Type: x" the match follows the CRLF, so no header is added; a match
          // inside a value still adds one.
          if (index == -1 || index > 0 && QuotedPrintableDecoder.LastIndexOfText<string, string>(this.Reset(), "\r\n", index, 582, 591) + 2 != index)
            blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("Content-Type: ", (string) StringJoiner.JoinStrings<string, string>("text/plain; charset=", HeaderFormatter.GetCharset(), 939, 'ϙ'), false), "\r\n", 489, 'ƛ'));
        }
        if (HttpFileReceiver.GetStringLength<string>(this.Subject, 333, 'Ę') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("Subject: ", this.Subject, true), "\r\n", 250, '\u0088'));
        if (HttpFileReceiver.GetStringLength<string>(this.ReplyTo, 763, 'ʮ') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("Reply-To: ", this.ReplyTo, true), "\r\n", 447, 'Ǎ'));
        string s1 = "";
        // Passing an empty DateValue leaves the Date header out.
        string wa = this.DateValue;
        if (CodeLengthEncoder.AreStringsEqual<string, string>(wa, "*", 'ů', 347)) {
          if (bl)
            this.settings.Tag = (string) HttpDateTime.FormatBlank();
          if (HttpFileReceiver.GetStringLength<string>(this.settings.Tag, 269, 'Ř') > 0)
            s1 = this.settings.Tag;
        } else
          s1 = this.DateValue;
        if (HttpFileReceiver.GetStringLength<string>(s1, 573, 'ɨ') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("Date: ", s1 as string, false), "\r\n", 525, 'ɿ'));
        string index1 = "";
        string p = this.settings.Prefix;
        // With Prefix "*" the id is generated when bl is true, as an angle-bracketed token
        // combined with the From address; the token choice depends on whether MessageIdAlgorithm
        // is "md5", ignoring case. Any other Prefix value is used verbatim.
        if (CodeLengthEncoder.AreStringsEqual<string, string>(p, "*", ' ', 20)) {
          if (bl)
            this.settings.Flag = (string) StringJoiner2.Concat3<string, string, string>("<", TextHelpers.NormalizeAddress(TextHelpers.GenerateToken(this, PemCodec.EqualsIgnoreCase("md5", this.MessageIdAlgorithm) ? 6 : 7), this.from), ">", 170, 190);
          if (HttpFileReceiver.GetStringLength<string>(this.settings.Flag, 615, 'Ȳ') > 0)
            index1 = this.settings.Flag;
        } else
          index1 = p;
        if (HttpFileReceiver.GetStringLength<string>(index1, 233, '¼') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("Message-Id: ", index1, false), "\r\n", 373, 'ć'));
        // The Cc header lists flag 1 recipients.
        IComparable comparable2 = (IComparable) this.GetHostKeyAlgorithms();
        if (HttpFileReceiver.GetStringLength<string>(comparable2 as string, 268, 'ř') > 0)
          blog.Append((string) StringJoiner.JoinStrings<string, string>(this.FormatHeader("Cc: ", comparable2 as string, true), "\r\n", 543, 'ɭ'));
        if (HttpFileReceiver.GetStringLength<string>(this.settings.Label, 426, 'ǿ') > 0)
          blog.Append((string) StringJoiner2.Concat3<string, string, string>("Return-Receipt-To: ", this.settings.Label, "\r\n", 902, 914));
        if (HttpFileReceiver.GetStringLength<string>(this.readReceiptTo, 575, 'ɪ') > 0)
          blog.Append((string) StringJoiner2.Concat3<string, string, string>("Disposition-Notification-To: ", this.readReceiptTo, "\r\n", 162, 182));
        // Values 1 to 3 of Priority, Importance (settings.Length) and Sensitivity
        // (settings.Offset) each add one header; 0 or any other value adds none.
        switch (this.Priority) {
          case 1:
            blog.Append("Priority: Normal\r\n");
            break;
          case 2:
            blog.Append("Priority: Urgent\r\n");
            break;
          case 3:
            blog.Append("Priority: Non-Urgent\r\n");
            break;
        }
        switch (this.settings.Length) {
          case 1:
            blog.Append("Importance: High\r\n");
            break;
          case 2:
            blog.Append("Importance: Normal\r\n");
            break;
          case 3:
            blog.Append("Importance: Low\r\n");
            break;
        }
        switch (this.settings.Offset) {
          case 1:
            blog.Append("Sensitivity: Personal\r\n");
            break;
          case 2:
            blog.Append("Sensitivity: Private\r\n");
            break;
          case 3:
            blog.Append("Sensitivity: Company-Confidential\r\n");
            break;
        }
        // Custom headers come last, after all generated ones.
        if (this.Reset().Length > 0)
          blog.Append(this.Reset());
        this.messageHeaders = blog.ToText();
        this.settings.Parent = this.ParseHeaderList(this.messageHeaders);
      }
    }

    /// <summary>
    /// Both checks run before anything is sent to the server. From is required, and at least one
    /// flag 0 recipient is required unless allowEmptyTo is set.
    /// </summary>
    private void SendMessage(string s) {
      if (HttpFileReceiver.GetStringLength<string>(this.from, 49, 'd') == 0)
        throw new SftpException2(164, "Please specify a sender (From).");
      bool hasTo = false;
      for (int index1 = 0; index1 < this.Recipients.GetCount(); ++index1) {
        if (this.GetRecipient(index1).GetFlags() == 0) {
          hasTo = true;
          break;
        }
      }
      if (!hasTo && !this.allowEmptyTo)
        throw new SftpException2(165, "Please specify a recepient (To).");
      // RSET is sent only on a live connection, never when writing to settings.Owner.
      if (this.settings.Owner == null && this.SendReset)
        this.SendCommand("RSET");
      // MAIL FROM takes its address from the return path when set, else from From, each reduced by
      // ExtractAddress. Here s is the verb chosen by RunSend.
      this.SendAndReadReply((string) ConcatHelper.Concat4<string, string, string, string>(s, " FROM: <", this.ExtractAddress(HttpFileReceiver.GetStringLength<string>(this.settings.Value, 75, '\u001E') > 0 ? this.settings.Value : this.from), ">", '̑', '̢'), this.settings.Owner);
      for (int index2 = 0; index2 < this.Recipients.GetCount(); ++index2) {
        NamedAddress r = this.GetRecipient(index2);
        // Recipients with an empty name are skipped. A non-empty value is appended after the
        // closing bracket as extra RCPT parameters.
        if (HttpFileReceiver.GetStringLength<string>(r.GetName(), 938, 'Ͽ') != 0) {
          try {
            this.SendAndReadReply((string) ConcatHelper.Concat4<string, string, string, string>("RCPT TO: <", r.GetName(), ">", HttpFileReceiver.GetStringLength<string>(r.GetValue(), 805, 'Ͱ') > 0 ? (string) StringJoiner.JoinStrings<string, string>(" ", r.GetValue(), 537, 'ɫ') : "", 'ʻ', 'ʈ'), this.settings.Owner);
          } catch (SftpException2 ex) {
            // A failure is downgraded to ReportError only when the recipient's flag is 0, 1 or 2
            // and the matching stop setting is false. Any other flag always rethrows.
            if (r.GetFlags() == 0 && !this.stopOnToErrors || r.GetFlags() == 1 && !this.stopOnCcErrors || r.GetFlags() == 2 && !this.Indent)
              this.ReportError(ex);
            else
              throw ex;
          }
        }
      }
      this.SendAndReadReply("DATA", this.settings.Owner);
      // The CRLF added after the headers ends the header section before the body.
      this.WriteText((string) StringJoiner.JoinStrings<string, string>(this.UpdateElapsed(), "\r\n", 265, 'Ż'), this.settings.Owner);
      object obj = (object) this.GetMessageData();
      // The value from GetAbsoluteTimeout is counted as LocalPath's file data. For a 1000-byte
      // body and 0 there, TotalSize is 1000 and only the body is written.
      long num1 = this.GetAbsoluteTimeout();
      long num2 = num1 + ((byte[]) obj).Length;
      // When both sizes are 0, progress events are skipped and only the terminating lines are
      // sent.
      if (num2 != 0L) {
        this.Blocks[0].TotalSize = num2;
        this.BytesWritten = 0L;
        this.OnProgress(0);
        // The body is passed through ConfigStore.EscapeData before writing; the LocalPath data
        // follows it when its size is nonzero.
        this.WriteStreamData(ConfigStore.EscapeData((ByteBuffer) new ByteBuffer().SetBytes((byte[]) obj)).ToArray(), 2, this.settings.Owner);
        if (num1 != 0L)
          this.WriteFileData(this.LocalPath, 2, 1, false, this.settings.Owner);
        this.OnComplete(0);
      }
      // The final "." line ends DATA, and its reply decides whether the send succeeded.
      this.WriteText("\r\n", this.settings.Owner);
      this.SendAndReadReply(".", this.settings.Owner);
    }

    /// <summary>
    /// Regenerates Date and Message-Id, then picks the verb from opMode. Any mode other than 3, 7,
    /// 8 or 9 only builds the headers.
    /// </summary>
    private void RunSend(int opMode) {
      this.BuildMessage(true);
      switch (opMode) {
        case 3:
          this.SendMessage("MAIL");
          break;
        case 7:
          this.SendMessage("SAML");
          break;
        case 8:
          this.SendMessage("SOML");
          break;
        case 9:
          this.SendMessage("SEND");
          break;
      }
    }

    /// <summary>
    /// EXPN takes the To list as its argument; its reply lines reach OnResponse through
    /// SendAndReadReply.
    /// </summary>
    private void Expand() => this.SendCommand(HeaderFormatter.FormatField("EXPN ", this.GetLabel(), this.maxHeaderLength));

    /// <summary>
    /// After VRFY the recipient list is replaced by a single entry built from the server's reply
    /// text.
    /// </summary>
    private void Verify() {
      this.SendCommand(HeaderFormatter.FormatField("VRFY ", this.GetLabel(), this.maxHeaderLength));
      CompressedOutputStream.ClearList<ArrayList>(this.Recipients, 593, 608);
      this.Recipients.Add((object) new NamedAddress("", this.ReceivedText, "", 0));
    }

    /// <summary>
    /// DateValue and Prefix go back to "*", so Date and Message-Id are generated again, and all
    /// recipients are removed.
    /// </summary>
    protected internal void ResetMessage() {
      int num;
      this.settings.Flag = this.settings.Tag = this.settings.Value = this.settings.Label = this.readReceiptTo = this.LocalPath = this.messageText = this.OtherHeaders = this.Subject = this.ReplyTo = this.from = "";
      this.DateValue = this.settings.Prefix = "*";
      this.Priority = num = 0;
      this.settings.Length = num;
      this.settings.Offset = num;
      CompressedOutputStream.ClearList<ArrayList>(this.Recipients, 494, 479);
    }

    internal override void SetIdleState() => this.connectMode = 3;

    /// <summary>
    /// Does nothing when already connected. The HELO or EHLO host falls back to the local host name
    /// when Hello is empty.
    /// </summary>
    private void ConnectAndLogin() {
      if (this.IsConnected())
        return;
      string str = this.helloHost;
      if (HttpFileReceiver.GetStringLength<string>(this.helloHost, 536, 'ɍ') == 0)
        str = MimeTypeTable.GetLocalHostName();
      this.OnLog(2, "Connecting to mail server.");
      base.GetUseCustomEventQueue();
      bool flag = false;
      try {
        int sslMode = this.GetSslStartMode();
        // Mode 0 on port 25 is treated as mode 2.
        if (sslMode == 0 && this.GetRemotePort() == 25)
          sslMode = 2;
        switch (sslMode) {
          case 0:
          case 1:
            this.StartSslIfNeeded();
            break;
          // Mode 2 reads the greeting, sends HELO and an empty command before StartSslIfNeeded;
          // modes 0 and 1 call StartSslIfNeeded before the greeting is read.
          case 2:
            this.SendCommand((string) null);
            flag = true;
            this.SendCommand((string) StringJoiner.JoinStrings<string, string>("HELO ", str, 369, 'ă'));
            this.SendCommand("");
            this.StartSslIfNeeded();
            break;
          case 3:
            break;
        }
        // A null command is not logged; the reply check still runs, so the greeting is read once
        // on every path.
        if (!flag)
          this.SendCommand((string) null);
        bool flag1 = true;
        // A failed EHLO is swallowed and HELO is sent instead, as it is when useEhlo is off.
        if (this.useEhlo) {
          try {
            this.SendCommand((string) StringJoiner.JoinStrings<string, string>("EHLO ", str, 1017, '\u038B'));
            flag1 = false;
          } catch (SftpException2 ex) {
          }
        }
        if (flag1)
          this.SendCommand((string) StringJoiner.JoinStrings<string, string>("HELO ", str, 18, '`'));
        Base64Codec codec = new Base64Codec(null, this.SyncRoot);
        codec.Format = 1;
        // Direction selects the login method; values not listed here log in without AUTH.
        switch (this.Direction) {
          case 0:
            // LOGIN runs only when both name and secret are set, each Base64-encoded; the secret
            // goes through SendSecret so it is masked in the log.
            if (HttpFileReceiver.GetStringLength<string>(this.settings.Name, 908, 'ϙ') > 0 && HttpFileReceiver.GetStringLength<string>(this.settings.Path, 716, 'ʙ') > 0) {
              this.SendCommand("AUTH LOGIN");
              codec.SetInputData(PemCodec.EncodeUtf8(this.settings.Name));
              codec.DoAction(2);
              this.SendCommand(PemCodec.BytesToAsciiText(codec.GetOutputData()));
              codec.SetInputData(PemCodec.EncodeUtf8(this.settings.Path));
              codec.DoAction(2);
              this.SendSecret(PemCodec.BytesToAsciiText(codec.GetOutputData()));
              break;
            }
            break;
          // The CRAM-MD5 challenge is the reply text after its first space.
          case 1:
            this.SendCommand("AUTH CRAM-MD5");
            object obj1 = (object) PemCodec.SubstringFrom(this.ReceivedText, TextSearchHelper.FindTextIndex<string, string>(this.ReceivedText, " ", 945, 987) + 1);
            string obj2 = PemCodec.BytesToAsciiText(this.ComputeCramMd5(PemCodec.EncodeUtf8(obj1 as string), this.settings.Name, this.settings.Path));
            this.SendCommand(obj2);
            break;
          // NTLM takes two rounds: an initial token, then a response built from the server's
          // challenge reply.
          case 2:
            this.SendCommand((string) StringJoiner.JoinStrings<string, string>("AUTH NTLM ", this.BuildSaslToken("NTLM", this.settings.Name, this.settings.Path, this.GetRemoteHost(), ""), 426, 'ǘ'));
            this.SendCommand(this.BuildSaslToken("NTLM", this.settings.Name, this.settings.Path, this.GetRemoteHost(), PemCodec.SubstringFrom(this.ReceivedText, TextSearchHelper.FindTextIndex<string, string>(this.ReceivedText, " ", 141, 231))));
            break;
          case 4:
            PairFormatter plainFormatter = new PairFormatter();
            plainFormatter.SetIndex(1);
            this.SendSecret("AUTH PLAIN " + plainFormatter.Format(this.settings.Name, this.settings.Path, this.settings.Description));
            break;
          // The GSSAPI target name comes from GetLastError, or "SMTP/" plus the remote host when
          // that is empty.
          case 6:
            object obj3 = (object) this.GetLastError();
            string s = obj3 as string;
            if (!(s != null && HttpFileReceiver.GetStringLength<string>(s, 970, 'Ο') != 0))
              obj3 = StringJoiner.JoinStrings<string, string>("SMTP/", this.GetRemoteHost(), 223, '\u00AD');
            this.SendCommand((string) StringJoiner.JoinStrings<string, string>("AUTH GSSAPI ", this.BuildSaslToken("Kerberos", this.settings.Name, this.settings.Path, obj3 as string, ""), 298, 'Ř'));
            this.SendCommand(this.ProcessGssapiChallenge(PemCodec.SubstringFrom(this.ReceivedText, TextSearchHelper.FindTextIndex<string, string>(this.ReceivedText, " ", 323, 297) + 1), this.settings.Name));
            break;
          case 7:
            AuthRequestFormatter oauthFormatter = new AuthRequestFormatter();
            oauthFormatter.SetIndex(1);
            this.SendSecret((string) StringJoiner.JoinStrings<string, string>("AUTH XOAUTH2 ", oauthFormatter.Format(this.settings.Name, this.settings.Path, this.settings.Description), 718, 'ʼ'));
            // A 334 reply to XOAUTH2 carries a Base64 error detail. It is decoded, an empty line
            // ends the exchange, and error 161 is thrown with the detail.
            if (NameComponent.CheckPrefix<string, string>(this.ReceivedText, "334 ", '\u03A2', 'ϭ')) {
              string context = PemCodec.SubstringFrom(this.ReceivedText, 4);
              context = PbkdfKeyDeriver.TrimString<string>(context, 90, 109);
              context = PemCodec.BytesToAsciiText(PemCodec.DecodeBase64(context));
              this.SendRawLine("\r\n");
              throw new SftpException2(161, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + context + ".");
            }
            break;
        }
      } catch (SftpException2 ex) {
        this.Disconnect();
        throw ex;
      }
    }

    /// <summary>
    /// Errors from QUIT and from closing the socket are both swallowed, so the socket close is
    /// still attempted after a failed QUIT.
    /// </summary>
    private void Disconnect() {
      if (!this.IsConnected())
        return;
      try {
        this.OnLog(2, "Forcing disconnection from SMTP server.");
        this.SendCommand("QUIT");
      } catch (Exception ex) {
      }
      try {
        this.CloseSocket(false);
      } catch (Exception ex) {
      }
    }

    internal void ResetBuffers() => base.PopThread();

    /// <summary>
    /// Mode 0 only signals an interrupt and skips the busy check. Every other mode claims
    /// CurrentAction under the lock and fails with 166 if another action is running.
    /// </summary>
    protected internal void RunAction(int opMode) {
      if (opMode == 0) {
        this.SignalInterrupt();
      } else {
        lock (this.SyncRoot()) {
          if (this.CurrentAction != 0)
            throw new SftpException2(166, "Busy performing current action.");
          this.ResetBuffers();
          this.CurrentAction = opMode;
        }
        // A connection opened just for this action (anything but 1 on an unconnected channel) is
        // closed again in the finally block.
        bool flag = this.IsConnected() || opMode == 1;
        try {
          switch (opMode) {
            case 1:
              this.ConnectAndLogin();
              break;
            case 2:
              this.Disconnect();
              break;
            case 3:
            case 7:
            case 8:
            case 9:
              // With settings.Owner set, no connection is made and the commands go to that stream.
              if (this.settings.Owner == null)
                this.ConnectAndLogin();
              this.RunSend(opMode);
              break;
            case 4:
              this.ResetMessage();
              break;
            case 5:
              this.ConnectAndLogin();
              this.Expand();
              break;
            case 6:
              this.ConnectAndLogin();
              this.Verify();
              break;
            case 10:
              this.ConnectAndLogin();
              if (HttpFileReceiver.GetStringLength<string>(this.rawCommand, 352, 'ĵ') > 0)
                this.SendCommand(this.rawCommand);
              break;
          }
        } finally {
          // The stored LastError, if any, is rethrown here; error 201 also closes the socket. The
          // inner finally always returns CurrentAction to 0 so the next call is not refused as
          // busy.
          SftpException2 e = (SftpException2) ((SftpConnectionBase) this).LastError;
          if (!flag)
            this.Disconnect();
          lock (this.SyncRoot()) {
            try {
              if (e != null) {
                if (e.GetErrorCode() == 201)
                  this.CloseSocket(false);
                throw e;
              }
            } finally {
              this.CurrentAction = 0;
            }
          }
          ((SftpConnectionBase) this).ThrowPendingErrors();
        }
      }
    }

    /// <summary>
    /// An index outside 0 to Count-1 throws 202; an empty slot is filled with a new NamedAddress
    /// first.
    /// </summary>
    public NamedAddress GetRecipient(int x) {
      this.EnsureRecipient(x);
      return this.Recipients.GetItemAt(x) as NamedAddress;
    }

    internal void EnsureRecipient(int x) {
      if (x < 0 || x >= this.Recipients.GetCount())
        throw new SftpException2(202, "Invalid MessageRecipientIndex");
      if (this.Recipients.GetItemAt(x) != null)
        return;
      this.Recipients.SetItemAt((object) new NamedAddress(), x);
    }

    /// <summary>
    /// Stores the sender used for the From header and MAIL FROM; null becomes "".
    /// </summary>
    public void SetLabel(string s) => this.from = s != null ? s : "";

    /// <summary>
    /// Parses the header-style text into Recipients as flag 0 entries.
    /// </summary>
    public void SetTo(string v) => TokenParser.SplitHeader(this.Recipients, v != null ? v : "", 0);

    public string GetLabel() => TokenParser.JoinValues(this.Recipients, 0) as string;

    /// <summary>
    /// Joins the flag 1 recipients, the Cc list.
    /// </summary>
    public string GetHostKeyAlgorithms() => TokenParser.JoinValues(this.Recipients, 1) as string;

    public string GetReturnPath() => this.settings.Value as string;

    public void SetReturnPath(string v) => this.settings.Value = (string) PemCodec.NullToEmptyString(v);

    /// <summary>
    /// Returns the custom headers that BuildMessage appends, or uses in full when they start with
    /// CRLF.
    /// </summary>
    public string Reset() => this.OtherHeaders;

    public void SetBody(string v) => this.SetBodyText(v);

    protected internal void SetBodyText(string v) => this.OtherHeaders = TransferChannel.NormalizeHeaders(v);

    /// <summary>
    /// Encoding failures fall back to an empty body rather than throwing.
    /// </summary>
    public byte[] GetMessageData() {
      if (this.MessageData == null) {
        try {
          this.MessageData = HeaderFormatter.EncodeMessage(this.messageText);
        } catch (SftpException2 ex) {
          this.MessageData = SFTPConnector10U.SftpConnectionBase.EmptyBytes;
        }
      }
      return this.MessageData;
    }

    public void SetMessageData(byte[] v) => this.MessageData = v;

    public string GetHelloHost() => this.helloHost as string;

    public void SetHelloHost(string v) => this.helloHost = v != null ? v : "";

    public bool GetAllowEmptyTo() => this.allowEmptyTo;

    public void SetAllowEmptyTo(bool v) => this.allowEmptyTo = v;

    public int GetMaxHeaderLength() => this.maxHeaderLength;

    /// <summary>
    /// Negative lengths are clamped to 0.
    /// </summary>
    public void SetMaxHeaderLength(int v) => this.maxHeaderLength = v > 0 ? v : 0;

    public override void OnMessageReceived(string event_name, int event_id, string event_text, string event_param) {
      if (this.sink == null)
        return;
      this.sink.SendPrompt(event_name, event_id, event_text);
    }

    /// <summary>
    /// Code 0 is logged as connected; any other code is reported as error 162 without throwing.
    /// </summary>
    public override void OnReplyReceived(int code, string text) {
      if (code == 0)
        this.OnLog(2, "Connected.");
      else
        this.ReportError(new SftpException2(162, "Error communicating with server."));
    }

    public override void OnDisconnected(int code, string text) {
      if (code == 0)
        this.OnLog(2, "Disconnected.");
      else
        this.ReportError(new SftpException2(162, "Error communicating with server."));
    }

    public override void OnProgress(int index) {
      if (this.sink == null)
        return;
      this.sink.Skip(index);
    }

    /// <summary>
    /// The sink receives the chunk read from Blocks[index] at the given position.
    /// </summary>
    public override void OnDataChunk(int index, long position, byte[] data) {
      if (this.sink == null)
        return;
      this.sink.SetOffset(index, position, this.Blocks[index].GetChunk(position));
    }

    public override void OnComplete(int index) {
      if (this.sink == null)
        return;
      this.sink.Close(index);
    }

    public override void WriteValue(int event_id, string pass) {
      if (this.sink == null)
        return;
      this.sink.Notify(event_id, pass);
    }

    public override void OnLog(int event_id, string s) {
      if (this.sink == null)
        return;
      this.sink.ReplyText(event_id, s);
    }

    public void OnResponse(string message) {
      if (this.sink == null)
        return;
      this.sink.Acknowledge(message);
    }

    /// <summary>
    /// Byte forms of the 220 and 250 reply codes and of an empty reply.
    /// </summary>
    protected internal static byte[] ServiceReadyReply = PemCodec.EncodeAsciiOrLatin1("220");
    protected internal static byte[] OkReply = PemCodec.EncodeAsciiOrLatin1("250");
    protected internal static byte[] EmptyReply = PemCodec.EncodeAsciiOrLatin1("");
  }
}
