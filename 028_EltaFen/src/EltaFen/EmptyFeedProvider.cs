/*
 * Operation handler whose CreateFeed always returns null, whatever arguments it receives.
 */
using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class EmptyFeedProvider : OperationHandler
	{
		public FeedData CreateFeed(BusContext context, Channel args)
		{
			return null;
		}

		internal static void BreakIntoDebugger(int key1, short key2)
		{
			System.Diagnostics.Debugger.Break();
		}
	}
}
