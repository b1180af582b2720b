namespace QuadeRix
{
	internal partial class StreamEventsBase
	{
		/// <summary>The name and the logger a formatter loader was made with.</summary>
		internal struct ConnectionState2
		{
			internal string label;
			internal Logger descriptor;
		}
	}
}
