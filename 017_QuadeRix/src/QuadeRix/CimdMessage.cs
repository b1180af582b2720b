/*
 * Builds and parses CIMD protocol messages on top of PacketBuffer2. An outgoing message starts
 * with a header: STX (2), a two-digit operation code, ':' (58), a three-digit sequence number and
 * TAB (9). Parameters follow, each as a three-digit code, ':', the value and TAB, and
 * WriteChecksum closes the message with a hex byte sum and ETX (3). The parsing constructor checks
 * that header and scans every parameter once to pick up the error code (900) and error text (901).
 * It then rewinds, so callers read the parameters themselves with ReadStatus and the field
 * readers.
 */
namespace QuadeRix {
internal sealed class CimdMessage : PacketBuffer2 {
public const byte StartMarker = 2;
public const byte EndMarker = 3;
public const byte FieldSeparator = 58;
    public const byte FieldTerminator = 9;
 /// <summary>
 /// Text of parameter 901, either seen while parsing or written through WriteFieldString;
 /// GetErrorMessage prefers it over the numeric code.
 /// </summary>
 private string errorText;
public CimdMessage(int a, int d) {
UnusedIntA = 0;
UnusedIntB = 0;
// Marker holds the parameter 900 error code; -1 means none was seen, which DescribeError maps to
// an empty string.
base.Marker = -1;
this.errorText = null;
UnusedIntA = a;
UnusedIntB = d;
// Example: new CimdMessage(3, 7) writes STX, "03", ':', "007", TAB.
PutByte(2);
this.WritePaddedNumber(a, 2);
PutByte(58);
this.WritePaddedNumber(d, 3);
PutByte(9);
        }
public CimdMessage(byte[] a) : base(a) {
UnusedIntA = 0;
UnusedIntB = 0;
base.Marker = -1;
this.errorText = null;
// Any header byte out of place makes Expect throw ConnectionException 627.
this.Expect(base.ReadByte(), (byte) 2);
UnusedIntA = this.ParseNumber(ReadBytes(2));
this.Expect(base.ReadByte(), (byte) 58);
UnusedIntB = this.ParseNumber(ReadBytes(3));
this.Expect(base.ReadByte(), (byte) 9);
// Start of the parameters; it is restored after the scan so reading begins at the first parameter
// again.
int d = ReadPosition;
while (IsComplete())
{
int f = ReadStatus();
if (f == 900)
{
base.Marker = this.ReadErrorCode();
}
 else if (f == 901)
{
this.errorText = this.ReadText();
}
 else
{
// Other parameters are consumed only to move past them.
ReadFieldBytes();
}
}
			ReadPosition = d;
		}
public int ReadByte() {
int a = UnusedIntA;
		return a;
	}
public string GetStatusText() {
string a;
// Codes above 50 are responses: 53 gives GetOperationName(3) plus " Response", that is "Submit
// message Response".
bool d = UnusedIntA <= 50;
if (!d)
{
a = GetOperationName(UnusedIntA - 50) + " Response";
}
 else
{
a = GetOperationName(UnusedIntA);
}
		return a;
	}
public int GetSubSequence() {
int a = UnusedIntB;
		return a;
	}
public int ReadCString() {
int a = base.Marker;
		return a;
	}
public string GetErrorMessage() {
string a;
// Empty error text counts as absent and falls back to the numeric code.
bool d = this.errorText == null || !(this.errorText.Length > 0);
if (!d)
{
a = this.errorText;
}
 else
{
a = DescribeError(base.Marker);
}
		return a;
	}
public static string DescribeError(int a) {
string d;
switch (a) {
case 0:
d = "No error";
break;
case 1:
d = "Unexpected operation";
break;
case 2:
d = "Syntax error";
break;
case 3:
d = "Unsupported parameter error";
break;
case 4:
d = "Connection to SMS Center lost";
break;
case 5:
d = "No response from SMS Center";
break;
case 6:
d = "General system error";
break;
case 7:
d = "Cannot find information";
break;
case 8:
d = "Parameter formatting error";
break;
case 9:
d = "Requested operation failed";
break;
case 10:
d = "Temporary congestion error";
break;
case 100:
d = "Invalid login";
break;
case 101:
d = "Incorrect access type";
break;
case 102:
d = "Too many users with this login ID";
break;
case 103:
d = "Login refused by SMS Center";
break;
case 104:
d = "Invalid window size";
break;
case 105:
d = "Windowing disabled";
break;
case 106:
d = "Virtual SMS Center-based barring";
break;
case 107:
d = "Invalid subaddr";
break;
case 108:
d = "Alias account, login refused";
break;
case 300:
d = "Incorrect destination address";
break;
case 301:
d = "Incorrect number of destination addresses";
break;
case 302:
d = "Syntax error in user data parameter";
break;
case 303:
d = "Incorrect bin/head/normal user data parameter combination";
break;
case 304:
d = "Incorrect dcs parameter usage";
break;
case 305:
d = "Incorrect validity period parameters usage";
break;
case 306:
d = "Incorrect originator address usage";
break;
case 307:
d = "Incorrect PID parameter usage";
break;
case 308:
d = "Incorrect first delivery parameter usage";
break;
case 309:
d = "Incorrect reply path usage";
break;
case 310:
d = "Incorrect status report request parameter usage";
break;
case 311:
d = "Incorrect cancel enabled parameter usage";
break;
case 312:
d = "Incorrect priority parameter usage";
break;
case 313:
d = "Incorrect tariff class parameter usage";
break;
case 314:
d = "Incorrect service description parameter usage";
break;
case 315:
d = "Incorrect transport type parameter usage";
break;
case 316:
d = "Incorrect message type parameter usage";
break;
case 318:
d = "Incorrect MMs parameter usage";
break;
case 319:
d = "Incorrect operation timer parameter usage";
break;
case 320:
d = "Incorrect dialogue ID parameter usage";
break;
case 321:
d = "Incorrect alpha originator address usage";
break;
case 322:
d = "Invalid data for alpha numeric originator";
break;
case 400:
d = "Incorrect address parameter usage";
break;
case 401:
d = "Incorrect scts parameter usage";
break;
case 500:
d = "Incorrect scts parameter usage";
break;
case 501:
d = "Incorrect mode parameter usage";
break;
case 502:
d = "Incorrect parameter combination";
break;
case 600:
d = "Incorrect scts parameter usage";
break;
case 601:
d = "Incorrect address parameter usage";
break;
case 602:
d = "Incorrect mode parameter usage";
break;
case 603:
d = "Incorrect parameter combination";
break;
case 800:
d = "Changing password failed";
break;
case 801:
d = "Changing password not allowed";
break;
case 900:
d = "Unsupported item requested";
break;
default:
d = "";
break;
}
		return d;
	}
public bool ReadInt32() {
bool a = base.Marker > 0;
		return a;
	}
public bool IsResponseTo(CimdMessage a) {
// A response carries the request's operation code plus 50 and the same sequence number; for
// example 53/007 answers 03/007.
bool d = a != null && this.ReadByte() == a.ReadByte() + 50 && a.GetSubSequence() == GetSubSequence();
		return d;
	}
public CimdMessage CreateResponse() {
CimdMessage a = new CimdMessage(this.ReadByte() + 50, GetSubSequence());
		return a;
	}
public bool IsComplete() {
bool a;
// True means another parameter follows. It is false when the next byte is ETX, or when exactly
// three bytes remain and the last of them is ETX, so that only the two checksum characters and ETX
// are left.
bool d = base.GetByte(GetReadPosition()) == 3;
if (d)
{
a = false;
}
 else
{
d = GetReadPosition() != GetLength() - 3 || !(base.GetByte(GetReadPosition() + 2) == 3);
if (!d)
{
a = false;
}
 else
{
a = true;
}
}
		return a;
	}
public int ReadStatus() {
int a = this.ParseNumber(ReadBytes(3));
		return a;
	}
/// <summary>
/// Reads one value up to its closing TAB, which is consumed but not returned. A leading ':' or TAB
/// is dropped, so this works straight after ReadStatus has taken the three-digit code.
/// </summary>
private byte[] ReadFieldBytes() {
ByteBuffer5 a = new ByteBuffer5();
byte d = base.ReadByte();
if (!(d == 58 || d == 9))
{
a.AppendByte(d);
}
while ((d = base.ReadByte()) != 9)
{
a.AppendByte(d);
}
System.Array f = a.ToArray();
return (byte[]) f;
}
public int ReadErrorCode() {
int a = this.ParseNumber(ReadFieldBytes());
		return a;
	}
public string ReadText() {
string a = EncodingHelper.DecodePlatformText(ReadFieldBytes());
		return a;
	}
public byte[] ReadChecksum() {
object a = EncodingHelper.TransformWithKey(8, ReadFieldBytes());
		return (byte[]) a;
	}
public void SkipField() {
ReadFieldBytes();
}
private void WritePaddedNumber(int a, int d) {
TextBuffer2 f = new TextBuffer2();
f.v(a);
// h is the requested width minus the digit count. For a=7, d=3, h=2, and the buffer is rebuilt
// with Nm(h, '0') ahead of the digits; for a=1234, d=3, h=-1, and bg receives 1.
int h = d - f.GetLength();
bool i = h <= 0;
if (!i)
{
f.Reset();
f.Nm(h, '0');
f.v(a);
}
 else
{
i = h >= 0;
if (!i)
{
f.bg(-h);
}
}
AppendBytes(f.ToArray());
}
public void WriteRaw(byte[] a) {
AppendBytes(a);
}
public void WriteFieldBytes(int a, byte[] d) {
// Parameter layout: three-digit code, ':', raw value, TAB.
this.WritePaddedNumber(a, 3);
PutByte(58);
AppendBytes(d);
PutByte(9);
}
public void WriteFieldString(int a, string d) {
// Keeps the 901 text locally as well, so GetErrorMessage on an outgoing message returns what was
// written.
bool f = a == 901;
if (f)
{
this.errorText = d;
}
WriteFieldBytes(a, EncodingHelper.EncodePlatformText(d));
}
public void WriteErrorResponse(int a, int d) {
// The 900 code is also stored in Marker, and its value is written as decimal text.
bool f = a == 900;
if (f)
{
base.Marker = d;
}
WriteFieldString(a, "" + d);
}
public void WriteChecksum() {
// The checksum covers every byte written so far, so this must be the last step before sending.
object a = ToArray();
byte d = 0;
for (int f = 0; f < ((byte[]) a).Length; f++)
{
// Byte addition wraps, so the sum stays modulo 256; a total of 0x10A leaves 0x0A, which is written
// as "0" followed by FormatHexInt(10).
d += ((byte[]) a)[f];
d &= 255;
}
// A leading zero keeps values below 16 at two characters.
string h = d < 16 ? "0" : "";
h = h + EncodingHelper.FormatHexInt(d);
AppendBytes(EncodingHelper.EncodePlatformText(h));
PutByte(3);
}
private static string GetOperationName(int a) {
string d;
switch (a) {
case 1:
d = "Login";
break;
case 2:
d = "Logout";
break;
case 3:
d = "Submit message";
break;
case 4:
d = "Enquire message status";
break;
case 5:
d = "Delivery request";
break;
case 6:
d = "Cancel message";
break;
case 8:
d = "Set";
break;
case 9:
d = "Get";
break;
case 20:
d = "Deliver message";
break;
case 23:
d = "Deliver status report";
break;
case 40:
d = "Alive";
break;
case 98:
d = "General error response";
break;
case 99:
d = "Nack";
break;
default:
d = "Unknown";
break;
}
		return d;
	}
private void Expect(byte a, byte d) {
bool f = a == d;
if (!f) {
throw new ConnectionException(627, "Invalid CIMD message.");
}
	}
private int ParseNumber(byte[] a) {
int d;
// Null or empty input parses as 0 instead of failing.
bool f = a != null && a.Length != 0;
if (!f)
{
d = 0;
}
 else
{
d = EncodingHelper.ParseIntOrThrow(EncodingHelper.DecodePlatformText(a));
}
		return d;
	}
}
}
