/*
 * Reads an EC public key from a PacketBuffer that the caller has already positioned. The curve
 * name comes first, then the encoded public point, and then validation. A read failure in either
 * step is reported as a wrong password with code 280.
 */
using System;

namespace HttpOpsl {
    internal sealed class SymmetricKeyReader : EcKeyBase {
        public SymmetricKeyReader(PacketBuffer a, string d) {
            System.IEquatable<string> e = null;

            try {
                e = EcKeyBase.MapCurveName(a.ReadString());
            } catch (System.Exception) {
                // assume bad password.
                var j = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, j);
            }
            CurveParams = EcKeyBase.CreateCurveParams((string)(object)e);
            try
            {
                // The point is decoded for the same mapped curve name that was used for the
                // parameters above.
                PublicPoint = EcKeyBase.DecodePublicPoint(a.ReadBlock(), (string)(object)e);
            }
            catch (System.Exception) {
                // assume bad password.
                var j = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, j);
            }
            ValidateCurve(d);
        }
    }
}
