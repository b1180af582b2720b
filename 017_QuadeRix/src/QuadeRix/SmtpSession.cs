/*
 * Drives an SMTP client session. It keeps the message fields and a shared recipient list, builds
 * the header block, connects and authenticates, and runs one action at a time through RunAction.
 * RunAction guards a busy flag under syncObject and disconnects afterward unless the session was
 * already connected or the action was Connect. Every command passes through SendCommandWithData,
 * which either writes the command to an open queue-file stream or sends it to the server and reads
 * reply lines until a final one. SetLocalFilePath records a transaction into a file this way, and
 * SendQueuedFiles later replays such files over one connection, marking each by outcome with
 * .sending, .sent or .failed files.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;

using MelmeTro.pub;
using QuadeRix;

namespace QuadeRix {
  internal class SmtpSession : TransferConnection {
    /// <summary>
    /// Error codes raised as ConnectionException: 161 for an unexpected or empty server reply, 162
    /// for errors reported through OnError or OnClosed, 164 when From is empty, 165 when no To
    /// recipient exists, and 166 when RunAction is entered while another action runs.
    /// </summary>
    public const int ProtocolErrorCode = 161;
    public const int ConnectionErrorCode = 162;
    public const int NoSenderErrorCode = 164;
    public const int NoRecipientErrorCode = 165;
    public const int BusyErrorCode = 166;
    /// <summary>
    /// Action codes passed to RunAction and stored in state.ItemCount while they run; 0 marks idle,
    /// and RunAction treats 0 as an abort request. ActionQuit sends a message with MAIL FROM, as
    /// SendMessageAs shows.
    /// </summary>
    protected internal const int StateIdle9 = 0;
    protected internal const int ActionConnect = 1;
    protected internal const int ActionDisconnect = 2;
    protected internal const int ActionQuit = 3;
    protected internal const int ActionReset = 4;
    protected internal const int ActionExpand = 5;
    protected internal const int ActionVerify = 6;
    protected internal const int ActionSendSaml = 7;
    protected internal const int ActionSendSoml = 8;
    protected internal const int ActionSendSend = 9;
    protected internal const int ActionSendHello = 10;
    public const int ResultSuccess = 0;
    public const int ResultPending = 1;
    public const int ResultFailure = 2;
    public const int ResultTimeout = 4;
    public const int ModeDefault = 6;
    public const int ModeAlternate = 7;
    protected internal const int StatusIdle = 25;
    protected internal const int DefaultChunkSize = 465;
    private bool useEhlo;
    private bool stopOnCcErrors;
    private bool stopOnBccErrors;
    private string otherHeaders;
    private string helloName;
    private string hostCommand;
    private string authUser;
    private string returnReceipt;
    private string dispositionTo;
    private string dateValue;
    private string messageIdValue;
    private bool allowEmptyTo;
    private string headerText;
    private bool foldHeaders;
    private bool sendRset;
    /// <summary>
    /// True only while SendCredential runs, so SendCommandWithData logs asterisks instead of the
    /// credential text.
    /// </summary>
    private bool hideCommandInLog;
    /// <summary>
    /// Holds much of the session state under generic names: ItemCount is the running action, Index
    /// the header fold length, IsEnabled StopOnToErrors, Title the sender, Name Reply-To, Path the
    /// subject, Label Return-Path, Description the password, IsSecure KeepQueue, Payload the body
    /// bytes, Offset the importance, Content the last generated date, Token the message-id
    /// algorithm, Writer the recipient list, Reader the parsed headers, Format the open queue
    /// stream and Context the listener.
    /// </summary>
    private MelmeTro.pub.api_metadata_rst.ApiMetadataState state;
    internal string deliveryNote;
    internal ElementList headers;
    internal TextBuffer3 headerBuilder;
    internal string replyAddress;
    internal string logText;

    // The proxy settings, under the names ConnectSession calls (ProxyClient's GetFirewall and SetFirewall).
    public FirewallSettings GetFirewallSettings() { return GetFirewall(); }
    public void SetFirewallSettings(FirewallSettings settings) { SetFirewall(settings); }

    /// <summary>
    /// Sets the defaults: EHLO on, stop on To and Cc errors but not on Bcc errors, header folding
    /// at 72 characters, RSET before each transaction, and "*" for Date and Message-Id so that both
    /// are generated at send time. The inherited Prefix, Scheme, LineCount, LineIndex and Suffix
    /// hold the generated message id, the body text, the priority, the sensitivity and the
    /// authorization identity.
    /// </summary>
    public SmtpSession(object listener, object context):base(listener, context) {
      state = new MelmeTro.pub.api_metadata_rst.ApiMetadataState();

      state.ItemCount = 0;
      state.Index = 72;
      useEhlo = true;
      state.IsEnabled = true;
      stopOnCcErrors = true;
      stopOnBccErrors = false;
      state.Title = "";
      state.Name = "";
      state.Path = "";
      otherHeaders = "";
      Scheme = "";
      helloName = "";
      hostCommand = "";
      authUser = "";
      state.Description = "";
      state.Label = "";
      state.Format = null;
      state.IsSecure = false;
      state.Payload = SessionBase.emptyBytes;
      returnReceipt = "";
      dispositionTo = "";
      LineCount = 0;
      state.Offset = 0;
      LineIndex = 0;
      state.Context = null;
      dateValue = "*";
      state.Content = "";
      messageIdValue = "*";
      Prefix = "";
      allowEmptyTo = false;
      state.Writer = new ElementList();
      state.Reader = new ElementList();
      headerText = "";
      foldHeaders = true;
      sendRset = true;
      Suffix = "";

      state.Token = "MD5";

      // Only a listener implementing IRowWriter2 receives events; otherwise every On* override
      // below does nothing.
      if(listener is IRowWriter2){
        state.Context = (IRowWriter2)listener;
      }
      SetEol(SessionBase.crLfBytes);
      // Errors from buffer and port setup are swallowed, so construction does not fail on them.
      try {
        SetBufferSize(4096);
        SetReceiveBufferSize(262144);
        base.SetPortNumber(StatusIdle);
      } catch(ConnectionException) {
      }
      ResetMessageFields();

      ExpectedReply = StatusIdle;
    }

    /// <summary>
    /// Phase 6 selects GSSAPI in ConnectAndLogin; choosing it also turns on useSystemSspi before
    /// the base class stores the phase.
    /// </summary>
    public override void SetPhase(int phase) {
      if(phase == 6){
        useSystemSspi = true;
      }
      base.SetPhase(phase);
    }

    /// <summary>
    /// Each recognized option either returns its current value as text when the option asks for a
    /// value, or stores the parsed value and returns an empty string. Names not listed fall through
    /// to the base class. KeepQueue maps to state.IsSecure and StopOnToErrors to state.IsEnabled.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet option) {
      if(option.Is("KeepQueue")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsSecure, 553, 548) as string;
        }
        state.IsSecure = option.AsBool();
      }else if(option.Is("MaxHeaderLength")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetMaxHeaderLength(), 153, 148) as string;
        }
        SetMaxHeaderLength(option.AsInt());
      }else if(option.Is("AllowEmptyTo")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetAllowEmptyTo(), 387, 398) as string;
        }
        SetAllowEmptyTo(option.AsBool());
      }else if(option.Is("Hello")){
        if(option.IsValueRequest()){
          return PathAndCryptoSupport.JoinPaths<string, string>("", GetHelloName(), 382, 345);
        }
        SetHelloName(option.AsString());
      }else if(option.Is("StopOnBccErrors")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", stopOnBccErrors, 691, SessionBase.CodeAborted) as string;
        }
        stopOnBccErrors = option.AsBool();
      }else if(option.Is("StopOnToErrors")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsEnabled, 511, 498) as string;
        }
        state.IsEnabled = option.AsBool();
      }else if(option.Is("StopOnCcErrors")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", stopOnCcErrors, 64, 77) as string;
        }
        stopOnCcErrors = option.AsBool();
      }else if(option.Is("OtherHeaders")){
        if(option.IsValueRequest()){
          return GetMessageText();
        }
        SetOtherHeaders(option.AsRawText());
      }else if(option.Is("ReturnPath")){
        if(option.IsValueRequest()){
          return GetReturnPath();
        }
        SetReturnPath(option.AsRawText());
      }else if(option.Is("FoldHeaders")){
        if(option.IsValueRequest()){
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", foldHeaders, 267, 262) as string;
        }
        foldHeaders = option.AsBool();
      }else if(option.Is("AuthorizationIdentity")){
        if(option.IsValueRequest()){
          return PathAndCryptoSupport.JoinPaths<string, string>("", Suffix, 417, 390);
        }
        Suffix = option.AsString();
      }else if(option.Is("MessageIdAlgorithm")){
        if(option.IsValueRequest()){
          return state.Token;
        }
        state.Token = option.AsString();
      }else if(option.Is("SendRSET")){
        if(option.IsValueRequest()){
          return "" + sendRset;
        }
        sendRset = option.AsBool();
      }else{
        return base.ApplyConfigProperty(option);
      }
      return "";
    }

    public void Connect() {
      RunAction(ActionConnect);
    }

    public void Disconnect() {
      RunAction(ActionDisconnect);
    }

    /// <summary>Whether the connection uses SSL (any SSL start mode but 3, none).</summary>
    public bool GetUseSsl() {
      return GetSslStartMode() != 3;
    }

    /// <summary>SSL on: start mode 0 (automatic, implicit or STARTTLS as the server offers); off: 3.</summary>
    public void SetUseSsl(bool useSsl) {
      GetRecipient(useSsl ? 0 : 3);
    }

    /// <summary>
    /// Replaces the whole recipient list with one To entry for the address, then runs the EXPN
    /// action on it, so any recipients set before are lost.
    /// </summary>
    public void AddSignedElementId(string address) {
      ListClearer.ClearList<System.Collections.ArrayList>(state.Writer, '\u015A', '\u0109');
      SessionHandler.CollectState<System.Collections.ArrayList, object>(state.Writer, new DisplayText("", address, "", 0), 1016, 925);
      RunAction(ActionExpand);
    }

    /// <summary>
    /// Sends the queued message files in the directory over a single connection. An empty match
    /// list returns before connecting. A failure on one file ends the loop, and the finally block
    /// still disconnects and calls ThrowPendingErrors.
    /// </summary>
    public void SendQueuedFiles(string queueDir) {
      FileWrapper directory = new FileWrapper(queueDir);
      queueDir = directory.GetPathOrFallback();

      if(!directory.Exists()){
        throw new ConnectionException(202, TransferPump.ReplaceText<string, string, string>("Could not find QueueDir \"", queueDir, "\".", '\u02EA', '\u02E1'));
      }

      // QueuedMessageChecker decides which file names count as queued messages.
      string[] files = (string[])directory.GetFileNamesFiltered(new QueuedMessageChecker());
      if(files.Length == 0){
        return;
      }
      try {
        ConnectAndLogin();

        for(int index = 0; index < files.Length; index++){
          SendQueuedFile(queueDir, files[index]);
        }
      } finally {
        ForceDisconnect();
        ThrowPendingErrors();
      }
    }

    /// <summary>
    /// Replays one queue file written by SetLocalFilePath. The command lines up to and including
    /// DATA are sent one by one with their replies checked. The rest of the file, which already
    /// holds the headers, the body and the terminating dot line, is streamed raw. Reading happens
    /// on a .sending copy, which afterwards becomes .sent when KeepQueue is set, is removed
    /// otherwise, or is copied to .failed when sending did not finish.
    /// </summary>
    private void SendQueuedFile(string queueDir, string fileName) {
      ClearStatus();

      FileWrapper file = null;
      RandomAccessFile reader = null;

      // Adds a trailing separator when it is missing, so joining the file name gives a full path.
      if(!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(queueDir, FileWrapper.DirectorySeparator, 358, '\u017B')){
        queueDir = PathAndCryptoSupport.JoinPaths<string, string>(queueDir, FileWrapper.DirectorySeparator, 304, 279);
      }

      string path = PathAndCryptoSupport.JoinPaths<string, string>(queueDir, fileName, 315, 284);

      // baseName is the path without its extension; for example, q/msg1.queued gives q/msg1, and
      // the state files become q/msg1.sending and so on.
      string baseName = EncodingHelper.Substring(path, 0, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(path, ".", 243, '\u0088'));

      bool sent = false;
      try {
        file = new FileWrapper(path);

        if(!file.TryCopyTo(new FileWrapper(PathAndCryptoSupport.JoinPaths<string, string>(baseName, ".sending", 720, 759)))){
          throw new ConnectionException(306, TransferPump.ReplaceText<string, string, string>("Could not create file \"", baseName, ".sending\".", '\u0116', '\u011D'));
        }

        file = new FileWrapper(PathAndCryptoSupport.JoinPaths<string, string>(baseName, ".sending", 596, 627));
        reader = new RandomAccessFile(file.GetPathOrFallback(), "r");

        // On a live connection, RSET clears any transaction left by the previous file.
        if(sendRset){
          SendCommand("RSET");
        }
        string line;
        // The loop stops at the first line with no text, or right after the DATA line is sent,
        // which leaves the reader positioned at the message content.
        while(EncodeStream.GetStringLength<string>(line = reader.ReadLine(), 2, 53) > 0){
          SendCommand(line);

          if(TextHelper2.Matches<string, string>(line, "DATA", 252, 203)){
            break;
          }
        }

        // The chunk size follows the output buffer length, or SessionBase.MaxBufferSize when that
        // length is 0.
        byte[] buffer = new byte[GetOutBufferLength() == 0 ? SessionBase.MaxBufferSize : GetOutBufferLength()];
        int read;
        OnProgress(0);
        while((read = reader.ReadBytes(buffer, 0, buffer.Length)) > 0){
          SendRawRange(buffer, 0, read, 2);
        }
        OnFinished(0);

        // A null command is not logged; the reply loop then checks the server's answer to the
        // streamed message.
        SendCommand(null);

        sent = true;
      } catch(System.IO.IOException) {
        // By the time this exception propagates, the finally block has already copied the file to
        // .failed, because sent is still false.
        throw new ConnectionException(SessionBase.CodeReadError, "Could not read file.");
      } finally {
        try {
          if(reader != null){
            reader.Close();
          }
        } catch(System.IO.IOException) {
        }

        // sent is set only after the final reply was accepted, so any earlier exception leads to
        // the .failed branch.
        if(sent){
          if(state.IsSecure){
            if(!file.TryCopyTo(new FileWrapper(PathAndCryptoSupport.JoinPaths<string, string>(baseName, ".sent", 130, 165)))){
              throw new ConnectionException(306, TransferPump.ReplaceText<string, string, string>("Could not create file \"", baseName, ".sent\".", '\u01B2', '\u01B9'));
            }
          }else{
            if(!file.TryRemove()){
              throw new ConnectionException(304, "Could not delete file \"" + baseName + ".sending\".");
            }
          }
        }else{
          if(!file.TryCopyTo(new FileWrapper(baseName + ".failed"))){
            throw new ConnectionException(306, "Could not create file \"" + baseName + ".failed\".");
          }
        }
      }
    }

    /// <summary>
    /// Writes the current message to fileName as a replayable SMTP transaction instead of sending
    /// it, then copies it to a .queued name and returns the path. While the queue stream is open,
    /// Quit skips connecting, and every command goes to the file without waiting for replies.
    /// CloseQueueFile runs even if writing fails.
    /// </summary>
    public string SetLocalFilePath(string fileName) {
      FileWrapper file = FileWrapper.CreateForPath(fileName);
      string path = file.GetPathOrFallback();

      try {
        OpenQueueFile(path);
        Quit();
      } finally {
        CloseQueueFile();
      }

      // If target.queued cannot be created, the loop retries with the base name plus _0, _1 and so
      // on until attempt reaches 10000; for example, msg.eml tries msg.queued, then msg_0.queued.
      string target = EncodingHelper.Substring(path, 0, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(path, ".", 405, '\u01EE'));
      int attempt = 0;
      while(!file.TryCopyTo(new FileWrapper(PathAndCryptoSupport.JoinPaths<string, string>(target, ".queued", 409, 446))) && attempt < 10000){
        target = (string)Asn1BitString.JoinValues<object, object, object>(EncodingHelper.Substring(path, 0, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(path, ".", 357, '\u011E')), "_", attempt++, 544, 576);
      }
      return file.GetPathOrFallback();
    }

    public void ResetSession() {
      RunAction(ActionReset);
    }

    public virtual void Quit() {
      RunAction(ActionQuit);
    }

    public void SendSaml() {
      RunAction(ActionSendSaml);
    }

    public void SendSend() {
      RunAction(ActionSendSend);
    }

    public void SendSoml() {
      RunAction(ActionSendSoml);
    }

    /// <summary>
    /// Like AddSignedElementId, replaces the recipient list with this one address and runs VRFY;
    /// afterwards the list holds the server's reply instead, as SendVerify shows.
    /// </summary>
    public void AddVerifyRecipient(string address) {
      ListClearer.ClearList<System.Collections.ArrayList>(state.Writer, '\u00C6', '\u0095');
      SessionHandler.CollectState<System.Collections.ArrayList, object>(state.Writer, new DisplayText("", address, "", 0), 505, 412);
      RunAction(ActionVerify);
    }

    /// <summary>
    /// When a stream ends up set, LocalFilePath is cleared, so the stream rather than a file
    /// supplies the body.
    /// </summary>
    public void SetBodyStream(StreamWrapper stream) {
      SetLocalStream(stream);
      if(LocalStream != null){
        LocalFilePath = "";
      }
    }

    /// <summary>
    /// Sends a line without the reply loop of SendCommandWithData, only logging the sent text and
    /// the current ResponseText; ConnectAndLogin uses it to end a failed XOAUTH2 exchange.
    /// </summary>
    private void SendRawLine(string line) {
      OnMessage(0, line);
      SendFormatted(line, SessionBase.NewLine);
      OnMessage(1, ResponseText);
    }

    internal void SendCommand(string command) {
      SendCommandWithData(command, null);
    }

    /// <summary>
    /// The finally block restores normal logging even when the command fails.
    /// </summary>
    private void SendCredential(string command) {
      hideCommandInLog = true;
      try {
        SendCommand(command);
      } finally {
        hideCommandInLog = false;
      }
    }

    /// <summary>
    /// With an output stream, the command and a NewLine are written there and the method returns
    /// without reading any reply; write errors become code 304. Otherwise the command is sent and
    /// reply lines are read until a final one. A 1xx line keeps reading, a 2xx line ends the loop
    /// unless its fourth character is '-', a 3xx line ends it, and anything else, or an empty
    /// reply, throws code 161. For example, "250-SIZE 10240" keeps reading and "250 OK" returns.
    /// </summary>
    internal void SendCommandWithData(string command, StreamWrapper output) {
      if(command != null){
        OnMessage(0, hideCommandInLog ? "********" : command);
      }
      if(output != null){
        try {
          output.Write(EncodingHelper.EncodeDefault(PathAndCryptoSupport.JoinPaths<string, string>(command, SessionBase.NewLine, 626, 597)));
        } catch(System.IO.IOException ex) {
          throw new ConnectionException(304, ExceptionMessageReader.GetExceptionMessage<System.Exception>(ex, 380, SessionBase.CodeRecordError));
        }
        return;
      }

      SendFormatted(command, SessionBase.NewLine);

      while(true){
        OnMessage(1, ResponseText);

        bool failed = false;
        int length = EncodeStream.GetStringLength<string>(ResponseText, 684, 667);
        if(length > 0){
          switch(DotStuffedReader.CharAt<string>(ResponseText, 0, '\u01D6', 454)){
          case '1':
            break;
          case '2':
            // A bare code such as "250" with nothing after it counts as final.
            if(length <= 3){
              return;
            }
            // During EXPN, the text of each 2xx line after its first four characters goes to
            // OnWarning, so every expanded line reaches the listener.
            if(state.ItemCount == ActionExpand){
              OnWarning(EncodingHelper.SubstringFrom(ResponseText, 4));
            }
            if(DotStuffedReader.CharAt<string>(ResponseText, 3, '\u011E', 270) != '-'){
              return;
            }
            break;
          // 3xx replies such as 334 or 354 end the loop because the caller must now send the next
          // step.
          case '3':
            return;
          default:
            failed = true;
            break;
          }
        }else{
          failed = true;
        }

        if(failed){
          throw new ConnectionException(ProtocolErrorCode, "SMTP protocol error. " + ResponseText + ".");
        }

        AwaitResponse();
      }
    }

    private string ExtractAddress(string address) {
      int start = SocketSupport.IndexOfChar<string>(address, '<', 890, 828) + 1;
      int end = SocketSupport.IndexOfChar<string>(address, '>', 196, 130);

      if(end == -1){
        end = EncodeStream.GetStringLength<string>(address, 954, 909);
      }

      if(end - start > 256){
        end = start + 256;
      }

      return EncodingHelper.Substring(address, start, end);
    }

    private ElementList ParseHeaderList(string text) {
      ElementList list = new ElementList();
      MessageParser2.ParseLines(list, text);
      return list;
    }

    /// <summary>
    /// Returns the headers parsed from a rebuild that generates no new Date or Message-Id.
    /// </summary>
    public ElementList GetRecipients() {
      SetOverwriteFlag(false);

      return state.Reader;
    }

    public string GetHeaders() {
      SetOverwriteFlag(false);

      return headerText;
    }

    /// <summary>
    /// Headers are folded at MaxHeaderLength only when FoldHeaders is on; otherwise int.MaxValue is
    /// passed as the limit. Encoded headers pass the name and value separately to
    /// DecodeWithCharset, while plain ones pass the joined line to DecodeWord.
    /// </summary>
    private string FormatHeader(string name, string value, bool encode) {
      int maxLength = foldHeaders ? state.Index : int.MaxValue;
      if(encode){
        return timeoutWaiter.DecodeWithCharset(name, value, maxLength);
      }
      return timeoutWaiter.DecodeWord(PathAndCryptoSupport.JoinPaths<string, string>(name, value, 857, 894), maxLength);
    }

    /// <summary>
    /// Rebuilds headerText and the parsed state.Reader list from the message fields. SendMessageAs
    /// passes true, which generates a fresh Date and Message-Id for fields left at "*". GetHeaders
    /// and GetRecipients pass false, which reuses the values generated last. Bcc recipients never
    /// appear in these headers.
    /// </summary>
    public void SetOverwriteFlag(bool refresh) {
      // When OtherHeaders starts with a NewLine, the text after those two characters is used as
      // the complete header block, and no headers are generated.
      if(TextHelper2.Matches<string, string>(GetMessageText(), SessionBase.NewLine, 333, 373)){
        headerText = OpmlReader.SliceFrom<string>(GetMessageText(), 2, SessionBase.CodeRecordError, 289);
        state.Reader = ParseHeaderList(headerText);
        return;
      }

      TextBuffer3 builder = new TextBuffer3();

      string to = GetToAddress();
      if(EncodeStream.GetStringLength<string>(to, 623, 600) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("To: ", to, true), SessionBase.NewLine, 941, 906));
      }

      if(EncodeStream.GetStringLength<string>(state.Title, 701, 650) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("From: ", state.Title, true), SessionBase.NewLine, 404, 435));
      }

      // A Content-Type header is added only when a charset is set and OtherHeaders has no
      // content-type header of its own. A match counts only at position 0 or right after a
      // NewLine; for example, in "X-A: 1\r\ncontent-type: x" the match at 8 follows the NewLine at
      // 6, since 6 + 2 = 8.
      if(EncodeStream.GetStringLength<string>(timeoutWaiter.GetCharset(), 265, 318) > 0){
        int contentType = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(GetMessageText(), '\u0080', 155), "content-type:", 622, 518);
        bool present = contentType != -1 && (contentType <= 0 || HashKeySetter.FindLastIndex<string, string>(GetMessageText(), SessionBase.NewLine, contentType, 10, 96) + 2 == contentType);
        if(!present){
          builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("Content-Type: ", PathAndCryptoSupport.JoinPaths<string, string>("text/plain; charset=", timeoutWaiter.GetCharset(), 157, 186), false), SessionBase.NewLine, 89, 126));
        }
      }

      if(EncodeStream.GetStringLength<string>(state.Path, 951, 896) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("Subject: ", state.Path, true), SessionBase.NewLine, 780, 811));
      }

      if(EncodeStream.GetStringLength<string>(state.Name, 814, 793) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("Reply-To: ", state.Name, true), SessionBase.NewLine, 986, 1021));
      }

      // A dateValue of "*" means automatic: the date generated at the last refresh is reused, and
      // no Date header is written before the first refresh.
      string date = "";
      if(TextHelper2.Matches<string, string>(dateValue, "*", 331, 380)){
        if(refresh){
          state.Content = DateTimeHelper.GetRfc822Date();
        }

        if(EncodeStream.GetStringLength<string>(state.Content, 275, 292) > 0){
          date = state.Content;
        }
      }else{
        date = dateValue;
      }

      if(EncodeStream.GetStringLength<string>(date, 92, 107) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("Date: ", date, false), SessionBase.NewLine, 438, 401));
      }

      string messageId = "";
      if(TextHelper2.Matches<string, string>(messageIdValue, "*", 118, 65)){
        if(refresh){
          // The generated id is wrapped in angle brackets; GenerateIdOfLength gets 6 when
          // MessageIdAlgorithm equals md5 ignoring case, and 7 otherwise.
          Prefix = TransferPump.ReplaceText<string, string, string>("<", UniqueIdHelper.MergeEmailAddress(UniqueIdHelper.GenerateIdOfLength(this, EncodingHelper.EqualsIgnoreCaseText("md5", state.Token) ? 6 : 7), state.Title), ">", '\u00CD', '\u00C6');
        }

        if(EncodeStream.GetStringLength<string>(Prefix, 887, 832) > 0){
          messageId = Prefix;
        }
      }else{
        messageId = messageIdValue;
      }

      if(EncodeStream.GetStringLength<string>(messageId, 969, 1022) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("Message-Id: ", messageId, false), SessionBase.NewLine, 306, 277));
      }

      string cc = GetCcAddress();
      if(EncodeStream.GetStringLength<string>(cc, 652, 699) > 0){
        builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(FormatHeader("Cc: ", cc, true), SessionBase.NewLine, 84, 115));
      }

      // These two headers are written without FormatHeader, so they are neither folded nor
      // encoded.
      if(EncodeStream.GetStringLength<string>(returnReceipt, 453, 498) > 0){
        builder.AppendString(TransferPump.ReplaceText<string, string, string>("Return-Receipt-To: ", returnReceipt, SessionBase.NewLine, '\u001E', '\u0015'));
      }

      if(EncodeStream.GetStringLength<string>(dispositionTo, 228, 211) > 0){
        builder.AppendString(TransferPump.ReplaceText<string, string, string>("Disposition-Notification-To: ", dispositionTo, SessionBase.NewLine, '\u0082', '\u0089'));
      }

      // Priority, Importance and Sensitivity each emit a header only for values 1 to 3; the
      // default 0, or any other value, adds nothing.
      switch(LineCount){
      case 1:
        builder.AppendString("Priority: Normal\r\n");
        break;
      case 2:
        builder.AppendString("Priority: Urgent\r\n");
        break;
      case 3:
        builder.AppendString("Priority: Non-Urgent\r\n");
        break;
      }

      switch(state.Offset){
      case 1:
        builder.AppendString("Importance: High\r\n");
        break;
      case 2:
        builder.AppendString("Importance: Normal\r\n");
        break;
      case 3:
        builder.AppendString("Importance: Low\r\n");
        break;
      }

      switch(LineIndex){
      case 1:
        builder.AppendString("Sensitivity: Personal\r\n");
        break;
      case 2:
        builder.AppendString("Sensitivity: Private\r\n");
        break;
      case 3:
        builder.AppendString("Sensitivity: Company-Confidential\r\n");
        break;
      }

      // OtherHeaders are appended last, after all generated headers.
      if(GetMessageText().Length > 0){
        builder.AppendString(GetMessageText());
      }

      headerText = builder.ToText();
      state.Reader = ParseHeaderList(headerText);
    }

    /// <summary>
    /// Runs one mail transaction with the given verb: MAIL, SAML, SOML or SEND. When a queue stream
    /// is open in state.Format, every command and the message go to that file without replies;
    /// otherwise they go to the server.
    /// </summary>
    private void SendMailTransaction(string command) {
      // From must be set, or code 164 is thrown. At least one recipient of kind 0 (To) must exist
      // unless AllowEmptyTo is set, or code 165 is thrown.
      if(EncodeStream.GetStringLength<string>(state.Title, 945, 902) == 0){
        throw new ConnectionException(NoSenderErrorCode, "Please specify a sender (From).");
      }

      bool hasTo = false;
      for(int index = 0; index < state.Writer.GetCount(); index++){
        if(GetRecipient(index).GetCount() == 0){
          hasTo = true;
          break;
        }
      }

      if(!hasTo && !allowEmptyTo){
        throw new ConnectionException(NoRecipientErrorCode, "Please specify a recepient (To).");
      }

      // RSET is sent only on a live connection with SendRSET on, so a queue file never contains
      // it.
      if(state.Format == null && sendRset){
        SendCommand("RSET");
      }

      // MAIL FROM uses Return-Path when it is set, otherwise From, reduced by ExtractAddress to
      // the bare address.
      SendCommandWithData(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(command, " FROM: <", ExtractAddress(EncodeStream.GetStringLength<string>(state.Label, 429, 410) > 0 ? state.Label : state.Title), ">", '\u0170', 340), state.Format);

      for(int index = 0; index < state.Writer.GetCount(); index++){
        DisplayText recipient = GetRecipient(index);

        // Entries without an address are skipped; any text from GetSeparator is appended after the
        // closing bracket, preceded by a space.
        if(EncodeStream.GetStringLength<string>(recipient.GetFragment(), 680, 671) == 0){
          continue;
        }
        try {
          string options = EncodeStream.GetStringLength<string>(recipient.GetSeparator(), 667, 684) > 0 ? PathAndCryptoSupport.JoinPaths<string, string>(" ", recipient.GetSeparator(), 954, 925) : "";
          SendCommandWithData(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("RCPT TO: <", recipient.GetFragment(), ">", options, ']', 121), state.Format);
        } catch(ConnectionException ex) {
          // A rejected recipient stops the transaction according to its kind: 0 (To) follows
          // StopOnToErrors, 1 (Cc) StopOnCcErrors, 2 (Bcc) StopOnBccErrors, and any other kind
          // always stops. When not stopping, the error is passed to ReportResult and the next
          // recipient is tried.
          int kind = recipient.GetCount();
          bool stop = (kind != 0 || state.IsEnabled) && (kind != 1 || stopOnCcErrors) && (kind != 2 || stopOnBccErrors);
          if(!stop){
            ReportResult(ex);
          }else{
            throw;
          }
        }
      }

      SendCommandWithData("DATA", state.Format);
      // The extra NewLine after the header text separates the headers from the body.
      SendStringFrom(PathAndCryptoSupport.JoinPaths<string, string>(GetHeaders(), SessionBase.NewLine, 184, 159), state.Format);

      byte[] body = GetBodyBytes();

      long fileSize = GetFileSize();
      // The total size is the in-memory body plus the local file; for example, 1000 body bytes and
      // a 4000-byte file give 5000 for progress percent. When both are empty, no body is written
      // and no progress events fire.
      long total = fileSize + body.Length;
      if(total != 0L){
        Chunks[0].total = total;
        BytesReceived = 0L;

        OnProgress(0);

        ByteBuffer5 buffer = new ByteBuffer5().SetBytes(body) as ByteBuffer5;
        // The in-memory body goes through MailHeaderCodec.DotStuff before it is written; the local
        // file is then appended through WriteFileRangeTo.
        WriteFromStream(MailHeaderCodec.DotStuff(buffer).ToArray(), 2, state.Format);
        if(fileSize != 0L){
          WriteFileRangeTo(LocalFilePath, 2, 1, false, state.Format);
        }

        OnFinished(0);
      }

      // A NewLine and then the "." line end the DATA section; on a live connection, the reply to
      // it is checked like any other.
      SendStringFrom(SessionBase.NewLine, state.Format);
      SendCommandWithData(".", state.Format);
    }

    /// <summary>
    /// Refreshes the headers first, so Date and Message-Id values left at "*" are new for each
    /// message, then maps the action to its verb; ActionQuit maps to MAIL.
    /// </summary>
    private void SendMessageAs(int action) {
      SetOverwriteFlag(true);
      switch(action){
      case ActionSendSoml:
        SendMailTransaction("SOML");
        break;
      case ActionSendSaml:
        SendMailTransaction("SAML");
        break;
      case ActionSendSend:
        SendMailTransaction("SEND");
        break;
      case ActionQuit:
        SendMailTransaction("MAIL");
        break;
      }
    }

    private void SendExpand() {
      SendCommand(timeoutWaiter.DecodeWithCharset("EXPN ", GetToAddress(), state.Index));
    }

    /// <summary>
    /// After VRFY, the recipient list is replaced by one entry holding the server's reply text, so
    /// callers read the result from GetRecipientList or GetRecipient(0).
    /// </summary>
    private void SendVerify() {
      SendCommand(timeoutWaiter.DecodeWithCharset("VRFY ", GetToAddress(), state.Index));
      ListClearer.ClearList<System.Collections.ArrayList>(state.Writer, '\u02FF', '\u02AC');
      state.Writer.Add(new DisplayText("", ResponseText, "", 0));
    }

    /// <summary>
    /// Clears the message fields, including the recipients, and sets Date and Message-Id back to
    /// "*"; the user, password, hello name and other connection settings are untouched.
    /// </summary>
    protected internal virtual void ResetMessageFields() {
      Prefix = "";
      state.Content = "";
      state.Label = "";
      returnReceipt = "";
      dispositionTo = "";
      LocalFilePath = "";
      Scheme = "";
      otherHeaders = "";
      state.Path = "";
      state.Name = "";
      state.Title = "";

      messageIdValue = "*";
      dateValue = "*";

      LineCount = 0;
      state.Offset = 0;
      LineIndex = 0;
      ListClearer.ClearList<System.Collections.ArrayList>(state.Writer, '\u018B', '\u01D8');
    }

    internal override void UpdateState() {
      negotiationMode = 3;
    }

    /// <summary>
    /// Connects, negotiates SSL according to the start mode, greets with EHLO or HELO and
    /// authenticates according to Phase; it returns at once when already connected. Any
    /// ConnectionException disconnects before being rethrown, so a failed login leaves no open
    /// session.
    /// </summary>
    private void ConnectAndLogin() {
      if(IsSessionConnected()){
        return;
      }

      // An empty Hello name falls back to NetworkHelper.ReadStatusText().
      string hello = helloName;
      if(EncodeStream.GetStringLength<string>(helloName, 482, 469) == 0){
        hello = NetworkHelper.ReadStatusText();
      }

      OnMessage(2, "Connecting to mail server.");

      GenerateKeyParameters();
      bool greeted = false;
      try {
        int mode = GetStartMode();
        // Start mode 0 on the port set in the constructor becomes mode 2, where the greeting is
        // read and HELO is sent in plain text before BeginSsl; greeted then stops the greeting
        // from being read a second time. Modes 0 and 1 call BeginSsl before the greeting, and mode
        // 3 uses no SSL.
        if(mode == 0 && GetPortNumber() == StatusIdle){
          mode = 2;
        }
        switch(mode){
        case 0:
          BeginSsl();
          break;
        case 2:
          SendCommand(null);
          greeted = true;
          SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("HELO ", hello, 26, 61));
          SendCommand("");
          BeginSsl();
          break;
        case 1:
          BeginSsl();
          break;
        case 3:
          break;
        }

        if(!greeted){
          SendCommand(null);
        }

        bool useHelo = true;

        // EHLO is tried first when UseEhlo is on; a rejected EHLO falls back to HELO, and so does
        // UseEhlo off.
        if(useEhlo){
          try {
            SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("EHLO ", hello, 761, 734));

            useHelo = false;
          } catch(ConnectionException) {
          }
        }

        if(useHelo){
          SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("HELO ", hello, 175, 136));
        }

        MultiFormatCodec codec = new MultiFormatCodec(null, syncObject);
        codec.Mode = 1;
        codec.SetBase64LineBreak(false);

        // Phase picks the mechanism: 0 is AUTH LOGIN, used only when both user and password are
        // set, 1 is CRAM-MD5, 2 NTLM, 4 PLAIN, 6 GSSAPI and 7 XOAUTH2. Any other value skips
        // authentication.
        switch(Phase){
        case 0:
          if(EncodeStream.GetStringLength<string>(authUser, 200, 255) > 0 && EncodeStream.GetStringLength<string>(state.Description, 695, 640) > 0){
            SendCommand("AUTH LOGIN");
            // The user and the password are each encoded by the codec, with line breaks off, and
            // sent through SendCredential so they stay out of the log.
            codec.SetInputBytes(EncodingHelper.EncodeDefault(authUser));
            codec.RunOperation(2);
            SendCredential(EncodingHelper.DecodePlatformText(codec.GetOutputBytes()));
            codec.SetInputBytes(EncodingHelper.EncodeDefault(state.Description));
            codec.RunOperation(2);
            SendCredential(EncodingHelper.DecodePlatformText(codec.GetOutputBytes()));
          }
          break;
        case 1:
          SendCommand("AUTH CRAM-MD5");
          // The challenge is the reply text after its first space; for example, "334 abc" gives
          // "abc".
          string challenge = EncodingHelper.SubstringFrom(ResponseText, ConnectionHandlerBase2.FindTextIndex<string, string>(ResponseText, " ", 160, 200) + 1);
          SendCredential(EncodingHelper.DecodePlatformText(ComputeSignature(EncodingHelper.EncodeDefault(challenge), authUser, state.Description)));
          break;
        case 2:
          // NTLM takes two round trips: the first message goes out with AUTH NTLM, and the second
          // is built from the server's reply.
          SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("AUTH NTLM ", BuildAuthHeader("NTLM", authUser, state.Description, GetRemoteHostText(), ""), 911, 936));
          SendCommand(BuildAuthHeader("NTLM", authUser, state.Description, GetRemoteHostText(), EncodingHelper.SubstringFrom(ResponseText, ConnectionHandlerBase2.FindTextIndex<string, string>(ResponseText, " ", 442, 466))));
          break;
        case 6:
          // A null or empty Kerberos SPN defaults to SMTP/ followed by the remote host.
          string servicePrincipal = GetKerberosSpn();
          if(!(servicePrincipal != null && EncodeStream.GetStringLength<string>(servicePrincipal, 957, 906) != 0)){
            servicePrincipal = PathAndCryptoSupport.JoinPaths<string, string>("SMTP/", GetRemoteHostText(), 903, 928);
          }

          SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("AUTH GSSAPI ", BuildAuthHeader("Kerberos", authUser, state.Description, servicePrincipal, ""), 530, 565));
          SendCommand(BuildSealedAuth(EncodingHelper.SubstringFrom(ResponseText, ConnectionHandlerBase2.FindTextIndex<string, string>(ResponseText, " ", 565, 605) + 1), authUser));
          break;
        case 7:
          BearerAuthenticator bearer = new BearerAuthenticator();
          bearer.SetSessionId(1);

          SendCredential(PathAndCryptoSupport.JoinPaths<string, string>("AUTH XOAUTH2 ", bearer.BuildResponse(authUser, state.Description, Suffix), 714, 749));
          // A 334 reply to XOAUTH2 carries a base64 error message. It is decoded, an empty line
          // ends the exchange, and code 161 is thrown with the decoded text.
          if(TextHelper2.Matches<string, string>(ResponseText, "334 ", 643, 699)){
            string error = EncodingHelper.SubstringFrom(ResponseText, 4);
            error = (string)EnumParser.TrimText<string>(error, 85, 95);
            error = EncodingHelper.DecodePlatformText(EncodingHelper.DecodeBase64ToBytes(error));

            SendRawLine(SessionBase.NewLine);

            throw new ConnectionException(ProtocolErrorCode, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + error + ".");
          }
          break;
        case 4:
          LoginAuthenticator plain = new LoginAuthenticator();
          plain.SetSessionId(1);

          SendCredential("AUTH PLAIN " + plain.BuildResponse(authUser, state.Description, Suffix));
          break;
        }
      } catch(ConnectionException) {
        ForceDisconnect();

        throw;
      }
    }

    /// <summary>
    /// Sends QUIT and closes the socket, ignoring failures of either step, so it can run from
    /// finally blocks; it does nothing when no session is connected.
    /// </summary>
    private void ForceDisconnect() {
      if(!IsSessionConnected()){
        return;
      }
      try {
        OnMessage(2, "Forcing disconnection from SMTP server.");
        SendCommand("QUIT");
      } catch(System.Exception) {
      }
      try {
        ToggleConnection(false);
      } catch(System.Exception) {
      }
    }

    internal void ClearStatus() {
      MarkComplete();
    }

    /// <summary>
    /// True when no RunAction is in progress; GetStatus returns the code of the running action.
    /// </summary>
    public bool IsIdle() {
      return state.ItemCount == 0;
    }

    /// <summary>
    /// Runs one action at a time. Under syncObject it throws code 166 if another action runs, and
    /// otherwise records the action in state.ItemCount; the work itself runs outside the lock.
    /// Afterward it disconnects unless the session was connected before or the action was Connect.
    /// It then rethrows lastError, first closing the connection when that error has code 201, and
    /// resets ItemCount to 0 under the lock in every case.
    /// </summary>
    protected internal void RunAction(int action) {
      // Action 0 calls AbortInternal instead of starting work, without taking the lock or changing
      // the busy flag.
      if(action == 0){
        AbortInternal();
        return;
      }

      object sync;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = syncObject, '\u01AC', 389);
      try {
        if(state.ItemCount != 0){
          throw new ConnectionException(BusyErrorCode, "Busy performing current action.");
        }

        ClearStatus();

        state.ItemCount = action;
      } finally {
        ResponseWrapper.ReleaseLock<object>(sync, '\u0107', 256);
      }

      bool keepConnection = IsSessionConnected() || action == ActionConnect;
      try {
        switch(action){
        case ActionQuit:
        case ActionSendSaml:
        case ActionSendSoml:
        case ActionSendSend:
          // The send actions skip connecting while a queue stream is open, so the transaction is
          // written to the file.
          if(state.Format == null){
            ConnectAndLogin();
          }
          SendMessageAs(action);
          break;
        case ActionConnect:
          ConnectAndLogin();
          break;
        case ActionDisconnect:
          ForceDisconnect();
          break;
        case ActionReset:
          ResetMessageFields();
          break;
        case ActionExpand:
          ConnectAndLogin();
          SendExpand();
          break;
        case ActionVerify:
          ConnectAndLogin();
          SendVerify();
          break;
        case ActionSendHello:
          ConnectAndLogin();
          if(EncodeStream.GetStringLength<string>(hostCommand, 656, 679) > 0){
            SendCommand(hostCommand);
          }
          break;
        }
      } finally {
        ConnectionException error = lastError as ConnectionException;
        if(!keepConnection){
          ForceDisconnect();
        }

        MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = syncObject, '\u021D', 564);
        try {
          try {
            if(error != null){
              if(error.ReadErrorCode() == 201){
                ToggleConnection(false);
              }

              throw error;
            }
          } finally {
            state.ItemCount = 0;
          }
        } finally {
          System.Threading.Monitor.Exit(sync);
        }

        // ThrowPendingErrors is reached only when no lastError was thrown above.
        ThrowPendingErrors();
      }
    }

    public int GetStatus() {
      return state.ItemCount;
    }

    public DisplayText GetRecipient(int index) {
      EnsureRecipient(index);

      return state.Writer.GetAt(index) as DisplayText;
    }

    /// <summary>
    /// Indexes outside the list throw code 202; a null slot gets a blank DisplayText inserted at
    /// that index.
    /// </summary>
    internal void EnsureRecipient(int index) {
      if(index < 0 || index >= state.Writer.GetCount()){
        throw new ConnectionException(202, "Invalid MessageRecipientIndex");
      }

      if(state.Writer.GetAt(index) == null){
        state.Writer.InsertBefore(new DisplayText(), index);
      }
    }

    public ElementList GetRecipientList() {
      return state.Writer;
    }

    public void SetAuthUser(string value) {
      authUser = value != null ? value : "";
    }

    public string GetAuthUser() {
      return authUser;
    }

    public void SetPassword(string value) {
      state.Description = value != null ? value : "";
    }

    public string GetPassword() {
      return state.Description;
    }

    public string GetHostName() {
      return GetRemoteHostText();
    }

    public void SetHeaderTextChecked(string value) {
      base.SetHeaderText(value);
    }

    /// <summary>
    /// Returns the same value that the constructor sets through SetPortNumber and that
    /// ConnectAndLogin compares when choosing the start mode.
    /// </summary>
    public int GetConnectionState() {
      return GetPortNumber();
    }

    public void SetTimeout5(int value) {
      base.SetPortNumber(value);
    }

    public string GetFrom() {
      return state.Title;
    }

    public void SetFrom(string value) {
      state.Title = value != null ? value : "";
    }

    /// <summary>
    /// To, Cc and Bcc share state.Writer and are told apart by kinds 0, 1 and 2; each setter passes
    /// only its own kind to ReplaceEntries, and each getter joins the names of that kind.
    /// </summary>
    public void SetToAddress(string value) {
      TypeSignatureParser.ReplaceEntries(state.Writer, value != null ? value : "", 0);
    }

    public string GetToAddress() {
      return TypeSignatureParser.JoinNames(state.Writer, 0);
    }

    public void SetCcAddress(string value) {
      TypeSignatureParser.ReplaceEntries(state.Writer, value != null ? value : "", 1);
    }

    public string GetCcAddress() {
      return TypeSignatureParser.JoinNames(state.Writer, 1);
    }

    public void SetBccAddress(string value) {
      TypeSignatureParser.ReplaceEntries(state.Writer, value != null ? value : "", 2);
    }

    public string GetBccAddress() {
      return TypeSignatureParser.JoinNames(state.Writer, 2);
    }

    public string GetReturnPath() {
      return state.Label;
    }

    public void SetReturnPath(string value) {
      state.Label = EncodingHelper.NullToEmptyString(value);
    }

    public string GetReplyTo() {
      return state.Name;
    }

    public void SetReplyTo(string value) {
      state.Name = value != null ? value : "";
    }

    /// <summary>
    /// While Date is "*", returns the date generated at the last send, or "*" when none has been
    /// generated yet.
    /// </summary>
    public string GetDate() {
      if(TextHelper2.Matches<string, string>(dateValue, "*", 988, 1003) && EncodeStream.GetStringLength<string>(state.Content, 707, 756) > 0){
        return state.Content;
      }
      return dateValue;
    }

    public void SetDate(string value) {
      dateValue = value;
    }

    public string GetSubject() {
      return state.Path;
    }

    public void SetSubject(string value) {
      state.Path = value != null ? value : "";
    }

    public virtual string GetMessageText() {
      return otherHeaders;
    }

    public void SetOtherHeaders(string value) {
      SetHeaderText(value);
    }

    protected internal string GetMessageTextRaw() {
      return otherHeaders;
    }

    protected internal void SetHeaderText(string value) {
      otherHeaders = TransferConnection.AddSignedElementId(value);
    }

    /// <summary>
    /// The body is kept either as text in Scheme or as bytes in state.Payload. A null Payload means
    /// the text is current; it is then encoded on first use with the session charset, falling back
    /// to empty bytes if encoding fails.
    /// </summary>
    public byte[] GetBodyBytes() {
      if(state.Payload == null){
        try {
          state.Payload = timeoutWaiter.EncodeString(Scheme);
        } catch(ConnectionException) {
          state.Payload = SessionBase.emptyBytes;
        }
      }

      return state.Payload;
    }

    public void SetBodyBytes(byte[] value) {
      state.Payload = value;
    }

    /// <summary>
    /// Decodes the byte body with the session charset, falling back to platform text; the stored
    /// text is returned only when Payload is null.
    /// </summary>
    public string GetBodyText() {
      if(state.Payload != null){
        try {
          return EncodingHelper.DecodeWithCharset(state.Payload, timeoutWaiter.GetCharset());
        } catch(ConnectionException) {
          return EncodingHelper.DecodePlatformText(state.Payload);
        }
      }

      return Scheme;
    }

    /// <summary>
    /// Setting text discards the bytes, so GetBodyBytes encodes the new text again.
    /// </summary>
    public void SetBodyText(string value) {
      Scheme = value != null ? value : "";

      state.Payload = null;
    }

    public string GetHelloName() {
      return helloName;
    }

    public void SetHelloName(string value) {
      helloName = value != null ? value : "";
    }

    public bool GetAllowEmptyTo() {
      return allowEmptyTo;
    }

    public void SetAllowEmptyTo(bool value) {
      allowEmptyTo = value;
    }

    public int GetMaxHeaderLength() {
      return state.Index;
    }

    /// <summary>
    /// Negative values become 0.
    /// </summary>
    public void SetMaxHeaderLength(int value) {
      state.Index = value > 0 ? value : 0;
    }

    /// <summary>
    /// Stores the command and runs ActionSendHello, which connects if needed and sends the command
    /// when it is non-empty.
    /// </summary>
    public void SetHostName(string value) {
      hostCommand = value != null ? value : "";
      RunAction(ActionSendHello);
    }

    public bool GetUseEhlo() {
      return useEhlo;
    }

    public void SetUseEhlo(bool value) {
      useEhlo = value;
    }

    /// <summary>
    /// Opens path as a buffered write stream in state.Format, closing any earlier stream first; I/O
    /// errors become ConnectionException with the record error code.
    /// </summary>
    private void OpenQueueFile(string path) {
      object sync;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = syncObject, '\u02BB', 658);
      try {
        try {
          CloseQueueFile();
          state.Format = (StreamWrapper)(System.IO.Stream)new BufferedStream((System.IO.Stream)(StreamWrapper)new FileWriteStream(path));
        } catch(System.IO.IOException ex) {
          throw new ConnectionException(SessionBase.CodeRecordError, ExceptionMessageReader.GetExceptionMessage<System.Exception>(ex, 910, 989));
        }
      } finally {
        System.Threading.Monitor.Exit(sync);
      }
    }

    /// <summary>
    /// Flushes and drops the queue stream. Flush errors are ignored and Format is cleared in every
    /// case, so later actions use the live connection again.
    /// </summary>
    private void CloseQueueFile() {
      object sync;
      MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = syncObject, '\u00EB', 194);
      try {
        if(state.Format != null){
          try {
            state.Format.Flush();
          } catch(System.IO.IOException) {
          } finally {
            state.Format = null;
          }
        }
      } finally {
        ResponseWrapper.ReleaseLock<object>(sync, '\u02AC', 683);
      }
    }

    public void SetPriority(int value) {
      LineCount = value;
    }

    public int GetPriority() {
      return LineCount;
    }

    public void SetSensitivity(int value) {
      LineIndex = value;
    }

    public int GetSensitivity() {
      return LineIndex;
    }

    public string GetReturnReceipt() {
      return returnReceipt;
    }

    public void SetReturnReceipt(string value) {
      returnReceipt = EncodingHelper.NullToEmptyString(value);
    }

    public int GetImportance() {
      return state.Offset;
    }

    public void SetImportance(int value) {
      state.Offset = value;
    }

    /// <summary>
    /// While Message-Id is "*", returns the id generated at the last send, if there is one.
    /// </summary>
    public string GetMessageId() {
      if(TextHelper2.Matches<string, string>(messageIdValue, "*", 611, 596) && EncodeStream.GetStringLength<string>(Prefix, 100, 83) > 0){
        return Prefix;
      }
      return messageIdValue;
    }

    /// <summary>
    /// null, empty and "*" are stored as given, with "*" meaning generate at send time. Other
    /// values lose their leading '&lt;' and trailing '&gt;' characters, are merged with From by
    /// MergeEmailAddress, and are wrapped in one pair of brackets; for example,
    /// "&lt;&lt;abc&gt;&gt;" is first reduced to "abc".
    /// </summary>
    public void SetMessageId(string value) {
      bool keep = value == null || EncodeStream.GetStringLength<string>(value, 146, 165) <= 0 || TextHelper2.Matches<string, string>(value, "*", 31, 40);
      if(!keep){
        int start = 0;
        int end = EncodeStream.GetStringLength<string>(value, 210, 229);
        while(start < EncodeStream.GetStringLength<string>(value, 90, 109) && DotStuffedReader.CharAt<string>(value, start, '\u01AF', 447) == '<'){
          start++;
        }
        while(end > start && DotStuffedReader.CharAt<string>(value, end - 1, '\u03DD', 973) == '>'){
          end--;
        }

        value = EncodingHelper.Substring(value, start, end);
        value = "<" + UniqueIdHelper.MergeEmailAddress(value, state.Title) + ">";
      }

      messageIdValue = value;
    }

    public string GetDispositionTo() {
      return dispositionTo;
    }

    public void SetDispositionTo(string value) {
      dispositionTo = EncodingHelper.NullToEmptyString(value);
    }

    public override void OnMessageReceived(string name, int code, string text, string extra) {
      if(state.Context != null){
        state.Context.WriteRecord(name, code, text);
      }
    }

    /// <summary>
    /// Code 0 is logged as connected; any other code is passed as error 162 to ReportResult rather
    /// than thrown. OnClosed below follows the same pattern.
    /// </summary>
    public override void OnError(int code, string description) {
      if(code == 0){
        OnMessage(2, "Connected.");
      }else{
        ReportResult(new ConnectionException(ConnectionErrorCode, "Error communicating with server."));
      }
    }

    public override void OnClosed(int code, string description) {
      if(code == 0){
        OnMessage(2, "Disconnected.");
      }else{
        ReportResult(new ConnectionException(ConnectionErrorCode, "Error communicating with server."));
      }
    }

    public override void OnProgress(int direction) {
      if(state.Context != null){
        state.Context.RemoveColumn(direction);
      }
    }

    /// <summary>
    /// The percent comes from Chunks[index], whose total SendMailTransaction sets before writing
    /// the body.
    /// </summary>
    public override void OnDataBlock(int index, long offset, byte[] data) {
      if(state.Context != null){
        state.Context.WriteRange(index, offset, Chunks[index].GetPercent(offset));
      }
    }

    public override void OnFinished(int direction) {
      if(state.Context != null){
        state.Context.ClearRow(direction);
      }
    }

    public override void OnResult(int code, string text) {
      if(state.Context != null){
        state.Context.OnResult(code, text);
      }
    }

    public override void OnMessage(int direction, string text) {
      if(state.Context != null){
        state.Context.SetColumn(direction, text);
      }
    }

    public virtual void OnWarning(string text) {
      if(state.Context != null){
        state.Context.FlushRows(text);
      }
    }

    /// <summary>
    /// Platform-encoded reply-code prefixes 220 and 250.
    /// </summary>
    protected internal static byte[] ServiceReadyBytes = EncodingHelper.EncodePlatformText("220");
    protected internal static byte[] OkReplyBytes = EncodingHelper.EncodePlatformText("250");
    protected internal static byte[] EmptyBytes = EncodingHelper.EncodePlatformText("");
  }
}
