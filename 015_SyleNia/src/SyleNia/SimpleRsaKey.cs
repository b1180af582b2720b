/*
 * Builds an RSA public key from two blocks read off a PacketBuffer supplied by the caller,
 * exponent first and then modulus.
 */
using System;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class SimpleRsaKey : RsaKeyBase
	{
		static SimpleRsaKey()
		{
			AsnResolverElement.RegisterResolver();
		}

		public SimpleRsaKey(PacketBuffer buffer, string provider)
		{
			try
			{
				this.Exponent = new BigNumber(1, buffer.ReadBlock());
				this.Modulus = new BigNumber(1, buffer.ReadBlock());
			}
			catch (Exception exception)
			{
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			// Because PrivateExponent stays null, ImportKey creates only the public SecondaryKey.
			this.ImportKey(provider);
		}

		internal static void AppendToTextBox<T0, T1>(T0 textBox, T1 text, int key, char check) where T0 : TextBoxBase where T1 : class
		{
			textBox.AppendText((string)(object)text);
		}
	}
}
