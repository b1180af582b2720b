/*
 * Configures a symmetric cipher fixed at 64-bit keys and 64-bit blocks, with CBC mode and no
 * padding by default. It hands encryption to Block64CipherA and decryption to Block64CipherB,
 * passing the mode and padding in effect when each transform is created. Every key, whether
 * supplied or generated, goes through SetKey, which rejects any key whose first 8 bytes equal an
 * entry in weakKeys or semiWeakKeys before the base class stores it.
 */
using System.Security.Cryptography;

namespace shared30l {
  internal class DesCipher:SymmetricAlgorithmBase{
    protected const int KeyBytesPerBlock=8;
    private static byte[][] weakKeys;
    private static byte[][] semiWeakKeys;
    public DesCipher() {
      // The only legal key and block size is 64 bits; a skip of 0 allows no other size.
      LegalKeySizesValue=new KeySizes[]{new KeySizes(64,64,0)};
      LegalBlockSizesValue=new KeySizes[]{new KeySizes(64,64,0)};
      BlockSizeValue=64;
      FeedbackSizeValue=64;
      KeySizeValue=64;
      ModeValue=CipherMode.CBC;
      PaddingValue=PaddingMode.None;
    }
    public override ICryptoTransform CreateDecryptor(byte[] m,byte[] r){
      ICryptoTransform h=new Block64CipherB(m,r,ModeValue,PaddingValue);
      return h;
    }
    public override ICryptoTransform CreateEncryptor(byte[] m,byte[] r){
      ICryptoTransform s=new Block64CipherA(m,r,ModeValue,PaddingValue);
      return s;
    }
    public override void GenerateKey(){
      // 64/8 gives 8 bytes from BufferFiller.j, and routing them through SetKey means a generated
      // key that hits a weak or semi-weak entry throws instead of being kept.
      this.SetKey(BufferFiller.j(KeySizeValue/8));
    }
    public override void GenerateIV(){
      // The IV length follows the block size, 64 bits giving 8 bytes.
      x(BufferFiller.j(BlockSizeValue/8));
    }
    public override void SetKey(byte[] m){
      // The check runs before base.SetKey, so a rejected key leaves the stored key unchanged.
      DesCipher.ValidateKey(m,0);
      base.SetKey(m);
    }
    protected static void ValidateKey(byte[] m,int r){
      if(DesCipher.MatchesWeakKey(m,0)){
        throw new CryptographicException("Attempt to set key with weak key");
      }
      if(DesCipher.MatchesSemiWeakKey(m,0)){
        throw new CryptographicException("Attempt to set key with semi weak key");
      }
    }
    public static bool IsSemiWeakKey(byte[] m){
      bool h=DesCipher.MatchesSemiWeakKey(m,0);
      return h;
    }
    public static bool MatchesSemiWeakKey(byte[] m,int r){
      int a,j;
      for(a=0;a<semiWeakKeys.Length;a++){
        for(j=0;j<8;j++){
          // Compares key bytes r..r+7 with one table entry, and the first byte that differs ends
          // this entry early.
          if(semiWeakKeys[a][j]!=m[j+r]){
            break;
          }
        }
        // j reaches 8 only when no break happened, meaning all eight bytes matched.
        if(j==8){
          return true;
        }
      }
      return false;
    }
    public static bool IsWeakKey(byte[] m){
      bool h=DesCipher.MatchesWeakKey(m,0);
      return h;
    }
    public static bool MatchesWeakKey(byte[] m,int r){
      int a,j;
      for(a=0;a<weakKeys.Length;a++){
        for(j=0;j<8;j++){
          if(weakKeys[a][j]!=m[j+r]){
            break;
          }
        }
        if(j==8){
          return true;
        }
      }
      return false;
    }
  }
}
