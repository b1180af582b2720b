namespace App.Archiving {
	/// <summary>
	/// Stack of operands and operator codes for the expression and formula parsers.
	/// </summary>
	internal class ValueStack : App.Data.Sql.TypedStack<object> {

		public int Count()
		{
			return GetSize();
		}
	}
}
