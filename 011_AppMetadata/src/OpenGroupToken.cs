namespace App.Metadata
{
	/// <summary>
	/// The argument separator that FormulaParser pushes for each comma of a function call
	/// (Function.Tertiary); on ")" the markers above the call are popped to count its arguments.
	/// </summary>
	internal sealed class OpenGroupToken : Function
	{
		public override string GetName()
		{
			return ",";
		}

		public override int GetRank()
		{
			return (int) 0;
		}
	}
}
