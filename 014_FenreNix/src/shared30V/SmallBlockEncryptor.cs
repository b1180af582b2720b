using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal sealed partial class SmallBlockEncryptor : EncryptorBase {
    internal SmallBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
      br = new uint[32];
      l.S(key, 0, br);
      af = true;
      ag = true;
	  return;
    }

    protected override void EncryptBlock() {
      l.K(aj, br);
	  return;
    }
  }
}
