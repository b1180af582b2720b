namespace QuadeRix
{
	/// <summary>Holds the state SolviTia's feed writer keeps in its entryState field.</summary>
	internal sealed class ComparisonHelper
	{
		/// <summary>The request method (Text), the namespace attributes written (Source) and IsSet.</summary>
		internal sealed class ValueState
		{
			internal string Text;
			internal TextBuilder Source;
			internal bool IsSet;
		}
	}
}
