using System.Collections;
using System.Text;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class ControlHelper : AsnOctetElement
	{
		public ControlHelper()
		{
		}

		static ControlHelper()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void SetDialogResult<T>(T button, DialogResult result, int key1, int key2) where T : Button
		{
			if ((key2 ^ key1) == 102)
			{
				button.DialogResult = result;
			}
		}

		internal static object GetItem<T>(T list, int index, short key1, char key2) where T : ArrayList
		{
			if ((key2 ^ key1) == 123)
			{
				return ((ArrayList)list)[index];
			}
			return null;
		}

		internal static char[] DecodeChars<T>(T encoding, byte[] bytes, int index, int count, char key1, char key2) where T : Encoding
		{
			if ((key2 ^ key1) == 111)
			{
				return encoding.GetChars(bytes, index, count);
			}
			return null;
		}

		internal static void SetDock<T>(T control, DockStyle dock, short key1, short key2) where T : Control
		{
			if ((key1 ^ key2) == 113)
			{
				control.Dock = dock;
			}
		}
	}
}
