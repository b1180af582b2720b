using System.Collections.Generic;
using MelmeTro;

namespace App.Archiving
{
	/// <summary>
	/// Base class for readers over a list of items.
	/// </summary>
	public abstract class ItemReaderBase : IItemSource
	{

		internal ItemInfo Source;
        public abstract List<RSBItem> GetItems();
		public abstract object GetValueAt(int q);
		public abstract bool MoveNext();
		public abstract bool HasMore();
		public abstract void Reset();
		public abstract bool TryAdvance();
        /// <summary>
        /// -1 means the count is not known; subclasses that know it override this.
        /// </summary>
        public virtual int GetCount()
        {
            int retVal = -1;
            return  retVal;
        }
	}
}
