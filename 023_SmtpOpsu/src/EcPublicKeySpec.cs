/*
 * Carries an EC public point W with its domain parameters for EcKeyFactory. It refuses null values
 * and the point at infinity.
 */
namespace SmtpOpsu
{
    using System;

    internal sealed class EcPublicKeySpec : IKeyParameters
    {
        private EcPoint publicPoint;
        private EcDomainParameters parameters;

        public EcPublicKeySpec(EcPoint w, EcDomainParameters parameters)
        {
            if (w == null)
            {
                throw new NullReferenceException("W is null");
            }
            if (parameters == null)
            {
                throw new NullReferenceException("Params is null");
            }
            // The infinity point has null coordinates, which the public key encoding reads, so it
            // is refused after the null checks.
            if (ValueFrame.ValuesEqual<object, object>(w, EcPoint.PointInfinity, 742, 694))
            {
                throw new ArgumentException("W is ECPoint.POINT_INFINITY");
            }
            publicPoint = w;
            this.parameters = parameters;
        }

        public EcPoint PublicPoint()
        {
            return publicPoint;
        }

        public EcDomainParameters Params()
        {
            return parameters;
        }
    }
}
