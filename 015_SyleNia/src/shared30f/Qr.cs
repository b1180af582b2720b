/*
 * Forward 8-byte block transform on IQ: the key is expanded once by QH.O, and x() applies QH.K to
 * K. NewRow wraps DataTable.NewRow.
 */
using System.Data;

namespace shared30f {
   internal sealed partial class Qr : IQ {
      internal Qr(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding) {
         R = QH.O(key);
         F = true;
         k = true;
      }

      protected override void x() {
         QH.K(K, R);
      }

      internal static DataRow NewRow<T0>(T0 table, int seed, int check) where T0 : DataTable {
         return table.NewRow();
      }
   }
}
