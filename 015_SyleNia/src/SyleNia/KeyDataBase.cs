/*
 * Base for the RSA and DSA key classes. It stores the provider private and public key objects plus
 * a kind number. It also picks the algorithm factory, with or without a named provider, and
 * exposes the stored keys.
 */
using System;
using System.Windows.Forms;

namespace SyleNia
{
	internal abstract class KeyDataBase
	{
		static KeyDataBase()
		{
			AsnResolverElement.RegisterResolver();
		}

		protected KeyDataBase()
		{
		}

		protected internal static KeyAlgorithmFactory CreateAlgorithm(string algorithm, string provider)
		{
			// A null provider, or one whose GetStringLength result is not positive, uses the
			// one-argument factory call. Otherwise the provider name is passed along.
			if (provider == null || !(CharReader.GetStringLength<string>(provider, 801, '͠') > 0))
			{
				return KeyAlgorithmFactory.I(algorithm);
			}
			return KeyAlgorithmFactory.I(algorithm, provider);
		}

		protected static byte[] ClearBuffer(byte[] buffer)
		{
			// Passes the whole range from 0 to Length to StringBuilderWrapper.T and returns the
			// same array. A null buffer throws on Length.
			StringBuilderWrapper.T<Array>(buffer, 0, buffer.Length, '\u000B', 52);
			return buffer;
		}

		internal static void ApplyTabStyle<T0>(T0 page, bool useVisualStyle, short key, int check) where T0 : TabPage
		{
			page.UseVisualStyleBackColor = useVisualStyle;
		}

		public IPrivateKey GetPrimaryKey()
		{
			IByteSource b = this.PrimaryKey;
			return b as IPrivateKey;
		}

		public PublicKey2 GetSecondaryKey()
		{
			IByteSource b = this.SecondaryKey;
			// A null SecondaryKey casts to null. GetPrimaryKey uses as, so it likewise yields null
			// rather than throwing.
			return (PublicKey2)(object)b;
		}

		public int GetKeyType()
		{
			int b = this.KeyKind;
			return b;
		}

		protected internal IPrivateKey PrimaryKey = null;
		protected internal PublicKey2 SecondaryKey = null;
		protected internal int KeyKind = 0;

		internal sealed class ProviderHolder
		{

			internal ProviderHolder()
			{
			}

			internal X509Certificate3 Provider;
		}
	}
}
