/*
 * Groups an EC curve with its generator point G, order n and cofactor h. The constructor rejects
 * null parts and a non-positive n or h. The cofactor is stored but no accessor here exposes it.
 */
namespace SmtpOpsu
{
    using System;

    internal sealed class EcDomainParameters
    {
        private EcCurve curve;
        private int cofactor;
        private EcPoint generator;
        private BigNum order;

        public EcDomainParameters(EcCurve curve, EcPoint g, BigNum n, int h)
        {
            if (curve == null)
            {
                throw new NullReferenceException("Curve is null");
            }
            if (g == null)
            {
                throw new NullReferenceException("G is null");
            }
            if (n == null)
            {
                throw new NullReferenceException("N is null");
            }
            // Signum must be exactly 1, so zero and negative orders are both rejected.
            if (n.Signum() != 1)
            {
                throw new ArgumentException("N is not positive");
            }
            // A cofactor of 0 or below is rejected, so 1 is the smallest accepted value.
            if (h <= 0)
            {
                throw new ArgumentException("H is not positive");
            }
            this.curve = curve;
            generator = g;
            order = n;
            cofactor = h;
        }

        public EcCurve Curve()
        {
            return curve;
        }

        public EcPoint G()
        {
            return generator;
        }

        public BigNum N()
        {
            return order;
        }

        /// <summary>
        /// Passes the handle on to the external GetIssuer call and returns its string; key1 and
        /// key2 do not affect it.
        /// </summary>
        internal static string GetIssuerName(nint handle, short key1, int key2)
        {
            return nsoftware.Sys.Internal.Public.CertLib.GetIssuer(handle);
        }
    }
}
