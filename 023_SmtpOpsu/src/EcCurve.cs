/*
 * Holds an elliptic curve as its field, the two coefficients a and b, and an optional seed, and
 * checks them when the curve is built. For a PrimeField, each coefficient must lie in the range 0
 * to p − 1; other field types get no range check. Equality and hashing cover all four parts, and a
 * null seed never equals an array.
 */
namespace SmtpOpsu
{
    using System;
    using System.IO;
    using System.Linq;

    internal sealed class EcCurve
    {
        private BigNumberData field;
        private BigNum a;
        private BigNum b;
        private byte[] seed;

        /// <summary>
        /// Throws NullReferenceException for a null field, a or b. A null seed is allowed and
        /// leaves the seed field null.
        /// </summary>
        public EcCurve(BigNumberData field, BigNum a, BigNum b, byte[] seed)
        {
            if (field == null)
            {
                throw new NullReferenceException("field is null");
            }
            if (a == null)
            {
                throw new NullReferenceException("first coefficient is null");
            }
            if (b == null)
            {
                throw new NullReferenceException("second coefficient is null");
            }
            ValidateCoefficient(field, a, "first coefficient");
            ValidateCoefficient(field, b, "second coefficient");
            this.field = field;
            this.a = a;
            this.b = b;
            // The seed is stored only when it is non-null, so Seed() reports null for a curve
            // built without one.
            if (seed != null)
            {
                this.seed = CertificateCodec.CopyBytesOrEmpty(seed);
            }
        }

        public BigNumberData Field()
        {
            return field;
        }

        public BigNum A()
        {
            return a;
        }

        public BigNum B2()
        {
            return b;
        }

        public byte[] Seed()
        {
            return seed == null ? null : CertificateCodec.CopyBytesOrEmpty(seed);
        }

        /// <summary>
        /// Null returns false, the same reference returns true, and a type mismatch returns false.
        /// Otherwise field, a, b and the seeds must all match, with two null seeds counting as
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (EcPrivateKey.IsSameReference<object, object>(null, obj, 'ʿ', 663))
            {
                return false;
            }
            if (EcPrivateKey.IsSameReference<object, object>(this, obj, 'ʄ', 684))
            {
                return true;
            }
            if (StringInternPool.GetTypeOf<object>(obj, 857, 868) != SignerInfos.ResolveType<object>(this, 'Έ', 896))
            {
                return false;
            }
            EcCurve other = (EcCurve)obj;
            return ValueFrame.ValuesEqual<object, object>(field, other.field, 299, 379)
                && ValueFrame.ValuesEqual<object, object>(a, other.a, 185, 233)
                && b.Equals(other.b)
                && (seed == null ? other.seed == null : other.seed != null && seed.SequenceEqual(other.seed));
        }

        /// <summary>
        /// The shifts weight the parts: the field hash times 64, a times 16 and b times 4, plus the
        /// seed length. The sum wraps on overflow in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            return (BlockCipherAlgorithm.MixHash<object>(field, 856, 'Ϳ') << 6)
                + (BlockCipherAlgorithm.MixHash<object>(a, 714, '˭') << 4)
                + (BlockCipherAlgorithm.MixHash<object>(b, 594, 'ɵ') << 2)
                + (seed == null ? 0 : seed.Length);
        }

        /// <summary>
        /// Example with prime 23: coefficient 22 passes. Coefficient 23 makes CompareTo return 0
        /// and throws "is too large". Coefficient −1 passes the first test but throws "is
        /// negative".
        /// </summary>
        private static void ValidateCoefficient(BigNumberData field, BigNum coefficient, string name)
        {
            if (field is PrimeField)
            {
                BigNum prime = ((PrimeField)field).Prime();
                // Only a result of exactly 1, meaning the prime is the larger value, lets the
                // coefficient through.
                if (prime.CompareTo(coefficient) != 1)
                {
                    throw new ArgumentException(ContentTypeInfo.ConcatStrings<string, string>(name, " is too large", 763, 705));
                }
                if (coefficient.Signum() < 0)
                {
                    throw new ArgumentException(ContentTypeInfo.ConcatStrings<string, string>(name, " is negative", 897, 955));
                }
            }
        }

        /// <summary>
        /// Closes the given stream; key1 and key2 do not affect what happens.
        /// </summary>
        internal static void CloseStream<T0>(T0 stream, char key1, char key2) where T0 : Stream
        {
            stream.Close();
        }

        /// <summary>
        /// Returns the next non-negative value from the given Random; key1 and key2 do not affect
        /// the result.
        /// </summary>
        internal static int NextRandom<T0>(T0 random, char key1, int key2) where T0 : Random
        {
            return random.Next();
        }

        /// <summary>
        /// Holds no logic; its internal fields start at their default values until something
        /// assigns them.
        /// </summary>
        internal sealed class CurveBuilder
        {
            internal int size;
            internal int cofactor;
            internal object payload;
            internal MimeMessage cache;

            internal CurveBuilder()
            {
            }
        }
    }
}
