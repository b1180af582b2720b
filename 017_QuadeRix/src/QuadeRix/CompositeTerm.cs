namespace QuadeRix
{
	/// <summary>
	/// A node that a ResourceNode collects as a child (AddChild). Its nested SmimeContext holds the
	/// message that SmimeMessage2 signs, encrypts and verifies.
	/// </summary>
	internal sealed class CompositeTerm
	{
		internal sealed class SmimeContext
		{
			internal SmimeMessage Message;
		}
	}
}
