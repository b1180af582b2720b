/*
 * Holds three texts: a name in its own TextBuffer2 and two more in the c and s buffers of a
 * UdpConnection.ReceiveSlot, each read and written through one getter and setter pair. The
 * constructor creates all three buffers before Reset clears them, since Reset touches each one.
 */
using System.Data.Common;
using System.Data.SqlTypes;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.src;
namespace QuadeRix
{
	internal sealed class NameTextHolder : EdiNodeBase
	{
		private TextBuffer2 nameText;

		private UdpConnection.ReceiveSlot slot;

		public NameTextHolder()
		{
			slot = new UdpConnection.ReceiveSlot();
			nameText = new TextBuffer2();
			slot.c = new TextBuffer2();
			slot.s = new TextBuffer2();
			Reset();
		}

		private void Reset()
		{
			nameText.Reset();
			slot.c.Reset();
			slot.s.Reset();
		}

		public string GetDotNetLabelText()
		{
			string result = nameText.GetText();
			return result;
		}

		public void SetName(string value)
		{
			nameText.Set(value);
		}

		public string GetFrameworkLabel()
		{
			// Returns the value stored by SetText.
			string result = slot.c.GetText();
			return result;
		}

		public void SetText(string value)
		{
			slot.c.Set(value);
		}

		public string GetOsMajorVersion()
		{
			// Returns the value stored by SetHint.
			string result = slot.s.GetText();
			return result;
		}

		public void SetHint(string value)
		{
			slot.s.Set(value);
		}

		internal sealed class ByteHolder
		{
			internal byte[] Bytes;

			internal ByteHolder()
			{
			}
		}

		/// <summary>
		/// Delegates to ArrayList.Contains, which compares each item with Equals.
		/// </summary>
		internal static bool ContainsValue<T0, T1>(T1 list, T0 value, int key1, int key2) where T1 : System.Collections.ArrayList
		{
			return list.Contains(value);
		}
	}
}
