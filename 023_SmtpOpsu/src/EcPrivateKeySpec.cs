/*
 * Carries an EC private value s together with its domain parameters and rejects null for either. s
 * is not checked against the order here.
 */
namespace SmtpOpsu
{
    using System;

    internal sealed class EcPrivateKeySpec : IKeyParameters
    {
        private BigNum privateValue = null;
        private EcDomainParameters domainParams = null;

        /// <summary>
        /// A null s or null parameters throws NullReferenceException, so neither accessor returns
        /// null once construction succeeds.
        /// </summary>
        public EcPrivateKeySpec(BigNum s, EcDomainParameters parameters)
        {
            if (s == null)
            {
                throw new NullReferenceException("S is null");
            }
            if (parameters == null)
            {
                throw new NullReferenceException("Params is null");
            }
            privateValue = s;
            domainParams = parameters;
        }

        public BigNum PrivateValue()
        {
            return privateValue;
        }

        public EcDomainParameters DomainParams()
        {
            return domainParams;
        }
    }
}
