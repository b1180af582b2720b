/*
 * Inverse 8-byte block transform on IC with one 32-word schedule from IG.B. N() uses IG.E for CFB
 * and OFB, since those modes pass keystream through the forward function, and IG.v for ECB and
 * CBC. The static helpers read a file system entry name, set a ToolStripItem's Enabled flag, and
 * parse a string as a DateTime with the given provider and styles.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace shared30f {
   internal sealed partial class Iv : IC {
      internal Iv(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding) {
         uint[] schedule = new uint[32];
         r = schedule;
         IG.B(key, 0, r);
         F = true;
         k = true;
      }

      protected override void N() {
         bool decrypting = adk != System.Security.Cryptography.CipherMode.CFB && !(adk == System.Security.Cryptography.CipherMode.OFB);
         if (!decrypting) {
            IG.E(K, r);
         } else {
            IG.v(K, r);
         }
      }

      internal static string GetName<T0>(T0 info, int seed, short check) where T0 : FileSystemInfo {
         return info.Name;
      }

      internal static void SetEnabled<T0>(T0 item, bool enabled, char seed, short check) where T0 : ToolStripItem {
         item.Enabled = enabled;
      }

      internal static DateTime ParseDateTime<T0, T1>(T0 text, T1 provider, DateTimeStyles styles, int seed, int check) where T0 : class where T1 : IFormatProvider {
         return DateTime.Parse((string)(object)text, provider, styles);
      }
   }
}
