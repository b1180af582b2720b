using System;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class IntKeyCipher : CipherTransformWithBlocks
	{
		internal IntKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			j = new CharReader.Table();
			object schedule = YA.D(key);
			j.Entries = (int[])schedule;
			E = true;
			I = true;
		}
		protected override void ProcessBlock()
		{
			YA.H(ce, j.Entries);
		}
		static IntKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static int GetDay(ref DateTime date, short token, short seed)
		{
			return date.Day;
		}
		internal static void SetItemName<T0, T1>(T0 item, T1 name, int token, char marker) where T0 : ToolStripItem where T1 : class
		{
			item.Name = (string)(object)name;
		}
	}
}
