namespace QuadeRix
{
	/// <summary>
	/// Three strings with no fixed meaning; the getter for the third is named GetLookupText.
	/// </summary>
	internal class StringTriple : EdiNodeBase
	{
		protected internal string First;
		protected internal string Second;
		protected internal string Third;

		public StringTriple() : this("", "", "")
		{
		}

		public StringTriple(string first, string second, string third)
		{
			First = first;
			Second = second;
			Third = third;
		}

		public string GetFirst()
		{
			return First;
		}

		public string GetSecond()
		{
			return Second;
		}

		public string GetLookupText()
		{
			return Third;
		}

		public void SetFirst(string value)
		{
			First = value;
		}

		public void SetSecond(string value)
		{
			Second = value;
		}

		public void SetThird(string value)
		{
			Third = value;
		}

		/// <summary>
		/// Strings are immutable, so a memberwise copy acts like a deep one.
		/// </summary>
		public override object Clone()
		{
			object copy;
			copy = MemberwiseClone();
			return copy;
		}
	}
}
