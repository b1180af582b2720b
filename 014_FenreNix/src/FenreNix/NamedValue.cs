namespace FenreNix
{
	/// <summary>
	/// A name and value pair of a Set-Cookie header ("name=value; path=/; secure"); an attribute
	/// without "=" has an empty value.
	/// </summary>
	internal sealed class NamedValue
	{
		private string name;
		private string value;

		public NamedValue(string name, string value) {
			this.name = name;
			this.value = value;
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return value;
		}

		/// <summary>
		/// The pairs of the header in their order; the first is the cookie itself.
		/// </summary>
		public static TrackedArrayList ParseCookieHeader(string header) {
			TrackedArrayList list = new TrackedArrayList();
			foreach (string part in header.Split(';')) {
				string text = part.Trim();
				if (text.Length == 0) continue;
				int equals = text.IndexOf('=');
				list.Add(equals < 0 ? new NamedValue(text, "") : new NamedValue(text.Substring(0, equals).Trim(), text.Substring(equals + 1).Trim()));
			}
			return list;
		}

		/// <summary>
		/// The value of the first attribute of that name (case ignored) after the cookie itself, or
		/// null.
		/// </summary>
		public static string GetValueByName(TrackedArrayList list, string name) {
			for (int i = 1; i < list.Count; i++) {
				NamedValue pair = (NamedValue) list[i];
				if (string.Equals(pair.name, name, System.StringComparison.OrdinalIgnoreCase)) return pair.value;
			}
			return null;
		}

		public static bool ContainsName(TrackedArrayList list, string name) {
			return GetValueByName(list, name) != null;
		}
	}
}
