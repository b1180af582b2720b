/*
 * Pairs a feed's execution options with the script entries loaded for it.
 */
namespace FormulaEngine
{
	internal sealed class FeedResult
	{
		public ExecutionOptions Info = new ExecutionOptions();

		public ObjectList3 Entries = new ObjectList3();
	}
}
