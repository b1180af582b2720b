/*
 * Derives key material from a password and salt, and provides two symmetric ciphers. The first is
 * a 64-bit block cipher that works on four 16-bit words; the second is a byte-wise keystream
 * cipher over a 256-entry permutation. HashKeyGenerator keeps a password and salt between calls,
 * and FillKeyMaterial derives one buffer that it splits into key then IV. Each cipher class sets
 * its legal sizes and defaults and returns transform objects. The transforms expand the key once
 * in their constructor and run a shared static core on WorkingBlock from ProcessBlock. The
 * keystream transforms carry their permutation and two indices from call to call, so their output
 * depends on the order of calls.
 */
namespace XmlOpsu {
internal sealed class HashKeyGenerator {
private string hashName="MD5";
public void SetPassword(string password) {
this.password=password;
}
public void SetSalt(byte[]salt) {
this.salt=salt;
}
/// <summary>
/// Derives key.Length plus iv.Length bytes in one call, so the IV continues where the key stops: an
/// 8-byte key and an 8-byte IV take bytes 0–7 and 8–15 of one 16-byte result. A null key or IV adds
/// no length and is skipped. It uses whatever password and salt were set before the call; by
/// default these are an empty string and an empty array.
/// </summary>
public void FillKeyMaterial(int iterations,byte[]key,byte[]iv,bool appendPrevious) {
int total=0;byte[]material;int offset;
if(key!=null) {
total+=key.Length;
}
if(iv!=null) {
total+=iv.Length;
}
material=HashKeyGenerator.DeriveKeyMaterial(iterations,hashName,this.password,salt,total,appendPrevious);
offset=0;
if(key!=null) {
CryptoProvider.CopyArray(material,offset,key,0,key.Length,341,310);
offset+=key.Length;
}
if(iv!=null) {
CryptoProvider.CopyArray(material,offset,iv,0,iv.Length,414,509);
offset+=iv.Length;
}
}
private string password="";
private byte[]salt=new byte[0];
public HashKeyGenerator() {}
/// <summary>
/// Builds the output from chained hash blocks. Each block hashes the previous block's digest, then
/// the password bytes, then the salt; with appendPrevious true, the digest comes after the password
/// instead. The result is then rehashed iterations−1 more times, so an iterations value of 1 or
/// less gives a single hash per block. Blocks are concatenated and the last one is cut short: for
/// length 24 and a 16-byte digest, block one gives 16 bytes and block two gives 8.
/// </summary>
public static byte[]DeriveKeyMaterial(int iterations,string hashName,string password,byte[]salt,int length,bool appendPrevious) {
System.Security.Cryptography.HashAlgorithm hash=HashFactory.w(hashName,832,808);
byte[]passwordBytes=EmptyBytes,result,digest;
int position,written,round;
byte[]output;
// A null password, or one GetStringLength reports as zero-length, adds no password bytes to any
// block.
if(password!=null&&CryptoProvider.GetStringLength(password,150,245)>0) {
passwordBytes=ArrayHelper.hO(password);
}
// A null salt is hashed as an empty array.
if(salt==null) {
salt=EmptyBytes;
}
result=new byte[length];
digest=EmptyBytes;
position=0;written=0;
// The digest starts empty, so the first block chains nothing before or after the password.
while(written<length) {
DigestHelper.InitializeHash(hash,926,974);
if(!appendPrevious) {
ExplicitWrapper.HashBlock(hash,digest,0,digest.Length,digest,0,1019,934);
}
ExplicitWrapper.HashBlock(hash,passwordBytes,0,passwordBytes.Length,passwordBytes,0,342,267);
if(appendPrevious) {
ExplicitWrapper.HashBlock(hash,digest,0,digest.Length,digest,0,926,963);
}
BlockEncryptor2.FinalTransform(hash,salt,0,salt.Length,422,470);
digest=CryptoConfig.M(hash);
for(round=1;round<iterations;round++) {
DigestHelper.InitializeHash(hash,358,310);
digest=StreamWrapper.ComputeHash(hash,digest,30,36);
}
// Takes only as many digest bytes as are still needed; position then returns to 0 so the next
// block is read from its start.
while(written<length && position<digest.Length) {
result[written++]=digest[position++];
}
position=0;
}
output=result;
return output;
}
/// <summary>
/// Shared zero-length array used for a missing password or salt and for the first block's chain
/// input.
/// </summary>
private static byte[]EmptyBytes=new byte[0];
}
/// <summary>
/// Defaults are a 64-bit block and a 64-bit key, with keys allowed from 8 to 128 bits in 8-bit
/// steps, CBC mode and no padding.
/// </summary>
internal class SixtyFourBitCipher:SymmetricCipherBase {
public SixtyFourBitCipher() {
LegalKeySizesValue=new System.Security.Cryptography.KeySizes[1]{new System.Security.Cryptography.KeySizes(8,128,8)};
LegalBlockSizesValue=new System.Security.Cryptography.KeySizes[1]{new System.Security.Cryptography.KeySizes(64,64,0)};
BlockSizeValue=64;
FeedbackSizeValue=64;
KeySizeValue=64;
ModeValue=System.Security.Cryptography.CipherMode.CBC;
PaddingValue=System.Security.Cryptography.PaddingMode.None;
}
/// <summary>
/// Generates KeySizeValue/8 bytes, for example 8 bytes at the default 64-bit size.
/// </summary>
public override void GenerateKey() {
SetKey(CryptoConfig.U(KeySizeValue/8));
}
public override void GenerateIV() {
this.SetIV(CryptoConfig.U(BlockSizeValue/8));
}
public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[]key,byte[]iv) {
System.Security.Cryptography.ICryptoTransform transform = new BlockDecryptor(key,iv,ModeValue,PaddingValue);
return transform;
}
public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[]key,byte[]iv) {
System.Security.Cryptography.ICryptoTransform transform = new BlockEncryptor2(key,iv,ModeValue,PaddingValue);
return transform;
}
internal static byte[]ExtractRawData(System.Security.Cryptography.AsnEncodedData data,int key1,int key2) {
return data.RawData;
}
}
/// <summary>
/// Expands the key once, then encrypts each 8-byte WorkingBlock in place with the shared block
/// core.
/// </summary>
internal sealed class BlockEncryptor2:EncryptingTransform {
private int[]keySchedule;
internal BlockEncryptor2(byte[]key,byte[]iv,System.Security.Cryptography.CipherMode mode,System.Security.Cryptography.PaddingMode padding) : base(iv,8,8,mode,padding) {
this.keySchedule=KeyScheduleCore.ExpandKey(key);
ReuseAllowed = true;
MultiBlockAllowed = true;
}
protected override void ProcessBlock() {
KeyScheduleCore.EncryptBlock(WorkingBlock,this.keySchedule);
}
/// <summary>
/// Passes through to TransformFinalBlock; the key derivation code uses it to feed the last input
/// (salt or counter) before reading the digest.
/// </summary>
internal static byte[]FinalTransform(System.Security.Cryptography.HashAlgorithm hash,byte[]buffer,int offset,int count,int key1,int key2) {
return hash.TransformFinalBlock(buffer,offset,count);
}
internal static byte[]ConvertEncoding(System.Text.Encoding source,System.Text.Encoding target,byte[]bytes,int index,int count,int key1,int key2) {
return System.Text.Encoding.Convert(source,target,bytes,index,count);
}
}
/// <summary>
/// In CFB and OFB the core runs in the encrypt direction even during decryption, because those
/// modes make their keystream by encrypting the feedback register. Other modes use DecryptBlock.
/// </summary>
internal sealed class BlockDecryptor:DecryptingTransform {
private int[]keySchedule;
internal BlockDecryptor(byte[]key,byte[]iv,System.Security.Cryptography.CipherMode mode,System.Security.Cryptography.PaddingMode padding) : base(iv,8,8,mode,padding) {
if(Mode==System.Security.Cryptography.CipherMode.CFB || Mode==System.Security.Cryptography.CipherMode.OFB) {
this.keySchedule=KeyScheduleCore.ExpandKey(key);
}
else {
this.keySchedule=KeyScheduleCore.ExpandKey(key);
}
ReuseAllowed = true;
MultiBlockAllowed = true;
}
protected override void ProcessBlock() {
if(Mode==System.Security.Cryptography.CipherMode.CFB || Mode==System.Security.Cryptography.CipherMode.OFB) {
KeyScheduleCore.EncryptBlock(WorkingBlock,this.keySchedule);
}
else {
KeyScheduleCore.DecryptBlock(WorkingBlock,this.keySchedule);
}
}
internal static System.Reflection.PropertyInfo GetNamedProperty(System.Type type,string name,int key1,int key2) {
return type.GetProperty(name);
}
internal static byte[]GetCertificatePublicKey(System.Security.Cryptography.X509Certificates.X509Certificate certificate,int key1,int key2) {
return certificate.GetPublicKey();
}
}
internal sealed class KeyScheduleCore:SixtyFourBitCipher {
/// <summary>
/// Static tables read by ExpandKey and the mix rounds; they must be filled before any key is
/// expanded or any block is processed.
/// </summary>
private static byte[]substitutionTable;
private static byte[]rotationCounts;
/// <summary>
/// Reads a little-endian 16-bit word: bytes 0x34, 0x12 give 0x1234.
/// </summary>
private static int ReadWord(byte[]buffer,int offset) {
int value=buffer[offset+1]<<8&65280|buffer[offset]&255;
return value;
}
private static void WriteWord(int value,byte[]buffer,int offset) {
buffer[offset]=(byte)value;
buffer[offset+1]=(byte)(value>>8);
}
/// <summary>
/// Expands the key to 128 bytes and packs them into 64 little-endian words, which is exactly the
/// number one block uses. The bytes after the key are filled forward from substitutionTable, using
/// the previous byte and the byte keyLength positions back. The byte at 128−effectiveBytes is then
/// masked, and every byte before it is refilled backward from its two neighbours.
/// </summary>
internal static int[]ExpandKey(byte[]key) {
int[]expanded=new int[128];
int keyLength=key.Length;
int keyBits=keyLength*8;
int i=0;
while(i<keyLength && i<expanded.Length) {
expanded[i]=key[i]&255;i++;
}
int effectiveBytes=(keyBits+7)/8;
int mask=255%(int)HashFactory.P(2,8+keyBits-8*effectiveBytes,150,254);
for(i=keyLength;i<expanded.Length;i++) {
expanded[i]=substitutionTable[(expanded[i-1]+expanded[i-keyLength])%256]&255;
}
expanded[128-effectiveBytes]=substitutionTable[expanded[128-effectiveBytes]&mask]&255;
i=127-effectiveBytes;
while(i>=0) {
expanded[i]=substitutionTable[expanded[i+1]^expanded[i+effectiveBytes]]&255;
i--;
}
int[]words=new int[expanded.Length/2];
i=0;
while(i<words.Length) {
words[i] = expanded[i*2+1]<<8&65280|expanded[i*2]&255;i++;
}
int[]result;
result=words;
return result;
}
/// <summary>
/// The count is taken modulo 16; for example, 0x8001 rotated left by 1 gives 0x0003.
/// </summary>
internal static int RotateLeft16(int value,byte count) {
int result;
if((count=(byte)(count&15))==0) {
result=value;
}
else {
result=(value<<count|value>>16-count)&65535;
}
return result;
}
/// <summary>
/// Inverse of RotateLeft16 for the same count, used to undo a mix round.
/// </summary>
internal static int RotateRight16(int value,byte count) {
int result;
if((count=(byte)(count&15))==0) {
result=value;
}
else {
result=(value>>count|value<<16-count)&65535;
}
return result;
}
/// <summary>
/// Wraps index arithmetic around the four words, so index 0 minus 1 maps to 3. It only handles
/// indexes from −4 upward.
/// </summary>
internal static int WrapIndex(int index) {
int result;
if(index>=0) {
result=index;
}
else {
result=4+index;
}
return result;
}
/// <summary>
/// Adds the next key word and a bitwise choice of the other words: where the previous word has a 1
/// bit, the bit comes from the word two back, otherwise from the word three back. The sum is masked
/// to 16 bits and then rotated by this word's count. The method returns keyIndex+1 so calls can be
/// chained.
/// </summary>
internal static int MixRound(int[]words,int index,int[]keys,int keyIndex) {
words[index]=words[index]+keys[keyIndex]+(words[WrapIndex(index-1)]&words[WrapIndex(index-2)])+(~words[WrapIndex(index-1)]&words[WrapIndex(index-3)])&65535;
words[index]=KeyScheduleCore.RotateLeft16(words[index],rotationCounts[index]);
int next=keyIndex+1;
return next;
}
internal static int MixRounds(int[]words,int[]keys,int keyIndex) {
keyIndex=KeyScheduleCore.MixRound(words,0,keys,keyIndex);keyIndex=KeyScheduleCore.MixRound(words,1,keys,keyIndex);keyIndex=KeyScheduleCore.MixRound(words,2,keys,keyIndex);
int next=KeyScheduleCore.MixRound(words,3,keys,keyIndex);
return next;
}
/// <summary>
/// Adds the key word selected by the low 6 bits of the previous word. There is no 16-bit mask here;
/// the next mix round's mask absorbs any carry.
/// </summary>
internal static void AddStirredWord(int[]words,int index,int[]keys) {
words[index]=words[index]+keys[words[WrapIndex(index-1)]&63];
}
internal static void StirWords(int[]words,int[]keys) {
AddStirredWord(words,0,keys);AddStirredWord(words,1,keys);AddStirredWord(words,2,keys);AddStirredWord(words,3,keys);
}
/// <summary>
/// Reads four words, then runs 5 mix passes, a stir, 6 passes, a stir and 5 more passes. These 16
/// passes use key words 0 through 63 in order, and the result is written back over the same 8
/// bytes.
/// </summary>
internal static void EncryptBlock(byte[]block,int[]keys) {
int keyIndex=0;
int[]words=new int[4];
int i=0;
while(i<words.Length) {
words[i]=ReadWord(block,i*2);i++;
}
i=0;
while(i<5) {
keyIndex=MixRounds(words,keys,keyIndex);i++;
}
StirWords(words,keys);
i=0;
while(i<6) {
keyIndex=MixRounds(words,keys,keyIndex);i++;
}
StirWords(words,keys);
i=0;
while(i<5) {
keyIndex=MixRounds(words,keys,keyIndex);i++;
}
i=0;
while(i<words.Length) {
WriteWord(words[i],block,i*2);i++;
}
}
/// <summary>
/// Reverses MixRound in the opposite order, rotating right first and then subtracting. The key
/// index counts down.
/// </summary>
internal static int UnmixRound(int[]words,int index,int[]keys,int keyIndex) {
words[index]=RotateRight16(words[index],rotationCounts[index]);
words[index]=words[index]-keys[keyIndex]-(words[WrapIndex(index-1)]&words[WrapIndex(index-2)])-(~words[WrapIndex(index-1)]&words[WrapIndex(index-3)])&65535;
int next=keyIndex-1;
return next;
}
/// <summary>
/// Handles words 3 to 0, in reverse, because each forward round read neighbours that earlier rounds
/// had already updated.
/// </summary>
internal static int UnmixRounds(int[]words,int[]keys,int keyIndex) {
keyIndex=KeyScheduleCore.UnmixRound(words,3,keys,keyIndex);keyIndex=KeyScheduleCore.UnmixRound(words,2,keys,keyIndex);keyIndex=KeyScheduleCore.UnmixRound(words,1,keys,keyIndex);
int next=KeyScheduleCore.UnmixRound(words,0,keys,keyIndex);
return next;
}
/// <summary>
/// Subtracts and masks to 16 bits; this undoes AddStirredWord when it runs in reverse word order.
/// </summary>
internal static void SubtractStirredWord(int[]words,int index,int[]keys) {
words[index]=words[index]-keys[words[WrapIndex(index-1)]&63]&65535;
}
internal static void UnstirWords(int[]words,int[]keys) {
SubtractStirredWord(words,3,keys);SubtractStirredWord(words,2,keys);SubtractStirredWord(words,1,keys);SubtractStirredWord(words,0,keys);
}
/// <summary>
/// Mirrors EncryptBlock step by step in reverse, starting from key word 63.
/// </summary>
internal static void DecryptBlock(byte[]block,int[]keys) {
int keyIndex=63;
int[]words=new int[4];
int i=0;
while(i<words.Length) {
words[i]=ReadWord(block,i*2);i++;
}
i=0;
while(i<5) {
keyIndex=UnmixRounds(words,keys,keyIndex);i++;
}
UnstirWords(words,keys);
i=0;
while(i<6) {
keyIndex=UnmixRounds(words,keys,keyIndex);i++;
}
UnstirWords(words,keys);
i=0;
while(i<5) {
keyIndex=UnmixRounds(words,keys,keyIndex)&255;i++;
}
i=0;
while(i<words.Length) {
WriteWord(words[i],block,i*2);i++;
}
}
public KeyScheduleCore() {}
}
/// <summary>
/// Keystream cipher settings: keys from 8 to 2048 bits with a default of 128, and a reported block
/// size of 64 bits, although the core works one byte at a time.
/// </summary>
internal class WideKeyCipher:SymmetricCipherBase {
public WideKeyCipher() {
LegalKeySizesValue=new System.Security.Cryptography.KeySizes[1]{new System.Security.Cryptography.KeySizes(8,2048,8)};
LegalBlockSizesValue=new System.Security.Cryptography.KeySizes[1]{new System.Security.Cryptography.KeySizes(8,2048,8)};
BlockSizeValue=64;
FeedbackSizeValue=64;
KeySizeValue=128;
ModeValue=System.Security.Cryptography.CipherMode.CBC;
PaddingValue=System.Security.Cryptography.PaddingMode.None;
}
public override void GenerateKey() {
SetKey(CryptoConfig.U(KeySizeValue/8));
}
public override void GenerateIV() {
this.SetIV(CryptoConfig.U(BlockSizeValue/8));
}
public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[]key,byte[]iv) {
System.Security.Cryptography.ICryptoTransform transform = new WideDecryptor(key,iv,ModeValue,PaddingValue);
return transform;
}
public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[]key,byte[]iv) {
System.Security.Cryptography.ICryptoTransform transform = new WideEncryptor(key,iv,ModeValue,PaddingValue);
return transform;
}
internal static void SetKeySize(System.Security.Cryptography.AsymmetricAlgorithm algorithm,int size,int key1,int key2) {
algorithm.KeySize=size;
}
internal static string NormalizeName(string name,int key1,int key2) {
return name.ToLower();
}
}
/// <summary>
/// Each instance builds its own permutation from the key and keeps i and j in a two-element array,
/// so the keystream continues across ProcessBlock calls. Matching decryption needs a fresh instance
/// that is fed the data in the same order.
/// </summary>
internal sealed class WideEncryptor:EncryptingTransform {
private int[]state;
private int[]indices;
internal WideEncryptor(byte[]key,byte[]iv,System.Security.Cryptography.CipherMode mode,System.Security.Cryptography.PaddingMode padding) : base(iv,8,8,mode,padding) {
this.state=StreamCipherCore.InitializeState(key);
this.indices=new int[2];
this.indices[0] = this.indices[1] = 0;
PassThrough = true;
ReuseAllowed = true;
MultiBlockAllowed = true;
}
protected override void ProcessBlock() {
StreamCipherCore.XorKeystream(WorkingBlock,this.state,this.indices);
}
internal static string ConcatStrings(string[]parts,int key1,int key2) {
return string.Concat(parts);
}
}
/// <summary>
/// Uses the same keystream as WideEncryptor, since XOR with the same bytes restores the input.
/// </summary>
internal sealed class WideDecryptor:DecryptingTransform {
private int[]state;
private int[]indices;
internal WideDecryptor(byte[]key,byte[]iv,System.Security.Cryptography.CipherMode mode,System.Security.Cryptography.PaddingMode padding) : base(iv,8,8,mode,padding) {
this.state=StreamCipherCore.InitializeState(key);
this.indices=new int[2];
this.indices[0] = this.indices[1] = 0;
PassThrough = true;
ReuseAllowed = true;
MultiBlockAllowed = true;
}
protected override void ProcessBlock() {
StreamCipherCore.ApplyKeystream(WorkingBlock,this.state,this.indices);
}
internal static string FormatLastErrorText(int key1,int key2) {
return nsoftware.Sys.Internal.Public.NSSystem.FormatLastError();
}
}
internal sealed class StreamCipherCore:WideKeyCipher {
/// <summary>
/// Starts from the identity permutation 0..255 and swaps each entry i with entry j, where j adds up
/// state[i] and key byte i mod key length, modulo 256. A zero-length key throws
/// DivideByZeroException.
/// </summary>
internal static int[]InitializeState(byte[]key) {
int[]state=new int[256];
int i=0;
while(i<256) {
state[i]=i;i++;
}
int j=0;
int swap=0;
i=0;
while(i<256) {
j=j+state[i]+key[i%key.Length]&255;
swap=state[i];
state[i]=state[j];
state[j]=swap;
i++;
}
int[]result;
result=state;
return result;
}
/// <summary>
/// For each byte, i moves forward by one, state[i] is added to j, and the two entries are swapped.
/// The byte is then XORed with the entry at (state[i]+state[j]) mod 256. Both the state and the
/// indices are updated in place, so consecutive calls continue a single keystream.
/// </summary>
internal static void XorKeystream(byte[]data,int[]state,int[]indices) {
int i=indices[0];
int j=indices[1];
int swap=0;
int position=0;
while(position<data.Length) {
i=i+1&255;
j=j+state[i]&255;
swap=state[i];
state[i]=state[j];
state[j]=swap;
data[position]=(byte)((data[position]^state[state[i]+state[j]&255])&255);
position++;
}
indices[0]=i;
indices[1]=j;
}
internal static void ApplyKeystream(byte[]data,int[]state,int[]indices) {
StreamCipherCore.XorKeystream(data,state,indices);
}
public StreamCipherCore() {}
}
}
