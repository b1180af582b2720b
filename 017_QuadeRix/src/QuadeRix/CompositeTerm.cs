namespace QuadeRix
{
	/// <summary>
	/// A node that a ResourceNode collects as a child (AddChild). Its nested SmimeContext holds the
	/// message that SmimeMessage2 signs, encrypts and verifies.
	/// </summary>
	internal sealed class CompositeTerm
	{
		/// <summary>The term's kind ("P", "R", "C", "E", "L" ... or the name of a "D" term) and its text.</summary>
		internal string Name;
		internal string Value;

		internal sealed class SmimeContext
		{
			internal SmimeMessage Message;
		}
	}
}
