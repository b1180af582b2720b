/*
 * Turns RSA and DSA key values held in spec objects into DER byte encodings. A caller picks an
 * algorithm by name through KeyAlgorithm.CreateFromAlgorithm, passes the matching public or
 * private spec to CreateKeyEncoder or CreateParamEncoder, and calls Encode on the object it gets
 * back. Public keys are laid out as X.509 SubjectPublicKeyInfo and private keys as PKCS#8
 * PrivateKeyInfo, each built by nesting the output of several Asn1Writer instances. Specs and
 * encoders copy references when they are built and share no other state.
 */
using System;

namespace XmlOpsu
{
    /// <summary>
    /// Base for the per-algorithm factories; each subclass checks the spec's type and wraps it in
    /// one of its own nested encoder classes.
    /// </summary>
    internal abstract class KeyAlgorithm
    {
        /// <summary>
        /// Returns an encoder for a public key spec; each subclass throws when the spec is not its
        /// own public spec type.
        /// </summary>
        public abstract AsymmetricKey CreateKeyEncoder(IKeySpec keySpec);

        /// <summary>
        /// Returns an encoder for a private key spec; each subclass checks the spec type the same
        /// way.
        /// </summary>
        public abstract KeyParameters CreateParamEncoder(IKeySpec keySpec);

        /// <summary>
        /// Set by the constructor and not read by any code in this file; it stays null when a
        /// factory is made through CreateDefault or a parameterless subclass constructor.
        /// </summary>
        protected string KeyName = null;

        protected KeyAlgorithm(string keyName)
        {
            KeyName = keyName;
        }

        /// <summary>
        /// Same as CreateFromAlgorithm with no key name, so the factory it returns keeps KeyName
        /// null.
        /// </summary>
        public static KeyAlgorithm CreateDefault(string algorithm)
        {
            return CreateFromAlgorithm(algorithm, null);
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so "RSA" and "DSA" are the only accepted
        /// names; "rsa", a name with spaces, or null all fall through to the exception, whose
        /// message includes the rejected name.
        /// </summary>
        public static KeyAlgorithm CreateFromAlgorithm(string algorithm, string keyName)
        {
            if (algorithm == "RSA")
            {
                return new RsaKeyAlgorithm(keyName);
            }
            if (algorithm == "DSA")
            {
                return new DsaKeyAlgorithm(keyName);
            }
            throw new Exception("Unknown private key algorithm: " + algorithm);
        }
    }

    /// <summary>
    /// Holds the modulus and public exponent that CreateKeyEncoder needs; both are stored as given,
    /// with no null or range check.
    /// </summary>
    internal sealed class RsaPublicKeySpec : IKeySpec
    {
        private KeyInteger modulus = null;
        private KeyInteger exponent = null;

        public RsaPublicKeySpec(KeyInteger modulus, KeyInteger exponent)
        {
            this.modulus = modulus;
            this.exponent = exponent;
        }

        public KeyInteger GetModulus()
        {
            return modulus;
        }

        public KeyInteger GetExponent()
        {
            return exponent;
        }
    }

    /// <summary>
    /// Left unsealed because RsaPrivateCrtKeySpec derives from it, which lets CreateParamEncoder
    /// accept both through a single type test.
    /// </summary>
    internal class RsaPrivateKeySpec : IKeySpec
    {
        private KeyInteger modulus = null;
        private KeyInteger privateExponent = null;

        public RsaPrivateKeySpec(KeyInteger modulus, KeyInteger privateExponent)
        {
            this.modulus = modulus;
            this.privateExponent = privateExponent;
        }

        public KeyInteger GetModulus()
        {
            return modulus;
        }

        public KeyInteger GetPrivateExponent()
        {
            return privateExponent;
        }
    }

    /// <summary>
    /// Adds the public exponent, both primes, the two prime exponents and the CRT coefficient,
    /// which the CRT encoder writes out as a full RSAPrivateKey.
    /// </summary>
    internal sealed class RsaPrivateCrtKeySpec : RsaPrivateKeySpec
    {
        private KeyInteger publicExponent = null;
        private KeyInteger primeP = null;
        private KeyInteger primeQ = null;
        private KeyInteger exponentP = null;
        private KeyInteger exponentQ = null;
        private KeyInteger crtCoefficient = null;

        /// <summary>
        /// Only the modulus and private exponent go through the base constructor; the other six
        /// values are kept in this class's own fields.
        /// </summary>
        public RsaPrivateCrtKeySpec(KeyInteger modulus, KeyInteger publicExponent, KeyInteger privateExponent,
            KeyInteger primeP, KeyInteger primeQ, KeyInteger exponentP, KeyInteger exponentQ, KeyInteger crtCoefficient)
            : base(modulus, privateExponent)
        {
            this.publicExponent = publicExponent;
            this.primeP = primeP;
            this.primeQ = primeQ;
            this.exponentP = exponentP;
            this.exponentQ = exponentQ;
            this.crtCoefficient = crtCoefficient;
        }

        public KeyInteger GetPublicExponent()
        {
            return publicExponent;
        }

        public KeyInteger GetPrimeP()
        {
            return primeP;
        }

        public KeyInteger GetPrimeQ()
        {
            return primeQ;
        }

        public KeyInteger GetExponentP()
        {
            return exponentP;
        }

        public KeyInteger GetExponentQ()
        {
            return exponentQ;
        }

        public KeyInteger GetCrtCoefficient()
        {
            return crtCoefficient;
        }
    }

    internal sealed class RsaKeyAlgorithm : KeyAlgorithm
    {
        internal RsaKeyAlgorithm() : base(null)
        {
        }

        internal RsaKeyAlgorithm(string keyName) : base(keyName)
        {
        }

        /// <summary>
        /// A null spec fails the type test and throws, just as a spec of the wrong type does.
        /// </summary>
        public override AsymmetricKey CreateKeyEncoder(IKeySpec keySpec)
        {
            if (!(keySpec is RsaPublicKeySpec))
            {
                throw new Exception("KeySpec must be an RSA public key spec.");
            }
            return new RsaKeyAlgorithm.RsaPublicKeyEncoder((RsaPublicKeySpec)keySpec);
        }

        /// <summary>
        /// The first test accepts RsaPrivateKeySpec and its CRT subclass, and rejects null.
        /// </summary>
        public override KeyParameters CreateParamEncoder(IKeySpec keySpec)
        {
            if (!(keySpec is RsaPrivateKeySpec))
            {
                throw new Exception("KeySpec must be an RSA public key spec.");
            }
            // This test has to come before the fallback. Otherwise a CRT spec would go to the
            // plain encoder, which keeps only the modulus and private exponent.
            if (keySpec is RsaPrivateCrtKeySpec)
            {
                return new RsaKeyAlgorithm.RsaPrivateCrtKeyEncoder((RsaPrivateCrtKeySpec)keySpec);
            }
            return new RsaKeyAlgorithm.RsaPrivateKeyEncoder((RsaPrivateKeySpec)keySpec);
        }

        /// <summary>
        /// Public RSA key encoder. It copies the modulus and exponent out of the spec when it is
        /// constructed.
        /// </summary>
        private sealed class RsaPublicKeyEncoder : INodeSource, AsymmetricKey, IByteProvider, IResultNodeProvider
        {
            private KeyInteger modulus = null;
            private KeyInteger exponent = null;

            internal RsaPublicKeyEncoder(RsaPublicKeySpec keySpec)
            {
                this.modulus = keySpec.GetModulus();
                this.exponent = keySpec.GetExponent();
            }

            public KeyInteger GetExponent()
            {
                return exponent;
            }

            public KeyInteger GetModulus()
            {
                return modulus;
            }

            public byte[] Encode()
            {
                Asn1Writer writer = new Asn1Writer();
                // The first writer builds only the contents of the AlgorithmIdentifier: the
                // algorithm OID, then an ASN.1 NULL as the parameters. The surrounding SEQUENCE is
                // added later, when these bytes are written with tag 48 (0x30).
                writer.WriteOid("1.2.840.113549.1.1.1");
                writer.WriteNull();
                byte[] algorithmId = writer.GetBytes();

                writer = new Asn1Writer();
                // Tag 2 is INTEGER. The content bytes are exactly what KeyInteger.ToByteArray
                // returns for each value.
                writer.WriteElement(modulus.ToByteArray(), 2);
                writer.WriteElement(exponent.ToByteArray(), 2);
                // Wraps the two integers in one SEQUENCE, which becomes the body of the bit
                // string.
                writer.WrapInSequence();
                byte[] keyBytes = writer.GetBytes();

                // In DER, a BIT STRING's first content byte counts the unused bits in its last
                // byte. The key is a whole number of bytes, so that count is 0 and the key starts
                // at offset 1. For example, a 270-byte key sequence gives a 271-byte array.
                byte[] bitString = new byte[keyBytes.Length + 1];
                Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
                bitString[0] = 0;

                writer = new Asn1Writer();
                writer.WriteElement(algorithmId, 48);
                // Tag 3 is BIT STRING. The WrapInSequence call that follows produces SEQUENCE {
                // AlgorithmIdentifier, BIT STRING }.
                writer.WriteElement(bitString, 3);
                writer.WrapInSequence();
                return writer.GetBytes();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Any object that implements INodeSource can match, whatever its concrete type. The
            /// modulus and exponent are compared with static object.Equals, which treats two nulls
            /// as equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is INodeSource))
                {
                    return false;
                }
                INodeSource other = (INodeSource)obj;
                return object.Equals(other.GetModulus(), modulus) && object.Equals(other.GetExponent(), exponent);
            }
        }

        /// <summary>
        /// Private RSA key encoder for specs that have only a modulus and a private exponent.
        /// </summary>
        private sealed class RsaPrivateKeyEncoder : IResultSource, KeyParameters, IByteProvider, IResultNodeProvider
        {
            private KeyInteger modulus = null;
            private KeyInteger privateExponent = null;

            internal RsaPrivateKeyEncoder(RsaPrivateKeySpec keySpec)
            {
                this.modulus = keySpec.GetModulus();
                privateExponent = keySpec.GetPrivateExponent();
            }

            public KeyInteger GetPrivateExponent()
            {
                return privateExponent;
            }

            public KeyInteger GetModulus()
            {
                return modulus;
            }

            public byte[] Encode()
            {
                return null;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Any IResultSource with an equal modulus and private exponent matches. Because the
            /// CRT encoder also implements IResultSource, it can compare equal from this side.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is IResultSource))
                {
                    return false;
                }
                IResultSource other = (IResultSource)obj;
                return object.Equals(other.GetModulus(), modulus) && object.Equals(other.GetPrivateExponent(), privateExponent);
            }
        }

        /// <summary>
        /// Private RSA key encoder that carries all eight RSAPrivateKey values.
        /// </summary>
        private sealed class RsaPrivateCrtKeyEncoder : INodeQuery, IResultSource, KeyParameters, IByteProvider, IResultNodeProvider
        {
            private KeyInteger modulus = null;
            private KeyInteger privateExponent = null;
            private KeyInteger publicExponent = null;
            private KeyInteger primeP = null;
            private KeyInteger primeQ = null;
            private KeyInteger exponentP = null;
            private KeyInteger exponentQ = null;
            private KeyInteger crtCoefficient = null;

            /// <summary>
            /// Copies all eight values from the spec without checking any for null; Encode later
            /// calls ToByteArray on every one of them.
            /// </summary>
            internal RsaPrivateCrtKeyEncoder(RsaPrivateCrtKeySpec keySpec)
            {
                this.modulus = keySpec.GetModulus();
                this.privateExponent = keySpec.GetPrivateExponent();
                publicExponent = keySpec.GetPublicExponent();
                this.primeP = keySpec.GetPrimeP();
                this.primeQ = keySpec.GetPrimeQ();
                this.exponentP = keySpec.GetExponentP();
                this.exponentQ = keySpec.GetExponentQ();
                crtCoefficient = keySpec.GetCrtCoefficient();
            }

            public KeyInteger GetPublicExponent()
            {
                return publicExponent;
            }

            public KeyInteger GetPrimeP()
            {
                return primeP;
            }

            public KeyInteger GetPrimeQ()
            {
                return primeQ;
            }

            public KeyInteger GetExponentP()
            {
                return exponentP;
            }

            public KeyInteger GetExponentQ()
            {
                return exponentQ;
            }

            public KeyInteger GetCrtCoefficient()
            {
                return crtCoefficient;
            }

            public KeyInteger GetPrivateExponent()
            {
                return privateExponent;
            }

            public KeyInteger GetModulus()
            {
                return modulus;
            }

            public byte[] Encode()
            {
                // Builds the same AlgorithmIdentifier contents as the public encoder, so both key
                // forms name the algorithm the same way.
                Asn1Writer writer = new Asn1Writer();
                writer.WriteOid("1.2.840.113549.1.1.1");
                writer.WriteNull();
                byte[] algorithmId = writer.GetBytes();

                // The inner RSAPrivateKey starts with its own version 0. The integers follow in a
                // fixed order: modulus, public exponent, private exponent, prime P, prime Q,
                // exponent P, exponent Q, coefficient. Readers decode these fields by position, so
                // the order must not change.
                writer = new Asn1Writer();
                writer.WriteInteger(0);
                writer.WriteElement(modulus.ToByteArray(), 2);
                writer.WriteElement(publicExponent.ToByteArray(), 2);
                writer.WriteElement(privateExponent.ToByteArray(), 2);
                writer.WriteElement(primeP.ToByteArray(), 2);
                writer.WriteElement(primeQ.ToByteArray(), 2);
                writer.WriteElement(exponentP.ToByteArray(), 2);
                writer.WriteElement(exponentQ.ToByteArray(), 2);
                writer.WriteElement(crtCoefficient.ToByteArray(), 2);
                writer.WrapInSequence();
                byte[] keyBytes = writer.GetBytes();

                writer = new Asn1Writer();
                // This is the PrivateKeyInfo version field, separate from the RSAPrivateKey
                // version written above.
                writer.WriteInteger(0);
                writer.WriteElement(algorithmId, 48);
                // Tag 4 is OCTET STRING. Unlike the public key's bit string, it has no leading
                // unused-bits byte, so keyBytes goes in unchanged.
                writer.WriteElement(keyBytes, 4);
                writer.WrapInSequence();
                return writer.GetBytes();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Only INodeQuery objects can match, and all eight values must agree. The first six
            /// comparisons use static object.Equals. The last two call Equals on the other object's
            /// values directly.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is INodeQuery))
                {
                    return false;
                }
                INodeQuery other = (INodeQuery)obj;
                return object.Equals(other.GetModulus(), modulus)
                    && object.Equals(other.GetPublicExponent(), publicExponent)
                    && object.Equals(other.GetPrivateExponent(), privateExponent)
                    && object.Equals(other.GetPrimeP(), primeP)
                    && object.Equals(other.GetPrimeQ(), primeQ)
                    && object.Equals(other.GetExponentP(), exponentP)
                    && other.GetExponentQ().Equals((object)exponentQ)
                    && other.GetCrtCoefficient().Equals((object)crtCoefficient);
            }
        }
    }

    /// <summary>
    /// Holds the public value and the domain parameters: prime, subprime and generator. The encoder
    /// groups the three parameters into a DsaParameters.
    /// </summary>
    internal sealed class DsaPublicKeySpec : IKeySpec
    {
        private KeyInteger publicValue = null;
        private KeyInteger prime = null;
        private KeyInteger subprime = null;
        private KeyInteger generator = null;

        public DsaPublicKeySpec(KeyInteger publicValue, KeyInteger prime, KeyInteger subprime, KeyInteger generator)
        {
            this.publicValue = publicValue;
            this.prime = prime;
            this.subprime = subprime;
            this.generator = generator;
        }

        public KeyInteger GetPublicValue()
        {
            return publicValue;
        }

        public KeyInteger GetPrime()
        {
            return prime;
        }

        public KeyInteger GetSubprime()
        {
            return subprime;
        }

        public KeyInteger GetGenerator()
        {
            return generator;
        }
    }

    /// <summary>
    /// Same shape as the public spec, except that the first value is the private one.
    /// </summary>
    internal sealed class DsaPrivateKeySpec : IKeySpec
    {
        private KeyInteger privateValue = null;
        private KeyInteger prime = null;
        private KeyInteger subprime = null;
        private KeyInteger generator = null;

        public DsaPrivateKeySpec(KeyInteger privateValue, KeyInteger prime, KeyInteger subprime, KeyInteger generator)
        {
            this.privateValue = privateValue;
            this.prime = prime;
            this.subprime = subprime;
            this.generator = generator;
        }

        /// <summary>
        /// Returns the private value under the name GetPublicValue. DsaPrivateKeyEncoder reads the
        /// private value through this method.
        /// </summary>
        public KeyInteger GetPublicValue()
        {
            return privateValue;
        }

        public KeyInteger GetPrime()
        {
            return prime;
        }

        public KeyInteger GetSubprime()
        {
            return subprime;
        }

        public KeyInteger GetGenerator()
        {
            return generator;
        }
    }

    /// <summary>
    /// DSA counterpart of RsaKeyAlgorithm. It has one private spec type, so there is no CRT-style
    /// branch.
    /// </summary>
    internal sealed class DsaKeyAlgorithm : KeyAlgorithm
    {
        internal DsaKeyAlgorithm() : base(null)
        {
        }

        internal DsaKeyAlgorithm(string keyName) : base(keyName)
        {
        }

        /// <summary>
        /// A null spec fails the type test and ends in the exception.
        /// </summary>
        public override AsymmetricKey CreateKeyEncoder(IKeySpec keySpec)
        {
            if (!(keySpec is DsaPublicKeySpec))
            {
                throw new Exception("KeySpec must be a DSA public key spec.");
            }
            return new DsaKeyAlgorithm.DsaPublicKeyEncoder((DsaPublicKeySpec)keySpec);
        }

        /// <summary>
        /// Accepts only DsaPrivateKeySpec; null and every other type throw.
        /// </summary>
        public override KeyParameters CreateParamEncoder(IKeySpec keySpec)
        {
            if (!(keySpec is DsaPrivateKeySpec))
            {
                throw new Exception("KeySpec must be a DSA public key spec.");
            }
            return new DsaKeyAlgorithm.DsaPrivateKeyEncoder((DsaPrivateKeySpec)keySpec);
        }

        /// <summary>
        /// Holds the three domain parameters with no setters. Each DSA encoder builds its own
        /// instance from the spec.
        /// </summary>
        private sealed class DsaParameters : IResultNodeSet
        {
            private KeyInteger prime = null;
            private KeyInteger subprime = null;
            private KeyInteger generator = null;

            internal DsaParameters(KeyInteger prime, KeyInteger subprime, KeyInteger generator)
            {
                this.prime = prime;
                this.subprime = subprime;
                this.generator = generator;
            }

            public KeyInteger GetPrime()
            {
                return prime;
            }

            public KeyInteger GetSubprime()
            {
                return subprime;
            }

            public KeyInteger GetGenerator()
            {
                return generator;
            }
        }

        private sealed class DsaPublicKeyEncoder : INodeResolver, INodeSetProvider, AsymmetricKey, IByteProvider
        {
            private KeyInteger publicValue = null;
            private IResultNodeSet parameters = null;

            internal DsaPublicKeyEncoder(DsaPublicKeySpec keySpec)
            {
                this.publicValue = keySpec.GetPublicValue();
                // Copies the parameters into a new DsaParameters, so the encoder keeps no
                // reference to the spec.
                parameters = new DsaKeyAlgorithm.DsaParameters(keySpec.GetPrime(), keySpec.GetSubprime(), keySpec.GetGenerator());
            }

            public KeyInteger GetPublicValue()
            {
                return publicValue;
            }

            public IResultNodeSet GetParameters()
            {
                return parameters;
            }

            /// <summary>
            /// The AlgorithmIdentifier carries the DSA domain parameters instead of a NULL. The bit
            /// string holds one INTEGER for the public value, not a SEQUENCE.
            /// </summary>
            public byte[] Encode()
            {
                Asn1Writer writer = new Asn1Writer();
                // Writes p, q and g as three INTEGERs with no wrapper. The SEQUENCE around them
                // comes from writing these bytes with tag 48 just below.
                writer.WriteElement(parameters.GetPrime().ToByteArray(), 2);
                writer.WriteElement(parameters.GetSubprime().ToByteArray(), 2);
                writer.WriteElement(parameters.GetGenerator().ToByteArray(), 2);
                byte[] parameterBytes = writer.GetBytes();

                writer = new Asn1Writer();
                // The OID followed by the parameter SEQUENCE. These become an AlgorithmIdentifier
                // once the outer writer writes them with tag 48.
                writer.WriteOid("1.2.840.10040.4.1");
                writer.WriteElement(parameterBytes, 48);
                byte[] algorithmId = writer.GetBytes();

                // The public value goes in as a single INTEGER, with no sequence around it.
                writer = new Asn1Writer();
                writer.WriteElement(publicValue.ToByteArray(), 2);
                byte[] keyBytes = writer.GetBytes();

                // The leading zero is the unused-bit count, the same as in the RSA public encoder.
                byte[] bitString = new byte[keyBytes.Length + 1];
                Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
                bitString[0] = 0;

                // The result has the same outer SEQUENCE { AlgorithmIdentifier, BIT STRING } shape
                // as the RSA public key.
                writer = new Asn1Writer();
                writer.WriteElement(algorithmId, 48);
                writer.WriteElement(bitString, 3);
                writer.WrapInSequence();
                return writer.GetBytes();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Any INodeResolver can match. Its domain parameters are compared first, then its
            /// public value.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is INodeResolver))
                {
                    return false;
                }
                INodeResolver other = (INodeResolver)obj;
                IResultNodeSet otherParameters = other.GetParameters();
                return object.Equals(otherParameters.GetPrime(), parameters.GetPrime())
                    && object.Equals(otherParameters.GetSubprime(), parameters.GetSubprime())
                    && object.Equals(otherParameters.GetGenerator(), parameters.GetGenerator())
                    && other.GetPublicValue().Equals((object)publicValue);
            }
        }

        /// <summary>
        /// Private DSA key encoder.
        /// </summary>
        private sealed class DsaPrivateKeyEncoder : IResultSourceExtended, INodeSetProvider, KeyParameters, IByteProvider
        {
            private KeyInteger privateValue = null;
            private IResultNodeSet parameters = null;

            internal DsaPrivateKeyEncoder(DsaPrivateKeySpec keySpec)
            {
                // Reads the private value through the spec's GetPublicValue, and this class
                // exposes it again through its own GetPublicValue.
                this.privateValue = keySpec.GetPublicValue();
                parameters = new DsaKeyAlgorithm.DsaParameters(keySpec.GetPrime(), keySpec.GetSubprime(), keySpec.GetGenerator());
            }

            public KeyInteger GetPublicValue()
            {
                return privateValue;
            }

            public IResultNodeSet GetParameters()
            {
                return parameters;
            }

            /// <summary>
            /// The AlgorithmIdentifier is built the same way as in DsaPublicKeyEncoder, so both key
            /// forms carry identical parameters.
            /// </summary>
            public byte[] Encode()
            {
                Asn1Writer writer = new Asn1Writer();
                writer.WriteElement(parameters.GetPrime().ToByteArray(), 2);
                writer.WriteElement(parameters.GetSubprime().ToByteArray(), 2);
                writer.WriteElement(parameters.GetGenerator().ToByteArray(), 2);
                byte[] parameterBytes = writer.GetBytes();

                writer = new Asn1Writer();
                writer.WriteOid("1.2.840.10040.4.1");
                writer.WriteElement(parameterBytes, 48);
                byte[] algorithmId = writer.GetBytes();

                // The private value is stored as a bare INTEGER, which becomes the content of the
                // octet string.
                writer = new Asn1Writer();
                writer.WriteElement(privateValue.ToByteArray(), 2);
                byte[] keyBytes = writer.GetBytes();

                // PrivateKeyInfo layout: version 0, then the AlgorithmIdentifier, then an OCTET
                // STRING (tag 4) holding the INTEGER, all inside one SEQUENCE.
                writer = new Asn1Writer();
                writer.WriteInteger(0);
                writer.WriteElement(algorithmId, 48);
                writer.WriteElement(keyBytes, 4);
                writer.WrapInSequence();
                return writer.GetBytes();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Any IResultSourceExtended can match when its domain parameters and the value from
            /// its GetPublicValue equal this encoder's.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is IResultSourceExtended))
                {
                    return false;
                }
                IResultSourceExtended other = (IResultSourceExtended)obj;
                IResultNodeSet otherParameters = other.GetParameters();
                return object.Equals(otherParameters.GetPrime(), parameters.GetPrime())
                    && object.Equals(otherParameters.GetSubprime(), parameters.GetSubprime())
                    && object.Equals(otherParameters.GetGenerator(), parameters.GetGenerator())
                    && other.GetPublicValue().Equals((object)privateValue);
            }
        }
    }
}
