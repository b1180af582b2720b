/*
 * Base for parsed key objects. Subclasses fill Key with a private key and Container with a public
 * key, and either can stay null. They also set KeyType: 1 for RSA, 2 for DSA, and 0 if unset.
 * CreateProvider picks the KeyFactory used by both ImportKey methods, and the remaining static
 * members are thin wrappers over reflection and an SSL context query.
 */
using System;
using System.Web;
using MelmeTro;

namespace HttpOpsl {
	using System;
	using System.Reflection;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Net.Sockets;
	using System.Web;
	using nsoftware.Sys.Internal.Public;
	using nsoftware.Sys;
	using MelmeTro;

	internal abstract class KeyBase
	{
		protected internal IPrivateKey Key = null;

		protected internal IPublicKey Container = null;

		protected internal int KeyType = 0;

		public abstract int KeySize();

		public IPrivateKey GetKeyHandle()
		{
			IPrivateKey result = this.Key;
			return result;
		}

		public IPublicKey GetKeyContainer()
		{
			IPublicKey result = this.Container as IPublicKey;
			return result;
		}

		public int GetKeyType()
		{
			int result = this.KeyType;
			return result;
		}

		protected KeyBase()
		{
		}

		/// <summary>
		/// A null or empty provider name falls back to the default factory for the algorithm; for
		/// example, ("RSA", "") uses ForAlgorithm("RSA").
		/// </summary>
		protected internal static KeyFactory CreateProvider(string algorithm, string provider)
		{
			KeyFactory result;
			if (provider != null && provider.Length > 0)
			{
				result = KeyFactory.CreateKeyFactory(algorithm, provider);
			}
			else
			{
				result = KeyFactory.ForAlgorithm(algorithm);
			}
			return result;
		}

        /// <summary>
        /// Looks up a public property of type by name. name is cast to string, so a non-string
        /// argument throws InvalidCastException, and a missing property yields null.
        /// </summary>
        internal static PropertyInfo FindProperty<T0, T1>(T0 type, T1 name, char seed, char key)
 where T0 : Type where T1 : class
        {
            object obj = type.GetProperty((string)(object)name);
            return obj as PropertyInfo;
        }

        /// <summary>
        /// Returns the status code from SSLSockFilter.QueryContextAttributes, which fills info for
        /// the given handle.
        /// </summary>
        internal static int QueryConnectionInfo<T0>(T0 handle, ref SecPkgContext_ConnectionInfo info, short seed, int key) where T0 : SecHandle
        {
            int result = SSLSockFilter.QueryContextAttributes(handle, ref info);
            return result;
        }
    }
}
