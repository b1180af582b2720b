/*
 * Unwraps the body of an incoming S/MIME-style message layer by layer and writes the resulting
 * payload to an output stream. ProcessMessage reads the input in chunks. Depending on headers and
 * flags, each chunk goes through a decryptor, a decompressor outside the signature, a signature
 * verifier and a decompressor inside the signature before reaching WriteHeader. WriteSegment,
 * WriteFrame, WriteTail and WriteHeader are those steps in order: each first uses SplitHeaders to
 * peel off its layer's MIME headers, then passes bytes to its helper object or to the next method.
 * The shared headers field holds the current layer's header text and is emptied whenever a new
 * layer starts. Base64Decoder decodes in a streaming fashion, keeping a partial group between
 * calls.
 */
namespace AS2Connector34y {
internal sealed class As2Message : ExpectSession, IByteWriter {
/// <summary>
/// Selects the digest InitializeHash creates: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6
/// sha-512; 0 means no hashing, and GetContentBytes then returns an empty array.
/// </summary>
int hashMode;

/// <summary>
/// True when the compressed layer was found inside the signature (WriteTail) rather than outside it
/// (WriteSegment); this picks which step feeds the decompressor and when it is finished.
/// </summary>
bool compressedAfterSignature;

/// <summary>
/// These three flags record that SplitHeaders found the end of the header block for the
/// decompressed, decrypted or signed layer; until the flag is set, the owning write method absorbs
/// chunks into headers and returns.
/// </summary>
bool compressedHeadersParsed;

bool encryptedHeadersParsed;

bool signedHeadersParsed;

/// <summary>
/// Set once a signature layer is recognised, or through SetSigned; while true, the local digest is
/// not finished and the MIC comes from the verifier instead.
/// </summary>
bool signed;

/// <summary>
/// Header text of the layer being parsed; cleared when a new layer begins so that SplitHeaders
/// collects only that layer's headers.
/// </summary>
string headers;

string outputFileName;

string decryptedContent;

string outputPath;

string recipientCert;

string signatureText;

string signedHeaders;

/// <summary>
/// Final sink for payload bytes; WriteHeader may replace it with a MimePartReader wrapping the
/// previous stream.
/// </summary>
EdiStream outputStream;

Certificate certificate;

Certificate rolloverCertificate;

MessageDecryptor decryptor;

/// <summary>
/// Lets WriteHeader look for a base64 transfer encoding only on its first call, using the headers
/// known at that moment.
/// </summary>
bool checkTransferEncoding;

IChunkReader logger;

MelmeTro.As2connectorOps.DummyClass.ConnectionState state;

internal As2Message (ContextBase context, object owner, EdiStream output):this(context, owner, output, false, false, false) {
}

internal As2Message (ContextBase context, object owner, EdiStream output, bool checkContentType):this(context, owner, output, checkContentType, false, false) {
}

/// <summary>
/// The three flags are stored in state: checkContentType enables header sniffing for encrypted and
/// signed layers, while requireEncryption and requireSignature make a missing layer throw error
/// 773. Header splitting (Authenticated) and output persistence start enabled.
/// </summary>
internal As2Message (ContextBase context, object owner, EdiStream output, bool checkContentType, bool requireEncryption, bool requireSignature):base(owner) {
state = new MelmeTro.As2connectorOps.DummyClass.ConnectionState();
state.IsSigned = false;
hashMode = 0;
IsConnected2 = false;
compressedAfterSignature = false;
state.IsAuthenticated = true;
state.IsCompressed = false;
compressedHeadersParsed = false;
encryptedHeadersParsed = false;
signedHeadersParsed = false;
state.IsEncrypted = false;
Authenticated = true;
state.IsReceipt = false;
state.IsAsync = false;
state.IsLogged = false;
signed = false;
state.PayloadBytes = new byte[0];
state.SubjectText = "";
headers = "";
outputFileName = "";
state.SenderId = "";
decryptedContent = "";
outputPath = "";
recipientCert = "";
state.RecipientId = "";
signatureText = "";
signedHeaders = "";
state.MessageId = "";
outputStream = null;
certificate = null;
state.PrimaryProfile = null;
rolloverCertificate = null;
state.SecondaryProfile = null;
state.SendingAgent = null;
decryptor = null;
state.ReceivingAgent = null;
state.MessageInfo = null;
checkTransferEncoding = true;
state.TransferInfo = null;
state.IsProcessed = false;
logger = null;
Protocol = null;
Protocol = context;
outputStream = output;
state.IsSigned = checkContentType;
state.IsAsync = requireEncryption;
state.IsLogged = requireSignature;
}

public byte[] GetContentBytes()
{
// Returns the transformed digest or MIC; PayloadBytes stays empty until ProcessMessage finishes.
return hashMode != 0 ? CertificateCodec.Transform(state.PayloadBytes, false) : new byte[0];
}

public void SetHashMode(int value)
{
hashMode = value;
}

public void SetCertificate(Certificate value)
{
certificate = value;
}

public void SetRolloverCertificate(Certificate value)
{
rolloverCertificate = value;
}

public string GetHeaderText()
{
return state.SubjectText;
}

public byte[] GetCertificateData()
{
// Part details exist only after WriteHeader has wrapped outputStream in a MimePartReader; before
// that, these getters return null or an empty string.
MimePartReader reader = outputStream as MimePartReader;
return reader != null ? reader.GetDecodedBody() : null;
}

public string GetCertificateText()
{
MimePartReader reader = outputStream as MimePartReader;
return reader != null ? reader.GetContentType() : "";
}

public string PopMasterThread()
{
MimePartReader reader = outputStream as MimePartReader;
return reader != null ? reader.GetFileName() : "";
}

public string GetCertificateSubject()
{
MimePartReader reader = outputStream as MimePartReader;
return reader != null ? reader.GetOutputPath() : "";
}

public void SetPersistOutput(bool value)
{
state.IsAuthenticated = value;
}

public void GetLength(string value)
{
outputFileName = value;
}

public void SetOutputPath(string value)
{
outputPath = value;
}

public void SetLogger(IChunkReader value)
{
logger = value;
}

public void SetDecryptEnabled(bool value)
{
state.IsCompressed = value;
}

public string GetText()
{
return state.SenderId;
}

public string GetDecryptedContent()
{
return decryptedContent;
}

public string GetException()
{
return headers;
}

public void SetDebugEnabled(bool value)
{
Authenticated = value;
}

public void SetEncodingPending(bool value)
{
state.IsReceipt = value;
}

public void GetConfigValue(string value)
{
recipientCert = value;
}

public void SetRecipientCertFile(string value)
{
state.RecipientId = value;
}

public string ThrowPending()
{
return signedHeaders;
}

public string GetMicAlgorithm()
{
return state.MessageId;
}

public void SetSigned(bool value)
{
signed = value;
}

public Certificate GetSignerCertificate()
{
return state.MessageInfo != null ? state.MessageInfo.GetSignerCertificate() : null;
}

/// <summary>
/// Keeps the profile for a verifier created later, and forwards it to a verifier that already
/// exists.
/// </summary>
public void SetSigningKey(SegmentArrayList value)
{
state.PrimaryProfile = value;
if (state.MessageInfo != null) {
state.MessageInfo.SetSigningKey(value);
}
}

public string GetSignatureBytes()
{
return signatureText;
}

public SegmentArrayList GetBufferSize()
{
return (SegmentArrayList)state.SecondaryProfile;
}

public void SetStrictSignature(bool value)
{
state.IsProcessed = value;
}

/// <summary>
/// Drives the whole unwrap. It records the outer headers, decides whether to decrypt, streams every
/// input chunk into the step chain, finishes the helpers in order, collects verifier results, and
/// flushes the output. IOExceptions are rethrown as ConnectorException2.
/// </summary>
public void ProcessMessage(string headerText, EdiStream input)
{
headers = headerText;
LogText(".input", ContextHelper.JoinStrings<string, string>("==Headers==\r\n", headerText, 'Ϲ', 'ΰ'));
// Decryption is forced by SetDecryptEnabled, or chosen when sniffing is on and the headers contain
// both "application/pkcs7-mime" and "enveloped-data".
bool decrypt = state.IsCompressed || (state.IsSigned && StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, '%', '\u001C'), "application/pkcs7-mime", 478, 505) != -1 && StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, 'ί', 'Ζ'), "enveloped-data", 483, 452) != -1);
if (decrypt) {
// The outer headers are saved in SenderId before headers is cleared, so the decrypted inner MIME
// headers are parsed from scratch by WriteSegment.
state.SenderId = headers;
state.IsCompressed = true;
decryptor = new MessageDecryptor(Protocol, this, certificate, recipientCert, state.RecipientId);
if (rolloverCertificate != null) {
decryptor.SetRolloverCertificate(rolloverCertificate);
}
string[] parts = new string[8];
parts[0] = "==Decryptor==\r\n   Cert         : ";
parts[1] = certificate != null
? StringPacketBuffer.JoinStrings(new string[] { "Issuer(", certificate.GetThumbprint(), ") SeriNum(", certificate.GetSignatureAlgorithm(), ") Subject(", certificate.GetFriendlyName(), ")" }, 'Ź', 311)
: "Null";
parts[2] = "\r\n   RecipientCert: ";
parts[3] = recipientCert;
parts[4] = "\r\n   RecipCertFile: ";
parts[5] = state.RecipientId;
parts[6] = "\r\n   RolloverCert : ";
parts[7] = rolloverCertificate != null
? StringPacketBuffer.JoinStrings(new string[] { "Issuer(", rolloverCertificate.GetThumbprint(), ") SeriNum(", rolloverCertificate.GetSignatureAlgorithm(), ") Subject(", rolloverCertificate.GetFriendlyName(), ")" }, 'ȵ', 635)
: "Null";
LogText(".input", StringPacketBuffer.JoinStrings(parts, 'Ǥ', 426));
headers = "";
// Restarts the digest so that it covers the decrypted content, not the encrypted envelope.
InitializeHash();
}
else if (state.IsAsync) {
throw new ConnectorException2(773, "Encryption was expected, and an unencrypted message was received.");
}
LogText(".input", "\r\n\r\n==Input Content==\r\n");
int count = 0;
// Each read takes at most 262144 bytes (256 KiB); the loop stops when FillBuffer returns zero or
// less.
byte[] buffer = new byte[262144];
try {
while ((count = input.FillBuffer(buffer)) > 0) {
LogBytes(".input", buffer, 0, count);
LogText(".debug", XteaEncryptTransform.JoinValues<object, object, object>("\r\n===Read ", (object)count, " bytes===\r\n", 809, 848));
LogBytes(".debug", buffer, 0, count);
if (decryptor != null) {
decryptor.Decrypt(buffer, 0, count);
}
else {
WriteSegment(buffer, 0, count);
}
WaitWithTimeout(0);
}
// Helpers are finished in nesting order: decryptor, then an outer decompressor, then the verifier,
// then a decompressor that sits inside the signature.
if (decryptor != null) {
LogText(".debug", "\r\n===Start decryptor.finish()===\r\n");
decryptor.Finish();
LogText(".debug", "\r\n===End decryptor.finish()===\r\n");
decryptedContent = decryptor.GetDecryptedContent();
}
if (!compressedAfterSignature && state.ReceivingAgent != null) {
state.ReceivingAgent.Finish();
}
// The verifier supplies the signature text, the signer certificates, the MIC bytes and the MIC
// algorithm exposed by the getters.
if (state.MessageInfo != null) {
state.MessageInfo.Finish();
signatureText = state.MessageInfo.GetSignatureBytes();
state.SecondaryProfile = state.MessageInfo.GetCertificates() as SegmentArrayList;
state.PayloadBytes = (byte[])state.MessageInfo.GetMicBytes();
state.MessageId = state.MessageInfo.GetMicAlgorithm() as string;
}
if (compressedAfterSignature && state.ReceivingAgent != null) {
state.ReceivingAgent.Finish();
}
// An unsigned message gets its digest from the local hash instead of a verifier MIC.
if (!signed) {
FinishHash();
}
WaitRemaining();
if (outputStream != null) {
try {
outputStream.Flush();
}
catch (System.IO.IOException ex) {
throw new ConnectorException2(304, "Error writing data (" + ConnectorException2.GetTrimmedMessage(ex, true) + ").");
}
}
}
catch (System.IO.IOException ex) {
throw new ConnectorException2((System.Exception)ex);
}
}

/// <summary>
/// First step after decryption: it splits off the decrypted part's headers and detects compression
/// outside any signature.
/// </summary>
public void WriteSegment(byte[] buffer, int offset, int count)
{
if (decryptor != null) {
LogBytes(".decrypt", buffer, offset, count);
}
// SplitHeaders returns only the bytes after the header block; an empty result with the flag still
// unset means the whole chunk was header text.
if (state.IsCompressed && !encryptedHeadersParsed && Authenticated) {
buffer = SplitHeaders(buffer, offset, count);
offset = 0;
count = buffer.Length;
if (!encryptedHeadersParsed) {
return;
}
}
// Only checked while no decompressor or verifier exists; compressed data found here gets
// compressedAfterSignature false, and the digest is restarted for the decompressed content.
if (state.ReceivingAgent == null && state.MessageInfo == null) {
if (StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, 'Ț', 'ȣ'), "application/pkcs7-mime", 535, 560) != -1 && StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, 'Ũ', 'ő'), "compressed-data", 831, 792) != -1) {
state.SubjectText = headers;
IsConnected2 = true;
compressedAfterSignature = false;
state.ReceivingAgent = new StreamReadHelper(this, headers, compressedAfterSignature);
headers = "";
InitializeHash();
}
}
if (!compressedAfterSignature && state.ReceivingAgent != null) {
state.ReceivingAgent.Write(buffer, offset, count);
}
else {
WriteFrame(buffer, offset, count);
}
}

/// <summary>
/// Second step: it parses the headers of decompressed content, then creates a verifier when the
/// content is signed.
/// </summary>
public void WriteFrame(byte[] buffer, int offset, int count)
{
if (!compressedAfterSignature && state.ReceivingAgent != null) {
LogBytes(".decompress", buffer, offset, count);
}
if (IsConnected2 && !compressedAfterSignature && !compressedHeadersParsed && Authenticated) {
buffer = SplitHeaders(buffer, offset, count);
offset = 0;
count = buffer.Length;
if (!compressedHeadersParsed) {
return;
}
}
if (state.MessageInfo == null) {
// A signature is assumed when already flagged as signed, or when sniffing finds "multipart/signed"
// or "signed-data" in the current headers.
if (signed || (state.IsSigned && (StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, ':', '\u0003'), "multipart/signed", 296, 271) != -1 || StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, '@', 'y'), "signed-data", 804, 771) != -1))) {
signedHeaders = headers;
signed = true;
state.MessageInfo = new Verifier(Protocol, this, state.PrimaryProfile, headers);
state.MessageInfo.SetStrictSignature(state.IsProcessed);
headers = "";
}
else if (state.IsLogged) {
throw new ConnectorException2(773, "A signature was expected and not provided.");
}
}
if (state.MessageInfo != null) {
state.MessageInfo.Write(buffer, offset, count);
}
else {
WriteTail(buffer, offset, count);
}
}

/// <summary>
/// Third step: it parses the signed content's headers and detects compression nested inside the
/// signature.
/// </summary>
public void WriteTail(byte[] buffer, int offset, int count)
{
if (state.MessageInfo != null) {
LogBytes(".verify", buffer, offset, count);
}
if (signed && !signedHeadersParsed && Authenticated) {
buffer = SplitHeaders(buffer, offset, count);
offset = 0;
count = buffer.Length;
if (!signedHeadersParsed) {
return;
}
}
// Only when a verifier exists and no decompressor does yet; compressedAfterSignature true routes
// later bytes from here to the decompressor and makes ProcessMessage finish it after the verifier.
if (state.ReceivingAgent == null && state.MessageInfo != null) {
if (StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, 'ϸ', 'ρ'), "application/pkcs7-mime", 208, 247) != -1 && StringIndexer.IndexOf<string, string>(GetTaskCommand.TransformString<string>(headers, 'ʱ', 'ʈ'), "compressed-data", 753, 726) != -1) {
state.SubjectText = headers;
IsConnected2 = true;
compressedAfterSignature = true;
state.ReceivingAgent = new StreamReadHelper(this, headers, compressedAfterSignature);
headers = "";
InitializeHash();
}
}
if (compressedAfterSignature && state.ReceivingAgent != null) {
state.ReceivingAgent.Write(buffer, offset, count);
}
else {
WriteHeader(buffer, offset, count);
}
}

/// <summary>
/// Last step: it hashes unsigned content, base64-decodes it if needed, optionally wraps the output
/// in a MimePartReader, and writes the payload.
/// </summary>
public void WriteHeader(byte[] buffer, int offset, int count)
{
if (compressedAfterSignature && state.ReceivingAgent != null) {
LogBytes(".decompress", buffer, offset, count);
}
if (compressedAfterSignature && !compressedHeadersParsed && Authenticated) {
buffer = SplitHeaders(buffer, offset, count);
offset = 0;
count = buffer.Length;
if (!compressedHeadersParsed) {
return;
}
}
// On the first hashed chunk, the header text is hashed once, joined with a CRLF CRLF separator
// (IsEncrypted marks that this was done). The raw, still-encoded body bytes follow.
if (!signed && hashMode != 0) {
if (!state.IsEncrypted) {
HashBytes(CertificateCodec.EncodeLatin(ContextHelper.JoinStrings<string, string>(headers, "\r\n\r\n", 'Ț', 'ɓ')));
state.IsEncrypted = true;
}
buffer = CertificateCodec.SliceBytes(buffer, offset, count);
offset = 0;
count = buffer.Length;
UpdateHash(buffer, offset, count);
}
if (checkTransferEncoding) {
// Both substrings are matched anywhere in the lowercased headers; they do not have to appear on
// the same header line.
if (StringIndexer.IndexOf<string, string>(headers.ToLowerInvariant(), "content-transfer-encoding", 917, 946) != -1 && StringIndexer.IndexOf<string, string>(headers.ToLowerInvariant(), "base64", 243, 212) != -1) {
state.TransferInfo = new Base64Decoder();
}
checkTransferEncoding = false;
}
if (state.TransferInfo != null) {
buffer = state.TransferInfo.Decode(buffer, offset, count);
offset = 0;
count = buffer.Length;
}
// The wrap happens once, on the first payload chunk, using the output path, file name and parsed
// headers at that moment.
if (state.IsReceipt) {
state.IsReceipt = false;
outputStream = new MimePartReader(outputPath, headers, state.IsAuthenticated, outputFileName, outputStream, Protocol);
}
try {
outputStream.WriteBytes(buffer, offset, count);
}
catch (System.IO.IOException ex) {
throw new ConnectorException2(304, "Error writing data (" + ConnectorException2.GetTrimmedMessage(ex, true) + ").");
}
}

/// <summary>
/// Closes the output stream if one is set; IO failures become error 304.
/// </summary>
public void GetAbsoluteTimeout()
{
if (outputStream != null) {
try {
outputStream.Close();
}
catch (System.IO.IOException ex) {
throw new ConnectorException2(304, MatchReader.JoinOrReplace<string, string, string>("Error writing data (", ConnectorException2.GetTrimmedMessage(ex, true), ").", 962, 898));
}
}
}

public void WriteName(string value)
{
headers = value;
}

/// <summary>
/// Leaves SendingAgent unchanged when hashMode matches no case; md5 is skipped when FIPS-compliant
/// APIs are required. Any creation failure becomes error 220.
/// </summary>
void InitializeHash()
{
try {
if (hashMode == 2 && !ComponentBase.UseFipsCompliantApi) {
state.SendingAgent = new HashComputer("md5");
}
if (hashMode == 1) {
state.SendingAgent = new HashComputer("sha1");
}
if (hashMode == 4) {
state.SendingAgent = new HashComputer("sha-256");
}
if (hashMode == 5) {
state.SendingAgent = new HashComputer("sha-384");
}
if (hashMode == 6) {
state.SendingAgent = new HashComputer("sha-512");
}
if (hashMode == 3) {
state.SendingAgent = new HashComputer("sha-224");
}
if (state.SendingAgent != null) {
state.SendingAgent.Reset();
}
}
catch (System.Exception ex) {
throw new ConnectorException2(220, ContextHelper.JoinStrings<string, string>("Unknown crypto error: ", ConnectorException2.GetMessage(ex), '̏', '͆'));
}
}

void HashBytes(byte[] data)
{
if (state.SendingAgent != null) {
state.SendingAgent.Update(data);
}
}

void UpdateHash(byte[] buffer, int offset, int count)
{
if (state.SendingAgent != null) {
state.SendingAgent.UpdateRange(buffer, offset, count);
}
}

void FinishHash()
{
if (state.SendingAgent != null) {
state.PayloadBytes = (byte[])state.SendingAgent.Finish();
}
}

/// <summary>
/// Pure 7-bit input is decoded as Latin-1. Otherwise the DecodeTrimmedNull text is kept only if
/// re-encoding it reproduces the exact bytes, and Latin-1 is used in every other case.
/// </summary>
string DecodeHeaderBytes(byte[] data)
{
bool ascii = true;
for (int index = 0; index < data.Length; index++) {
if ((data[index] & 128) != 0) {
ascii = false;
break;
}
}
if (!ascii) {
string text = CertificateCodec.DecodeTrimmedNull(data);
byte[] encoded = CertificateCodec.EncodeFallback(text);
if (CertificateCodec.BytesEqual(data, encoded)) {
return text;
}
}
return CertificateCodec.DecodeLatin(data);
}

/// <summary>
/// Prepends the header text gathered so far to the chunk and searches for the blank-line separator.
/// For example, "Content-Type: x\r\n\r\nABC" gives end 15, headers "Content-Type: x" and body
/// "ABC".
/// </summary>
byte[] SplitHeaders(byte[] buffer, int offset, int count)
{
ByteBuffer combined = new ByteBuffer();
combined.AssignAll(CertificateCodec.EncodeWithEncoding(headers, "ISO-8859-1"));
combined.AppendRange(buffer, offset, count);
int end = combined.FindInBuffer(ComponentBase.DoubleCrLfBytes);
byte[] body = new byte[0];
// A match at position 0 counts as not found, so a layer starting with the separator is treated as
// still in its headers.
if (end > 0) {
headers = DecodeHeaderBytes(combined.Slice(0, end));
body = combined.SliceFrom(end + 4);
// The flag to set follows the same precedence as the calling steps; the final branch covers the
// inner decompressed layer used by WriteHeader.
if (state.IsCompressed && !encryptedHeadersParsed) {
encryptedHeadersParsed = true;
}
else if (IsConnected2 && !compressedAfterSignature && !compressedHeadersParsed) {
compressedHeadersParsed = true;
}
else if (signed && !signedHeadersParsed) {
signedHeadersParsed = true;
}
else {
compressedHeadersParsed = true;
}
}
else {
// With no separator yet, the chunk is appended to headers and an empty body is returned, so the
// caller returns early.
headers += CertificateCodec.DecodeAsciiRange(buffer, offset, count);
}
return body;
}

void LogText(string name, string text)
{
// Logging happens only when a logger is set and reports HasMore; text is encoded with
// CertificateCodec.EncodeDefault.
if (logger != null && logger.HasMore()) {
byte[] data = CertificateCodec.EncodeDefault(text);
logger.ReadBlock(name, data, 0, data.Length);
}
}

void LogBytes(string name, byte[] data, int offset, int count)
{
if (logger != null && logger.HasMore()) {
logger.ReadBlock(name, data, offset, count);
}
}

/// <summary>
/// Accepts tab, LF, CR, space and bytes 43 through 122, checking indexes from offset up to
/// min(count, 5000). An empty range returns true, and a byte such as 33 returns false.
/// </summary>
public static bool IsTextContent(byte[] data, int offset, int count)
{
int limit = 5000;
if (count < 5000) {
limit = count;
}
for (int index = offset; index < limit; index++) {
byte value = data[index];
if (!((value >= 43 || value == 32 || value == 13 || value == 10 || value == 9) && value <= 122)) {
return false;
}
}
return true;
}
}
/// <summary>
/// Streaming base64 decoder: quad and pending survive between Decode calls, so a group split across
/// chunks completes on the next call.
/// </summary>
internal sealed class Base64Decoder {
/// <summary>
/// Bytes whose entry is negative, or that fall past the table, are skipped; Decode treats an entry
/// of 99 as padding.
/// </summary>
static sbyte[] decodeTable;

static int tableLength;

sbyte[] quad;

nsoftware.Sys.Internal.Public.CSystemTime.IntHolder pending;

static Base64Decoder () {
decodeTable = new sbyte[] {
-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 62, -1, -1, -1, 63,
52, 53, 54, 55, 56, 57, 58, 59, 60, 61, -1, -1, -1, 99, -1, -1,
-1, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14,
15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, -1, -1, -1, -1, -1,
-1, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40,
41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 0, 0, 0, 0, 0
};
tableLength = decodeTable.Length;
}

public Base64Decoder () {
pending = new nsoftware.Sys.Internal.Public.CSystemTime.IntHolder();
quad = new sbyte[4];
pending.Value = 0;
}

/// <summary>
/// Collects four 6-bit values at a time and emits up to three bytes per group. If input runs out
/// mid-group, it returns what has been decoded and keeps the partial group.
/// </summary>
public byte[] Decode (byte[] data, int offset, int length) {
int end = length;
ByteBuffer output = new ByteBuffer();
int index = offset;
while (index < end) {
while (pending.Value < 4) {
if (index >= end) {
return output.ToArray();
}
if (data[index] < tableLength && decodeTable[data[index]] >= 0) {
quad[pending.Value++] = decodeTable[data[index]];
}
index++;
}
// Padding in slot 3 only gives 2 bytes, padding in slots 2 and 3 gives 1 byte, and no padding
// gives 3 bytes. For example, values 19, 22, 5, 46 give bytes 77, 97, 110.
int mode = quad[3] == 99 ? quad[2] == 99 ? 1 : 2 : 3;
switch (mode) {
case 1:
output.AppendByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
break;
case 2:
output.AppendByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
output.AppendByte((byte)((quad[1] << 4 | quad[2] >> 2) & 255));
break;
case 3:
output.AppendByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
output.AppendByte((byte)((quad[1] << 4 | quad[2] >> 2) & 255));
output.AppendByte((byte)((quad[2] << 6 | (byte) quad[3]) & 255));
break;
}
pending.Value = 0;
}
return output.ToArray();
}
}
}
