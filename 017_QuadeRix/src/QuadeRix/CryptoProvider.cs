using System;
using System.Collections;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Specifies a base implementation of a cryptography provider for this library.
	/// </summary>
	internal abstract class CryptoProvider
	{
		/// <summary>
		/// The crypto provider currently in use.
		/// </summary>
		private static CryptoProvider activeProvider = new DefaultCryptoProvider();

		/// <summary>
		/// Only inheritors construct providers; each constructor fills the name lists that its own
		/// getters return.
		/// </summary>
		protected CryptoProvider()
		{
		}

		/// <summary>DIRECT ACCESS TO INHERITORS!!! Holds the hash algorithm names.</summary>
		internal IList HashNames;
		/// <summary>
		/// DIRECT ACCESS TO INHERITORS!!! Holds the random number generator names.
		/// </summary>
		internal IList RandomNames;

		/// <summary>
		/// DIRECT ACCESS TO INHERITORS!!! Holds the asymmetric algorithm names.
		/// </summary>
		internal ArrayList AsymmetricNames;

		/// <summary>
		/// DIRECT ACCESS TO INHERITORS!!! Holds the TLS hash algorithm names.
		/// </summary>
		internal ArrayList TlsHashNames;

		/// <summary>
		/// DIRECT ACCESS TO INHERITORS!!! Holds the random number generator names.
		/// </summary>
		internal ArrayList FipsRandomNames;

		/// <summary>
		/// DIRECT ACCESS TO INHERITORS!!! Holds the symmetric algorithm names.
		/// </summary>
		internal ArrayList FipsSymmetricNames;

		/// <summary>
		/// Gets the name of the provider.
		/// </summary>
		/// <returns>
		/// A string with the name of the provider.
		/// </returns>
		public abstract string GetProviderName();

		/// <summary>
		/// Gets a list of all asymmetric algorithms to be used.
		/// </summary>
		public abstract IList GetAsymmetricNames();

		/// <summary>
		/// Gets a list of all of the hash algorithms to be used.
		/// </summary>
		public abstract IList GetHashNames();

		/// <summary>
		/// Returns a list of the TLS 1.0 hash algorithms.
		/// </summary>
		public abstract IList GetTlsHashNames();

		/// <summary>
		/// Returns a list of the keyed hash algorithms.
		/// </summary>
		public abstract IList GetKeyedHashNames();

		/// <summary>
		/// Returns a list of the random number generators.
		/// </summary>
		public abstract IList GetRandomGeneratorNames();

		/// <summary>
		/// Gets a list of all of the symmetric algorithms to be used.
		/// </summary>
		public abstract IList GetSymmetricNames();

		/// <summary>
		/// Gets an instance of an asymmetric algorithm.
		/// </summary>
		/// <param name="name">The name of the asymmetric algorithm to get</param>
		public abstract AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name);

		/// <summary>
		/// Gets an instance of a hash algorithm.
		/// </summary>
		/// <param name="name">The name of the hash algorithm to get</param>
		public abstract HashAlgorithm CreateHashAlgorithm(string name);

		/// <summary>
		/// Gets an instance of a TLS hash algorithm.
		/// </summary>
		/// <param name="name">The name of the hash algorithm to get</param>
		public abstract HashAlgorithm CreateTlsHashAlgorithm(string name);

		/// <summary>
		/// Gets an instance of a keyed hash algorithm.
		/// </summary>
		/// <param name="name">The name of the keyed hash algorithm to get</param>
		public abstract KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name);

		/// <summary>
		/// Gets an instance of a random number generator.
		/// </summary>
		/// <param name="name">The name of the random number generator to get</param>
		public abstract RandomNumberGenerator CreateRandomGenerator(string name);

		/// <summary>
		/// Gets an instance of a symmetric algorithm.
		/// </summary>
		/// <param name="name">The name of the symmetric algorithm to get</param>
		public abstract SymmetricAlgorithm CreateSymmetricAlgorithm(string name);

		/// <summary>
		/// Gets a value associated with a key from the specified dictionary.
		/// </summary>
		/// <param name="dictionary"></param>
		/// <param name="key"></param>
		public static object GetDictionaryValue(IDictionary dictionary, object key)
		{
			// An IDictionary indexer returns null for a missing key on Hashtable rather than
			// throwing, so callers must treat null as "absent".
			object value = dictionary[key];
			return value;
		}

		/// <summary>
		/// Sets a value for a key in the specified dictionary.
		/// </summary>
		/// <param name="dictionary"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public static void SetDictionaryValue(IDictionary dictionary, object key, object value)
		{
			dictionary[key] = value;
		}

		/// <summary>
		/// Creates an instance of the specified type.
		/// </summary>
		/// <param name="type">The type to create.</param>
		/// <returns>An instance of the type.</returns>
		public static object CreateInstance(Type type)
		{
			// The type must have a public parameterless constructor; any failure surfaces to the
			// caller, which for a named provider is wrapped by ApplyProvider.
			object instance = FileStreamService.CreateInstance<Type>(type, 622, 584);
			return instance;
		}

		/// <summary>
		/// Selects the FIPS-compliant or the default crypto provider as the active one.
		/// </summary>
		public static void SelectProvider(bool fips)
		{
			// A fresh provider is built on every call, so lists altered on the previous active
			// provider are not carried over.
			CryptoProvider.ApplyProvider(CryptoProvider.CreateProviderInstance(fips));
		}

		/// <summary>
		/// Sets the active provider from a provider instance or a provider name.
		/// </summary>
		/// <param name="provider"></param>
		public static void ApplyProvider(object provider)
		{
			string name;
			// A CryptoProvider instance is installed as is; only strings go through name matching
			// below.
			bool check = !(provider is CryptoProvider);

			if (!check)
			{
				CryptoProvider.activeProvider = (CryptoProvider)provider;
			}
			else
			{
				// Arguments that are neither a provider nor a string fall through every branch and
				// leave the active provider unchanged.
				check = !(provider is string);

				if (!check)
				{
					name = (string)provider;
					// A null or empty name, or the default provider name in any letter case,
					// selects the default provider.
					check = name is string && EncodeStream.GetStringLength<string>(name, 256, 311) != 0 && !EncodingHelper.EqualsIgnoreCaseText(name, DefaultCryptoProvider.DefaultProviderName);
					if (!check)
					{
						CryptoProvider.activeProvider = new DefaultCryptoProvider();
					}
					else
					{
						// The FIPS name is compared case-insensitively as well, so "/N SOFTWARE
						// ..." variants still pick the FIPS provider.
						check = !EncodingHelper.EqualsIgnoreCaseText(name, FipsCryptoProvider.FipsProviderName);
						if (!check)
						{
							CryptoProvider.activeProvider = new FipsCryptoProvider();
						}
						else
						{
							// Any other string is taken as a type name to load; a failure here
							// leaves the previous provider active.
							try
							{
								CryptoProvider.activeProvider = new NamedCryptoProvider(name);
							}
							catch (Exception ex)
							{
								// The original exception is kept as the inner exception and its
								// text is appended to the message.
								throw new ConnectionException(ex, 202, PathAndCryptoSupport.JoinPaths<string, string>("Could not set default crypto provider: ", ConnectionException.GetExceptionText(ex), 922, 957));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the active crypto provider.
		/// </summary>
		public static CryptoProvider GetActiveProvider()
		{
			object provider = CryptoProvider.activeProvider;
			return (CryptoProvider)provider;
		}

		/// <summary>
		/// Gets a new instance of the FIPS-compliant or the default crypto provider.
		/// </summary>
		public static CryptoProvider CreateProviderInstance(bool fips)
		{
			object provider;
			bool notFips = !fips;

			if (!notFips)
			{
				provider = new FipsCryptoProvider();
			}
			else
			{
				provider = new DefaultCryptoProvider();
			}

			return (CryptoProvider)provider;
		}

		/// <summary>Check if a list contains a string, case insensitively.</summary>
		/// <param name="list"></param>
		/// <param name="name"></param>
		private bool ContainsName(IList list, string name)
		{
			// Linear scan; lists are short, and an entry that is not a string makes the cast
			// throw, which callers turn into false.
			for (int index = 0; index < list.Count; index++)
			{
				if (CryptoHelper.AreEqualIgnoreCase(name, (string)list[index]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if an asymmetric algorithm is supported by the provider.
		/// </summary>
		/// <param name="name">Name of the asymmetric algorithm.</param>
		public bool IsAsymmetricSupported(string name)
		{
			bool supported;
			try
			{
				// A provider whose list call throws, such as a custom one lacking the method,
				// reports every name as unsupported instead of failing.
				supported = ContainsName(GetAsymmetricNames(), name);
			}
			catch (Exception)
			{
				supported = false;
			}
			return supported;
		}

		/// <summary>
		/// Checks if a hash algorithm is supported by the provider.
		/// </summary>
		/// <param name="name">Name of the hash algorithm.</param>
		public bool IsHashSupported(string name)
		{
			bool supported;
			try
			{
				supported = ContainsName(GetHashNames(), name);
			}
			catch (Exception)
			{
				supported = false;
			}
			return supported;
		}

		/// <summary>
		/// Checks if a TLS 1.0 hash algorithm is supported by the provider.
		/// </summary>
		/// <param name="name">Name of the hash algorithm.</param>
		public bool IsTlsHashSupported(string name)
		{
			bool supported;
			try
			{
				supported = ContainsName(GetTlsHashNames(), name);
			}
			catch (Exception)
			{
				supported = false;
			}
			return supported;
		}

		/// <summary>
		/// Checks if a keyed hash algorithm is supported by the provider.
		/// </summary>
		/// <param name="name">Name of the keyed hash algorithm.</param>
		public bool IsKeyedHashSupported(string name)
		{
			bool supported;
			try
			{
				supported = ContainsName(this.GetKeyedHashNames(), name);
			}
			catch (Exception)
			{
				supported = false;
			}
			return supported;
		}

		/// <summary>
		/// Checks if a random number generator is supported by the provider.
		/// </summary>
		/// <param name="name">Name of the random number generator.</param>
		public bool IsRandomGeneratorSupported(string name)
		{
			bool supported;
			try
			{
				supported = ContainsName(GetRandomGeneratorNames(), name);
			}
			catch (Exception)
			{
				supported = false;
			}
			return supported;
		}

		/// <summary>
		/// Checks if a symmetric algorithm is supported by the provider.
		/// </summary>
		/// <param name="name">Name of the symmetric algorithm.</param>
		public bool IsSymmetricSupported(string name)
		{
			bool supported;
			try
			{
				supported = ContainsName(GetSymmetricNames(), name);
			}
			catch (Exception)
			{
				supported = false;
			}
			return supported;
		}
	}
}
