using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal sealed partial class SmallBlockDecryptor : DecryptorBase {
    internal SmallBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
      d = new uint[32];
      l.S(key, 0, d);
      af = true;
      ag = true;
	  return;
    }

    protected override void DecryptBlock() {
      if (al == CipherMode.CFB || al == CipherMode.OFB) {
        l.K(aj, d);
      }
      else {
        l.j(aj, d);
      }
	  return;
    }
  }
}
