/*
 * Abstract entry point that picks a concrete factory by algorithm name and declares the two
 * conversions every factory implements. CreateForAlgorithm tests for RSA first, then DSA, and
 * throws for any other name.
 */
using System;

namespace QuadeRix {
	
	/// <summary>
	/// Creates key objects from key specifications.
	/// </summary>
    internal abstract class KeyFactory
    {
        /// <summary>
        /// Holds whatever the subclass passes up, which for both shown factories is the provider
        /// string or null.
        /// </summary>
        protected string Algorithm = null;

        protected KeyFactory(string algorithm)
        {
            this.Algorithm = algorithm;
        }
        
        /// <summary>
        /// Same as CreateForAlgorithm with a null provider.
        /// </summary>
        public static KeyFactory GetInstance(string algorithm)
        {
            KeyFactory factory = CreateForAlgorithm(algorithm, null);
            return factory;
        }

        public static KeyFactory CreateForAlgorithm(string algorithm, string provider)
        {
            KeyFactory factory;
            if (TextHelper2.Matches<string, string>(algorithm, "RSA", 183, 128))
                factory = new RsaKeyFactory(provider);
            else if (TextHelper2.Matches<string, string>(algorithm, "DSA", 34, 21))
                factory = new DsaKeyFactory(provider);
            else
                throw new Exception("Unknown private key algorithm: " + algorithm);

            return factory;
        }

        public abstract DsaNativeKey GeneratePublic(IKeyParameters spec);

        public abstract IKeyInfo GeneratePrivate(IKeyParameters spec);
    }
}
