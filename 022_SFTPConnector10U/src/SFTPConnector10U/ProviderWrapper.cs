/*
 * Adapts an external provider object, located by type name, to CryptoProviderFactory by calling
 * its methods through reflection. The constructor resolves the type name and keeps the resulting
 * object in i. Every *Names and Create method then calls a fixed method name on i through
 * InvokeProviderMethod. That helper looks the method up by name and by the runtime types of the
 * arguments. Lookup and call failures surface as CryptographicException, and the TLS variants
 * catch it to fall back to the plain hash methods.
 */
using SFTPConnector10U;
using MelmeTro.SftpconnectorOps;
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class ProviderWrapper : CryptoProviderFactory
	{
		private string providerTypeName;

		/// <summary>
		/// If the first character fails IsUpperLetter, it is replaced by NormalizeChar's result and
		/// joined to the rest of the name. Names that already start with an upper letter pass
		/// through unchanged.
		/// </summary>
		private static string ToMethodName(string name)
		{
			char c = SocketChannelBase.ReadCharAt<string>(name, 0, 'ƹ', 495);
			object result;
			if (!MelmeTro.SftpconnectorOps.Util.IsUpperLetter(c, 275, 310))
			{
				result = AlgorithmIdentifier.NormalizeChar(c, 'ˢ', 756) + name.Substring(1);
			}
			else
			{
				result = name;
			}
			return result as string;
		}

		private static object InvokeProviderMethod(object provider, string methodName, object[] arguments)
		{
			try
			{
				methodName = ToMethodName(methodName);
				// With null arguments the type array stays empty, so only a parameterless method
				// can be found.
				Type[] array = new Type[0];
				if (arguments != null)
				{
					array = new Type[arguments.Length];
					for (int i = 0; i < arguments.Length; i++)
					{
						// Parameter types come from each argument's runtime type, so which method
						// is found depends on what the arguments actually are.
						array[i] = SspiNative.GetObjectType<object>(arguments[i], 'Ʋ', 400);
					}
				}
				Type type = SspiNative.GetObjectType<object>(provider, 'ʖ', 692);
				MethodBase methodBase = CompressedOutputStream.FindMethod<string, Type>(type, methodName, array, 997, 988);
				return RijndaelAlgorithm.InvokeMethod<MethodBase, object>(methodBase as MethodInfo, provider, arguments, 327, 'Ĉ');
			}
			catch (Exception)
			{
				string message = "Could not call method \"" + methodName + "\": method does not exist.";
				CryptographicException ex = new CryptographicException(message);
				throw ex;
			}
		}

		private static object CreateFromProvider(object provider, string methodName, string name, string kind)
		{
			try
			{
				return InvokeProviderMethod(provider, methodName, new object[] { name });
			}
			catch (Exception exception)
			{
				// The message is built from six parts, the last taken from the caught exception
				// through SftpException2.i. For example, kind "hash algorithm" and name "x" give
				// Could not create instance of hash algorithm "x": followed by that text.
				string[] array = new string[6];
				array[0] = "Could not create instance of ";
				array[1] = kind;
				array[2] = " \"";
				array[3] = name;
				array[4] = "\": ";
				array[5] = SftpException2.i(exception);
				throw new CryptographicException(KeyValueEncoder.JoinStrings(array, 'ŋ', 'ĺ'));
			}
		}

		public ProviderWrapper(string providerTypeName)
		{
			// providerTypeName is recorded only after i has been obtained from the resolved type.
			this.providerTypeName = "";
			i = null;
			i = CryptoProviderFactory.t(TypeHelpers.ResolveType<string>(providerTypeName, 304, 'Ċ'));
			this.providerTypeName = providerTypeName;
		}

		public override string ProviderName()
		{
			return providerTypeName;
		}

		public override IList AsymmetricNames()
		{
			return (IList) InvokeProviderMethod(i, "getAsymmetricAlgorithms", null);
		}

		public override IList HashNames()
		{
			return (IList) InvokeProviderMethod(i, "getHashAlgorithms", null);
		}

		public override IList TlsHashNames()
		{
			IList result;
			try
			{
				// The catch takes only CryptographicException, and InvokeProviderMethod turns
				// every failure into one, so any provider error falls back to HashNames. An
				// InvalidCastException from a non-IList result still propagates.
				result = (IList) InvokeProviderMethod(i, "getTLSHashAlgorithms", null);
			}
			catch (CryptographicException)
			{
				result = HashNames();
			}
			return result;
		}

		public override IList KeyedHashNames()
		{
			return (IList) InvokeProviderMethod(i, "getKeyedHashAlgorithms", null);
		}

		public override IList RandomNumberGeneratorNames()
		{
			return (IList) InvokeProviderMethod(i, "getRandomNumberGenerators", null);
		}

		public override IList SymmetricNames()
		{
			return (IList) InvokeProviderMethod(i, "getSymmetricAlgorithms", null);
		}

		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			return (AsymmetricAlgorithm) CreateFromProvider(i, "getAsymmetricAlgorithm", name, "asymmetric algorithm");
		}

		public override HashAlgorithm CreateHashAlgorithm(string name)
		{
			return (HashAlgorithm) CreateFromProvider(i, "getHashAlgorithm", name, "hash algorithm");
		}

		/// <summary>
		/// This calls the provider's TLS hash method. On failure it retries through
		/// CreateHashAlgorithm, which reports the error as a plain hash-algorithm failure.
		/// </summary>
		public override HashAlgorithm CreateTlsHashAlgorithm(string name)
		{
			HashAlgorithm result;
			try
			{
				result = (HashAlgorithm) CreateFromProvider(i, "getTLSHashAlgorithm", name, "tls hash algorithm");
			}
			catch (CryptographicException)
			{
				result = CreateHashAlgorithm(name);
			}
			return result;
		}

		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
		{
			return (KeyedHashAlgorithm) CreateFromProvider(i, "getKeyedHashAlgorithm", name, "keyed hash algorithm");
		}

		public override RandomNumberGenerator CreateRandomNumberGenerator(string name)
		{
			return (RandomNumberGenerator) CreateFromProvider(i, "getRandomNumberGenerator", name, "random number generator");
		}

		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
		{
			return (SymmetricAlgorithm) CreateFromProvider(i, "getSymmetricAlgorithm", name, "symmetric algorithm");
		}
	}
}
