/*
 * Reads a DSA key as four consecutive blocks (prime, subprime, generator, private value) from a
 * packet buffer. No public value is read. The key is then imported through the named provider.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;
namespace HttpOpsl { 
	internal sealed class LegacyKeyDecoder : DsaKeyBase
	{
		public LegacyKeyDecoder(PacketBuffer packet, string provider)
		{
			try
			{
				this.Prime = new BigNumber(1, packet.ReadBlock());
				this.SubPrime = new BigNumber(1, packet.ReadBlock());
				this.Generator = new BigNumber(1, packet.ReadBlock());
				this.PrivateValue = new BigNumber(1, packet.ReadBlock());
			}
			catch (Exception)
			{
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			this.ImportKey(provider);
		}

		internal static string ToText<T0>(T0 value, short token1, short token2)
		{
			// A null value throws NullReferenceException.
			return ((object)value).ToString();
		}

		internal static object GetConfigSection<T0>(T0 sectionName, short token1, short token2) where T0 : class
		{
			// Returns the configuration section object registered under the given name.
			return System.Configuration.ConfigurationSettings.GetConfig((string)(object)sectionName);
		}

		internal sealed class KeyState
		{
			internal DsaParameterHolder p;
		}

		internal sealed class CipherState
		{
			internal int f;

			internal int M;

			internal int y;

			internal int c;

			internal int E;

			internal ICryptoTransform j;

			internal ICryptoTransform O;

			internal byte[] b;
		}
	}
}
