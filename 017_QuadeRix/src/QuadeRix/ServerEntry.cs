namespace QuadeRix
{
	/// <summary>
	/// A name and its value as the XML parser reads them: an attribute (name, prefix, namespace
	/// and value) or a namespace declaration.
	/// </summary>
	internal sealed class ServerEntry
	{
		internal sealed class Offsets {
			internal int[] Values;
		}
		internal string Key;

		internal string Address;

		internal string Namespace;

		internal string Extra;

		internal ServerEntry(string key, string address, string ns, string extra)
		{
			Key = key;
			Address = address;
			Namespace = ns;
			Extra = extra;
		}

		public string GetKey()
		{
			return Key;
		}

		public string GetAddress()
		{
			return Address;
		}

		public string GetExtra()
		{
			return Extra;
		}
	}
}
