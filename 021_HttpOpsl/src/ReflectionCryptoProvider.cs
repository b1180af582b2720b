/*
 * Delegates every provider operation to an object built from a type name given at construction,
 * calling its methods by name through reflection. Each Get method calls a parameterless method
 * such as getHashAlgorithms and casts the result to IList. Each Create method calls a method
 * taking one string through InvokeFactory and casts the result to the expected algorithm class.
 * The TLS variants try a TLS-specific method first and fall back to the ordinary hash method when
 * it fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;

namespace HttpOpsl
{
    sealed class ReflectionCryptoProvider : CryptoProviderBase
    {
        /// <summary>
        /// Only the first character is examined. When IsValidIdentifier rejects it, it is replaced
        /// by NormalizeChar's result and the rest of the name is kept. An empty name makes a[0]
        /// throw, which InvokeMethod's catch turns into a CryptographicException.
        /// </summary>
        private static string NormalizeMethodName(string a)
        {
            char c = a[0];
            if (!PairEncoder.IsValidIdentifier(c, 476, 396))
            {
                a = TbsCertificate.NormalizeChar(c, 'ǈ', 423) + a.Substring(1);
            }
            return a;
        }

        private static object InvokeMethod(object a, string b, object[] c)
        {
            try
            {
                b = NormalizeMethodName(b);
                // Parameter types are collected so FindMethod can pick an overload. A null
                // argument array leaves the Type array empty, which selects a parameterless
                // method.
                Type[] array = new Type[0];
                if (c != null)
                {
                    array = new Type[c.Length];
                    int i = 0;
                    while (i < c.Length)
                    {
                        array[i] = MaskGenAlgorithm.GetObjectType(c[i], 781, 807);
                        i++;
                    }
                }
                Type type = MaskGenAlgorithm.GetObjectType(a, 670, 692);
                MethodInfo method = (MethodInfo)XteaDecryptor.FindMethod(type, b, array, 787, 804);
                return Sha512_224Algorithm.U<MethodBase, object>(method, a, c, 72, 'm');
            }
            catch (Exception ex)
            {
                // Every failure, including a failed lookup or an exception raised inside the
                // invoked method, is reported with the same "does not exist" message, and the
                // original exception is dropped.
                throw new CryptographicException("Could not call method \"" + b + "\": method does not exist.");
            }
        }

        /// <summary>
        /// Passes c as the sole argument; d appears only in the error text, e.g. Could not create
        /// instance of hash algorithm "x": followed by the inner exception's message.
        /// </summary>
        private static object InvokeFactory(object a, string b, string c, string d)
        {
            try
            {
                return InvokeMethod(a, b, new object[]
				{
					c
				});
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Could not create instance of " + d + " \"" + c + "\": " + HttpOpsException.GetMessage(ex));
            }
        }

        private string providerName;
        /// <summary>
        /// b is resolved to a type before providerName is stored, so a failed resolution throws out
        /// of the constructor.
        /// </summary>
        public ReflectionCryptoProvider(string b)
        {
            this.providerName = "";
            this.hi = null;
            this.hi = CryptoProviderBase.v(CipherModeTransform.GetTypeFromName(b, 750, 701));
            this.providerName = b;
        }

        override public string GetProviderName()
        {
            return this.providerName;
        }

        override public IList GetAsymmetricAlgorithmNames()
        {
            return (IList)InvokeMethod(this.hi, "getAsymmetricAlgorithms", null);
        }

        override public IList GetHashAlgorithmNames()
        {
            return (IList)InvokeMethod(this.hi, "getHashAlgorithms", null);
        }

        /// <summary>
        /// InvokeMethod converts any failure into CryptographicException, so a target lacking
        /// getTLSHashAlgorithms falls back to GetHashAlgorithmNames.
        /// </summary>
        override public IList GetTlsHashAlgorithmNames()
        {
            IList result;
            try
            {
                result = (IList)InvokeMethod(this.hi, "getTLSHashAlgorithms", null);
            }
            catch (CryptographicException ex)
            {
                result = this.GetHashAlgorithmNames();
            }
            return result;
        }

        override public IList GetKeyedHashAlgorithmNames()
        {
            return (IList)InvokeMethod(this.hi, "getKeyedHashAlgorithms", null);
        }

        override public IList GetRandomNumberGeneratorNames()
        {
            return (IList)InvokeMethod(this.hi, "getRandomNumberGenerators", null);
        }

        override public IList GetSymmetricAlgorithmNames()
        {
            return (IList)InvokeMethod(this.hi, "getSymmetricAlgorithms", null);
        }

        override public AsymmetricAlgorithm CreateAsymmetricAlgorithm(string a)
        {
            return (AsymmetricAlgorithm)InvokeFactory(this.hi, "getAsymmetricAlgorithm", a, "asymmetric algorithm");
        }

        override public HashAlgorithm CreateHashAlgorithm(string b)
        {
            return (HashAlgorithm)InvokeFactory(this.hi, "getHashAlgorithm", b, "hash algorithm");
        }

        /// <summary>
        /// If the TLS factory rejects the name, CreateHashAlgorithm is tried with the same string,
        /// and its exception, if any, is the one the caller sees.
        /// </summary>
        override public HashAlgorithm CreateTlsHashAlgorithm(string b)
        {
            HashAlgorithm result;
            try
            {
                result = (HashAlgorithm)InvokeFactory(this.hi, "getTLSHashAlgorithm", b, "tls hash algorithm");
            }
            catch (CryptographicException ex)
            {
                result = this.CreateHashAlgorithm(b);
            }
            return result;
        }

        override public KeyedHashAlgorithm CreateKeyedHashAlgorithm(string a)
        {
            return (KeyedHashAlgorithm)InvokeFactory(this.hi, "getKeyedHashAlgorithm", a, "keyed hash algorithm");
        }

        override public RandomNumberGenerator CreateRandomNumberGenerator(string b)
        {
            return (RandomNumberGenerator)InvokeFactory(this.hi, "getRandomNumberGenerator", b, "random number generator");
        }

        override public SymmetricAlgorithm CreateSymmetricAlgorithm(string a)
        {
            return (SymmetricAlgorithm)InvokeFactory(this.hi, "getSymmetricAlgorithm", a, "symmetric algorithm");
        }
    }
}
