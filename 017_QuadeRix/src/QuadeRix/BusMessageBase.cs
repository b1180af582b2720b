namespace QuadeRix
{
	/// <summary>
	/// The outer class of the text holder that CountedValue, SchemaRuleSet, SymmetricEncDataPacket,
	/// ValueCursor and the others keep their text buffer in.
	/// </summary>
	internal class BusMessageBase
	{
		/// <summary>Holds one text buffer by reference (d), so that copies of its owner share it.</summary>
		internal sealed class ConnectionHolder
		{
			internal TextBuffer2 d;
		}
	}
}
