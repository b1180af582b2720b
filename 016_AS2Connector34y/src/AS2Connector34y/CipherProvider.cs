/*
 * Creates cryptographic algorithm objects from algorithm names, through two providers that answer
 * the same list and factory calls from CryptoProviderBase. FipsCryptoProvider fills fixed name
 * lists in its constructor and maps each name to a framework algorithm class, throwing
 * CryptographicException for names it doesn't map. ReflectedCryptoProvider resolves an object from
 * a type-name string and forwards every call, by method name and through reflection, to that
 * object held in v. Optional framework types are resolved once into static fields, and AES is both
 * listed and created only when its type resolved. In both providers, TLS hash calls fall back to
 * the ordinary hash factory for names the TLS path doesn't produce.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    /// <summary>
    /// Default FIPS-compliant crypto provider.
    /// </summary>
    internal sealed class FipsCryptoProvider : CryptoProviderBase {
        // only .NET 3.5+
        private static readonly System.Type aesType = EdiGroupNode2.ResolveType<string>("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 301, 374);
        /// <summary>
        /// Resolved once when the class is first used, like aesType; CreateHashAlgorithm builds
        /// SHA-256 objects from this type through reflection rather than with new.
        /// </summary>
        private static readonly System.Type sha256Type = EdiGroupNode2.ResolveType<string>("System.Security.Cryptography.SHA256CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 472, 387);
        /// <summary>
        /// Type.GetType without throwOnError returns null when the type or its assembly can't be
        /// loaded.
        /// </summary>
        private static readonly System.Type sha384Type = System.Type.GetType("System.Security.Cryptography.SHA384CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        private static readonly System.Type sha512Type = System.Type.GetType("System.Security.Cryptography.SHA512CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        /// <summary>
        /// Holds the asymmetric (q) and hash (B) name lists; the other four name lists live in the
        /// base members P, C, Q and K.
        /// </summary>
        private CompositeList.AlgorithmLists lists;

        public FipsCryptoProvider() {
            // All six lists are created here because each Get* method returns its list directly,
            // with no null check, and returns the same ArrayList instance on every call.
            lists = new CompositeList.AlgorithmLists();
            lists.q = new ArrayList();
            lists.B = new ArrayList();
            P = new ArrayList();
            C = new ArrayList();
            Q = new ArrayList();
            K = new ArrayList();

            lists.q.Add("rsa");
            lists.q.Add("dsa");

            // Both the dashed and undashed spellings are listed, so either spelling a caller picks
            // from this list matches a branch in CreateHashAlgorithm.
            lists.B.Add("sha1");
            lists.B.Add("sha256");
            lists.B.Add("sha-256");
            lists.B.Add("sha384");
            lists.B.Add("sha-384");
            lists.B.Add("sha512");
            lists.B.Add("sha-512");

            // Only these two names are handled by CreateKeyedHashAlgorithm.
            C.Add("hmacsha1");
            C.Add("hmacsha256");

            Q.Add("rng");

            // Mirrors the aesType check in CreateSymmetricAlgorithm, so "aes" is advertised only
            // when it can also be created.
            if (aesType != null)
                K.Add("aes");
            K.Add("3des");
            K.Add("tripledes");

            // ArrayList.AddRange copies the elements present at call time, so this has to run
            // after the hash list is filled; the TLS list is then the seven hash names plus md5
            // and md5sha1, which CreateTlsHashAlgorithm handles itself.
            P.AddRange(lists.B);
            P.Add("md5");
            P.Add("md5sha1");
        }

        public override string GetProviderName() {
            return "/n software Default FIPS-Compliant Crypto Provider";
        }

        public override IList GetAsymmetricAlgorithms() {
            return lists.q;
        }

        public override IList GetHashAlgorithms() {
            return lists.B;
        }

        public override IList GetTlsHashAlgorithms() {
            return P;
        }

        public override IList GetKeyedHashAlgorithms() {
            return C;
        }

        public override IList GetRandomNumberGenerators() {
            return Q;
        }

        public override IList GetSymmetricAlgorithms() {
            return K;
        }

        /// <summary>
        /// Each factory passes the name through TransformString, compares the result against
        /// literals, and returns a new instance on a match; an unmatched name throws with the
        /// caller's original string in the message.
        /// </summary>
        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string alg) {
            string falg = GetTaskCommand.TransformString<string>(alg, 'ΐ', 'Ω');
            if (ConnectorBase.AreEqual<string, string>(falg, "rsa", 457, 'ǰ'))
                return new RSACryptoServiceProvider();

            else if (ConnectorBase.AreEqual<string, string>(falg, "dsa", 539, 'Ȣ'))
                return new DSACryptoServiceProvider();

            else
                throw new CryptographicException("Could not create asymmetric algorithm: \"" +
                    alg + "\" not supported.");
        }

        /// <summary>
        /// sha1 is built directly, while the SHA-2 sizes are instantiated from the types resolved
        /// at load time; for example "sha-384" and "sha384" both create an instance of sha384Type.
        /// md5 gets its own error message, distinct from the generic one for unknown names.
        /// </summary>
        public override HashAlgorithm CreateHashAlgorithm(string alg) {
            string falg = GetTaskCommand.TransformString<string>(alg, 'ϥ', 'Ϝ');

            if (ConnectorBase.AreEqual<string, string>(falg, "sha1", 390, 'ƿ'))
                return new SHA1CryptoServiceProvider();
            else if (ConnectorBase.AreEqual<string, string>(falg, "sha256", 405, 'Ƭ') || ConnectorBase.AreEqual<string, string>(falg, "sha-256", 815, '̖'))
                return (HashAlgorithm)MelmeTro.As2connectorOps.CheckLicense.CreateInstanceOf<Type>(sha256Type, 'ġ', 277);
            else if (ConnectorBase.AreEqual<string, string>(falg, "sha384", 303, 'Ė') || ConnectorBase.AreEqual<string, string>(falg, "sha-384", 812, '̕'))
                return (HashAlgorithm)MelmeTro.As2connectorOps.CheckLicense.CreateInstanceOf<Type>(sha384Type, 'Ƒ', 421);
            else if (ConnectorBase.AreEqual<string, string>(falg, "sha512", 558, 'ȗ') || ConnectorBase.AreEqual<string, string>(falg, "sha-512", 747, '˒'))
                return (HashAlgorithm)MelmeTro.As2connectorOps.CheckLicense.CreateInstanceOf<Type>(sha512Type, 'Ǔ', 487);
            else if (falg.Equals("md5") || falg.Equals("md24"))
                throw new CryptographicException("Hash algorithm \"" + alg +
                    "\" is not supported in FIPS compliance mode.");
            else
                throw new CryptographicException("Could not create hash algorithm: \"" +
                    alg + "\" not supported.");
        }

        /// <summary>
        /// md5 and md5sha1 are built here; any other name goes to CreateHashAlgorithm, which
        /// receives the original alg and transforms it again, so a name that fails there throws the
        /// hash factory's exception.
        /// </summary>
        public override HashAlgorithm CreateTlsHashAlgorithm(string alg) {
            string falg = GetTaskCommand.TransformString<string>(alg, 'Ƈ', 'ƾ');
            if (ConnectorBase.AreEqual<string, string>(falg, "md5", 698, 'ʃ'))
                return new Md5Hash();
            else if (ConnectorBase.AreEqual<string, string>(falg, "md5sha1", 946, '\u038B'))
                return new Md5Sha1Hash();
            else
                return CreateHashAlgorithm(alg);
        }

        /// <summary>
        /// Creates a new HMAC object for "hmacsha1" or "hmacsha256"; any other name throws.
        /// </summary>
        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string alg) {
            string falg = GetTaskCommand.TransformString<string>(alg, 'ͬ', '͕');
            if (ConnectorBase.AreEqual<string, string>(falg, "hmacsha1", 1020, 'υ'))
                return new HMACSHA1();
            else if (ConnectorBase.AreEqual<string, string>(falg, "hmacsha256", 1020, 'υ'))
                return new HMACSHA256();
            else
                throw new CryptographicException("Could not create keyed " +
                    "hash algorithm: \"" + alg + "\" not supported.");
        }

        /// <summary>
        /// "rng" is the only accepted name.
        /// </summary>
        public override RandomNumberGenerator CreateRandomNumberGenerator(string alg) {
            string falg = GetTaskCommand.TransformString<string>(alg, 'Ϯ', 'ϗ');
            if (ConnectorBase.AreEqual<string, string>(falg, "rng", 527, 'ȶ'))
                return new RNGCryptoServiceProvider();
            else
                throw new CryptographicException("Could not create random number generator: \"" +
                    alg + "\" not supported.");
        }

        /// <summary>
        /// AES needs both a name match and a resolved aesType; when aesType is null, "aes" skips
        /// this branch, fails the 3DES test and throws the not-supported exception.
        /// </summary>
        public override SymmetricAlgorithm CreateSymmetricAlgorithm(string alg) {
            string falg = GetTaskCommand.TransformString<string>(alg, 'Ġ', 'ę');
            if (ConnectorBase.AreEqual<string, string>(falg, "aes", 314, 'ă') && aesType != null)
                return (SymmetricAlgorithm)MelmeTro.As2connectorOps.CheckLicense.CreateInstanceOf<Type>(aesType, 'κ', 910);
            else if (ConnectorBase.AreEqual<string, string>(falg, "3des", 594, 'ɫ') || ConnectorBase.AreEqual<string, string>(falg, "tripledes", 594, 'ɫ'))
                return new TripleDESCryptoServiceProvider();
            else
                throw new CryptographicException("Could not create symmetric algorithm: \"" +
                    alg + "\" not supported.");
        }
    }

    /// <summary>
    /// Reflection wrapper around a crypto provider loaded by type name.
    /// </summary>
    internal sealed class ReflectedCryptoProvider : CryptoProviderBase
    {
        /// <summary>
        /// settings.f stores the provider class name, which GetProviderName returns.
        /// </summary>
        private MelmeTro.As2connectorOps.AppLock.AppLockSettings settings;

        /// <summary>
        /// Resolves providerClass and passes the result to M; the result is stored in v, the target
        /// of every later forwarded call, and the class name is recorded only after that step
        /// returns.
        /// </summary>
        public ReflectedCryptoProvider(string providerClass)
        {
            this.settings = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();
            this.settings.f = "";
            v = null;
            v = M(EdiGroupNode2.ResolveType<string>(providerClass, 299, 368));
            this.settings.f = providerClass;
        }

        /// <summary>
        /// Reads the first character, so name must be non-empty; when IsUpperLetter rejects that
        /// character, it is replaced by TransformChar's result and joined to the rest of the
        /// string.
        /// </summary>
        private static string ToMethodName(string name)
        {
            char first = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(name, 0, 'Á', 245);
            if (!IpHelper.IsUpperLetter(first, 193, 228))
                name = string.Concat(LookupTables.TransformChar(first, 'ǅ', 'ƒ'), name.Substring(1));
            return name;
        }

        /// <summary>
        /// Looks up a method by name and by the runtime types of the arguments, then invokes it on
        /// target; a null args array gives an empty type array, so a parameterless overload is
        /// chosen.
        /// </summary>
        private static object InvokeMethod(object target, string methodName, object[] args)
        {
            try
            {
                methodName = ToMethodName(methodName);
                Type[] types = new Type[0];
                if (args != null)
                {
                    types = new Type[args.Length];
                    for (int n = 0; n < args.Length; n++)
                        types[n] = PathSequence.ResolveType<object>(args[n], 390, 411);
                }
                Type type = PathSequence.ResolveType<object>(target, 405, 392);
                MethodInfo method = SefParser.GetMethodInfo<Type, string>(type, methodName, types, 853, 880) as MethodInfo;
                return ItemCollector.InvokeMethodBase<MethodBase, object>(method, target, args, 'ǘ', 'ƙ');
            }
            catch (Exception)
            {
                // Every failure lands here, including a bad cast of the lookup result or an
                // exception thrown inside the invoked method, so the "does not exist" message can
                // hide other causes.
                throw new CryptographicException("Could not call method \"" + methodName + "\": method does not exist.");
            }
        }

        /// <summary>
        /// Calls the named one-argument factory method with alg and rewraps any failure with the
        /// algorithm kind, the name and the inner exception's message.
        /// </summary>
        private static object CreateAlgorithm(object target, string methodName, string alg, string kind)
        {
            try
            {
                return InvokeMethod(target, methodName, new object[] { alg });
            }
            catch (Exception ex)
            {
                throw new CryptographicException(StringPacketBuffer.JoinStrings(new string[] {
                    "Could not create instance of ", kind, " \"", alg, "\": ", ConnectorException2.GetMessage(ex) }, '\u008B', 197));
            }
        }

        public override string GetProviderName()
        {
            return this.settings.f;
        }

        public override IList GetAsymmetricAlgorithms()
        {
            // The target's method must return something that implements IList, or this cast throws
            // InvalidCastException outside InvokeMethod's wrapper.
            return (IList)InvokeMethod(v, "getAsymmetricAlgorithms", null);
        }

        public override IList GetHashAlgorithms()
        {
            return (IList)InvokeMethod(v, "getHashAlgorithms", null);
        }

        public override IList GetTlsHashAlgorithms()
        {
            try
            {
                // Targets without a separate TLS list make the call fail, and the full hash list
                // is returned in its place.
                return (IList)InvokeMethod(v, "getTLSHashAlgorithms", null);
            }
            catch (CryptographicException)
            {
                return GetHashAlgorithms();
            }
        }

        public override IList GetKeyedHashAlgorithms()
        {
            return (IList)InvokeMethod(v, "getKeyedHashAlgorithms", null);
        }

        public override IList GetRandomNumberGenerators()
        {
            return (IList)InvokeMethod(v, "getRandomNumberGenerators", null);
        }

        public override IList GetSymmetricAlgorithms()
        {
            return (IList)InvokeMethod(v, "getSymmetricAlgorithms", null);
        }

        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string alg)
        {
            // The cast sits outside CreateAlgorithm's try block, so a result of the wrong type
            // raises InvalidCastException rather than CryptographicException.
            return (AsymmetricAlgorithm)CreateAlgorithm(v, "getAsymmetricAlgorithm", alg, "asymmetric algorithm");
        }

        public override HashAlgorithm CreateHashAlgorithm(string alg)
        {
            return (HashAlgorithm)CreateAlgorithm(v, "getHashAlgorithm", alg, "hash algorithm");
        }

        /// <summary>
        /// Tries the target's TLS hash factory first and falls back to CreateHashAlgorithm when it
        /// fails.
        /// </summary>
        public override HashAlgorithm CreateTlsHashAlgorithm(string alg)
        {
            try
            {
                // Any CryptographicException triggers the fallback, whether the method is absent
                // or rejected this particular name; alg is passed on unchanged.
                return (HashAlgorithm)CreateAlgorithm(v, "getTLSHashAlgorithm", alg, "tls hash algorithm");
            }
            catch (CryptographicException)
            {
                return this.CreateHashAlgorithm(alg);
            }
        }

        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string alg)
        {
            return (KeyedHashAlgorithm)CreateAlgorithm(v, "getKeyedHashAlgorithm", alg, "keyed hash algorithm");
        }

        public override RandomNumberGenerator CreateRandomNumberGenerator(string alg)
        {
            return (RandomNumberGenerator)CreateAlgorithm(v, "getRandomNumberGenerator", alg, "random number generator");
        }

        public override SymmetricAlgorithm CreateSymmetricAlgorithm(string alg)
        {
            return (SymmetricAlgorithm)CreateAlgorithm(v, "getSymmetricAlgorithm", alg, "symmetric algorithm");
        }
    }
}
