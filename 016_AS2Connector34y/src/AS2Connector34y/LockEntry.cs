/*
 * Pairs a file path with the TaskDocument stamp OutboundAdapter stored.
 */
namespace AS2Connector34y
{
	internal sealed class LockEntry
	{
		public string Path;

		public TaskDocument Clock;

		internal sealed class Payload
		{
			internal byte[] Data;

			internal SegmentArrayList Meta;
		}
	}
}
