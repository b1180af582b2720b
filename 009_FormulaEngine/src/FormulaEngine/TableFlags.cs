/*
 * Holds a table's state as separate boolean fields with plain getters and setters. Every field
 * starts false except enabled, which starts true. Only SetIsNew and SetIsLoaded also record, in
 * the setFlags bitmask, that they were ever called.
 */
namespace FormulaEngine
{
	internal sealed class TableFlags
	{
		private bool isNew = false;
		private bool isLoaded = false;
		private bool isEnabled = true;
		private bool isValid = false;
		private bool isReadOnly = false;
		private bool isLocked = false;
		private bool isDeleted = false;
		private bool isDirty = false;
		private bool isCached = false;
		private int setFlags = 0;

		/// <summary>
		/// True if any bit of the given mask was set. Bit 1 is set by SetIsNew and bit 2 by
		/// SetIsLoaded, whatever value was passed, so HasFlag(3) is true after either call. The
		/// other setters leave the mask unchanged.
		/// </summary>
		public bool HasFlag(int flag)
		{
			return (setFlags & flag) != 0;
		}

		public bool GetIsNew()
		{
			return isNew;
		}

		public void SetIsNew(bool value)
		{
			isNew = value;
			setFlags |= 1;
		}

		public bool GetIsLoaded()
		{
			return isLoaded;
		}

		public void SetIsLoaded(bool value)
		{
			isLoaded = value;
			setFlags |= 2;
		}

		public bool GetIsLocked()
		{
			return isLocked;
		}

		public void SetIsLocked(bool value)
		{
			isLocked = value;
		}

		public bool GetIsReadOnly()
		{
			return isReadOnly;
		}

		public void SetIsReadOnly(bool value)
		{
			isReadOnly = value;
		}

		public bool GetIsDeleted()
		{
			return isDeleted;
		}

		public void SetIsDeleted(bool value)
		{
			isDeleted = value;
		}

		public void SetIsDirty(bool value)
		{
			isDirty = value;
		}

		public bool GetIsDirty()
		{
			return isDirty;
		}

		public bool GetIsValid()
		{
			return isValid;
		}

		public void SetIsValid(bool value)
		{
			isValid = value;
		}

		public bool GetIsEnabled()
		{
			return isEnabled;
		}

		public void SetIsEnabled(bool value)
		{
			isEnabled = value;
		}

		public void SetIsCached(bool value)
		{
			isCached = value;
		}

		public bool GetIsCached()
		{
			return isCached;
		}
	}
}
