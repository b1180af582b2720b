namespace QuadeRix {

	/// <summary>
	/// Represents an individual line in a configuration file
	/// </summary>
	internal sealed class ConfigLine
    {
		/// <summary>
		/// Kind takes one of these three values; a new line defaults to KeyValue.
		/// </summary>
		public const int KeyValue = 0x00;
		public const int Comment = 0x01;
		public const int Blank = 0x02;
		public int Kind = 0x00;
		public string Value = null;
		public string Key = null;
	}
}
