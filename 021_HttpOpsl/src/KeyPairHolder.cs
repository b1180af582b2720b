/*
 * Builds a key from a named curve, a public point and a private value, and validates it once all
 * three are set.
 */
namespace HttpOpsl {
    internal sealed class KeyPairHolder : EcKeyBase {
        public KeyPairHolder(string a, AffinePoint d, BigNumber e, string f)
        {
            CurveParams = EcKeyBase.CreateCurveParams(a);
            PublicPoint = d;
            PrivateValue = e;
            ValidateCurve(f);
        }
    }
}
