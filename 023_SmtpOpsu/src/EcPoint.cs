/*
 * Represents an affine elliptic curve point with x and y coordinates. One shared point at infinity
 * has null coordinates. The public constructor demands both coordinates, so only PointInfinity
 * lacks them. Equals and GetHashCode check for it before reading x or y.
 */
namespace SmtpOpsu
{
    using System;

    internal sealed class EcPoint
    {
        private BigNum x;
        private BigNum y;

        /// <summary>
        /// Used only to create PointInfinity, leaving both coordinates null.
        /// </summary>
        private EcPoint()
        {
            x = null;
            y = null;
        }

        public EcPoint(BigNum x, BigNum y)
        {
            if (x == null || y == null)
            {
                throw new NullReferenceException("Affine coordinate x or y is null");
            }
            this.x = x;
            this.y = y;
        }

        public BigNum AffineX()
        {
            return x;
        }

        public BigNum AffineY()
        {
            return y;
        }

        public override bool Equals(object obj)
        {
            if (EcPrivateKey.IsSameReference<object, object>(null, obj, 'ʬ', 644))
            {
                return false;
            }
            if (EcPrivateKey.IsSameReference<object, object>(this, obj, 'Δ', 956))
            {
                return true;
            }
            // If this is the infinity point and obj is a different reference, the result is false
            // without reading the null coordinates.
            if (EcPrivateKey.IsSameReference<object, object>(this, PointInfinity, '˹', 721))
            {
                return false;
            }
            if (StringInternPool.GetTypeOf<object>(obj, 188, 129) != SignerInfos.ResolveType<object>(this, 'Ư', 423))
            {
                return false;
            }
            EcPoint other = (EcPoint)obj;
            return ValueFrame.ValuesEqual<object, object>(x, other.x, 472, 392) && y.Equals(other.y);
        }

        public override int GetHashCode()
        {
            // The infinity point hashes to 0, so its null coordinates are never passed on to
            // MixHash.
            if (ValueFrame.ValuesEqual<object, object>(this, PointInfinity, 883, 803))
            {
                return 0;
            }
            return BlockCipherAlgorithm.MixHash<object>(x, 720, '˷') << 5 + BlockCipherAlgorithm.MixHash<object>(y, 271, 'Ĩ');
        }

        /// <summary>
        /// A single shared instance; EcPublicKeySpec compares incoming points against it.
        /// </summary>
        public static readonly EcPoint PointInfinity = new EcPoint();
    }
}
