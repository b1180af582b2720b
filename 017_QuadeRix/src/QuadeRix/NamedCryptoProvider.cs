using System;
using MelmeTro.ScpportOps;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using MelmeTro.help.mft;

namespace QuadeRix
{
	/// <summary>
	/// The custom cryptography provider class for SecureBCE.
	/// </summary>
	internal sealed class NamedCryptoProvider : CryptoProvider
	{
		private static string NormalizeMethodName(string name)
		{
			// Only the first character is examined and possibly rewritten; the rest of the method
			// name is kept as given.
			char first = DotStuffedReader.CharAt<string>(name, 0, '̣', 819);
			object result;
			bool keep = SignerInfoParser.IsDelimiter(first, 926, 1010);

			if (!keep)
			{
				// The rewritten first character is joined with the remainder, so a one-character
				// name becomes just that character.
				name = pg_RSBnotequals_rst.NormalizeChar(first, 813, 877).ToString() + name.Substring(1);
			}
			result = name;
			return result as string;
		}

		/// <summary>
		/// Calls a custom method on a provider.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="name"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private static object InvokeMethod(object target, string name, object[] args)
		{
			object argTypes;

			try
			{
				name = NormalizeMethodName(name);
				// A null args array looks up a parameterless method; otherwise the parameter types
				// come from the runtime types of the arguments.
				argTypes = new Type[0];

				if (args != null)
				{
					argTypes = new Type[args.Length];
					for (int index = 0; index < args.Length; index++)
					{
						((Type[])argTypes)[index] = ReadOperation.ResolveType<object>(args[index], 130, 166);
					}
				}

				object targetType = ReadOperation.ResolveType<object>(target, 835, 871);
				object method = AuthReadStream.FindMethod<string, Type>(targetType as Type, name, argTypes as Type[], 341, 'ŀ');
				object result = MethodInvoker.Invoke<MethodBase, object>((MethodInfo)method, target, args, 159, 160);
				return result;
			}
			catch (Exception)
			{
				// Every failure, including one thrown inside the invoked method, is reported as a
				// missing method and the cause is dropped.
				throw new CryptographicException("Could not call method \"" + name + "\": method does not exist.");
			}
		}

		private static object CreateNamedInstance(object target, string methodName, string name, string kind)
		{
			object instance;

			try
			{
				// Each factory method on the custom provider takes the algorithm name as its only
				// argument.
				object result = InvokeMethod(target, methodName, new object[1] { name });
				instance = result;
			}
			catch (Exception ex)
			{
				// The message names the algorithm kind and the requested name, followed by the
				// underlying error text.
				throw new CryptographicException(DownloadFile.JoinStrings(new string[6]
				{
					"Could not create instance of ",
					kind,
					" \"",
					name,
					"\": ",
					ConnectionException.GetExceptionText(ex)
				}, 392, 439));
			}
			return instance;
		}

		private string providerName = "";

		private object providerInstance = null;


		public NamedCryptoProvider(string name)
		{
			// The name is both the type to load and the reported provider name; an unresolvable
			// type or failed construction throws here.
			providerInstance = CryptoProvider.CreateInstance(XmlDecryptionHandler.ResolveType<string>(name, 163, 223));
			this.providerName = name;
		}

		public override string GetProviderName()
		{
			object name = this.providerName;
			return name as string;
		}

		/// <summary>
		/// Returns a list of all asymmetric algorithms supported by this provider.
		/// </summary>
		/// <returns></returns>
		public override IList GetAsymmetricNames()
		{
			// The custom provider must expose this method returning an IList; a different return
			// type makes the cast throw InvalidCastException, which is not wrapped.
			ICollection list = (IList)InvokeMethod(providerInstance, "getAsymmetricAlgorithms", null);
			return list as IList;
		}

		public override IList GetHashNames()
		{
			IEnumerable list = (IList)InvokeMethod(providerInstance, "getHashAlgorithms", null);
			return (IList)list;
		}

		/// <summary>
		/// Returns a list of TLS 1.0 compliant hash algorithms.
		/// </summary>
		/// <returns></returns>
		public override IList GetTlsHashNames()
		{
			ICollection list;
			try
			{
				list = (IList)InvokeMethod(providerInstance, "getTLSHashAlgorithms", null);
			}
			catch (CryptographicException)
			{
				list = GetHashNames();
			}
			return list as IList;
		}

		public override IList GetKeyedHashNames()
		{
			object list = (IList)InvokeMethod(providerInstance, "getKeyedHashAlgorithms", null);
			return (IList)list;
		}

		public override IList GetRandomGeneratorNames()
		{
			object list = (IList)InvokeMethod(providerInstance, "getRandomNumberGenerators", null);
			return (IList)list;
		}

		public override IList GetSymmetricNames()
		{
			ICollection list = (IList)InvokeMethod(providerInstance, "getSymmetricAlgorithms", null);
			return (IList)list;
		}

		/// <summary>
		/// Gets an instance of the specified asymmetric algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			object algorithm = (AsymmetricAlgorithm)CreateNamedInstance(providerInstance, "getAsymmetricAlgorithm", name, "asymmetric algorithm");
			return (AsymmetricAlgorithm)algorithm;
		}

		/// <summary>
		/// Gets an instance of the specified hash algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override HashAlgorithm CreateHashAlgorithm(string name)
		{
			IDisposable algorithm = (HashAlgorithm)CreateNamedInstance(providerInstance, "getHashAlgorithm", name, "hash algorithm");
			return (HashAlgorithm)algorithm;
		}

		public override HashAlgorithm CreateTlsHashAlgorithm(string name)
		{
			object algorithm;

			try
			{
				algorithm = (HashAlgorithm)CreateNamedInstance(providerInstance, "getTLSHashAlgorithm", name, "tls hash algorithm");
			}
			catch (CryptographicException)
			{
				// On failure getHashAlgorithm is tried through CreateHashAlgorithm, whose
				// exception then reaches the caller.
				algorithm = CreateHashAlgorithm(name);
			}
			return algorithm as HashAlgorithm;
		}

		/// <summary>
		/// Gets an instance of the specified keyed hash algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
		{
			HashAlgorithm algorithm = (KeyedHashAlgorithm)CreateNamedInstance(providerInstance, "getKeyedHashAlgorithm", name, "keyed hash algorithm");
			return algorithm as KeyedHashAlgorithm;
		}

		/// <summary>
		/// Gets an instance of the random number generator.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override RandomNumberGenerator CreateRandomGenerator(string name)
		{
			object generator = (RandomNumberGenerator)CreateNamedInstance(providerInstance, "getRandomNumberGenerator", name, "random number generator");
			return generator as RandomNumberGenerator;
		}

		/// <summary>
		/// Gets an instance of the specified symmetric algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
		{
			object algorithm = (SymmetricAlgorithm)CreateNamedInstance(providerInstance, "getSymmetricAlgorithm", name, "symmetric algorithm");
			return algorithm as SymmetricAlgorithm;
		}
	}
}
