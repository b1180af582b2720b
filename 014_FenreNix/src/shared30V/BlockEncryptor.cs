using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace shared30V {
  internal sealed partial class BlockEncryptor : EncryptorBase {
    internal BlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
      ao = new uint[64];
      ap = 10;
      ap = C.m(key, ao, new uint[64]);
      af = true;
      ag = true;
	  return;
    }

    protected override void EncryptBlock() {
      C.K(aj, ao, ap);
	  return;
    }
  }
}
