/*
 * Creates cryptographic algorithms by name through one shared, swappable provider. CryptoHelper's
 * static helpers send every creation call to CryptoProvider.GetDefault(), a static field that
 * starts as DefaultCryptoProvider and is replaced through SetDefaultProvider or ApplyFipsMode, so
 * a change there affects all later calls. DefaultCryptoProvider maps lowercased names to managed
 * classes, and FipsCryptoProvider maps a smaller set to platform classes. ConfiguredCryptoProvider
 * loads an object from a type name and reaches it through reflection. WeakKeyCipher sets up a
 * cipher with a 64-bit key and block, rejects keys found in its two static tables, and hands out
 * the DES transforms defined at the end.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace FormulaEngine {
	internal sealed class CryptoHelper {
		/// <summary>
		/// Casting to uint makes the shift fill with zeros instead of copying the sign bit: -8
		/// (0xFFFFFFF8) shifted by 1 gives 0x7FFFFFFC, which is 2147483644, not -4.
		/// </summary>
		public static int UnsignedRightShift(int value, int shift) {
			return (int)((uint)value >> shift);
		}

		/// <summary>
		/// The same zero-filling shift for 64-bit values: -1 shifted by 60 gives 15.
		/// </summary>
		public static long UnsignedRightShift(long value, int shift) {
			return (long)((ulong)value >> shift);
		}

		public static void SetCipherMode(SymmetricAlgorithm symmetricAlgorithm, CipherMode cipherMode) {
			symmetricAlgorithm.Mode = cipherMode;
		}

		public static int GetHashSize(HashAlgorithm hashAlgorithm) {
			return hashAlgorithm.HashSize;
		}

		public static byte[] GetHashValue(HashAlgorithm hashAlgorithm) {
			return hashAlgorithm.Hash;
		}

		/// <summary>
		/// Only group 1 of the match, the base cipher name, reaches the default provider; any
		/// key-size or mode suffix is matched but not passed on. For "3des-ede-cbc", group 1 is
		/// "3des", so the default provider returns its triple-DES class. A name the pattern does
		/// not match throws.
		/// </summary>
		public static SymmetricAlgorithm CreateSymmetricAlgorithm(string s) {
			MatchCursor match = AlgorithmPattern.Match(s);
			if (match.HasMatch()) {
				return CryptoProvider.GetDefault().CreateSymmetricAlgorithm(match.GetGroupValue(1));
			}

			throw new CryptographicException("Symmetric algorithm \"" + s + "\" is not supported.");
		}

		/// <summary>
		/// Returns null instead of throwing when the provider rejects the name with a
		/// CryptographicException, so callers must handle null; exceptions of any other type still
		/// propagate.
		/// </summary>
		public static RandomNumberGenerator CreateRandomNumberGenerator(string s) {
			RandomNumberGenerator result = null;
			try {
				result = CryptoProvider.GetDefault().CreateRandomNumberGenerator(s);
			} catch (CryptographicException) {
			}

			return result;
		}

		public static HashAlgorithm CreateHashAlgorithm(string s) {
			return CryptoProvider.GetDefault().CreateHashAlgorithm(s);
		}

		/// <summary>
		/// Allocates exactly i bytes and fills all of them, so none of the result is zero, because
		/// the filling goes through GetNonZeroBytes; i = 0 gives an empty array.
		/// </summary>
		public static byte[] GenerateRandomBytes(int i) {
			byte[] array = new byte[i];
			FillRandomBytes(array, 0, i);
			return array;
		}

		/// <summary>
		/// A new generator is created on every call; the providers lowercase the name, so "RNG"
		/// matches their "rng" entry.
		/// </summary>
		public static void FillRandomBytes(byte[] array, int i, int i2) {
			CopyNonZeroBytes(CreateRandomNumberGenerator("RNG"), array, i, i2);
		}

		/// <summary>
		/// The count is clamped to the room left after offset v, so a request that runs past the
		/// end fills only up to the end: Length 10, v 6 and i2 8 give 4 bytes. Random bytes go to a
		/// scratch array first and are then copied into place.
		/// </summary>
		public static void CopyNonZeroBytes(RandomNumberGenerator randomNumberGenerator, byte[] data, int v, int i2) {
			int count = Math.Min(i2, data.Length - v);
			byte[] array = new byte[count];
			randomNumberGenerator.GetNonZeroBytes(array);
			Array.Copy(array, 0, data, v, count);
		}

		/// <summary>
		/// Runs the number's byte form through TrimLeadingZeroByte, so one leading zero byte is
		/// dropped from the result.
		/// </summary>
		public static byte[] ToUnsignedBytes(BigNumber number) {
			return TrimLeadingZeroByte(number.wM());
		}

		/// <summary>
		/// Removes at most one leading zero: {0x00, 0x80} becomes {0x80}, and {0x00, 0x00, 0x01}
		/// becomes {0x00, 0x01}. Other arrays are returned as the same instance. An empty array
		/// throws IndexOutOfRangeException on the first read.
		/// </summary>
		public static byte[] TrimLeadingZeroByte(byte[] array) {
			if (array[0] == 0) {
				byte[] array2 = new byte[array.Length - 1];
				Array.Copy(array, 1, array2, 0, array2.Length);
				array = array2;
			}

			return array;
		}

		public static int GetMinKeySize(KeySizes keySizes) {
			return keySizes.MinSize;
		}

		public static int GetMaxKeySize(KeySizes keySizes) {
			return keySizes.MaxSize;
		}

		public static int GetSkipSize(KeySizes keySizes) {
			return keySizes.SkipSize;
		}

		/// <summary>
		/// Returns true on the first range that holds i and where i sits on a step from MinSize.
		/// With Min 128, Max 256 and Skip 64, 192 passes because (192 - 128) % 64 = 0, but 160
		/// fails. A Skip of 0 allows only MinSize itself, which also avoids a modulo by zero. An
		/// empty array gives false.
		/// </summary>
		public static bool IsValidKeySize(KeySizes[] array, int i) {
			foreach (KeySizes keySizes in array) {
				if ((i >= GetMinKeySize(keySizes)) && (i <= GetMaxKeySize(keySizes))) {
					int skip = GetSkipSize(keySizes);
					if (skip == 0 ? i == GetMinKeySize(keySizes) : (i - GetMinKeySize(keySizes)) % skip == 0) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Gathers the smallest MinSize, the largest MaxSize and the first non-zero SkipSize across
		/// all ranges, using 0 to mean "not set yet", and puts them in the exception message. For
		/// {64-64 skip 0, 128-256 skip 64} the message says a multiple of 64 between 64 and 256. No
		/// path through the method returns normally.
		/// </summary>
		public static void ValidateKeySizes(KeySizes[] array) {
			var i = 0;
			var j = 0;
			var l = 0;
			for (var j2 = 0; j2 < array.LongLength; j2++) {
				var keySizes = array[j2];
				if (i == 0 || GetMinKeySize(keySizes) < i) {
					i = GetMinKeySize(keySizes);
				}

				if (j == 0 || GetMaxKeySize(keySizes) > j) {
					j = GetMaxKeySize(keySizes);
				}

				if (l == 0) {
					l = GetSkipSize(keySizes);
				}
			}

			throw new CryptographicException("Invalid key size: must be a multiple of " + l + " bits between " + i + " and " + j + ".");
		}

		/// <summary>
		/// Group 1 captures the base cipher name, and it is the only group that
		/// CreateSymmetricAlgorithm reads; later groups match the optional key-size, "-ede" and
		/// mode suffixes.
		/// </summary>
		private static PatternMatcher AlgorithmPattern = new PatternMatcher("((?:3|triple)?des|aes|rc2|cast5|cast128|(?:blow|two)fish|rc4|idea|arcfour)((?<=aes)128|192|256)?((?<=arcfour)[128|256])?(?:(?<=(?:3|triple)des)-ede)?(?:-(cbc|ecb))?", 4);
		public CryptoHelper() {
		}
	}

	internal abstract class CryptoProvider {
		public abstract string GetName();

		public abstract IList GetAsymmetricNames();

		public abstract IList GetHashNames();

		public abstract IList GetTlsHashNames();

		public abstract IList GetKeyedHashNames();

		public abstract IList GetRandomNames();

		public abstract IList GetSymmetricNames();

		public abstract AsymmetricAlgorithm CreateAsymmetricAlgorithm(string s);

		public abstract HashAlgorithm CreateHashAlgorithm(string s);

		public abstract HashAlgorithm CreateTlsHashAlgorithm(string s);

		public abstract KeyedHashAlgorithm CreateKeyedHashAlgorithm(string s);

		public abstract RandomNumberGenerator CreateRandomNumberGenerator(string s);

		public abstract SymmetricAlgorithm CreateSymmetricAlgorithm(string s);

		/// <summary>
		/// The type needs a public parameterless constructor; with a null type this throws, and
		/// that failure reaches SetDefaultProvider through ConfiguredCryptoProvider.
		/// </summary>
		public static object CreateInstance(Type type) {
			return Activator.CreateInstance(type);
		}

		/// <summary>
		/// true installs a new FipsCryptoProvider and false a new DefaultCryptoProvider, replacing
		/// the shared provider for every later call.
		/// </summary>
		public static void ApplyFipsMode(bool a) {
			SetDefaultProvider(CreateProvider(a));
		}

		/// <summary>
		/// Accepts a provider instance or a name. Names are compared without regard to case: an
		/// empty string or DefaultCryptoProvider.ProviderName selects the default provider, the
		/// FIPS provider's name selects FipsCryptoProvider, and any other string is treated as a
		/// type name. Any failure loading that type is wrapped in ProcessingException with code
		/// 202. An argument of another type, or null, leaves the current provider in place.
		/// </summary>
		public static void SetDefaultProvider(object obj) {
			if (obj is CryptoProvider) {
				defaultProvider = (CryptoProvider)obj;
				return;
			}

			if (obj is string) {
				string s = (string)obj;
				if (s == null || s.Length == 0 || EncodingHelpers.EqualsIgnoreCase(s, DefaultCryptoProvider.ProviderName)) {
					defaultProvider = new DefaultCryptoProvider();
					return;
				}

				if (EncodingHelpers.EqualsIgnoreCase(s, "Fabrikam Default FIPS-Compliant Crypto Provider")) {
					defaultProvider = new FipsCryptoProvider();
					return;
				}

				try {
					defaultProvider = new ConfiguredCryptoProvider(s);
					return;
				} catch (Exception ex) {
					throw new ProcessingException(ex, 202, "Could not set default crypto provider: " + ProcessingException.GetMessageText(ex));
				}
			}
		}

		public static CryptoProvider GetDefault() {
			return defaultProvider;
		}

		public static CryptoProvider CreateProvider(bool a) {
			if (a) {
				return new FipsCryptoProvider();
			}

			return new DefaultCryptoProvider();
		}

		protected CryptoProvider() {
		}

		/// <summary>
		/// Starts as a default provider so GetDefault has one before any setup call;
		/// SetDefaultProvider only ever assigns non-null instances.
		/// </summary>
		private static CryptoProvider defaultProvider = new DefaultCryptoProvider();
	}

	/// <summary>
	/// The Get...Names lists and the Create... switches are maintained separately, so some names
	/// can be created without being listed, for example "twofish", "idea", "rc4" and "ripemd160".
	/// </summary>
	internal sealed class DefaultCryptoProvider : CryptoProvider {
		private IList asymmetricNames = new ArrayList();

		private IList hashNames = new ArrayList();

		private IList keyedHashNames = new ArrayList();

		private IList randomNames = new ArrayList();

		private IList symmetricNames = new ArrayList();

		public DefaultCryptoProvider() {
			asymmetricNames.Add("rsa");
			asymmetricNames.Add("dsa");
			hashNames.Add("sha1");
			hashNames.Add("sha256");
			hashNames.Add("sha-256");
			hashNames.Add("sha384");
			hashNames.Add("sha-384");
			hashNames.Add("sha512");
			hashNames.Add("sha-512");
			hashNames.Add("sha224");
			hashNames.Add("sha-224");
			hashNames.Add("md2");
			hashNames.Add("md4");
			hashNames.Add("md5");
			hashNames.Add("md5sha1");
			keyedHashNames.Add("hmacsha1");
			keyedHashNames.Add("hmacsha256");
			keyedHashNames.Add("hmacmd5");
			keyedHashNames.Add("hmacsha224");
			keyedHashNames.Add("hmacsha384");
			keyedHashNames.Add("hmacsha512");
			keyedHashNames.Add("hmacripemd160");
			randomNames.Add("rng");
			symmetricNames.Add("aes");
			symmetricNames.Add("3des");
			symmetricNames.Add("tripledes");
			symmetricNames.Add("des");
			symmetricNames.Add("cast5");
			symmetricNames.Add("cast128");
			symmetricNames.Add("blowfish");
			symmetricNames.Add("arcfour");
			symmetricNames.Add("rc2");
		}

		public override string GetName() {
			return ProviderName;
		}

		public override IList GetAsymmetricNames() {
			return asymmetricNames;
		}

		public override IList GetHashNames() {
			return hashNames;
		}

		/// <summary>
		/// Returns the same list instance as GetHashNames, so a change made through one is seen
		/// through the other.
		/// </summary>
		public override IList GetTlsHashNames() {
			return GetHashNames();
		}

		public override IList GetKeyedHashNames() {
			return keyedHashNames;
		}

		public override IList GetRandomNames() {
			return randomNames;
		}

		public override IList GetSymmetricNames() {
			return symmetricNames;
		}

		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("rsa")) {
				return new ManagedRsa();
			}

			if (text.Equals("dsa")) {
				return new ManagedDsa();
			}

			throw new CryptographicException("Could not create asymmetric algorithm: \"" + s + "\" not supported.");
		}

		/// <summary>
		/// Each negated test lets the name fall through to the next pair of aliases. "SHA-256"
		/// lowercases to "sha-256" and ends at ManagedSha256, "sha1" or "sha-1" gives
		/// DefaultHashAlgorithm, and an unmatched name reaches the throw inside the innermost
		/// block.
		/// </summary>
		public override HashAlgorithm CreateHashAlgorithm(string s) {
			string text = s.ToLower();
			if (!(text.Equals("sha1") || text.Equals("sha-1"))) {
				if (text.Equals("md2")) {
					return new ManagedMd2();
				}

				if (text.Equals("md4")) {
					return new ManagedMd4();
				}

				if (text.Equals("md5")) {
					return new ManagedMd5();
				}

				if (text.Equals("md5sha1")) {
					return new ManagedMd5Sha1();
				}

				if (!(text.Equals("sha224") || text.Equals("sha-224"))) {
					if (!(text.Equals("sha256") || text.Equals("sha-256"))) {
						if (!(text.Equals("sha384") || text.Equals("sha-384"))) {
							if (!(text.Equals("sha512") || text.Equals("sha-512"))) {
								if (!(text.Equals("ripemd160") || text.Equals("ripemd-160") || text.Equals("md160"))) {
									throw new CryptographicException("Could not create hash algorithm: \"" + s + "\" not supported.");
								}

								return new ManagedRipeMd160();
							}


							return new ManagedSha512();
						}


						return new ManagedSha384();
					}


					return new ManagedSha256();
				}


				return new ManagedSha224();
			}

			return new DefaultHashAlgorithm();
		}

		public override HashAlgorithm CreateTlsHashAlgorithm(string s) {
			return CreateHashAlgorithm(s);
		}

		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("hmacsha1")) {
				return new HmacSha1();
			}

			if (text.Equals("hmacmd5")) {
				return new HmacMd5();
			}

			if (text.Equals("hmacsha256")) {
				return new HmacSha256();
			}

			if (text.Equals("hmacsha224")) {
				return new HmacSha224();
			}

			if (text.Equals("hmacsha384")) {
				return new HmacSha384();
			}

			if (text.Equals("hmacsha512")) {
				return new HmacSha512();
			}

			if (text.Equals("hmacripemd160")) {
				return new HmacRipeMd160();
			}

			throw new CryptographicException("Could not create keyed hash algorithm: \"" + s + "\" not supported.");
		}

		public override RandomNumberGenerator CreateRandomNumberGenerator(string s) {
			string text = s.ToLower();
			if (text.Equals("rng")) {
				return new RNGCryptoServiceProvider();
			}

			throw new CryptographicException("Could not create random number generator: \"" + s + "\" not supported.");
		}

		/// <summary>
		/// The input is lowercased first, so "TripleDES" matches "tripledes" and falls past the
		/// negated test to ManagedTripleDes; any name not handled inside that block throws.
		/// </summary>
		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("aes")) {
				return new ManagedAes();
			}

			if (!(text.Equals("3des") || text.Equals("tripledes"))) {
				if (text.Equals("des")) {
					return new ManagedDes();
				}

				if (text.Equals("rc2")) {
					return new ManagedRc2();
				}

				if (text.Equals("cast5") || text.Equals("cast128")) {
					return new ManagedCast5();
				}

				if (text.Equals("blowfish")) {
					return new ManagedBlowfish();
				}

				if (text.Equals("twofish")) {
					return new ManagedTwofish();
				}

				if (text.Equals("idea")) {
					return new IdeaCipher();
				}

				if (text.Equals("rc4") || text.Equals("arcfour")) {
					return new Rc4Core();
				}

				throw new CryptographicException("Could not create symmetric algorithm: \"" + s + "\" not supported.");
			}

			return new ManagedTripleDes();
		}

		/// <summary>
		/// SetDefaultProvider compares names against this value and GetName returns it, so changing
		/// it changes which string selects this provider.
		/// </summary>
		public static string ProviderName = "Fabrikam Default Crypto Provider";
	}

	/// <summary>
	/// Builds algorithms from the platform's service-provider and HMAC classes where it can, and
	/// from the managed SHA-2 classes; MD5 and MD5-SHA1 are offered only through the TLS hash path.
	/// </summary>
	internal sealed class FipsCryptoProvider : CryptoProvider {
		private ArrayList asymmetricNames = new ArrayList();

		private ArrayList hashNames = new ArrayList();

		private ArrayList tlsHashNames = new ArrayList();

		private ArrayList keyedHashNames = new ArrayList();

		private ArrayList randomNames = new ArrayList();

		private ArrayList symmetricNames = new ArrayList();

		public FipsCryptoProvider() {
			asymmetricNames.Add("rsa");
			asymmetricNames.Add("dsa");
			hashNames.Add("sha1");
			hashNames.Add("sha256");
			hashNames.Add("sha-256");
			hashNames.Add("sha384");
			hashNames.Add("sha-384");
			hashNames.Add("sha512");
			hashNames.Add("sha-512");
			hashNames.Add("sha224");
			hashNames.Add("sha-224");
			keyedHashNames.Add("hmacsha1");
			keyedHashNames.Add("hmacsha256");
			randomNames.Add("rng");
			// aes is listed only when the platform AES type could be loaded, which matches the
			// check made in CreateSymmetricAlgorithm.
			if (aesType != null) {
				symmetricNames.Add("aes");
			}

			symmetricNames.Add("3des");
			symmetricNames.Add("tripledes");
			// Copies the hash names as they stand at this point and then adds the two MD5 names,
			// which only CreateTlsHashAlgorithm can create.
			tlsHashNames.AddRange(hashNames);
			tlsHashNames.Add("md5");
			tlsHashNames.Add("md5sha1");
		}

		public override string GetName() {
			return "Fabrikam Default FIPS-Compliant Crypto Provider";
		}

		public override IList GetAsymmetricNames() {
			return asymmetricNames;
		}

		public override IList GetHashNames() {
			return hashNames;
		}

		public override IList GetTlsHashNames() {
			return tlsHashNames;
		}

		public override IList GetKeyedHashNames() {
			return keyedHashNames;
		}

		public override IList GetRandomNames() {
			return randomNames;
		}

		public override IList GetSymmetricNames() {
			return symmetricNames;
		}

		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("rsa")) {
				return new RSACryptoServiceProvider();
			}

			if (text.Equals("dsa")) {
				return new DSACryptoServiceProvider();
			}

			throw new CryptographicException("Could not create asymmetric algorithm: \"" + s + "\" not supported.");
		}

		/// <summary>
		/// Accepts only "sha1" without the dashed alias, so "sha-1" gets the generic not-supported
		/// error. "md5" gets the separate FIPS-mode error instead.
		/// </summary>
		public override HashAlgorithm CreateHashAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("sha1")) {
				return new SHA1CryptoServiceProvider();
			}

			if (!(text.Equals("sha224") || text.Equals("sha-224"))) {
				if (!(text.Equals("sha256") || text.Equals("sha-256"))) {
					if (!(text.Equals("sha384") || text.Equals("sha-384"))) {
						if (!(text.Equals("sha512") || text.Equals("sha-512"))) {
							if (!(text.Equals("md5") || text.Equals("md24"))) {
								throw new CryptographicException("Could not create hash algorithm: \"" + s + "\" not supported.");
							}

							throw new CryptographicException("Hash algorithm \"" + s + "\" is not supported in FIPS compliance mode.");
						}


						return new ManagedSha512();
					}


					return new ManagedSha384();
				}


				return new ManagedSha256();
			}


			return new ManagedSha224();
		}

		/// <summary>
		/// The two MD5 names are handled before delegating, because CreateHashAlgorithm rejects md5
		/// in this provider.
		/// </summary>
		public override HashAlgorithm CreateTlsHashAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("md5")) {
				return new ManagedMd5();
			}

			if (text.Equals("md5sha1")) {
				return new ManagedMd5Sha1();
			}

			return CreateHashAlgorithm(s);
		}

		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("hmacsha1")) {
				return new HMACSHA1();
			}

			if (text.Equals("hmacsha256")) {
				return new HMACSHA256();
			}

			throw new CryptographicException("Could not create keyed hash algorithm: \"" + s + "\" not supported.");
		}

		public override RandomNumberGenerator CreateRandomNumberGenerator(string s) {
			string text = s.ToLower();
			if (text.Equals("rng")) {
				return new RNGCryptoServiceProvider();
			}

			throw new CryptographicException("Could not create random number generator: \"" + s + "\" not supported.");
		}

		/// <summary>
		/// When aesType is null, "aes" does not match here and ends at the not-supported throw.
		/// </summary>
		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string s) {
			string text = s.ToLower();
			if (text.Equals("aes") && aesType != null) {
				return (SymmetricAlgorithm)Activator.CreateInstance(aesType);
			}

			if (text.Equals("3des") || text.Equals("tripledes")) {
				return new TripleDESCryptoServiceProvider();
			}

			throw new CryptographicException("Could not create symmetric algorithm: \"" + s + "\" not supported.");
		}

		/// <summary>
		/// Type.GetType without throwOnError returns null when the type cannot be loaded, which
		/// turns AES off for this provider.
		/// </summary>
		private static readonly Type aesType = Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
	}

	/// <summary>
	/// Every call is forwarded by reflection to a method on the loaded object, with its name
	/// capitalized first, so "getHashAlgorithms" calls GetHashAlgorithms.
	/// </summary>
	internal sealed class ConfiguredCryptoProvider : CryptoProvider {
		/// <summary>
		/// Upper-cases only the first character: "getHashAlgorithm" becomes "GetHashAlgorithm". An
		/// empty string throws on s[0].
		/// </summary>
		private static string Capitalize(string s) {
			char c = s[0];
			if (!char.IsUpper(c)) {
				s = (char.ToUpper(c) + s.Substring(1));
			}

			return s;
		}

		/// <summary>
		/// The overload is chosen from the runtime types of the arguments, and a null argument
		/// array means a parameterless method. Any failure is replaced by the "method does not
		/// exist" CryptographicException: a missing method (GetMethod returns null), an exception
		/// thrown by the target, or a null argument.
		/// </summary>
		private static object InvokeMethod(object obj, string text, object[] array) {
			try {
				text = Capitalize(text);
				Type[] array2 = new Type[0];
				if (array != null) {
					array2 = new Type[array.Length];
					for (var i = 0; i < array.Length; i++) {
						array2[i] = array[i].GetType();
					}
				}

				var type = obj.GetType();
				var method = type.GetMethod(text, array2);
				return method.Invoke(obj, array);
			} catch (Exception) {
			}

			throw new CryptographicException("Could not call method \"" + text + "\": method does not exist.");
		}

		/// <summary>
		/// Calls the named single-argument factory with the algorithm name and rethrows any failure
		/// with text3 as the kind and the inner message appended, e.g. Could not create instance of
		/// hash algorithm "x": followed by the cause.
		/// </summary>
		private static object InvokeFactory(object obj, string text, string text2, string text3) {
			try {
				return InvokeMethod(obj, text, new object[]{text2});
			} catch (Exception ex) {
				var v1 = "Could not create instance of ";
				var v2 = text3;
				object v3 = " \"";
				string v4 = text2;
				var v5 = "\": ";
				string v6 = ProcessingException.GetMessageText(ex);
				throw new CryptographicException(v1 + v2 + v3 + v4 + v5 + v6);
			}
		}

		private string name = "";

		private object provider = null;

		/// <summary>
		/// If Type.GetType finds nothing, CreateInstance throws and name is never set;
		/// SetDefaultProvider wraps that failure.
		/// </summary>
		public ConfiguredCryptoProvider(string s) {
			provider = CryptoProvider.CreateInstance(Type.GetType(s));
			name = s;
		}

		public override string GetName() {
			return name;
		}

		public override IList GetAsymmetricNames() {
			return (IList)InvokeMethod(provider, "getAsymmetricAlgorithms", (object[])null);
		}

		public override IList GetHashNames() {
			return (IList)InvokeMethod(provider, "getHashAlgorithms", (object[])null);
		}

		/// <summary>
		/// Because InvokeMethod turns every failure into a CryptographicException, an object that
		/// lacks the TLS method falls back to its plain hash list.
		/// </summary>
		public override IList GetTlsHashNames() {
			IList result;
			try {
				result = (IList)InvokeMethod(provider, "getTLSHashAlgorithms", (object[])null);
			} catch (CryptographicException) {
				return GetHashNames();
			}

			return result;
		}

		public override IList GetKeyedHashNames() {
			return (IList)InvokeMethod(provider, "getKeyedHashAlgorithms", (object[])null);
		}

		public override IList GetRandomNames() {
			return (IList)InvokeMethod(provider, "getRandomNumberGenerators", (object[])null);
		}

		public override IList GetSymmetricNames() {
			return (IList)InvokeMethod(provider, "getSymmetricAlgorithms", (object[])null);
		}

		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string s) {
			return (AsymmetricAlgorithm)InvokeFactory(provider, "getAsymmetricAlgorithm", s, "asymmetric algorithm");
		}

		public override HashAlgorithm CreateHashAlgorithm(string s) {
			return (HashAlgorithm)InvokeFactory(provider, "getHashAlgorithm", s, "hash algorithm");
		}

		/// <summary>
		/// Tries the provider's TLS hash factory first and falls back to CreateHashAlgorithm when it
		/// fails.
		/// </summary>
		public override HashAlgorithm CreateTlsHashAlgorithm(string s) {
			try {
				return (HashAlgorithm)InvokeFactory(provider, "getTLSHashAlgorithm", s, "tls hash algorithm");
			} catch (CryptographicException) {
				return CreateHashAlgorithm(s);
			}
		}

		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string s) {
			return (KeyedHashAlgorithm)InvokeFactory(provider, "getKeyedHashAlgorithm", s, "keyed hash algorithm");
		}

		public override RandomNumberGenerator CreateRandomNumberGenerator(string s) {
			return (RandomNumberGenerator)InvokeFactory(provider, "getRandomNumberGenerator", s, "random number generator");
		}

		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string s) {
			return (SymmetricAlgorithm)InvokeFactory(provider, "getSymmetricAlgorithm", s, "symmetric algorithm");
		}
	}

	/// <summary>
	/// Defaults to a 64-bit key and block, CBC mode and no padding, and builds its transforms from
	/// the DES encryptor and decryptor classes below.
	/// </summary>
	internal class WeakKeyCipher : SymmetricCipherBase {
		private static byte[][] weakKeys;

		private static byte[][] semiWeakKeys;

		public WeakKeyCipher() {
			// A range of 64 to 64 with skip 0 means IsValidKeySize accepts only 64 bits, for both
			// the key and the block.
			var value = new KeySizes[1];
			value[0] = new KeySizes(0x40, 0x40, 0);
			LegalKeySizesValue = value;
			value = new KeySizes[1];
			value[0] = new KeySizes(0x40, 0x40, 0);
			LegalBlockSizesValue = value;
			BlockSizeValue = 0x40;
			FeedbackSizeValue = 0x40;
			KeySizeValue = 0x40;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] bytes, byte[] bytes2) {
			return new DesDecryptorTransform(bytes, bytes2, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] bytes, byte[] bytes2) {
			return new DesEncryptorTransform(bytes, bytes2, ModeValue, PaddingValue);
		}

		/// <summary>
		/// 64 / 8 = 8 random bytes, passed through SetKey so the generated key is checked against
		/// the tables too; a generated key that matches throws, and no retry is made.
		/// </summary>
		public override void GenerateKey() {
			SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
		}

		/// <summary>
		/// The IV length follows the block size: 64 / 8 = 8 bytes, which matches the 8-byte
		/// block.
		/// </summary>
		public override void GenerateIV() {
			SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
		}

		/// <summary>
		/// The check runs before base.SetKey, so when it throws, this call stores no key.
		/// </summary>
		public override void SetKey(byte[] bytes) {
			ValidateKey(bytes, 0);
			base.SetKey(bytes);
		}

		/// <summary>
		/// Both checks compare bytes starting at offset 0 of the array, with the weak table checked
		/// before the semi-weak one.
		/// </summary>
		protected static void ValidateKey(byte[] bytes, int i) {
			if (IsWeakKey(bytes, 0)) {
				throw new CryptographicException("Attempt to set key with weak key");
			}

			if (IsSemiWeakKey(bytes, 0)) {
				throw new CryptographicException("Attempt to set key with semi weak key");
			}
		}

		/// <summary>
		/// For each table entry, the bytes are counted from bytes[i] until the first mismatch, and
		/// only a full run of 8 counts as a match. A key that differs from an entry only in its
		/// last byte stops at 7 and is not matched; the comparison is exact byte equality.
		/// </summary>
		public static bool IsSemiWeakKey(byte[] bytes, int i) {
			var v3 = 0;
			var v4 = 0;
			while (v3 < semiWeakKeys.LongLength) {
				for (v4 = 0; v4 < 8 && semiWeakKeys[v3][v4] == bytes[v4 + i];) {
					v4++;
				}

				if (v4 == 8) {
					return true;
				}

				v3++;
			}

			return false;
		}

		/// <summary>
		/// The same 8-byte prefix comparison as IsSemiWeakKey, against the weakKeys table.
		/// </summary>
		public static bool IsWeakKey(byte[] bytes, int i) {
			var v7 = 0;
			var v8 = 0;
			while (v7 < weakKeys.LongLength) {
				for (v8 = 0; v8 < 8 && weakKeys[v7][v8] == bytes[v8 + i];) {
					v8++;
				}

				if (v8 == 8) {
					return true;
				}

				v7++;
			}

			return false;
		}

		/// <summary>
		/// Fills both tables once, before the class is first used: 4 entries in weakKeys and 12 in
		/// semiWeakKeys, each 8 bytes long, which is the length the comparison loops read.
		/// </summary>
		static WeakKeyCipher() {
			var v1 = new byte[4][];
			v1[0] = new byte[]{0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01};
			v1[1] = new byte[]{0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE};
			v1[2] = new byte[]{0x1F, 0x1F, 0x1F, 0x1F, 0x0E, 0x0E, 0x0E, 0x0E};
			v1[3] = new byte[]{0xE0, 0xE0, 0xE0, 0xE0, 0xF1, 0xF1, 0xF1, 0xF1};
			weakKeys = v1;
			v1 = new byte[12][];
			v1[0] = new byte[]{0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE};
			v1[1] = new byte[]{0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01};
			v1[2] = new byte[]{0x1F, 0xE0, 0x1F, 0xE0, 0x0E, 0xF1, 0x0E, 0xF1};
			v1[3] = new byte[]{0xE0, 0x1F, 0xE0, 0x1F, 0xF1, 0x0E, 0xF1, 0x0E};
			v1[4] = new byte[]{0x01, 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1};
			v1[5] = new byte[]{0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1, 0x01};
			v1[6] = new byte[]{0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E, 0xFE};
			v1[7] = new byte[]{0xFE, 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E};
			v1[8] = new byte[]{0x01, 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E};
			v1[9] = new byte[]{0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E, 0x01};
			v1[10] = new byte[]{0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1, 0xFE};
			v1[11] = new byte[]{0xFE, 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1};
			semiWeakKeys = v1;
		}
	}

	internal sealed class DesEncryptorTransform : BlockCipherBase {
		/// <summary>
		/// Filled once from the key in the constructor; the same array is then passed on every
		/// block operation.
		/// </summary>
		private uint[] subkeys = new uint[32];

		internal DesEncryptorTransform(byte[] bytes, byte[] bytes2, CipherMode cipherMode, PaddingMode paddingMode)
			: base(bytes2, 8, 8, cipherMode, paddingMode) {
			ManagedDes.a(bytes, 0, subkeys);
			dgc = true;
			dgd = true;
		}

		protected override void EncryptBlock() {
			ManagedDes.fw(dgg, subkeys);
		}
	}

	internal sealed class DesDecryptorTransform : BlockDecryptTransform {
		private uint[] subkeys = new uint[32];

		internal DesDecryptorTransform(byte[] bytes, byte[] bytes2, CipherMode cipherMode, PaddingMode paddingMode)
			: base(bytes2, 8, 8, cipherMode, paddingMode) {
			ManagedDes.a(bytes, 0, subkeys);
			dgc = true;
			dgd = true;
		}

		/// <summary>
		/// CFB and OFB make the same call that DesEncryptorTransform.EncryptBlock makes, because
		/// those modes apply the forward cipher when decrypting as well; every other mode uses the
		/// separate decrypt call.
		/// </summary>
		protected override void DecryptBlock() {
			if (dgi != CipherMode.CFB && dgi != CipherMode.OFB) {
				ManagedDes.fH(dgg, subkeys);
				return;
			}

			ManagedDes.fw(dgg, subkeys);
		}
	}
}
