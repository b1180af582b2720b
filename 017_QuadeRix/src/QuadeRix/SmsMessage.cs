/*
 * Message holding a name, a UTF-8 content buffer and a tag string. The shorter constructors chain
 * to the three-string form. Content can be set as text or bytes and read back decoded or by byte
 * range.
 */
namespace QuadeRix {
internal sealed class SmsMessage : EdiNodeBase {
 private ByteBuffer5 content;
 private string tagValue;
 private CDataMySqlProvider.ProviderInfo info;
public SmsMessage() : this("", "", "") {
}
public SmsMessage(string z, string aa) : this(z, aa, "") {
}
public SmsMessage(string z, string aa, string ac) {
		info = new CDataMySqlProvider.ProviderInfo();
		content = new ByteBuffer5();
this.info.Value = z;
content.SetEncoding("UTF-8");
content.SetText(aa);
tagValue = ac;
	}
public SmsMessage(string z, byte[] aa, int ac) {
		info = new CDataMySqlProvider.ProviderInfo();
		content = new ByteBuffer5();
this.info.Value = z;
content.SetEncoding("UTF-8");
// This form leaves the tag null, while the string constructors default it to "".
content.AssignPrefix(aa, ac);
	}
public string GetLookupText() {
string z = this.info.Value;
		return z;
	}
public string GetDotNetLabelText() {
string z = content.DecodeAll();
		return z;
	}
public byte[] GetBytes(int z, int aa) {
// GetRange takes a start and an end, so the length argument is turned into an end offset.
object ac = content.GetRange(z, z + aa);
		return (byte[]) ac;
	}
public int GetFrameworkLabel() {
int z = content.Length();
		return z;
	}
public string GetOsMajorVersion() {
string z = tagValue;
		return z;
	}
public void SetName(string z) {
this.info.Value = z;
	}
public void AppendText(string z) {
content.SetText(z);
	}
public void AppendBytes(byte[] z) {
content.SetBytes(z);
	}
public void SetTag(string z) {
tagValue = z;
	}
public override object Clone() {
// MemberwiseClone is shallow: the copy shares the same content buffer and info object.
object z = MemberwiseClone();
		return z;
	}
}
}
