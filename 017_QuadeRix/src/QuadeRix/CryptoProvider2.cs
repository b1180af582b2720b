/*
 * Defines the named-algorithm factory that the cryptography helpers build on. Subclasses list the
 * hash, cipher, keyed-hash, random and signature names they know and create instances for them. A
 * single static default provider, DefaultCryptoProvider2 until replaced, is shared by every caller
 * of GetDefaultProvider, and SetDefaultProvider or SetProviderFromFlag swaps it, changing what
 * later Create calls return. The Is...Name methods check a name against the matching list and
 * report false on any failure.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal abstract class CryptoProvider2
    {
        internal IList Providers;
        internal ArrayList ProviderNames;
        internal ArrayList ProviderTypes;
        internal string ProviderName;
        private static CryptoProvider2 defaultProvider;

        static CryptoProvider2()
        {
            // Set in the static constructor, so GetDefaultProvider has a provider before any
            // setter runs.
            CryptoProvider2.defaultProvider = new DefaultCryptoProvider2();
        }

        protected CryptoProvider2()
        {
        }

        public abstract string GetProviderName();
        public abstract IList GetHashAlgorithmNames();
        public abstract IList GetCipherAlgorithmNames();
        public abstract IList GetKeyedHashNames();
        public abstract IList GetRandomNames();
        public abstract IList GetSignatureNames();
        public abstract AsymmetricAlgorithm CreateAsymmetric(string name);
        public abstract HashAlgorithm CreateHash(string name);
        public abstract KeyedHashAlgorithm CreateKeyedHash(string name);
        public abstract RandomNumberGenerator CreateRandom(string name);
        public abstract SymmetricAlgorithm CreateSymmetric(string name);

        public static object GetDictionaryValue(IDictionary dictionary, object key)
        {
            object value = dictionary[key];
            return value;
        }

        public static void SetDictionaryValue(IDictionary dictionary, object key, object value)
        {
            dictionary[key] = value;
        }

        public static object CreateInstance(Type type)
        {
            object instance = FileStreamService.y<Type>(type, 472, 510);
            return instance;
        }

        public static void SetProviderFromFlag(bool useFips)
        {
            // true selects FipsCryptoProvider2 and false selects DefaultCryptoProvider2, through
            // CreateProvider.
            SetDefaultProvider(CreateProvider(useFips));
        }

        public static void SetDefaultProvider(object provider)
        {
            // Accepts either a ready provider or a name. The default-provider name, or a name
            // whose GetStringLength is 0, maps to DefaultCryptoProvider2, and the FIPS-compliant
            // name maps to FipsCryptoProvider2. Any other string goes to ReflectedCryptoProvider,
            // and a failure there is rethrown as ProtocolException carrying the original exception
            // and its message. A value of any other type, including null, fails both type tests
            // and leaves the current provider unchanged.
            if (provider is CryptoProvider2)
            {
                defaultProvider = (CryptoProvider2) provider;
            }
            else if (provider is string)
            {
                string name = (string) provider;
                if (name == null || EncodeStream.GetStringLength<string>(name, 24, 47) == 0 || DataCodec.EqualsIgnoreCase(name, "/n software Default Crypto Provider"))
                {
                    defaultProvider = new DefaultCryptoProvider2();
                }
                else if (DataCodec.EqualsIgnoreCase(name, "/n software Default FIPS-Compliant Crypto Provider"))
                {
                    defaultProvider = new FipsCryptoProvider2();
                }
                else
                {
                    try
                    {
                        defaultProvider = new ReflectedCryptoProvider(name);
                    }
                    catch (Exception exception)
                    {
                        throw new ProtocolException(exception, 202, PathAndCryptoSupport.JoinPaths<string, string>("Could not set default crypto provider: ", ProtocolException.GetMessage(exception), 785, 822));
                    }
                }
            }
        }

        public static CryptoProvider2 GetDefaultProvider()
        {
            object provider = CryptoProvider2.defaultProvider;
            return (provider as CryptoProvider2);
        }

        public static CryptoProvider2 CreateProvider(bool useFips)
        {
            object provider;
            if (useFips)
            {
                provider = new FipsCryptoProvider2();
            }
            else
            {
                provider = new DefaultCryptoProvider2();
            }
            return (CryptoProvider2) provider;
        }

        private bool ContainsName(IList names, string name)
        {
            // The list entry and name both pass through the same EncodeValue step before Matches
            // compares them. The first match returns true, and an empty list gives false. A
            // non-string entry throws InvalidCastException, which the Is...Name callers turn into
            // false.
            for (int index = 0; index < names.Count; index++)
            {
                string current = TransferEventsBase.EncodeValue<string>((string) names[index], '\u0366', 893) as string;
                string expected = TransferEventsBase.EncodeValue<string>(name, '\u036b', 880) as string;
                if (TextHelper2.Matches<string, string>(current, expected, 524, 571))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsHashAlgorithmName(string name)
        {
            bool found;
            // Any exception, whether from the subclass's name list or from the comparison, yields
            // false instead of propagating; the other Is...Name methods follow the same pattern
            // with their own lists.
            try
            {
                found = this.ContainsName(this.GetHashAlgorithmNames(), name);
            }
            catch (Exception)
            {
                found = false;
            }
            return found;
        }

        public bool IsCipherAlgorithmName(string name)
        {
            bool found;
            try
            {
                found = this.ContainsName(this.GetCipherAlgorithmNames(), name);
            }
            catch (Exception)
            {
                found = false;
            }
            return found;
        }

        public bool IsKeyedHashName(string name)
        {
            bool found;
            try
            {
                found = this.ContainsName(this.GetKeyedHashNames(), name);
            }
            catch (Exception)
            {
                found = false;
            }
            return found;
        }

        public bool IsRandomName(string name)
        {
            bool found;
            try
            {
                found = this.ContainsName(this.GetRandomNames(), name);
            }
            catch (Exception)
            {
                found = false;
            }
            return found;
        }

        public bool IsSignatureName(string name)
        {
            bool found;
            try
            {
                found = this.ContainsName(this.GetSignatureNames(), name);
            }
            catch (Exception)
            {
                found = false;
            }
            return found;
        }
    }
}
