using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class StreamHelper : SecureRecord
	{
		public StreamHelper()
		{
		}

		static StreamHelper()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static Encoding GetEncoding(char key1, char key2)
		{
			if ((key1 ^ key2) == 101)
			{
				return Encoding.BigEndianUnicode;
			}
			return null;
		}

		internal static void CloseReader<T>(T reader, short key1, char key2) where T : TextReader
		{
			if ((key1 ^ key2) == 25)
			{
				reader.Close();
			}
		}

		internal static void SetDropDownStyle<T>(T comboBox, ComboBoxStyle style, char key1, int key2) where T : ComboBox
		{
			if ((key2 ^ key1) == 56)
			{
				comboBox.DropDownStyle = style;
			}
		}

		internal static void SetEnabled<T>(T menuItem, bool enabled, short key1, short key2) where T : MenuItem
		{
			if ((key1 ^ key2) == 111)
			{
				menuItem.Enabled = enabled;
			}
		}
	}
}
