/*
 * Groups seven byte arrays and a name string into one record. It can be filled field by field
 * after the parameterless constructor, or all at once through the eight-argument constructor.
 * Three shared static instances are built when the type is first initialized, each labelled with a
 * SEC curve identifier and each array obtained by passing an encoded string through
 * EncodingHelper.TransformWithKey with key 8. The class only stores these values and never checks
 * their lengths or how they relate.
 */
namespace QuadeRix
{
    internal sealed class CurveParameters
    {
        /// <summary>
        /// These fields stay null until assigned, so code reading an instance made by the
        /// parameterless constructor must handle null arrays.
        /// </summary>
        public byte[] Prime = null;
        public byte[] CurveA = null;
        public byte[] CurveB = null;
        public byte[] GeneratorX = null;
        public byte[] GeneratorY = null;
        public byte[] Order = null;
        public byte[] Cofactor = null;
        public string CurveName = "";

        /// <summary>
        /// Leaves every field at its initializer, so the caller must set each value it later reads.
        /// </summary>
        public CurveParameters()
        {
        }

        public CurveParameters(byte[] prime, byte[] curveA, byte[] curveB, byte[] generatorX, byte[] generatorY, byte[]
            order, byte[] cofactor, string curveName)
        {
            // Each incoming array goes through EncodingHelper.CopyBytes before it is stored, while
            // the name is assigned directly, which needs no copy because strings are immutable.
            Prime = EncodingHelper.CopyBytes(prime);
            CurveA = EncodingHelper.CopyBytes(curveA);
            CurveB = EncodingHelper.CopyBytes(curveB);
            this.GeneratorX = EncodingHelper.CopyBytes(generatorX);
            GeneratorY = EncodingHelper.CopyBytes(generatorY);
            Order = EncodingHelper.CopyBytes(order);
            this.Cofactor = EncodingHelper.CopyBytes(cofactor);
            CurveName = curveName;
        }

        /// <summary>
        /// Every caller shares these static instances, and their fields are public and writable, so
        /// assigning or altering an array here changes it for all users of the type.
        /// </summary>
        public static CurveParameters NistP256 = new CurveParameters(EncodingHelper.TransformWithKey(8, EncodingHelper
            .EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper
            .EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey
            (8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(""))
            , "secp256r1");
        public static CurveParameters NistP384 = new CurveParameters(EncodingHelper.TransformWithKey(8, EncodingHelper
            .EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper
            .EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey
            (8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(""))
            , "secp384r1");
        /// <summary>
        /// Built with exactly the same argument expressions as the two instances before it; only
        /// the label passed last differs.
        /// </summary>
        public static CurveParameters NistP521 = new CurveParameters(EncodingHelper.TransformWithKey(8, EncodingHelper
            .EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper
            .EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey
            (8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault("")), EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(""))
            , "secp521r1");
    }
}
