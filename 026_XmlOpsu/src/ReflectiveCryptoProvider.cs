/*
 * Adapts a provider object, created from a type name, to CryptoProviderBase by calling its methods
 * through reflection. Each getter and factory passes a method name such as getHashAlgorithms to
 * CallMethod. CallMethod sends that name through Capitalize, looks the method up from the argument
 * types, invokes it, and turns any failure into CryptographicException. CallFactory adds the
 * algorithm kind and name to that message. The two TLS methods fall back to the ordinary hash
 * methods when the external call fails.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal sealed class ReflectiveCryptoProvider : CryptoProviderBase
    {
        /// <summary>
        /// If StreamAdapter.IsUpperCase reports the first character as not upper case, the text is
        /// rebuilt from Asn1Wrapper.ToUpperChar of that character followed by the rest of the text.
        /// Otherwise the text is returned unchanged.
        /// </summary>
        private static string Capitalize(string text)
        {
            char first = NoMoreElementsException.GetCharAt(text, 0, 324, 380);
            string result;
            bool isUpper = StreamAdapter.IsUpperCase(first, 870, 793);
            if (!isUpper)
            {
                text = string.Concat(Asn1Wrapper.ToUpperChar(first, 630, 588), text.Substring(1));
            }
            result = text;
            return result;
        }
        private static object CallMethod(object target, string methodName, object[] args)
        {
            object result;
            try
            {
                methodName = ReflectiveCryptoProvider.Capitalize(methodName);
                Type[] parameterTypes = new Type[0];
                // With null args the type array stays empty, so the lookup searches for a
                // parameterless method.
                bool hasArgs = args != null;
                if (hasArgs)
                {
                    parameterTypes = new Type[args.Length];
                    for (int i = 0; i < args.Length; i++)
                    {
                        // The lookup uses the types SignedCertificate.GetObjectType reports for
                        // the argument values themselves, not declared parameter types.
                        parameterTypes[i] = SignedCertificate.GetObjectType(args[i], 173, 171);
                    }
                }
                Type targetType = SignedCertificate.GetObjectType(target, 892, 890);
                MethodInfo methodInfo = ReflectionMethodLocator.GetMethod(targetType, methodName, parameterTypes, 310, 356);
                result = CertificateRequestSettings.InvokeMethod(methodInfo, target, args, 787, 817);
            }
            catch (Exception)
            {
                // Every exception from capitalizing, lookup or invocation, including one thrown by
                // the invoked method itself, ends up here with this message, and the original
                // exception is not attached.
                throw new CryptographicException("Could not call method \"" + methodName + "\": method does not exist.");
            }
            return result;
        }
        /// <summary>
        /// The algorithm name is passed as the single argument. For kind "hash algorithm" and name
        /// sha1, a failure reads: Could not create instance of hash algorithm "sha1": followed by
        /// the message of CallMethod's exception.
        /// </summary>
        private static object CallFactory(object target, string methodName, string algorithmName, string kind)
        {
            object result;
            try
            {
                result = ReflectiveCryptoProvider.CallMethod(target, methodName, new object[]
                {
                    algorithmName
                });
            }
            catch (Exception ex)
            {
                string[] parts = new string[6];
                parts[0] = "Could not create instance of ";
                parts[1] = kind;
                parts[2] = " \"";
                parts[3] = algorithmName;
                parts[4] = "\": ";
                parts[5] = Command.GetMessage(ex);
                throw new CryptographicException(WideEncryptor.ConcatStrings(parts, 881, 851));
            }
            return result;
        }
        private string providerName = "";
        private object provider;
        /// <summary>
        /// The type is resolved and instantiated once, and any failure in either step propagates
        /// unchanged out of the constructor. The type name also serves as the provider name.
        /// </summary>
        public ReflectiveCryptoProvider(string typeName)
        {
            this.provider = CryptoProviderBase.CreateInstance(SignerInfo.ResolveType(typeName, 1003, 949));
            this.providerName = typeName;
        }
        public override string GetProviderName()
        {
            string result = this.providerName;
            return result;
        }
        public override IList GetAsymmetricAlgorithmNames()
        {
            // The result is cast to IList. If the external method returns some other type,
            // InvalidCastException is raised outside CallMethod's try block, so it is not
            // converted to CryptographicException.
            IList result = (IList)ReflectiveCryptoProvider.CallMethod(this.provider, "getAsymmetricAlgorithms", null);
            return result;
        }
        public override IList GetHashAlgorithmNames()
        {
            IList result = (IList)ReflectiveCryptoProvider.CallMethod(this.provider, "getHashAlgorithms", null);
            return result;
        }
        /// <summary>
        /// Every failure of the external GetTLSHashAlgorithms call arrives as
        /// CryptographicException, so a provider without that method reports its ordinary hash list
        /// instead.
        /// </summary>
        public override IList GetTlsHashAlgorithmNames()
        {
            IList result;
            try
            {
                result = (IList)ReflectiveCryptoProvider.CallMethod(this.provider, "getTLSHashAlgorithms", null);
            }
            catch (CryptographicException)
            {
                result = this.GetHashAlgorithmNames();
            }
            return result;
        }
        public override IList GetKeyedHashAlgorithmNames()
        {
            IList result = (IList)ReflectiveCryptoProvider.CallMethod(this.provider, "getKeyedHashAlgorithms", null);
            return result;
        }
        public override IList GetRandomNumberGeneratorNames()
        {
            IList result = (IList)ReflectiveCryptoProvider.CallMethod(this.provider, "getRandomNumberGenerators", null);
            return result;
        }
        public override IList GetSymmetricAlgorithmNames()
        {
            IList result = (IList)ReflectiveCryptoProvider.CallMethod(this.provider, "getSymmetricAlgorithms", null);
            return result;
        }
        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
        {
            AsymmetricAlgorithm result = (AsymmetricAlgorithm)ReflectiveCryptoProvider.CallFactory(this.provider, "getAsymmetricAlgorithm", name, "asymmetric algorithm");
            return result;
        }
        public override HashAlgorithm CreateHashAlgorithm(string name)
        {
            HashAlgorithm result = (HashAlgorithm)ReflectiveCryptoProvider.CallFactory(this.provider, "getHashAlgorithm", name, "hash algorithm");
            return result;
        }
        /// <summary>
        /// This calls the external TLS hash method and falls back to CreateHashAlgorithm on failure.
        /// </summary>
        public override HashAlgorithm CreateTlsHashAlgorithm(string name)
        {
            HashAlgorithm result;
            try
            {
                // Only CryptographicException triggers the fallback. A failed cast of the returned
                // object is not caught and propagates to the caller.
                result = (HashAlgorithm)ReflectiveCryptoProvider.CallFactory(this.provider, "getTLSHashAlgorithm", name, "tls hash algorithm");
            }
            catch (CryptographicException)
            {
                result = this.CreateHashAlgorithm(name);
            }
            return result;
        }
        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
        {
            KeyedHashAlgorithm result = (KeyedHashAlgorithm)ReflectiveCryptoProvider.CallFactory(this.provider, "getKeyedHashAlgorithm", name, "keyed hash algorithm");
            return result;
        }
        public override RandomNumberGenerator CreateRandomNumberGenerator(string name)
        {
            RandomNumberGenerator result = (RandomNumberGenerator)ReflectiveCryptoProvider.CallFactory(this.provider, "getRandomNumberGenerator", name, "random number generator");
            return result;
        }
        public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
        {
            SymmetricAlgorithm result = (SymmetricAlgorithm)ReflectiveCryptoProvider.CallFactory(this.provider, "getSymmetricAlgorithm", name, "symmetric algorithm");
            return result;
        }
        /// <summary>
        /// Marshal.AllocHGlobal returns uninitialized memory that the caller owns and must release
        /// with Marshal.FreeHGlobal. It throws OutOfMemoryException when the allocation cannot be
        /// made.
        /// </summary>
        internal static IntPtr AllocateUnmanagedMemory(int size, int check1, int check2)
        {
            return Marshal.AllocHGlobal(size);
        }
    }
}
