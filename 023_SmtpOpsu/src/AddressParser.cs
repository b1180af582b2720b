namespace SmtpOpsu
{
	/// <summary>
	/// Keeps the recipients of one kind in the recipient list from a comma separated address
	/// list such as "Ann &lt;ann@example.org&gt;, bob@example.org".
	/// </summary>
	internal sealed class AddressParser
	{
		internal static object FindProperty<T0, T1>(T0 a, T1 c, int d, int e) where T0 : System.Type where T1 : class
		{
			return a.GetProperty(c as string);
		}

		/// <summary>
		/// Drops the recipients of this kind and adds one for each address in value; commas in
		/// quotes or angle brackets do not split.
		/// </summary>
		internal static void RemoveMatching(ExtendedArrayList list, string value, int kind)
		{
			for (int i = list.GetSize() - 1; i >= 0; i--)
			{
				if (list.GetAt(i) == null || ((Item)list.GetAt(i)).GetKind() == kind)
				{
					list.RemoveAt(i);
				}
			}
			int start = 0;
			bool quoted = false, bracketed = false;
			for (int i = 0; i <= value.Length; i++)
			{
				char c = i < value.Length ? value[i] : ',';
				if (c == '"' && !bracketed)
					quoted = !quoted;
				else if (c == '<' && !quoted)
					bracketed = true;
				else if (c == '>' && !quoted)
					bracketed = false;
				else if (c == ',' && !quoted && !bracketed)
				{
					string entry = value.Substring(start, i - start).Trim();
					start = i + 1;
					if (entry.Length == 0)
						continue;
					int open = entry.LastIndexOf('<');
					int close = entry.LastIndexOf('>');
					if (open >= 0 && close > open)
						list.Add(new Item(entry.Substring(0, open).Trim().Trim('"'), entry.Substring(open + 1, close - open - 1).Trim(), "", kind));
					else
						list.Add(new Item("", entry, "", kind));
				}
			}
		}

		/// <summary>
		/// The recipients of this kind, comma separated, each as "name" &lt;address&gt; when it has
		/// a display name.
		/// </summary>
		internal static string JoinValues(ExtendedArrayList list, int kind)
		{
			TextBuilder text = new TextBuilder();
			for (int i = 0; i < list.GetSize(); i++)
			{
				Item item = list.GetAt(i) as Item;
				if (item == null || item.GetKind() != kind)
					continue;
				if (text.GetLength() > 0)
					text.Append(", ");
				text.Append(item.GetName().Length > 0 ? "\"" + item.GetName() + "\" <" + item.GetAddress() + ">" : item.GetAddress());
			}
			return text.ToString();
		}
	}
}
