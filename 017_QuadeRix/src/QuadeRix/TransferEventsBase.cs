namespace QuadeRix
{
	/// <summary>Lower-cases a name or value before it is compared or looked up.</summary>
	internal static class TransferEventsBase
	{
		internal static string EncodeValue<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}

		internal static string EncodeValue(string text)
		{
			return text.ToLower();
		}

		internal static string SubstringAt<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}
	}
}
