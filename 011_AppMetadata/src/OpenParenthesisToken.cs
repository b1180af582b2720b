/*
 * Token for an opening parenthesis, named "(" with rank 0.
 */
namespace App.Metadata
{
	internal sealed class OpenParenthesisToken : Function
	{
		public override string GetName()
		{
			return "(";
		}

		public override int GetRank()
		{
			return (int) 0;
		}
	}
}
