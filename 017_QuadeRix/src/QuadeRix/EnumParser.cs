namespace QuadeRix
{
	/// <summary>
	/// Prepares a setting's text before it is compared: the two keys select the operation, 9
	/// (their exclusive or) for upper case, else trimmed of white space.
	/// </summary>
	internal partial class EnumParser
	{
		private static string Prepare(string text, int key1, int key2)
		{
			return (key1 ^ key2) == 9 ? text.ToUpper() : text.Trim();
		}

		internal static string TrimText<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return Prepare((string)(object)text, key1, key2);
		}

		/// <summary>Upper-cases an enumeration's name before it is looked up.</summary>
		internal static string TrimText(string text)
		{
			return text.ToUpper();
		}

		internal static string I<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return Prepare((string)(object)text, key1, key2);
		}

		internal static string Normalize<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return Prepare((string)(object)text, key1, key2);
		}

		internal static string ToKeyword<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return Prepare((string)(object)text, key1, key2);
		}

		internal static string Parse<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return Prepare((string)(object)text, key1, key2);
		}

		internal static string Clean<T0>(T0 text, int key1, int key2) where T0 : class { return Prepare((string)(object)text, key1, key2); }

		internal static string ToText<T0>(T0 text, int key1, int key2) where T0 : class { return Prepare((string)(object)text, key1, key2); }
	}
}
