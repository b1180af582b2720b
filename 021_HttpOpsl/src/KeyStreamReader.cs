/*
 * Reads an EC private key from a PacketBuffer. Two leading integers are skipped, a curve name is
 * mapped and turned into curve parameters, and then the private value is read and the key
 * validated. Any read failure is reported as a wrong password with code 280, and no public point
 * is set.
 */
using System;

namespace HttpOpsl {
    internal sealed class KeyStreamReader : EcKeyBase {
        public KeyStreamReader(byte[] a, string d) {
            System.Collections.Generic.IEnumerable<char> e = null;
            object f = null;

            try
            {
                f = new PacketBuffer(a);
                (f as PacketBuffer).ReadInt32();
                (f as PacketBuffer).ReadInt32();
                e = EcKeyBase.MapCurveName((f as PacketBuffer).ReadString());

            }
            catch (System.Exception) {
                // assume bad password.
                var m = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, (m as string));
            }
            CurveParams = EcKeyBase.CreateCurveParams((object)e as string);
            try
            {
                // The private value must follow the curve name in the same buffer, because f's
                // read position is reused.
                PrivateValue = new BigNumber(1, (f as PacketBuffer).ReadBitPadded());
            } catch (System.Exception)
            {
                // assume bad password.
                var m = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, (m as string));
            }
            ValidateCurve(d);
        }
        internal static byte[] CachedBytes;
    }
}
