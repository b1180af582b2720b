namespace QuadeRix
{
	/// <summary>Holds the state StyleSheetSerializer keeps in its sheetState field.</summary>
	internal sealed class BusConnection
	{
		/// <summary>The fills (State), the cell style formats (Descriptor), the default style (Owner) and the raw cell styles XML (Key).</summary>
		internal sealed class ConnectionSession
		{
			internal FillList State;
			internal ElementList Descriptor;
			internal object Owner;
			internal string Key;
		}
	}
}
