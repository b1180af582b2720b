/*
 * Token for a closing parenthesis, named ")" with rank 0.
 */
namespace App.Metadata
{
	internal sealed class CloseParenthesisToken : Function
	{
		public override string GetName()
		{
			return ")";
		}

		public override int GetRank()
		{
			return (int) 0;
		}
	}
}
