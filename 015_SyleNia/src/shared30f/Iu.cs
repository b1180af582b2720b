/*
 * Inverse 16-byte counterpart to In, built on IC, that picks its schedule and block function by
 * mode.
 */
namespace shared30f {
   internal sealed partial class Iu : IC {
      internal Iu(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding) {
         l = new uint[64];
         C = 10;
         // CFB and OFB decrypt by regenerating keystream, so they keep the schedule Ir.l writes
         // first and use Ir.a, as In does. ECB and CBC keep the second schedule and use Ir.Y.
         bool decrypting = adk != System.Security.Cryptography.CipherMode.CFB && !(adk == System.Security.Cryptography.CipherMode.OFB);
         if (!decrypting) {
            C = Ir.l(key, l, new uint[64]);
         } else {
            C = Ir.l(key, new uint[64], l);
         }

         F = true;
         k = true;
      }

      protected override void N() {
         bool decrypting = adk != System.Security.Cryptography.CipherMode.CFB && !(adk == System.Security.Cryptography.CipherMode.OFB);
         if (!decrypting) {
            Ir.a(K, l, C);
         } else {
            Ir.Y(K, l, C);
         }
      }
   }
}
