using System;
using System.Collections;
namespace SyleNia 
{
	//Custom enumerator for ArrayList.
	//Is not synchronized.
	internal class ListEnumerator
	{
		private ArrayList list;
		internal int Offset;
		internal int Flags;
		internal bool IsReset;
		internal bool IsClosed;
		private ZipWriterFacade.WriterState position = new ZipWriterFacade.WriterState();

		internal ListEnumerator()
		{
			int index = 0;
			position.E = index;
			list = null;
		}

		internal ListEnumerator(ArrayList list)
		{
			int i = 0;
			position.E = i;
			this.list = list;
		}

		public virtual object NextItem()
		{
			// A list with no backing data behaves as already exhausted instead of failing with a
			// null reference.
			if (list == null || position.E >= list.Count)
			{
				throw new NoMoreElementsException();
			}
			// The position advances only after a successful read, so a thrown call leaves it
			// unchanged.
			return list[position.E++];
		}

		public virtual bool HasNext()
		{
			// Count is read on every call, so items added during enumeration are visited, and
			// removals can end it early.
			return list != null && position.E < list.Count;
		}

		static ListEnumerator()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void ApplyCancel<T0>(T0 _, bool ABT, int pI, int wBu) where T0 : System.ComponentModel.CancelEventArgs
		{
			_.Cancel = ABT;
		}
	}
}
