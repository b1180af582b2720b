/*
 * Forward 8-byte block transform on IQ that applies three key schedules to each block through
 * Qv.f. The schedules e, D.C and D.w are filled by IG.B from key offsets 0, 8 and 16.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace shared30f {
   internal sealed partial class Qo : IQ {
      internal Qo(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding) {
         Co.bv schedules = new Co.bv();
         D = schedules;

         uint[] firstSchedule = new uint[32];
         e = firstSchedule;
         bool twoKeys;

         object secondSchedule = new uint[32];
         D.C = (uint[])secondSchedule;
         Array thirdSchedule = new uint[32];
         D.w = (uint[])thirdSchedule;

         IG.B(key, 0, e);
         IG.B(key, 8, D.C);

         // Only a 24-byte key gets a separate third schedule. Any other length makes D.w the same
         // array as e, so a 16-byte key uses its first 8 bytes for both the first and third
         // schedules.
         twoKeys = !(key.Length == 24);

         if (!twoKeys) {
            Array threeKeySchedule = new uint[32];
            D.w = (uint[])threeKeySchedule;

            IG.B(key, 16, D.w);
         } else {
            Array reusedSchedule = e;
            D.w = (uint[])reusedSchedule;
         }

         F = true;
         k = true;
      }

      protected override void x() {
         Qv.f(K, e, D.C, D.w);
      }

      internal static void SignAndEncodeCertificate(IntPtr provider, int encodingType, CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER algorithm, byte[] encoded, ref int encodedLength, int seed, int check) {
         CertMgrLib.CryptSignAndEncodeCertificate(provider, encodingType, certInfo, algorithm, encoded, ref encodedLength);
      }
   }
}
