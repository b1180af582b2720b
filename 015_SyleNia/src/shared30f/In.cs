/*
 * Forward 16-byte block transform. Ir.l fills two 64-word schedules from the key and returns the
 * round count kept in adn, and x() passes K, the first schedule and that count to Ir.a.
 */
using System;

namespace shared30f {
   internal sealed partial class In : IQ {
      internal In(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding) {
         uint[] schedule = new uint[64];
         s.l = schedule;
         adn = 10;
         adn = Ir.l(key, s.l, new uint[64]);
         F = true;
         k = true;
      }

      protected override void x() {
         Ir.a(K, s.l, adn);
      }

      internal static int LastIndexOf<T0, T1>(T1 text, T0 value, int seed, short check) where T0 : class where T1 : class {
         return ((string)(object)text).LastIndexOf((string)(object)value);
      }

      internal sealed class Marker {
         internal Marker() {
         }
      }
   }
}
