/*
 * A Session that starts with an empty item list, ticks 1 and index 1.
 */
namespace AS2Connector34y
{
	internal sealed class TimedSession : Session
	{
		private nsoftware.Sys.Internal.Public.CSystemTime.IntHolder ticks;

		public TimedSession()
		{
			ticks = new nsoftware.Sys.Internal.Public.CSystemTime.IntHolder();
			Items = new SegmentArrayList();
			ticks.Value = 1;
			SetIndex(1);
		}

		public int GetTicks()
		{
			return ticks.Value;
		}

		public void SetTicks(int value)
		{
			ticks.Value = value;
		}

		public SegmentArrayList GetElements()
		{
			return Items as SegmentArrayList;
		}

		/// <summary>
		/// Does nothing unless the list holds at least two items and the first is a BuilderRemover.
		/// In that case it calls L(true) on that item and takes the item's D() as the name only
		/// when the current name is empty.
		/// </summary>
		public void Validate()
		{
			SegmentArrayList items = Items;
			object obj;
			if (items.CountItems() > 1)
			{
				obj = items.Get(0);
				if (obj is BuilderRemover)
				{
					((BuilderRemover)obj).L(true);
					if (HashDeriveBytes.GetStringLength<string>(GetName(), 'Ô', 'Ç') == 0)
					{
						SetName(((BuilderRemover)obj).D());
					}
				}
			}
		}
	}
}
