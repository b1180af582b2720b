/*
 * SNPP paging client built on TransferConnection. Every public action (connect, disconnect, send
 * page, reset fields, raw command) goes through RunAction. RunAction allows one action at a time
 * by checking and setting actionState under syncObject, and it clears the state and rethrows
 * pending errors afterwards. Sending a page connects first if needed, issuing an optional LOGI and
 * CALL, then PAGE, the text via MESS or DATA, and SEND; SendCommand checks each against the
 * server's reply codes. Progress and errors are forwarded to an INodeWriter when the settings
 * object implements one.
 */
using System;
namespace QuadeRix {
internal class SnppPagerClient : TransferConnection {
public const int ProtocolErrorCode = 321;
public const int ConnectionErrorCode = 322;
public const int BusyErrorCode = 323;
    public const int PagerIdMissingCode = 324;
 private const int ActionNone = 0;
 private const int ActionConnect = 1;
 private const int ActionDisconnect = 2;
 private const int ActionSendPage = 3;
 private const int ActionReset = 4;
 private const int ActionSendCommand = 5;
 private const int MessageSent = 0;
 private const int MessageReceived = 1;
 private const int MessageInfo = 2;
 private const int DefaultPort = 444;
 private int actionState;
 private string pendingCommand;
 private string loginId;
 /// <summary>
 /// Value is the pager id, Path the message text, Name the CALL argument, Enabled the single-line
 /// mode and Writer the event sink.
 /// </summary>
 private MelmeTro.DatabaseOps.SetTemplate.TemplateRecord pagerState;
public SnppPagerClient(object aa, object ac) : base(aa, ac) {
		pagerState = new MelmeTro.DatabaseOps.SetTemplate.TemplateRecord();
		actionState = 0;
		pendingCommand = "";
this.pagerState.Name = "";
loginId = "";
    this.pagerState.Path = "";
    this.pagerState.Value = "";
this.pagerState.Enabled = false;
this.pagerState.Writer = null;
if (aa is INodeWriter)
{
this.pagerState.Writer = (INodeWriter) aa;
}
this.SetLineEnd(SessionBase.crLfBytes);
SetOverwriteFlag(true);
try {
// A failure setting the default port 444 is ignored, so construction still succeeds.
SetPortNumber(DefaultPort);
} catch (ConnectionException) {
	}
ResetFields();
	}
public override void SetSettingsObject(object aa) {
if (aa is INodeWriter)
{
this.pagerState.Writer = (INodeWriter) aa;
}
base.SetSettingsObject(aa);
	}
protected internal override string ApplyConfigProperty(OptionSet aa) {
// A value request returns the current setting as text; otherwise the option is applied and an
// empty string is returned.
if (aa.Is("SingleLineMessage"))
{
if (aa.IsValueRequest())
{
return "" + this.pagerState.Enabled;
}
this.pagerState.Enabled = aa.AsBool();
}
 else if (aa.Is("LoginId"))
{
if (aa.IsValueRequest())
{
return loginId;
}
loginId = aa.AsString();
}
 else
{
return base.ApplyConfigProperty(aa);
}
return "";
	}
public void GenerateKeyParameters() {
BeginAction(1);
	}
public void HasPendingWrite() {
BeginAction(2);
	}
public void GetTimeoutValue() {
BeginAction(4);
	}
public void GetSigningCertificate() {
BeginAction(3);
	}
internal void SendCommand(string aa) {
bool ac;
if (aa != null)
{
OnMessage(0, aa);
}
SendFormatted(aa, SessionBase.NewLine);
ac = false;
// A reply starting with '1' is read past, and '2' ends the command unless it matches "214".
// Replies starting with '3', '8' or '9' end it, and anything else, including an empty reply,
// throws code 321.
for (;;)
{
OnMessage(1, ResponseText);
int ad = ResponseText != null ? ResponseText.Length : 0;
if (ad > 0)
{
switch (ResponseText[0])
{
case '1':
break;
case '2':
if (!TextHelper2.Matches<string, string>(ResponseText, "214", 568, 512))
{
return;
}
break;
case '3':
case '8':
case '9':
return;
default:
ac = true;
break;
}
}
 else
{
ac = true;
}
if (ac)
{
throw new ConnectionException(321, "SNPP protocol error. " + ResponseText + ".");
}
// Fetches the next reply before the loop checks it again.
AwaitResponse();
}
}
private void SendPage() {
if (string.IsNullOrEmpty(this.pagerState.Value))
{
throw new ConnectionException(PagerIdMissingCode, "Please specify a pagerId.");
}
this.SendCommand("PAGE " + this.pagerState.Value);
// Single-line mode sends the text with MESS; otherwise DATA is followed by the text and a lone "."
// line that ends it.
bool aa = !this.pagerState.Enabled;
if (!aa)
{
this.SendCommand("MESS " + this.pagerState.Path);
}
 else
{
this.SendCommand("DATA");
this.SendCommand(this.pagerState.Path + "\r\n.");
}
this.SendCommand("SEND");
	}
private void ResetFields() {
this.pagerState.Value = "";
this.pagerState.Path = "";
this.pagerState.Name = "";
pendingCommand = "";
	}
private void ConnectToServer() {
if (!this.IsSessionConnected())
{
OnMessage(2, "Connecting to SNPP server.");
base.GenerateKeyParameters();
try {
// With null, no outgoing message is reported before the reply is checked.
this.SendCommand(null);
if (!string.IsNullOrEmpty(this.loginId))
{
this.SendCommand("LOGI " + this.loginId);
}
if (!string.IsNullOrEmpty(this.pagerState.Name))
{
this.SendCommand("CALL " + this.pagerState.Name);
}
} catch (ConnectionException aa) {
// On failure the connection is dropped, any error from that is ignored, and the original exception
// is rethrown.
try {
Disconnect();
} catch (ConnectionException) {
}
throw aa;
}
}
	}
private void Disconnect() {
bool aa = !(this.IsSessionConnected());
if (!aa)
{
try {
OnMessage(2, "Forcing disconnection from SNPP server.");
// ToggleConnection(false) runs even when QUIT fails.
this.SendCommand("QUIT");
} finally {
ToggleConnection(false);
}
}
	}
public bool HasValidHeader() {
bool aa = actionState == 0;
		return aa;
	}
public void BeginAction(int aa) {
RunAction(aa);
	}
private void RunAction(int aa) {
bool ad = !(aa == 0);
if (!ad)
{
// Action 0 aborts whatever is running instead of starting anything.
AbortAction();
}
 else
{
object ae;
System.Threading.Monitor.Enter(ae = ((SessionBase) this).syncObject);
try {
ad = actionState == 0;
if (!ad)
{
// Only one action may run at a time; a second caller gets code 323.
throw new ConnectionException(BusyErrorCode, "Busy performing current action.");
}
MarkComplete();
actionState = aa;
} finally {
System.Threading.Monitor.Exit(ae);
}
try {
switch (aa)
{
case 3:
ConnectToServer();
SendPage();
break;
case 1:
ConnectToServer();
break;
case 2:
Disconnect();
break;
case 4:
ResetFields();
break;
case 5:
if (!string.IsNullOrEmpty(pendingCommand))
{
this.SendCommand(pendingCommand);
}
break;
}
} finally {
System.Threading.Monitor.Enter(ae = ((SessionBase) this).syncObject);
try {
try {
if (((SessionBase) this).lastError != null)
{
// An error with code 201 also drops the connection before pending errors are rethrown.
if (((SessionBase) this).lastError.ReadErrorCode() == 201)
{
try {
SwitchConnection(false, false);
} catch (ConnectionException) {
}
}
((SessionBase) this).ThrowPendingErrors();
}
} finally {
// Cleared in a finally block, so a failed action never leaves the client marked busy.
actionState = 0;
ThrowPendingErrors();
}
} finally {
System.Threading.Monitor.Exit(ae);
}
}
}
	}
public int GetActionState() {
int aa = actionState;
		return aa;
	}
public string GetLocalFilePath() {
string aa = this.GetRemoteHostText();
		return aa;
	}
public void SendRaw(string aa) {
try {
SetHostText(aa);
} catch (ConnectionException ad) {
Exception ac = ad;
throw (ConnectionException) ac;
}
	}
public int GetTargetFilePath() {
int aa = GetPortNumber();
		return aa;
	}
public void ConnectWithTimeout(int aa) {
SetPortNumber(aa);
	}
public string CloseStreams() {
string aa = this.pagerState.Value;
		return aa;
	}
public void SetPagerId(string aa) {
// Setters map null to "", so the IsNullOrEmpty checks and command concatenation always see a
// string.
this.pagerState.Value = aa != null ? aa : "";
	}
public string GetHashAlgorithm() {
string aa = this.pagerState.Path;
		return aa;
	}
public void SetMessageText(string aa) {
this.pagerState.Path = aa != null ? aa : "";
	}
public string GetSenderAddress() {
string aa = this.pagerState.Name;
		return aa;
	}
public void SetResponseText(string aa) {
this.pagerState.Name = aa != null ? aa : "";
	}
public void SendMessage(string aa) {
// Null becomes "", which RunAction skips without sending anything.
pendingCommand = aa != null ? aa : "";
RunAction(5);
	}
public override void OnMessageReceived(string aa, int ac, string ad, string ae) {
bool af = this.pagerState.Writer == null;
if (!af)
{
this.pagerState.Writer.OnClientError(aa, ac, ad);
}
	}
public override void OnError(int aa, string ac) {
// Code 0 is a normal connect; any other code is reported as error 322, as OnClosed also does.
bool ad = !(aa == 0);
if (!ad)
{
OnMessage(2, "Connected.");
} else {
ReportResult(new ConnectionException(322, "Error communicating with server."));
}
	}
public override void OnClosed(int aa, string ac) {
bool ad = !(aa == 0);
if (!ad)
{
OnMessage(2, "Disconnected.");
} else {
ReportResult(new ConnectionException(322, "Error communicating with server."));
}
	}
public override void OnMessage(int aa, string ac) {
bool ad = this.pagerState.Writer == null;
if (!ad)
{
this.pagerState.Writer.OnDataReceived(aa, ac);
}
	}
public override void OnResult(int aa, string ac) {
bool ad = this.pagerState.Writer == null;
if (!ad)
{
this.pagerState.Writer.OnStatusChanged(aa, ac);
}
	}
}
}
