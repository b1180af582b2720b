/*
 * Expands a seed to any number of bytes. It hashes the seed followed by a 4-byte big-endian
 * counter that starts at 0, and concatenates the digests, cutting the last one short.
 */
namespace XmlOpsu {
internal sealed class PasswordKeyDerivation:ByteBlockTransform {
private string hashName;
public PasswordKeyDerivation() {
this.hashName="SHA1";
}
/// <summary>
/// With a hashSize of 20 and a length of 50, counters 0, 1 and 2 give 20, 20 and 10 bytes. A null
/// seed or a negative length throws; a length of 0 returns an empty array without hashing.
/// </summary>
public override byte[] Transform(byte[]seed,int length) {
byte[]result;
System.Security.Cryptography.HashAlgorithm hash;
byte[]counterBytes,digest;
int hashSize,counter,offset;
byte[]discard,output;
if(seed==null) {
throw new System.ArgumentNullException("rgbSeed");
}
if(length<0) {
throw new System.ArgumentOutOfRangeException("Argument cannot be neagtive (cbReturn).");
}
result=new byte[length];
hash=HashFactory.w(this.hashName,341,317);
counterBytes=new byte[4];
hashSize=CryptoConfig.h(hash)/8;
counter=0;
offset=0;
while(offset<length) {
counterBytes[0]=(byte)(counter>>24);
counterBytes[1]=(byte)(counter>>16);
counterBytes[2]=(byte)(counter>>8);
counterBytes[3]=(byte)counter;
discard=new byte[seed.Length];
ExplicitWrapper.HashBlock(hash,seed,0,seed.Length,discard,0,414,451);
BlockEncryptor2.FinalTransform(hash,counterBytes,0,4,832,816);
digest=CryptoConfig.M(hash);
if(hashSize<=length-offset) {
CryptoProvider.CopyArray(digest,0,result,offset,hashSize,150,245);
}
else {
CryptoProvider.CopyArray(digest,0,result,offset,length-offset,926,1021);
}
// The hash object is shared across counters, so it is reset before the next round.
DigestHelper.InitializeHash(hash,1019,939);
counter++;
offset+=hashSize;
}
output=result;
return output;
}
internal static System.TimeZone GetLocalTimeZone(int key1,int key2) {
return System.TimeZone.CurrentTimeZone;
}
internal static bool CanReadStream(System.IO.Stream stream,int key1,int key2) {
return stream.CanRead;
}
}
}
