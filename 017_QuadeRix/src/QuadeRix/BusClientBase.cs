namespace QuadeRix
{
	/// <summary>The base of the bus client component MelmeTroClient5 (its engine reports through IClientSession and IValueWriter2); it holds nothing of its own.</summary>
	internal abstract class BusClientBase
	{
	}
}
