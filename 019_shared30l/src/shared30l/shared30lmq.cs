using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
namespace shared30l{
internal abstract partial class BlockCipherBase : CipherTransformBase {
// The starting IV, put back in abh after a final block so the next message starts the chain again.
private byte[] startIv;
#region Constructors
protected BlockCipherBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {
startIv = (abh != null) ? (byte[])abh.Clone() : null;
}
#endregion Constructors
#region Methods
protected override void EncryptOfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
while (count > 0) {
BufferCopier.c(input, inputOffset, abg, 0, abe);
inputOffset += abe;
EncryptBlock();
BufferCopier.c(abg, 0, output, outputOffset, abe);
outputOffset += abe;
count -= abe;
}
}
protected override void DecryptCfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
while (count > 0) {
BufferCopier.c(input, inputOffset, abg, 0, abe);
EncryptBlock();
for (int i = 0; i < abe; i++) {
abg[i] ^= abh[i];
abh[i] = input[inputOffset++];
}
BufferCopier.c(abg, 0, output, outputOffset, abe);
outputOffset += abe;
count -= abe;
}
}
protected override void EncryptCfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
BufferCopier.c(abh, 0, abg, 0, abe);
while (count > 0) {
EncryptBlock();
int chunk = CryptoParameters.GetMinimum(count, abe, 269, 274);
for (int i = 0; i < chunk; i++) {
output[outputOffset++] = (byte)(abg[i] ^ input[inputOffset++]);
count--;
}
}
BufferCopier.c(abg, 0, abh, 0, abe);
}
protected override void DecryptOfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
BufferCopier.c(abh, 0, abg, 0, abe);
while (count > 0) {
EncryptBlock();
int chunk = CryptoParameters.GetMinimum(count, abe, 19, 12);
for (int i = 0; i < chunk; i++) {
byte value = (byte)(abg[i] ^ input[inputOffset]);
abg[i] = input[inputOffset++];
output[outputOffset++] = value;
count--;
}
}
BufferCopier.c(abg, 0, abh, 0, abe);
}
public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int count) {
bool valid = inputOffset + count <= input.Length;
if (!valid) throw new Exception("Offset and length combination goes beyond bounds of array.");
valid = abi == CipherMode.CFB || abi == CipherMode.OFB;
if (!valid) {
valid = count % abe == 0;
if (!valid) throw new Exception("Length must be a multiple of InputBlockSize.");
}
byte[] result = new byte[count];
ProcessBlocks(input, inputOffset, count, result, 0);
if (startIv != null) Array.Copy(startIv, 0, abh, 0, startIv.Length);
valid = abi == CipherMode.CFB || abi == CipherMode.OFB;
if (!valid) {
int padLength = 0;
switch (abj) {
case PaddingMode.PKCS7:
padLength = result.Length > 0 ? result[result.Length - 1] : 0;
if (padLength == 0 || padLength > abe || padLength > result.Length) {
padLength = result.Length + 1;
} else {
for (int i = 1; i <= padLength; i++) {
if (result[result.Length - i] != padLength) {
padLength = result.Length + 1;
break;
}
}
}
break;
case PaddingMode.Zeros:
while (padLength < result.Length && result[result.Length - (1 + padLength)] == 0)
padLength++;
break;
}
valid = padLength <= result.Length;
if (!valid) throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
if (padLength > 0) {
byte[] trimmed = new byte[result.Length - padLength];
BufferCopier.c(result, 0, trimmed, 0, trimmed.Length);
result = trimmed;
}
}
return result;
}
internal static Encoding GetDefaultEncoding(int key1, int key2) {
return Encoding.Default;
}
internal static int GetBlockSize(SymmetricAlgorithm algorithm, int key1, int key2) {
return algorithm.BlockSize;
}
internal static string GetCodeBase(System.Reflection.Assembly assembly, int key1, int key2) {
return assembly.CodeBase;
}
internal static void SetUriPath(UriBuilder builder, string path, int key1, int key2) {
builder.Path = path;
}
#endregion Methods
}
internal sealed partial class AesCipher2 : BlockCipherBase {
#region Constructors
internal AesCipher2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
m = new uint[64];
abm = 10;
bool a = abi != CipherMode.CFB && abi != CipherMode.OFB;
if (a)
{
abm = AesCore.r(key, new uint[64], m);}
else
{
abm = AesCore.r(key, m, new uint[64]);}
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
bool a = abi != CipherMode.CFB && abi != CipherMode.OFB;
if (a)
{
AesCore.K(abg, m, abm);}
else
{
AesCore.h(abg, m, abm);}
}
internal static DateTime AddDaysToDate(ref DateTime date, double days, int key1, int key2) {
return date.AddDays(days);
}
internal static void SetSocketBlocking(Socket socket, bool blocking, int key1, int key2) {
socket.Blocking = blocking;
}
internal static string GetTypeName(Type type, int key1, int key2) {
return type.AssemblyQualifiedName;
}
#endregion Methods
}
internal sealed partial class Block64CipherA : ModeCipherTransform {
#region Constructors
internal Block64CipherA(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
ace = new uint[32];
DesEngine.GenerateSubkeys(key, 0, ace);
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
DesEngine.EncryptBlock(abg, ace);
}
internal static IPAddress GetEndPointAddress(IPEndPoint endPoint, int key1, int key2) {
return endPoint.Address;
}
#endregion Methods
}
internal sealed partial class Block64CipherB : BlockCipherBase {
#region Constructors
internal Block64CipherB(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
this.K = new uint[32];
DesEngine.GenerateSubkeys(key, 0, this.K);
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
bool a = abi != CipherMode.CFB && abi != CipherMode.OFB;
if (a)
{
DesEngine.DecryptBlock(abg, this.K);}
else
{
DesEngine.EncryptBlock(abg, this.K);}
}
internal static Encoding GetUtf8Encoding(int key1, int key2) {
return Encoding.UTF8;
}
#endregion Methods
}
internal sealed partial class Block64CipherC : ModeCipherTransform {
#region Constructors
internal Block64CipherC(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
ads = Rc2Core.ExpandKey(key);
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
Rc2Core.EncryptBlock(abg, ads);
}
#endregion Methods
}
internal sealed partial class Block64CipherD : BlockCipherBase {
#region Constructors
internal Block64CipherD(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
bool a = abi != CipherMode.CFB && abi != CipherMode.OFB;
if (a)
{
this.K = Rc2Core.ExpandKey(key);}
else
{
this.K = Rc2Core.ExpandKey(key);}
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
bool a = abi != CipherMode.CFB && abi != CipherMode.OFB;
if (a)
{
Rc2Core.DecryptBlock(abg, this.K);}
else
{
Rc2Core.EncryptBlock(abg, this.K);}
}
internal static int GetDateTimeComponent(ref DateTime date, int key1, int key2) {
switch (key2 ^ key1) {
case 19:
return date.Day;
case 20:
return date.DayOfYear;
default:
return date.Second;
}
}
#endregion Methods
}
internal sealed partial class Block64CipherE : ModeCipherTransform {
#region Constructors
internal Block64CipherE(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
afa = new uint[32];
this.Y = new uint[32];
this.M = new uint[32];
DesEngine.GenerateSubkeys(key, 0, afa);
DesEngine.GenerateSubkeys(key, 8, this.Y);
bool a = key.Length == 24;
if (a)
{
this.M = new uint[32];
DesEngine.GenerateSubkeys(key, 16, this.M);}
else
{
this.M = afa;}
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
CipherUtilities.EncryptBlock(abg, afa, this.Y, this.M);
}
internal static bool IsWindowsAuthenticated(System.Security.Principal.WindowsIdentity identity, int key1, int key2) {
return identity.IsAuthenticated;
}
internal static void SetUriPort(UriBuilder builder, int port, int key1, int key2) {
builder.Port = port;
}
#endregion Methods
}
internal sealed partial class Block64CipherF : BlockCipherBase {
#region Constructors
internal Block64CipherF(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
this.K = new uint[32];
afb = new uint[32];
this.M = new uint[32];
DesEngine.GenerateSubkeys(key, 0, this.K);
DesEngine.GenerateSubkeys(key, 8, afb);
bool a = key.Length == 24;
if (a)
{
this.M = new uint[32];
DesEngine.GenerateSubkeys(key, 16, this.M);}
else
{
this.M = this.K;}
abc = true;
abd = true;
}
#endregion Constructors
#region Methods
protected override void EncryptBlock() {
bool a = abi != CipherMode.CFB && abi != CipherMode.OFB;
if (a)
{
CipherUtilities.DecryptBlock(abg, this.K, afb, this.M);}
else
{
CipherUtilities.EncryptBlock(abg, this.K, afb, this.M);}
}
internal static void SignAndEncodeCertificate(IntPtr provider, int encodingType, byte[] structType, nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO requestInfo, byte[] encoded, ref int encodedLength, int key1, int key2) {
nsoftware.Sys.Internal.Public.CertMgrLib.CryptSignAndEncodeCertificate(provider, encodingType, structType, requestInfo, encoded, ref encodedLength);
}
internal static IntPtr CreateCertificateContext(int encodingType, byte[] encoded, int length, int key1, int key2) {
return nsoftware.Sys.Internal.Public.WinSSL.CertCreateCertificateContext(encodingType, encoded, length);
}
internal static string GetTempDirectory(int key1, int key2) {
return Path.GetTempPath();
}
#endregion Methods
}
internal partial class AsyncResult : IAsyncResult {
#region Properties
public bool IsCompleted {
get { bool result = bti;
return result; }
}
public WaitHandle AsyncWaitHandle {
get { WaitHandle result = btj;
return result; }
}
public object AsyncState {
get { object result = btk;
return result; }
}
public bool CompletedSynchronously {
get { bool result = btl;
return result; }
}
#endregion Properties
#region Constructors
public AsyncResult(object state, AsyncCallback callback) {
btk = state;
btm = callback;
btj = new ManualResetEvent(false);
btl = false;
bti = false;
}
#endregion Constructors
#region Methods
public void SetCompleted(bool synchronously) {
if (IsCompleted) throw new InvalidOperationException("Result was already completed.");
bti = true;
btl = synchronously;
if (!btl)
RsaKeyFactory.SetEvent(btj, 928, 987);
if (btm != null)
btm(this);
}
public virtual void CloseWaitHandle() {
if (!IsCompleted)
MelmeTro.RSBDataItem.WaitForHandle(btj, 244, 222);
btj.Close();
}
internal static string ConcatValues(object first, object second, object third, int key1, int key2) {
return string.Concat(first, second, third);
}
internal static int GetCapacity(StringBuilder builder, int key1, int key2) {
return builder.Capacity;
}
#endregion Methods
}
internal sealed partial class AsyncValueResult : AsyncResult {
#region Properties
public object Result
{
get{
object result = btn;
return result;}}
public Exception Error
{
get{
Exception result = bto;
return result;}}
#endregion Properties
#region Constructors
public AsyncValueResult(object state, AsyncCallback callback) : base(state, callback) {
btn = null;
}
#endregion Constructors
#region Methods
public void SetResult(object result) {
btn = result;
base.SetCompleted(false);
}
public void SetException(Exception error) {
btn = null;
bto = error;
base.SetCompleted(false);
}
internal static void AddToTable(System.Collections.Hashtable table, object key, object value, int key1, int key2) {
table.Add(key, value);
}
internal static System.Collections.Specialized.NameValueCollection GetCookieValues(System.Web.HttpCookie cookie, int key1, int key2) {
return cookie.Values;
}
internal static uint ToUInt32Value(object value, int key1, int key2) {
return Convert.ToUInt32(value);
}
#endregion Methods
}
internal sealed partial class HttpFileService : MelmeTro.RSBFileService {
private sealed partial class WebRequestStream : Stream {
#region Constructors
public WebRequestStream(HttpWebRequest request) {
cwv = request;
RequestUtils.M(cwv, "POST", 923, 968);
cww = MelmeTro.FileOps.MakeDir.M(request, 299, 301);
}
#endregion Constructors
#region Methods
protected override void Dispose(bool disposing) {
bool skip = !disposing || cww == null;
if (!skip)
{
Asn1Raw.DisposeStream(cww, 264, 301);
ByteBuffer.U(cwv, 772, 788);
cww = null;}
}
public override int EndRead(IAsyncResult asyncResult) {
int result = MelmeTro.RSBControlBuilder.h(cww, asyncResult, 268, 298);
return result;
}
public override void EndWrite(IAsyncResult asyncResult) {
SymmetricCrypto.EndWriteStream(cww, asyncResult, 939, 914);
}
public override void Flush() {
SocketForwarder.FlushOrClose(cww, 999, 967);
}
public override int Read(byte[] buffer, int offset, int count) {
int result = StreamHelpers.ReadStream(cww, buffer, offset, count, 876, 877);
return result;
}
public override int ReadByte() {
int result = ConnectorBlock.ReadStreamByte(cww, 999, 991);
return result;
}
public override long Seek(long offset, SeekOrigin origin) {
long result = XPathNode.SeekStream(cww, offset, origin, 343, 316);
return result;
}
public override void SetLength(long value) {
DebugStateHandler.TruncateStream(cww, value, 242, 234);
}
public override void Write(byte[] buffer, int offset, int count) {
DsaAlgorithm.WriteToStream(cww, buffer, offset, count, 347, 257);
}
public override void WriteByte(byte value) {
LockReleaser.m(cww, value, 62, 57);
}
#endregion Methods
#region Properties
public override bool CanRead
{
get{
bool result = PrefixedEntry.CanStreamReadOrSeek(cww, 851, 886);
return result;}}
public override bool CanSeek
{
get{
bool result = PrefixedEntry.CanStreamReadOrSeek(cww, 847, 875);
return result;}}
public override bool CanWrite
{
get{
bool result = ConsoleResponseWriter.StreamCanWrite(cww, 707, 680);
return result;}}
public override long Length
{
get{
long result = DsaKeySpec.l(cww, 741, 641);
return result;}}
public override long Position
{
get{
long result = EventBridge.GetPosition(cww, 295, 293);
return result;}
set{
DeflateEncoder.SeekStream(cww, value, 235, 223);}}
#endregion Properties
}
}
internal sealed partial class AzureFileService : MelmeTro.RSBFileService {
private sealed partial class ChunkedStream : Stream {
#region Constructors
public ChunkedStream(AzureBlobLocation location) {
cxk = new AzureBlobRequest(location);
cxl = cxk.OpenWriteStream();
}
#endregion Constructors
#region Methods
protected override void Dispose(bool disposing) {
bool skip = !disposing || cxl == null;
if (!skip)
{
SocketForwarder.FlushOrClose(cxl, 498, 493);
cxk.Send();
cxl = null;}
}
public override int EndRead(IAsyncResult asyncResult) {
int result = MelmeTro.RSBControlBuilder.h(cxl, asyncResult, 445, 411);
return result;
}
public override void EndWrite(IAsyncResult asyncResult) {
SymmetricCrypto.EndWriteStream(cxl, asyncResult, 939, 914);
}
public override void Flush() {
SocketForwarder.FlushOrClose(cxl, 924, 956);
}
public override int Read(byte[] buffer, int offset, int count) {
int result = StreamHelpers.ReadStream(cxl, buffer, offset, count, 287, 286);
return result;
}
public override int ReadByte() {
int result = ConnectorBlock.ReadStreamByte(cxl, 283, 291);
return result;
}
public override long Seek(long offset, SeekOrigin origin) {
long result = XPathNode.SeekStream(cxl, offset, origin, 827, 848);
return result;
}
public override void SetLength(long value) {
DebugStateHandler.TruncateStream(cxl, value, 970, 978);
}
public override void Write(byte[] buffer, int offset, int count) {
DsaAlgorithm.WriteToStream(cxl, buffer, offset, count, 782, 852);
}
public override void WriteByte(byte value) {
LockReleaser.m(cxl, value, 347, 348);
}
#endregion Methods
#region Properties
public override bool CanRead
{
get{
bool result = PrefixedEntry.CanStreamReadOrSeek(cxl, 501, 464);
return result;}}
public override bool CanSeek
{
get{
bool result = PrefixedEntry.CanStreamReadOrSeek(cxl, 756, 720);
return result;}}
public override bool CanWrite
{
get{
bool result = ConsoleResponseWriter.StreamCanWrite(cxl, 703, 724);
return result;}}
public override long Length
{
get{
long result = DsaKeySpec.l(cxl, 35, 71);
return result;}}
public override long Position
{
get{
long result = EventBridge.GetPosition(cxl, 924, 926);
return result;}
set{
DeflateEncoder.SeekStream(cxl, value, 392, 444);}}
#endregion Properties
}
}
internal sealed partial class BufferedFileService : MelmeTro.RSBFileService {
private sealed partial class BufferedStream : Stream {
#region Constructors
public BufferedStream(BufferSource source) {
czn = new BufferReader(source);
czo = czn.y();
}
#endregion Constructors
#region Methods
protected override void Dispose(bool disposing) {
bool skip = !disposing || czo == null;
if (!skip)
{
SocketForwarder.FlushOrClose(czo, 609, 638);
czn.C();
czo = null;}
}
public override int EndRead(IAsyncResult asyncResult) {
int result = MelmeTro.RSBControlBuilder.h(czo, asyncResult, 17, 55);
return result;
}
public override void EndWrite(IAsyncResult asyncResult) {
SymmetricCrypto.EndWriteStream(czo, asyncResult, 636, 581);
}
public override void Flush() {
SocketForwarder.FlushOrClose(czo, 989, 1021);
}
public override int Read(byte[] buffer, int offset, int count) {
int result = StreamHelpers.ReadStream(czo, buffer, offset, count, 737, 736);
return result;
}
public override int ReadByte() {
int result = ConnectorBlock.ReadStreamByte(czo, 433, 393);
return result;
}
public override long Seek(long offset, SeekOrigin origin) {
long result = XPathNode.SeekStream(czo, offset, origin, 948, 991);
return result;
}
public override void SetLength(long value) {
DebugStateHandler.TruncateStream(czo, value, 108, 116);
}
public override void Write(byte[] buffer, int offset, int count) {
DsaAlgorithm.WriteToStream(czo, buffer, offset, count, 402, 456);
}
public override void WriteByte(byte value) {
LockReleaser.m(czo, value, 2, 5);
}
#endregion Methods
#region Properties
public override bool CanRead
{
get{
bool result = PrefixedEntry.CanStreamReadOrSeek(czo, 759, 722);
return result;}}
public override bool CanSeek
{
get{
bool result = PrefixedEntry.CanStreamReadOrSeek(czo, 129, 165);
return result;}}
public override bool CanWrite
{
get{
bool result = ConsoleResponseWriter.StreamCanWrite(czo, 315, 336);
return result;}}
public override long Length
{
get{
long result = DsaKeySpec.l(czo, 960, 932);
return result;}}
public override long Position
{
get{
long result = EventBridge.GetPosition(czo, 716, 718);
return result;}
set{
DeflateEncoder.SeekStream(czo, value, 90, 110);}}
#endregion Properties
}
}
}
