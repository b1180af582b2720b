using System;
using System.Security.Cryptography;

namespace QuadeRix {
internal sealed class NtlmAuthenticator : EdiConstants2 {
private const string Signature = "NTLMSSP";
private const int NegotiateMessageType = 1;
private const int ChallengeMessageType = 2;
private const int AuthenticateMessageType = 3;
private const int NegotiateKeyExchange = 1073741824;
private const int Negotiate128 = 536870912;
private const int ReservedFlag1 = 268435456;
private const int ReservedFlag2 = 134217728;
private const int ReservedFlag3 = 67108864;
private const int NegotiateVersion = 33554432;
private const int ReservedFlag4 = 16777216;
private const int NegotiateTargetInfo = 8388608;
private const int RequestNonNtSessionKey = 4194304;
private const int ReservedFlag5 = 2097152;
private const int NegotiateIdentify = 1048576;
private const int NegotiateExtendedSessionSecurity = 524288;
private const int ReservedFlag6 = 262144;
private const int TargetTypeServer = 131072;
private const int TargetTypeDomain = 65536;
private const int NegotiateAlwaysSign = 32768;
private const int ReservedFlag7 = 16384;
private const int NegotiateOemWorkstationSupplied = 8192;
private const int NegotiateOemDomainSupplied = 4096;
private const int NegotiateAnonymous = 2048;
private const int ReservedFlag8 = 1024;
private const int NegotiateNtlm = 512;
private const int ReservedFlag9 = 256;
private const int NegotiateLmKey = 128;
private const int NegotiateDatagram = 64;
private const int NegotiateSeal = 32;
private const int NegotiateSign = 16;
private const int ReservedFlag10 = 8;
private const int RequestTarget = 4;
private const int NegotiateOem = 2;
private const int NegotiateUnicode = 1;
private const string AsciiCharset = "ASCII";
private const string UnicodeCharset = "utf-16";
private bool isServerMode;
private byte[] clientSigningKey;
private byte[] serverSigningKey;
private string password;
private string hostName;
private string targetName;
private bool useSecurityProvider;
private bool useKeyExchange;
private object securityContext;
private NtlmState.NtlmSessionState sessionState;

public NtlmAuthenticator(bool isServer) {
sessionState = new NtlmState.NtlmSessionState();
Offset = 0;
isServerMode = false;
sessionState.ClientSealer = null;
sessionState.ServerSealer = null;
clientSigningKey = null;
base.Buffer = null;
serverSigningKey = null;
sessionState.ServerSealingKey = null;
sessionState.Charset = AsciiCharset;
sessionState.User = "";
base.Text = "";
password = "";
hostName = "";
targetName = "";
useSecurityProvider = false;
useKeyExchange = false;
base.IsComplete = true;
sessionState.CredentialsHandle = null;
securityContext = null;
Length = 0;
base.HasValue = false;
base.IsDirty = false;
base.Reader = null;
isServerMode = isServer;
}

public NtlmAuthenticator(bool isServer, bool securityProvider, bool keyExchange) {
sessionState = new NtlmState.NtlmSessionState();
Offset = 0;
isServerMode = false;
sessionState.ClientSealer = null;
sessionState.ServerSealer = null;
clientSigningKey = null;
base.Buffer = null;
serverSigningKey = null;
sessionState.ServerSealingKey = null;
sessionState.Charset = AsciiCharset;
sessionState.User = "";
base.Text = "";
password = "";
hostName = "";
targetName = "";
useSecurityProvider = false;
useKeyExchange = false;
base.IsComplete = true;
sessionState.CredentialsHandle = null;
securityContext = null;
Length = 0;
base.HasValue = false;
base.IsDirty = false;
base.Reader = null;
isServerMode = isServer;
useSecurityProvider = securityProvider;
useKeyExchange = keyExchange;
}

public bool GetSignMessages() {
return base.IsComplete;
}

public void SetSignMessages(bool value) {
base.IsComplete = value;
}

public bool GetDotNetLabelText() {
return useKeyExchange;
}

public void SetUseKeyExchange(bool value) {
useKeyExchange = value;
}

public bool GetDatagram() {
return useSecurityProvider;
}

public void SetDatagram(bool value) {
useSecurityProvider = value;
}

public void SetHostName(string value) {
hostName = value;
}

public string GetHostName() {
return hostName;
}

public void SetChannelBindings(CertificateRecord value) {
base.Reader = value;
}

public CertificateRecord GetChannelBindings() {
return base.Reader as CertificateRecord;
}

~NtlmAuthenticator() {
this.ReleaseResources();
}

public void ReleaseResources() {
if (useSecurityProvider || sessionState.CredentialsHandle != null || securityContext != null) {
SecHandleInterop.SyncSecHandles(ref sessionState.CredentialsHandle, ref securityContext);
}
MelmeTro.help.mft.pg_startoftpsendreceive_rst.ReleaseResource(this, 915, 981);
}

public static bool HasMd5Oid(string token) {
bool found;
if (EncodingHelper.IsNullOrEmpty(token)) {
found = false;
} else {
found = ByteBuffer5.IndexOfBytes(EncodingHelper.DecodeBase64ToBytes(token), KerberosOid) > 0;
}
return found;
}

public byte[] BuildAuthToken(string package, string user, string domain, string secret, string target, byte[] challenge, object credentials) {
int separator;
object token;
if (EncodeStream.GetStringLength<string>(domain, 52, 3) == 0) {
separator = ConnectionHandlerBase2.FindTextIndex<string, string>(user, "\\", 888, 784);
if (separator > -1) {
domain = EncodingHelper.Substring(user, 0, separator);
user = EncodingHelper.SubstringFrom(user, separator + 1);
} else {
separator = ConnectionHandlerBase2.FindTextIndex<string, string>(user, "@", 293, 333);
if (separator > -1) {
domain = EncodingHelper.SubstringFrom(user, separator + 1);
user = EncodingHelper.Substring(user, 0, separator);
}
}
}
bool unchanged = TextHelper2.Matches<string, string>(user, sessionState.User, 153, 174) && TextHelper2.Matches<string, string>(domain, base.Text, 264, 319) && TextHelper2.Matches<string, string>(secret, password, 391, 432) && TextHelper2.Matches<string, string>(target, targetName, 721, 742);
if (!unchanged) {
sessionState.User = user;
base.Text = domain;
password = secret;
targetName = target;
}
if ((EncodeStream.GetStringLength<string>(sessionState.User, 864, 855) != 0 || EncodeStream.GetStringLength<string>(password, 672, 663) != 0) && !useSecurityProvider) {
if (isServerMode) {
token = EmptyBytes;
} else if (challenge.Length == 0) {
token = this.BuildNegotiateMessage();
} else {
token = BuildAuthenticateMessage(challenge);
}
} else {
if (challenge.Length == 0) {
SecHandleInterop.SyncSecHandles(ref sessionState.CredentialsHandle, ref securityContext);
}
token = SecHandleInterop.ProcessSecureBytes(package, target, user, domain, secret, challenge, isServerMode, ref sessionState.CredentialsHandle, ref securityContext, credentials, useKeyExchange, Length);
}
return token as byte[];
}

public byte[] SealMessage(byte[] message, int length, bool flag) {
object result;
if (useSecurityProvider) {
result = SecHandleInterop.ConvertHandleArray(securityContext, flag, message, length);
} else {
result = new byte[0];
}
return result as byte[];
}

private void EnsureServerSealingTransform() {
if (sessionState.ServerSealer == null && sessionState.ServerSealingKey != null) {
RandomMaskHelper cipher = new RandomMaskHelper();
try {
cipher.u(sessionState.ServerSealingKey);
sessionState.ServerSealer = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(cipher, 542, 'ə');
} catch (CryptographicException ex) {
throw new ConnectionException(ex);
}
}
}

private void EnsureClientSealingTransform() {
if (sessionState.ClientSealer == null && base.Buffer != null) {
RandomMaskHelper cipher = new RandomMaskHelper();
try {
cipher.u(base.Buffer);
sessionState.ClientSealer = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(cipher, 617, 'Ȯ');
} catch (CryptographicException ex) {
throw new ConnectionException(ex);
}
}
}

public byte[] UnsealMessage(byte[] message, int length, bool[] verified) {
byte[] result;
if (useSecurityProvider) {
bool ok = false;
result = SecHandleInterop.InvokeHandleRequest(securityContext, message, length, ref ok) as byte[];
verified[0] = ok;
} else {
byte[] signature = EncodingHelper.SliceBytes(message, 0, 16);
result = new byte[message.Length - signature.Length];
ICryptoTransform transform = null;
if (isServerMode) {
this.EnsureClientSealingTransform();
transform = sessionState.ClientSealer;
} else {
EnsureServerSealingTransform();
transform = sessionState.ServerSealer;
}
try {
if (transform != null) {
transform.TransformBlock(message, signature.Length, result.Length, result, 0);
}
} catch (Exception ex) {
throw new ConnectionException(ex);
}
}
return result;
}

public int GetNegotiateFlags() {
return Offset;
}

public void SetNegotiateFlags(int value) {
Offset = value;
}

public void SetComplete(bool value) {
base.HasValue = value;
}

public bool GetComplete() {
return base.HasValue;
}

public void SetSealing(bool value) {
base.IsDirty = value;
}

public bool GetSealing() {
return base.IsDirty;
}

private static void WriteVersion(PacketBuffer2 buffer) {
buffer.PutByte(VersionMajor);
buffer.PutByte(VersionMinor);
buffer.WriteUInt16(VersionBuild);
buffer.AppendBytes(new byte[3]);
buffer.WriteByte(NtlmRevision);
}

private static void WriteOptionalStringField(PacketBuffer2 buffer, string value, string charset, int offset, int[] flags, int flag) {
WriteOptionalField(buffer, GetBytes(value, charset), offset, flags, flag);
}

private static void WriteOptionalField(PacketBuffer2 buffer, byte[] data, int offset, int[] flags, int flag) {
if (data.Length > 0) {
WriteField(buffer, data, offset);
flags[0] |= flag;
}
}

private static void WriteStringField(PacketBuffer2 buffer, string value, string charset, int offset) {
WriteField(buffer, GetBytes(value, charset), offset);
}

private static void WriteField(PacketBuffer2 buffer, byte[] data, int offset) {
if (data.Length > 0) {
buffer.WriteShortAt(offset, data.Length);
buffer.WriteShortAt(offset + 2, data.Length);
buffer.WriteIntAt(offset + 4, buffer.GetLength());
buffer.AppendBytes(data);
}
}

private byte[] BuildNegotiateMessage() {
PacketBuffer2 message = new DefaultPacketBuffer();
message.WriteNullTerminatedString("");
message.WriteInt32(NegotiateMessageType);
message.WriteInt32(0);
message.WriteInt64(0L);
message.WriteInt64(0L);
sessionState.Charset = AsciiCharset;
string workstation = "";
try {
workstation = NetworkHelper.ReadStatusText();
} catch (Exception) {
}
if (isServerMode) {
targetName = workstation;
} else if (EncodeStream.GetStringLength<string>(hostName, 427, 412) <= 0) {
hostName = NormalizeHostName(workstation);
}
WriteVersion(message);
int[] flags = new int[1];
flags[0] = (int)NegotiateKeySize56 | Negotiate128 | NegotiateVersion | NegotiateExtendedSessionSecurity | NegotiateAlwaysSign | NegotiateNtlm | RequestTarget | NegotiateOem | NegotiateUnicode;
if (this.GetSealing()) {
flags[0] = flags[0] | NegotiateSign | NegotiateSeal | NegotiateKeyExchange;
}
Offset = flags[0];
WriteOptionalStringField(message, base.Text, sessionState.Charset, 16, flags, NegotiateOemDomainSupplied);
WriteOptionalStringField(message, hostName, sessionState.Charset, 24, flags, NegotiateOemWorkstationSupplied);
message.WriteIntAt(12, flags[0]);
return message.ToArray();
}

private byte[] BuildAuthenticateMessage(byte[] challenge) {
PacketBuffer2 reader = new DefaultPacketBuffer(challenge);
if (!TextHelper2.Matches<string, string>(reader.ReadCString(), Signature, 592, 615)) {
throw new ConnectionException(0, "Could not process server's NTLM authentication token: invalid signature.");
}
if (reader.ReadInt32() != ChallengeMessageType) {
throw new ConnectionException(0, "Could not process server's NTLM authentication token: invalid message type.");
}
int targetNameLength = reader.ReadShort();
reader.ReadShort();
int targetNameOffset = reader.ReadInt32();
string serverTargetName = "";
int serverFlags = reader.ReadInt32();
Offset = serverFlags;
if ((serverFlags & NegotiateUnicode) == NegotiateUnicode) {
Offset &= ~NegotiateOem;
sessionState.Charset = UnicodeCharset;
} else if ((serverFlags & NegotiateOem) != NegotiateOem) {
throw new ConnectionException(0, "Could not process server's NTLM authentication token: no charset negotiated.");
}
if ((serverFlags & NegotiateExtendedSessionSecurity) != NegotiateExtendedSessionSecurity && (serverFlags & NegotiateNtlm) != NegotiateNtlm) {
throw new ConnectionException(0, "Could not process server's NTLM authentication token: no NTLM version negotiated.");
}
if ((serverFlags & NegotiateExtendedSessionSecurity) != NegotiateExtendedSessionSecurity) {
Offset &= ~NegotiateExtendedSessionSecurity;
}
if ((serverFlags & RequestTarget) == RequestTarget) {
byte[] targetNameBytes = reader.CopyBytes(targetNameOffset, targetNameLength);
serverTargetName = GetString(targetNameBytes, sessionState.Charset);
Offset |= NegotiateTargetInfo;
}
byte[] serverChallenge = reader.ReadBytes(8);
reader.ReadBytes(8);
ElementList pairs = new ElementList();
if ((serverFlags & NegotiateTargetInfo) == NegotiateTargetInfo) {
int targetInfoLength = reader.ReadShort();
reader.ReadShort();
int targetInfoOffset = reader.ReadInt32();
PacketBuffer2 targetInfo = new DefaultPacketBuffer(reader.CopyBytes(targetInfoOffset, targetInfoLength));
Packet pair = new Packet(targetInfo);
while (pair.Tag != 0) {
pairs.AddItem(pair);
pair = new Packet(targetInfo);
}
}
if ((serverFlags & NegotiateVersion) == NegotiateVersion) {
reader.ReadByte();
reader.ReadByte();
reader.ReadShort();
reader.ReadBytes(3);
reader.ReadByte();
}
PacketBuffer2 message = new DefaultPacketBuffer();
message.WriteNullTerminatedString("");
message.WriteInt32(AuthenticateMessageType);
message.WriteInt64(0L);
message.WriteInt64(0L);
message.WriteInt64(0L);
message.WriteInt64(0L);
message.WriteInt64(0L);
message.WriteInt64(0L);
message.WriteInt32(Offset);
WriteVersion(message);
byte[] ntHash = ComputeNtHash();
byte[] ntResponse = null;
byte[] lmResponse = null;
byte[] encryptedSessionKey = EmptyBytes;
byte[] sessionKey = null;
if (this.GetComplete()) {
byte[] clientChallenge = CryptoHelper.GenerateRandomBytes(8);
byte[] ntlmV2Hash = ComputeHmacMd5(GetBytes(PathAndCryptoSupport.JoinPaths<string, string>(EnumParser.I<string>(sessionState.User, 442, 435), base.Text, 649, 686), UnicodeCharset), ntHash);
if ((Offset & NegotiateTargetInfo) == NegotiateTargetInfo) {
lmResponse = new byte[0];
} else {
lmResponse = ComputeNtlmV2Response(ntlmV2Hash, clientChallenge, serverChallenge);
}
byte[] bindingHash = BuildChannelBindingHash();
if (bindingHash != null) {
SessionHandler.CollectState<System.Collections.ArrayList, object>(pairs, new Packet(10, bindingHash), 993, 900);
}
SessionHandler.CollectState<System.Collections.ArrayList, object>(pairs, new Packet(), 561, 596);
byte[] blob = BuildNtlmV2Blob(pairs, clientChallenge);
ntResponse = ComputeNtlmV2Response(ntlmV2Hash, blob, serverChallenge);
if ((Offset & (NegotiateSign | NegotiateSeal)) != 0) {
byte[] baseKey = ComputeHmacMd5(EncodingHelper.ConcatBytes(serverChallenge, blob), ntlmV2Hash);
baseKey = ComputeHmacMd5(baseKey, ntlmV2Hash);
sessionKey = baseKey;
if ((Offset & NegotiateKeyExchange) == NegotiateKeyExchange) {
sessionKey = CryptoHelper.GenerateRandomBytes(16);
encryptedSessionKey = this.Rc4Transform(baseKey, sessionKey, 0, sessionKey.Length);
}
}
} else {
if ((Offset & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity) {
byte[] clientChallenge = CryptoHelper.GenerateRandomBytes(8);
PacketBuffer2 challenges = new DefaultPacketBuffer();
challenges.AppendBytes(serverChallenge);
challenges.AppendBytes(clientChallenge);
ntResponse = ComputeDesResponse(ntHash, ComputeMd5(challenges.ToArray()));
lmResponse = new byte[24];
UtilityHelpers.CopyArray(clientChallenge, 0, lmResponse, 0, 8);
for (int index = 8; index < 24; index++) {
lmResponse[index] = 0;
}
} else {
ntResponse = ComputeDesResponse(ntHash, serverChallenge);
if (base.IsComplete) {
lmResponse = ntResponse;
} else {
byte[] lmHash = ComputeLmHash(password);
lmResponse = ComputeDesResponse(lmHash, serverChallenge);
}
}
if ((Offset & (NegotiateSign | NegotiateSeal)) != 0) {
byte[] baseKey = ComputeMd4(ntHash);
if ((Offset & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity) {
byte[] exchangeKey = ComputeHmacMd5(EncodingHelper.ConcatBytes(serverChallenge, EncodingHelper.SliceBytes(lmResponse, 0, 8)), baseKey);
sessionKey = CryptoHelper.GenerateRandomBytes(16);
encryptedSessionKey = this.Rc4Transform(exchangeKey, sessionKey, 0, sessionKey.Length);
} else {
sessionKey = ComputeKeyExchangeKey(baseKey, lmResponse, serverChallenge);
}
}
}
if ((Offset & NegotiateSign) == NegotiateSign) {
clientSigningKey = DeriveSigningKey(sessionKey, "Client");
serverSigningKey = DeriveSigningKey(sessionKey, "Server");
}
if ((Offset & NegotiateSeal) == NegotiateSeal) {
base.Buffer = DeriveSealingKey(sessionKey, "Client");
sessionState.ServerSealingKey = DeriveSealingKey(sessionKey, "Server");
}
WriteStringField(message, base.Text, sessionState.Charset, 28);
WriteStringField(message, sessionState.User, sessionState.Charset, 36);
WriteStringField(message, hostName, sessionState.Charset, 44);
WriteField(message, lmResponse, 12);
WriteField(message, ntResponse, 20);
WriteField(message, encryptedSessionKey, 52);
return message.ToArray();
}

private byte[] BuildChannelBindingHash() {
byte[] result;
if (base.Reader == null) {
result = null;
} else {
byte[] certificateHash = null;
try {
Hash256Algorithm sha = new Hash256Algorithm();
SshClient2.InitializeHash<HashAlgorithm>(sha, 610, 'Ț');
certificateHash = (byte[])HashComputer.C<HashAlgorithm>(sha, base.Reader.GetCertBytes(), 1006, 955);
} catch (CryptographicException ex) {
throw new ConnectionException(ex);
}
byte[] prefix = EncodingHelper.EncodePlatformText("tls-server-end-point:");
byte[] applicationData = new byte[prefix.Length + certificateHash.Length];
UtilityHelpers.CopyArray(prefix, 0, applicationData, 0, prefix.Length);
UtilityHelpers.CopyArray(certificateHash, 0, applicationData, prefix.Length, certificateHash.Length);
SecureMessage bindings = new SecureMessage();
bindings.ThirdSegment = applicationData;
result = ComputeMd5(bindings.Serialize());
}
return result;
}

private static byte[] BuildNtlmV2Blob(ElementList pairs, byte[] clientChallenge) {
PacketBuffer2 blob = new DefaultPacketBuffer();
blob.WriteByte(1);
blob.WriteByte(1);
blob.WriteByte(0);
blob.WriteByte(0);
blob.WriteInt32(0);
long timestamp = UtilityHelpers.CurrentUnixMillis();
timestamp += 11644473600000L;
timestamp *= 10000L;
blob.WriteInt64(timestamp);
blob.AppendBytes(clientChallenge);
blob.WriteInt32(0);
if (pairs != null) {
for (int index = 0; index < pairs.GetCount(); index++) {
Packet pair = (Packet)pairs.GetItem(index);
blob.AppendBytes(pair.Serialize());
}
}
blob.WriteInt32(0);
return blob.GetRawBuffer();
}

private static byte[] GetBytes(string text, string charset) {
object bytes;
try {
bytes = PgpClearSignProcessor.GetEncodedBytes<string, System.Text.Encoding>(MelmeTro.FeedOps.Sql.GetTextEncoding<string>(charset, 'Ǜ', 412), text, 73, '\u000C');
} catch (Exception ex) {
throw new ConnectionException(ex, 0, "Could not get bytes for charset \"" + charset + "\".");
}
return bytes as byte[];
}

private static string GetString(byte[] bytes, string charset) {
object text;
try {
text = MelmeTro.SellanexOps.WebStart.GetDecodedString<System.Text.Encoding>(MelmeTro.FeedOps.Sql.GetTextEncoding<string>(charset, 'Ĉ', 335), bytes, 0, bytes.Length, 58, 37);
} catch (Exception ex) {
throw new ConnectionException(ex, 0, "Could not get string for charset \"" + charset + "\".");
}
return (string)text;
}

private byte[] ComputeKeyExchangeKey(byte[] baseKey, byte[] lmResponse, byte[] serverChallenge) {
byte[] result = null;
byte[] lmHash = ComputeLmHash(password);
if ((Offset & NegotiateLmKey) == NegotiateLmKey) {
byte[] keyPart = EncodingHelper.SliceBytes(lmHash, 0, 7);
byte[] response = EncodingHelper.SliceBytes(lmResponse, 0, 8);
byte[] low = new byte[8];
DesEncrypt(keyPart, response, low, 0);
byte[] high = new byte[8];
DesEncrypt(EncodingHelper.ConcatBytes(keyPart, new byte[] {189, 189, 189, 189}), response, high, 0);
result = EncodingHelper.ConcatBytes(low, high);
} else if ((Offset & RequestNonNtSessionKey) == RequestNonNtSessionKey) {
byte[] keyPart = EncodingHelper.SliceBytes(lmHash, 0, 7);
result = EncodingHelper.ConcatBytes(keyPart, new byte[] {0, 0, 0, 0, 0, 0, 0, 0});
} else {
result = baseKey;
}
return result;
}

private byte[] DeriveSigningKey(byte[] sessionKey, string side) {
byte[] result;
if (sessionKey == null) {
result = null;
} else {
byte[] key = null;
if ((Offset & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity) {
if (TextHelper2.Matches<string, string>(EnumParser.I<string>(side, 221, 212), "CLIENT", 167, 144)) {
key = ComputeMd5(EncodingHelper.ConcatBytes(sessionKey, EncodingHelper.EncodeDefault(ClientSigningMagic)));
} else {
key = ComputeMd5(EncodingHelper.ConcatBytes(sessionKey, EncodingHelper.EncodeDefault(ServerSigningMagic)));
}
} else {
key = null;
}
result = key;
}
return result;
}

private byte[] DeriveSealingKey(byte[] sessionKey, string side) {
byte[] result;
if (sessionKey == null) {
result = null;
} else {
byte[] key = null;
if ((Offset & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity) {
if ((Negotiate128 & Offset) == Negotiate128) {
key = sessionKey;
} else if ((Offset & (long)NegotiateKeySize56) == NegotiateKeySize56) {
key = EncodingHelper.SliceBytes(sessionKey, 0, 7);
} else {
key = EncodingHelper.SliceBytes(sessionKey, 0, 5);
}
if (TextHelper2.Matches<string, string>(EnumParser.I<string>(side, 457, 448), "CLIENT", 844, 891)) {
key = ComputeMd5(EncodingHelper.ConcatBytes(key, EncodingHelper.EncodeDefault(ClientSealingMagic)));
} else {
key = ComputeMd5(EncodingHelper.ConcatBytes(key, EncodingHelper.EncodeDefault(ServerSealingMagic)));
}
} else {
if ((Offset & (long)NegotiateKeySize56) == NegotiateKeySize56) {
key = EncodingHelper.SliceBytes(sessionKey, 0, 8);
key[key.Length - 1] = 160;
} else {
key = EncodingHelper.SliceBytes(sessionKey, 0, 8);
key[5] = 229;
key[6] = 56;
key[7] = 176;
}
}
result = key;
}
return result;
}

private static byte[] ComputeMd4(byte[] data) {
object hash;
try {
hash = TransferRecord.ComputeDigest<HashAlgorithm>(new RoundingDigest128(), data, '·', 181);
} catch (CryptographicException ex) {
throw new ConnectionException(ex, 0, "Could not create MD4 hash.");
}
return (byte[])hash;
}

private static byte[] ComputeMd5(byte[] data) {
object hash;
try {
hash = TransferRecord.ComputeDigest<HashAlgorithm>(new BlockDigest128(), data, 'ʛ', 665);
} catch (CryptographicException ex) {
throw new ConnectionException(ex, 0, "Could not create MD5 hash.");
}
return (byte[])hash;
}

private byte[] Rc4Transform(byte[] key, byte[] data, int offset, int count) {
byte[] result;
try {
RandomMaskHelper cipher = new RandomMaskHelper();
cipher.u(key);
ICryptoTransform transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(cipher, 33, 'i');
result = transform.TransformFinalBlock(data, offset, count);
} catch (Exception ex) {
throw new ConnectionException(ex);
}
return result;
}

private static byte[] ExpandDesKey(byte[] key) {
byte[] expanded = new byte[8];
expanded[0] = (byte)(key[0] & 254);
expanded[1] = (byte)((key[0] << 7 | (key[1] & 255) >> 1) & 254);
expanded[2] = (byte)((key[1] << 6 | (key[2] & 255) >> 2) & 254);
expanded[3] = (byte)((key[2] << 5 | (key[3] & 255) >> 3) & 254);
expanded[4] = (byte)((key[3] << 4 | (key[4] & 255) >> 4) & 254);
expanded[5] = (byte)((key[4] << 3 | (key[5] & 255) >> 5) & 254);
expanded[6] = (byte)((key[5] << 2 | (key[6] & 255) >> 6) & 254);
expanded[7] = (byte)(key[6] << 1 & 254);
for (int index = 0; index < expanded.Length; index++) {
byte value = expanded[index];
bool evenParity = ((value >> 7 ^ value >> 6 ^ value >> 5 ^ value >> 4 ^ value >> 3 ^ value >> 2 ^ value >> 1) & 1) == 0;
if (evenParity) {
expanded[index] |= 1;
}
}
return expanded;
}

private static void DesEncrypt(byte[] key, byte[] data, byte[] output, int offset) {
if (!ByteChecks.N(key) && !ByteChecks.b(key)) {
try {
DesCipher des = new DesCipher();
CryptoHelper.SetPadding(des, PaddingMode.None);
CryptoHelper.SetMode(des, CipherMode.ECB);
CryptoHelper.SetIV(des, key);
DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(des, 366, 'Ħ').TransformBlock(data, 0, 8, output, offset);
} catch (Exception ex) {
throw new ConnectionException(ex, 0, "Could not DES-encrypt data.");
}
} else {
for (int index = offset; index < offset + 8; index++) {
output[index] = 0;
}
}
}

private static byte[] ComputeDesResponse(byte[] hash, byte[] challenge) {
byte[] response = new byte[24];
byte[] first = EncodingHelper.SliceBytes(hash, 0, 7);
byte[] second = EncodingHelper.SliceBytes(hash, 7, 7);
byte[] third = new byte[7];
third[0] = hash[14];
third[1] = hash[15];
DesEncrypt(ExpandDesKey(first), challenge, response, 0);
DesEncrypt(ExpandDesKey(second), challenge, response, 8);
DesEncrypt(ExpandDesKey(third), challenge, response, 16);
return response;
}

private static string NormalizeHostName(string name) {
return EnumParser.I<string>(name, 407, 414);
}

private byte[] ComputeNtHash() {
return ComputeMd4(GetBytes(password, UnicodeCharset));
}

private static byte[] ComputeLmHash(string secret) {
byte[] secretBytes = GetBytes(EnumParser.I<string>(secret, 354, 363), "US-ASCII");
byte[] low = new byte[7];
byte[] high = new byte[7];
int index = 0;
int limit = MathHelper.ComputeMinimum(7, secretBytes.Length, 655, 649);
for (; index < limit; index++) {
low[index] = secretBytes[index];
}
for (; index < 7; index++) {
low[index] = 0;
}
limit = MathHelper.ComputeMinimum(14, secretBytes.Length, 289, 295);
for (; index < limit; index++) {
high[index - 7] = secretBytes[index];
}
for (; index < 14; index++) {
high[index - 7] = 0;
}
byte[] hash = new byte[16];
DesEncrypt(ExpandDesKey(low), LmMagic, hash, 0);
DesEncrypt(ExpandDesKey(high), LmMagic, hash, 8);
return hash;
}

private static byte[] ComputeHmacMd5(byte[] data, byte[] key) {
byte[] hash;
try {
HmacMd5 hmac = new HmacMd5(key);
hash = (byte[])HashComputer.C<HashAlgorithm>(hmac, data, 882, 807);
} catch (CryptographicException ex) {
throw new ConnectionException(ex);
}
return hash;
}

private static byte[] ComputeNtlmV2Response(byte[] key, byte[] blob, byte[] serverChallenge) {
byte[] data = new byte[serverChallenge.Length + blob.Length];
UtilityHelpers.CopyArray(serverChallenge, 0, data, 0, serverChallenge.Length);
UtilityHelpers.CopyArray(blob, 0, data, serverChallenge.Length, blob.Length);
byte[] proof = ComputeHmacMd5(data, key);
byte[] response = new byte[proof.Length + blob.Length];
UtilityHelpers.CopyArray(proof, 0, response, 0, proof.Length);
UtilityHelpers.CopyArray(blob, 0, response, proof.Length, blob.Length);
return response;
}

private static string ClientSigningMagic = "session key to client-to-server signing key magic constant\0";
private static string ClientSealingMagic = "session key to client-to-server sealing key magic constant\0";
private static string ServerSigningMagic = "session key to server-to-client signing key magic constant\0";
private static string ServerSealingMagic = "session key to server-to-client sealing key magic constant\0";
private static uint NegotiateKeySize56 = 2147483648u;
private static byte VersionMajor = 0;
private static byte VersionMinor = 0;
private static int VersionBuild = 0;
private static int NtlmRevision = 15;
private static byte[] LmMagic = new byte[] {75, 71, 83, 33, 64, 35, 36, 37};
private static byte[] KerberosOid = new byte[] {42, 134, 72, 134, 247, 18, 1, 2, 2};
}
}
