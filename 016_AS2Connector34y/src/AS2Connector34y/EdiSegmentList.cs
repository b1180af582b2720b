/*
 * Wraps a SegmentArrayList as an ordered list of EdiSegmentState items with count, append, indexed
 * read and SetItemAt access.
 */
using nsoftware.Sys.Internal.Public;
using System.Collections;
namespace AS2Connector34y
{
	internal sealed class EdiSegmentList : EdiNodeBase
	{
		private SegmentArrayList items;

		public EdiSegmentList()
		{
			items = new SegmentArrayList();
		}

		public int GetCount()
		{
			return items.CountItems();
		}

		public void Add(EdiSegmentState segment)
		{
			AdapterInfo.w<object, System.Collections.ArrayList>(items, segment, 758, 645);
		}

		public EdiSegmentState GetSegment(int index)
		{
			// The cast throws when the item at index is not an EdiSegmentState.
			return (EdiSegmentState)items.Get(index);
		}

		public void Insert(EdiSegmentState segment, int index)
		{
			items.SetItemAt(segment, index);
		}
	}
}
