namespace QuadeRix
{
	internal partial class LiteralDataPacket
	{
		/// <summary>A list made on first use (an item's children, a queue of events).</summary>
		internal sealed class EventQueueHolder
		{
			internal UntypedList l;
		}

		internal static int G<T0>(T0 encoding, char[] chars, int index, int count, int key1, int key2) where T0 : System.Text.Encoding
		{
			return encoding.GetByteCount(chars, index, count);
		}
	}
}
