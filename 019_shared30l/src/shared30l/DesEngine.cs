/*
 * Runs a table-driven 16-round Feistel block cipher on 8-byte blocks. GenerateSubkeys turns an
 * 8-byte key into 32 subkey words, two per round. EncryptBlock or DecryptBlock then read a block
 * as two little-endian words, transform them in place with EncryptWords or DecryptWords, and write
 * them back over the same bytes. Both directions share the same opening and closing bit shuffles
 * and the eight spBox tables; decryption differs only in reading the subkeys from the end.
 */
using System.Security.Cryptography;

namespace shared30l {
  internal sealed class DesEngine:DesCipher{
    private static bool[] doubleShifts;
    private static byte[] parityBytes;
    private static uint[] keyTableC0;
    private static uint[] keyTableC1;
    private static uint[] keyTableC2;
    private static uint[] keyTableC3;
    private static uint[] keyTableD0;
    private static uint[] keyTableD1;
    private static uint[] keyTableD2;
    private static uint[] keyTableD3;
    private static uint[] spBox0;
    private static uint[] spBox1;
    private static uint[] spBox2;
    private static uint[] spBox3;
    private static uint[] spBox4;
    private static uint[] spBox5;
    private static uint[] spBox6;
    private static uint[] spBox7;
    private static void FixParity(byte[] m,int r){
      int a;
      for(a=0;a<8;a++){
        // Maps each of the 8 key bytes through parityBytes and writes the result back, so
        // GenerateSubkeys changes the array it is given.
        m[a+r]=DesEngine.parityBytes[m[a+r]&0xff];
      }
    }
    private static uint ReadUInt32(byte[] m,int r){
      // Little-endian: bytes 01 02 03 04 at offset r give 0x04030201.
      uint j=(uint)(m[r+3]<<24)&0xff000000|(uint)(m[r+2]<<16)&0x00ff0000|(uint)(m[r+1]<<8)&0x0000ff00|(uint)(m[r]&0x000000ff);
      return j;
    }
    /// <summary>
    /// h must hold at least 32 words, because round b writes h[2b] and h[2b+1].
    /// </summary>
    internal static void GenerateSubkeys(byte[] m,int r,uint[] h){
      DesEngine.FixParity(m,r);
      uint j=DesEngine.ReadUInt32(m,r);
      uint a=DesEngine.ReadUInt32(m,4+r);
      uint s,w,d,y;
      int x=0;
      // Each masked swap marks in s the bits that differ between two positions, and XORing s back
      // into both words exchanges them; together the swaps rearrange the key bits into the two
      // 28-bit halves j and a.
      s=(a>>4^j)&0x0f0f0f0fU;
      j^=s;
      a^=(s<<4);
      s=(j<<18^j)&0xcccc0000U;
      j^=(s^s>>18);
      s=(a<<18^a)&0xcccc0000U;
      a^=(s^s>>18);
      s=(a>>1^j)&0x55555555U;
      j^=s;
      a^=(s<<1);
      s=(j>>8^a)&0x00ff00ffU;
      a^=s;
      j^=(s<<8);
      s=(a>>1^j)&0x55555555U;
      j^=s;
      a^=(s<<1);
      // Rebuilds a from its own bytes plus the top nibble of j, then j keeps only its low 28 bits.
      a=(a&0xff)<<16|(a)&0xff00|(a&0xff0000)>>16|(j&0xf0000000)>>4;
      j&=0x0fffffff;
      int b=0;
      while(b<16){
        // Both 28-bit halves rotate right by 2 or by 1, as doubleShifts says. For example, j=1
        // rotated by 1 gives 1<<27=0x08000000, and the mask below clears bits pushed above bit 27.
        if(DesEngine.doubleShifts[b]){
          j=((j>>2)|(j<<26));
          a=((a>>2)|(a<<26));
        }else{
          j=((j>>1)|(j<<27));
          a=((a>>1)|(a<<27));
        }
        j&=0x0fffffff;
        a&=0x0fffffff;
        // Each lookup takes a group of at most 6 bits from the rotated half, and ORing four
        // lookups builds that half's share of the round's subkey.
        y=DesEngine.keyTableC0[j&0x3f]|DesEngine.keyTableC1[((j>>6)&3)|((j>>7)&0x3c)]|DesEngine.keyTableC2[((j>>13)&0xf)|((j>>14)&0x30)]|DesEngine.keyTableC3[((j>>20)&0x01)|((j>>21)&0x06)|((j>>22)&0x38)];
        d=DesEngine.keyTableD0[a&0x3f]|DesEngine.keyTableD1[((a>>7)&3)|((a>>8)&0x3c)]|DesEngine.keyTableD2[((a>>15)&0x3f)]|DesEngine.keyTableD3[((a>>21)&0xf)|((a>>22)&0x30)];
        // The low 16 bits of d and y form the first word; the high 16 bits, rotated left by 4,
        // form the second, matching the 4-bit right rotation that EncryptWords applies to every
        // second subkey word.
        h[x++]=((d<<16)|(y&0xffff))&0xffffffff;
        y=(y>>16)|(d&0xffff0000);
        y=(y<<4)|(y>>28);
        h[x++]=y&0xffffffff;
        b++;
      }
    }
    /// <summary>
    /// Uses bytes 0..7 of m whatever its length and overwrites them with the result.
    /// </summary>
    internal static void EncryptBlock(byte[] m,uint[] r){
      uint[] a=new uint[2];
      int j,c;
      for(j=c=0;j<2;j++){
        a[j]=(uint)(m[c++]&0x000000ff|(m[c++]<<8)&0x0000ff00|(m[c++]<<16)&0x00ff0000)|(uint)((m[c++]<<24)&0xff000000);
      }
      EncryptWords(a,r);
      for(j=c=0;j<2;j++){
        m[c++]=(byte)a[j];
        m[c++]=(byte)(a[j]>>8);
        m[c++]=(byte)(a[j]>>16);
        m[c++]=(byte)(a[j]>>24);
      }
    }
    internal static void EncryptWords(uint[] m,uint[] r){
      uint a;
      uint j;
      // Five masked swaps between the two words permute the block bits; the same swaps run in
      // reverse order after the rounds.
      uint s=((m[1]>>4)^m[0])&0x0f0f0f0f;
      m[0]^=s;
      m[1]^=(s<<4);
      s=((m[0]>>16)^m[1])&0x0000ffff;
      m[1]^=s;
      m[0]^=(s<<16);
      s=((m[1]>>2)^m[0])&0x33333333;
      m[0]^=s;
      m[1]^=(s<<2);
      s=((m[0]>>8)^m[1])&0x00ff00ff;
      m[1]^=s;
      m[0]^=(s<<8);
      s=((m[1]>>1)^m[0])&0x55555555;
      m[0]^=s;
      m[1]^=(s<<1);
      // Both halves rotate left by 1 here and right by 1 after the rounds; from now on a and m[1]
      // hold the halves, and m[0] serves only as scratch.
      a=((m[1]<<1 | (m[1]>>31)&0x1))&0xffffffff;
      m[1]=((m[0]<<1 | (m[0]>>31)&0x1))&0xffffffff;
      int c=0;
      // Each pass runs four half-rounds with subkey words c..c+7, so c = 0, 8, 16 and 24 cover all
      // 32 words, which is 16 rounds.
      while(c<32){
        // The half XOR the first subkey word indexes the even spBoxes by 6-bit groups, and the
        // half XOR the second word, rotated right by 4, indexes the odd ones; the OR of all eight
        // results is XORed into the other half.
        m[0]=m[1]^r[c];
        j=m[1]^r[c+1];
        j=(j>>4)|((j&0xf)<<28);
        a^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        m[0]=a^r[c+2];
        j=a^r[c+2+1];
        j=(j>>4)|((j&0xf)<<28);
        m[1]^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        m[0]=m[1]^r[c+4];
        j=m[1]^r[c+4+1];
        j=(j>>4)|((j&0xf)<<28);
        a^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        m[0]=a^r[c+6];
        j=a^r[c+6+1];
        j=(j>>4)|((j&0xf)<<28);
        m[1]^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        c+=8;
      }
      // Undoes the rotation and then the swaps in reverse order, leaving the output in m[0] and
      // m[1].
      a=((a>>1 | (a<<31)))&0xffffffff;
      m[1]=((m[1]>>1 | (m[1]<<31)))&0xffffffff;
      s=((m[1]>>1)^a)&0x55555555;
      a^=s;
      m[1]^=(s<<1);
      s=((a>>8)^m[1])&0x00ff00ff;
      m[1]^=s;
      a^=(s<<8);
      s=((m[1]>>2)^a)&0x33333333;
      a^=s;
      m[1]^=(s<<2);
      s=((a>>16)^m[1])&0x0000ffff;
      m[1]^=s;
      a^=(s<<16);
      s=((m[1]>>4)^a)&0x0f0f0f0f;
      m[0]=a^s;
      m[1]^=(s<<4);
    }
    internal static void DecryptBlock(byte[] m,uint[] r){
      uint[] a=new uint[2];
      int j,c;
      for(j=c=0;j<2;j++){
        a[j]=(uint)(m[c++]&0x000000ff|(m[c++]<<8)&0x0000ff00|(m[c++]<<16)&0x00ff0000)|(uint)((m[c++]<<24)&0xff000000);
      }
      DecryptWords(a,r);
      for(j=c=0;j<2;j++){
        m[c++]=(byte)a[j];
        m[c++]=(byte)(a[j]>>8);
        m[c++]=(byte)(a[j]>>16);
        m[c++]=(byte)(a[j]>>24);
      }
    }
    internal static void DecryptWords(uint[] m,uint[] r){
      uint a;
      uint j;
      uint s=((m[1]>>4)^m[0])&0x0f0f0f0f;
      m[0]^=s;
      m[1]^=(s<<4);
      s=((m[0]>>16)^m[1])&0x0000ffff;
      m[1]^=s;
      m[0]^=(s<<16);
      s=((m[1]>>2)^m[0])&0x33333333;
      m[0]^=s;
      m[1]^=(s<<2);
      s=((m[0]>>8)^m[1])&0x00ff00ff;
      m[1]^=s;
      m[0]^=(s<<8);
      s=((m[1]>>1)^m[0])&0x55555555;
      m[0]^=s;
      m[1]^=(s<<1);
      a=((m[1]<<1 | (m[1]>>31)&0x1))&0xffffffff;
      m[1]=((m[0]<<1 | (m[0]>>31)&0x1))&0xffffffff;
      // Subkeys run backwards: c = 30, 22, 14, 6 with offsets 0, -2, -4, -6 visit word pairs 30,
      // 28, ..., 0, the reverse of encryption, and the loop ends when c falls to -2.
      int c=30;
      while(c>0){
        m[0]=m[1]^r[c];
        j=m[1]^r[c+1];
        j=(j>>4)|((j&0xf)<<28);
        a^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        m[0]=a^r[c-2];
        j=a^r[c-2+1];
        j=(j>>4)|((j&0xf)<<28);
        m[1]^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        m[0]=m[1]^r[c-4];
        j=m[1]^r[c-4+1];
        j=(j>>4)|((j&0xf)<<28);
        a^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        m[0]=a^r[c-6];
        j=a^r[c-6+1];
        j=(j>>4)|((j&0xf)<<28);
        m[1]^=DesEngine.spBox1[j&0x3f]|DesEngine.spBox3[(j>>8)&0x3f]|DesEngine.spBox5[(j>>16)&0x3f]|DesEngine.spBox7[(j>>24)&0x3f]|DesEngine.spBox0[m[0]&0x3f]|DesEngine.spBox2[(m[0]>>8)&0x3f]|DesEngine.spBox4[(m[0]>>16)&0x3f]|DesEngine.spBox6[(m[0]>>24)&0x3f];
        c-=(8);
      }
      a=((a>>1 | (a<<31)))&0xffffffff;
      m[1]=((m[1]>>1 | (m[1]<<31)))&0xffffffff;
      s=((m[1]>>1)^a)&0x55555555;
      a^=s;
      m[1]^=(s<<1);
      s=((a>>8)^m[1])&0x00ff00ff;
      m[1]^=s;
      a^=(s<<8);
      s=((m[1]>>2)^a)&0x33333333;
      a^=s;
      m[1]^=(s<<2);
      s=((a>>16)^m[1])&0x0000ffff;
      m[1]^=s;
      a^=(s<<16);
      s=((m[1]>>4)^a)&0x0f0f0f0f;
      m[0]=a^s;
      m[1]^=(s<<4);
    }
  }
}
