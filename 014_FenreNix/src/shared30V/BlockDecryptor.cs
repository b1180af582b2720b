using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal sealed partial class BlockDecryptor : DecryptorBase {
    internal BlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
      d = new uint[64];
      aq = 10;
      if (al == CipherMode.CFB || al == CipherMode.OFB) {
        aq = C.m(key, d, new uint[64]);
      }
      else {
        aq = C.m(key, new uint[64], d);
      }
      af = true;
      ag = true;
	  return;
    }

    protected override void DecryptBlock() {
      if (al == CipherMode.CFB || al == CipherMode.OFB) {
        C.K(aj, d, aq);
      }
      else {
        C.h(aj, d, aq);
      }
	  return;
    }
  }
}
