using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class ModeAwareNarrowKeyCipher : ChainedCipherBase
	{
		internal ModeAwareNarrowKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			D = new uint[32];
			BlockMixer.P(key, 0, D);
			E = true;
			I = true;
		}
		protected override void ProcessBlock()
		{
			bool useDecryption = cg != CipherMode.CFB && !(cg == CipherMode.OFB);
			if (!useDecryption)
			{
				BlockMixer.C(ce, D);
			}
			else
			{
				BlockMixer.s(ce, D);
			}
		}
		static ModeAwareNarrowKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static string ReplaceText<T0>(T0 text, char oldChar, char newChar, char marker, short token) where T0 : class
		{
			return ((string)(object)text).Replace(oldChar, newChar);
		}
		internal static TraceListener GetListener<T0>(T0 listeners, int index, char marker, char token) where T0 : TraceListenerCollection
		{
			return ((TraceListenerCollection)listeners)[index];
		}
		internal static void SetMaximum<T0>(T0 control, decimal maximum, int token, char marker) where T0 : NumericUpDown
		{
			control.Maximum = maximum;
		}
	}
}
