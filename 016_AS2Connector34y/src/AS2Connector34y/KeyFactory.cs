/*
 * Abstract base for turning key specs into public and private key objects. Create picks the RSA or
 * DSA subclass by name.
 */
using System;

namespace AS2Connector34y
{
    internal abstract class KeyFactory
    {
        protected string Algorithm;

        public abstract IPublicKey GeneratePublic(KeySpec spec);

        public abstract AsymmetricKey GeneratePrivate(KeySpec spec);

        protected KeyFactory(string algorithm) {
            Algorithm = algorithm;
        }

        /// <summary>
        /// Shortcut for Create with a null algorithm string, which reaches the base constructor
        /// unchanged.
        /// </summary>
        public static KeyFactory ForAlgorithm(string name) {
            object factory = KeyFactory.Create(name, null);
            return (KeyFactory)factory;
        }
        // Returns the key factory for RSA or DSA keys
        public static KeyFactory Create(string name, string algorithm) {
            object factory;
            bool isMatch = ConnectorBase.AreEqual<string, string>(name, "RSA", 790, '\u032F');
            if (isMatch) {
                factory = new RsaKeyFactory(algorithm);
            }
            else {
                isMatch = ConnectorBase.AreEqual<string, string>(name, "DSA", 667, '\u02A2');
                if (isMatch) {
                    factory = new DsaKeyFactory(algorithm);
                }
                else {
                    // Any name other than the two recognised ones ends here. A new algorithm needs
                    // its own branch in Create as well as its own subclass.
                    throw new System.Exception("Unknown private key algorithm: " + name);
                }
            }
            return (KeyFactory)factory;
        }
    }
}
