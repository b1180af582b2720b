namespace QuadeRix
{
	/// <summary>Holds the text search helper; the last two arguments are not used.</summary>
	internal static class EventSinkBase6
	{
		internal static int FindIndexOf<T0, T1>(T0 text, T1 value, int start, int check1, char check2) where T0 : class where T1 : class
		{
			return ((string)(object)text).IndexOf((string)(object)value, start, System.StringComparison.Ordinal);
		}
	}
}
