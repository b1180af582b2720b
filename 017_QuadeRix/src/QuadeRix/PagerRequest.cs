/*
 * Holds match criteria for a client session and decides, through IClientSession.J, whether a
 * presented certificate is accepted, while IClientSession.uN collects log lines. ValidateRequest
 * stores the certificate and its three texts, then sets the shared accept flag only when at least
 * one criterion is set and every non-empty one matches. The login id is checked against the second
 * argument, the destination against the third, the recipient against the fourth, and the password
 * against the certificate's thumbprint. Log text accumulates in entry.connection and is read back
 * by GetMessageId.
 */
namespace QuadeRix {
internal sealed class PagerRequest : IClientSession {
 private byte[] payload;
 private string recipient;
 private string loginId;
 private string password;
 private string messageText;
 private string sourceAddress;
 private string extraInfo;
 private NetworkHelper.LogEntry entry;
public void CreateContext() {
entry.connection = new TextBuffer3();
}
public string GetDestination() {
string a = entry.source;
		return a;
	}
public void SetDestination(string a) {
entry.source = a;
}
public string GetRecipient() {
string a = recipient;
		return a;
	}
public void SetRecipient(string a) {
recipient = a;
}
public string GetLoginId() {
string a = loginId;
		return a;
	}
public void SetLoginId(string a) {
loginId = a;
}
public string GetPassword() {
string a = password;
		return a;
	}
public void SetPassword(string a) {
password = a;
}
public byte[] GetPayload() {
byte[] a = payload;
		return a;
	}
public string GetSubject() {
string a = entry.target;
		return a;
	}
public string GetMessageText() {
string a = messageText;
		return a;
	}
public string GetSourceAddress() {
string a = this.sourceAddress;
		return a;
	}
public string GetExtraInfo() {
string a = extraInfo;
		return a;
	}
public string GetMessageId() {
string a = entry.connection.ToText();
		return a;
	}
public void ValidateRequest(byte[] a, string b, string d, string f, bool[] h) {
payload = a;
this.sourceAddress = b;
entry.target = d;
messageText = f;
// A flag already set by an earlier check is left as it is.
bool m = !(h[0]);
if (!m)
{
return;
}
bool u;
// When all four criteria are empty, nothing is accepted.
if (string.IsNullOrEmpty(entry.source) && string.IsNullOrEmpty(recipient) && string.IsNullOrEmpty(loginId))
{
u = !string.IsNullOrEmpty(password);
}
 else
{
u = true;
}
if (!u)
{
return;
}
bool v;
if (!string.IsNullOrEmpty(loginId))
{
v = TextHelper2.Matches<string, string>(loginId, b, 776, 831);
}
 else
{
v = true;
}
if (!v)
{
return;
}
bool z;
if (!string.IsNullOrEmpty(entry.source))
{
z = TextHelper2.Matches<string, string>(entry.source, d, 812, 795);
}
else
{
z = true;
}
if (!z)
{
return;
}
bool aa;
if (!string.IsNullOrEmpty(recipient))
{
aa = TextHelper2.Matches<string, string>(recipient, f, 102, 81);
}
else
{
aa = true;
}
if (!aa)
{
return;
}
if (!string.IsNullOrEmpty(password))
{
try {
// A certificate that fails to parse is rejected instead of raising an error.
CertificateRecord i = new CertificateRecord(a);
if (!password.Equals(i.GetThumbprintText()))
{
return;
}
} catch (ConnectionException) {
return;
}
}
h[0] = true;
	}
public void AppendLine(string a) {
// Each line gets CRLF, so GetMessageId returns the whole log as separate lines.
entry.connection.AppendString(a + "\r\n");
	}
public PagerRequest() {
entry = new NetworkHelper.LogEntry();
entry.connection = new TextBuffer3();
entry.source = "";
recipient = "";
loginId = "";
password = "";
entry.target = "";
messageText = "";
this.sourceAddress = "";
extraInfo = "";
	}

	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
	{
		ValidateRequest(certificate, subject, issuer, status, accept);
	}

	void IClientSession.uN(string message)
	{
		AppendLine(message);
	}
}
}
