namespace QuadeRix
{
	/// <summary>
	/// The formula details a SharedStringTable.ParseState keeps beside its formula text; no shown code sets or reads them, so it holds none.
	/// </summary>
	internal sealed class FormulaDetails
	{
	}
}
