/*
 * Adapts an object loaded by type name to the provider contract by calling its methods through
 * reflection. The constructor resolves and creates that object. The five getters call
 * parameterless methods on it by name, and the five Create methods call one-argument factory
 * methods, passing the algorithm name as the argument. Each call passes through
 * NormalizeMethodName, which may rewrite the first character. It then looks up a method matching
 * the runtime types of the arguments. Lookup or call failures come back as CryptographicException.
 * Two static helpers act only when their two integer arguments pass an XOR test.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class ReflectedCryptoProvider : CryptoProvider2
	{
		private object provider;

		private static string NormalizeMethodName(string methodName)
		{
			char first = DotStuffedReader.CharAt<string>(methodName, 0, 'y', 105);
			ICloneable result;
			// When the first character is not accepted by SignerInfoParser.IsDelimiter, it is
			// replaced by the output of NormalizeChar. The rest of the name, from index 1 on, is
			// kept unchanged.
			bool unchanged = SignerInfoParser.IsDelimiter(first, 530, 638);
			if (!unchanged)
			{
				methodName = string.Concat((object)MelmeTro.help.mft.pg_RSBnotequals_rst.NormalizeChar(first, 304, 368), (object)TextCodec.TailOfString(methodName, 1));
			}
			result = methodName;
			return (string)(object)result;
		}

		private static object InvokeMethod(object target, string methodName, object[] args)
		{
			Array types;
			object targetType;
			MethodBase method;
			object result;
			try
			{
				methodName = NormalizeMethodName(methodName);
				types = new Type[0];
				// With null args the lookup uses an empty type array, so only a parameterless
				// method can match.
				bool noArgs = args == null;
				if (!noArgs)
				{
					types = new Type[args.Length];
					for (int i = 0; i < args.Length; i++)
					{
						((object)types as Type[])[i] = ReadOperation.ResolveType<object>(args[i], 535, 563);
					}
				}
				// The method is searched on the target's resolved type, using the argument types
				// collected above.
				targetType = ReadOperation.ResolveType<object>(target, 807, 771);
				method = AuthReadStream.FindMethod<string, Type>((Type)targetType, methodName, (Type[])(object)types, 76, 'Y');
				result = MethodInvoker.Invoke<MethodBase, object>((MethodInfo)(object)method, target, args, 507, 452);
			}
			catch (Exception)
			{
				// Any exception inside the try, including one thrown by the invoked method itself,
				// is replaced by this message. The original exception is not attached. The name
				// shown is the normalized one once normalization has run.
				throw new CryptographicException("Could not call method \"" + methodName + "\": method does not exist.");
			}
			return result;
		}

		private static object InvokeFactory(object target, string methodName, string algorithmName, string kind)
		{
			object error, instance;
			object args = new object[1];
			try
			{
				object receiver = target;
				string name = methodName;
				((object[])args)[0] = algorithmName;
				instance = InvokeMethod(receiver, name, args as object[]);
			}
			catch (Exception ex)
			{
				error = ex;
				// The message is assembled as: Could not create instance of, then the kind, then
				// the quoted algorithm name, then a colon and text from the caught exception. The
				// caught exception is usually InvokeMethod's own CryptographicException.
				object parts = new string[6];
				(parts as string[])[0] = "Could not create instance of ";
				(parts as string[])[1] = kind;
				(parts as string[])[2] = " \"";
				((string[])parts)[3] = algorithmName;
				((string[])parts)[4] = "\": ";
				((string[])parts)[5] = ProtocolException.GetMessage((Exception)error);
				throw new CryptographicException(MelmeTro.ScpportOps.DownloadFile.JoinStrings((string[])parts, 820, 779));
			}
			return instance;
		}

		public ReflectedCryptoProvider(string typeName)
		{
			// ProviderName gets the type name only after the instance has been created, so a
			// failed resolve or creation ends the constructor before that assignment.
			base.ProviderName = "";
			provider = null;
			provider = CryptoProvider2.CreateInstance(XmlDecryptionHandler.ResolveType<string>(typeName, 754, 654));
			base.ProviderName = typeName;
		}

		public override string GetProviderName()
		{
			IComparable name = base.ProviderName;
			return (object)name as string;
		}

		public override IList GetHashAlgorithmNames()
		{
			// Each getter casts the reflected result to IList. A null result passes through, but
			// any non-list object throws InvalidCastException outside InvokeMethod's catch.
			object names = (IList)InvokeMethod(provider, "getAsymmetricAlgorithms", (object[])null);
			return names as IList;
		}

		public override IList GetCipherAlgorithmNames()
		{
			IEnumerable names = (IList)InvokeMethod(provider, "getHashAlgorithms", (object[])null);
			return (object)names as IList;
		}

		public override IList GetKeyedHashNames()
		{
			ICollection names = (IList)InvokeMethod(provider, "getKeyedHashAlgorithms", (object[])null);
			return (object)names as IList;
		}

		public override IList GetRandomNames()
		{
			object names = (IList)InvokeMethod(provider, "getRandomNumberGenerators", (object[])null);
			return (IList)names;
		}

		public override IList GetSignatureNames()
		{
			object names = (IList)InvokeMethod(provider, "getSymmetricAlgorithms", (object[])null);
			return names as IList;
		}

		public override AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			// The cast sits outside InvokeFactory's catch. A factory that returns the wrong type
			// therefore surfaces as InvalidCastException, not CryptographicException. The same
			// holds for the other four Create methods.
			IDisposable algorithm = (AsymmetricAlgorithm)InvokeFactory(provider, "getAsymmetricAlgorithm", name, "asymmetric algorithm");
			return (object)algorithm as AsymmetricAlgorithm;
		}

		public override HashAlgorithm CreateHash(string name)
		{
			ICryptoTransform algorithm = (HashAlgorithm)InvokeFactory(provider, "getHashAlgorithm", name, "hash algorithm");
			return (object)algorithm as HashAlgorithm;
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string name)
		{
			object algorithm = (KeyedHashAlgorithm)InvokeFactory(provider, "getKeyedHashAlgorithm", name, "keyed hash algorithm");
			return (KeyedHashAlgorithm)algorithm;
		}

		public override RandomNumberGenerator CreateRandom(string name)
		{
			object generator = (RandomNumberGenerator)InvokeFactory(provider, "getRandomNumberGenerator", name, "random number generator");
			return generator as RandomNumberGenerator;
		}

		public override SymmetricAlgorithm CreateSymmetric(string name)
		{
			IDisposable algorithm = (SymmetricAlgorithm)InvokeFactory(provider, "getSymmetricAlgorithm", name, "symmetric algorithm");
			return (SymmetricAlgorithm)(object)algorithm;
		}

		internal static void EnableSecurityProtocol(SecurityProtocolType protocol, int key, int check)
		{
			// The assignment changes ServicePointManager.SecurityProtocol for the whole
			// application domain. It only happens when key ^ check is 88, for example key 90 and
			// check 2. Any other pair does nothing.
			if ((key ^ check) - 88 == 0)
			{
				ServicePointManager.SecurityProtocol = protocol;
			}
		}

		internal static DateTime ParseDateTime<T0, T1>(T1 text, T0 provider, DateTimeStyles styles, int key, char check) where T0 : IFormatProvider where T1 : class
		{
			DateTime result = default(DateTime);
			// Parses only when key ^ check is 47, for example key 45 and check (char)2. Otherwise
			// it returns default(DateTime) without reading text. A text value that is not a string
			// throws InvalidCastException at the cast.
			if ((key ^ check) - 47 == 0)
			{
				result = DateTime.Parse((string)(object)text, (IFormatProvider)provider, styles);
			}
			return result;
		}
	}
}
