/*
 * Inverse 8-byte block transform on IC keyed through QH.O. Both constructor branches build b the
 * same way, so only N() depends on the mode: it uses QH.K for CFB and OFB, matching Qr's forward
 * function, and QH.g for ECB and CBC. ShowDialog shows a form modally over the given owner.
 */
using System.Windows.Forms;

namespace shared30f {
   internal sealed partial class QY : IC {
      internal QY(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding) {
         bool decrypting = adk != System.Security.Cryptography.CipherMode.CFB && !(adk == System.Security.Cryptography.CipherMode.OFB);
         if (!decrypting) {
            b = QH.O(key);
         } else {
            b = QH.O(key);
         }

         F = true;
         k = true;
      }

      protected override void N() {
         bool decrypting = adk != System.Security.Cryptography.CipherMode.CFB && !(adk == System.Security.Cryptography.CipherMode.OFB);
         if (!decrypting) {
            QH.K(K, b);
         } else {
            QH.g(K, b);
         }
      }

      internal static DialogResult ShowDialog<T0, T1>(T0 form, T1 owner, short seed, int check) where T0 : Form where T1 : IWin32Window {
         return form.ShowDialog(owner);
      }
   }
}
