/*
 * Represents an item whose attribute operations mostly refuse to run. Reading, setting, appending,
 * clearing and copying all throw an RsbEx that carries "rsb:item" and the item's name. Other
 * members are built on GetAttr and SetAttr. GetAttrList and SetAttrOrIgnore discard the exception,
 * TrySetAttr turns it into false, and GetCount lets it through. The remaining members return an
 * empty list, a new table or null, or do nothing.
 */
namespace EltaFen
{
	using System;
	using System.Collections;

	using RcFunExp = MelmeTro.BeldeVio.AuthenticateUser;
	using RsbEx = MelmeTro.RSBException;

	internal class AttributeAccessor : FeedData
	{
		/// <summary>
		/// Every error message this class builds includes this name.
		/// </summary>
		public string DynamicTempName = "_dyntemp";

		internal BusContext PrimaryAttributes;
		internal Session SourceValue;
		internal Session MergedValue;
		internal BusContext WorkingAttributes;
		internal BusContext TargetAttributes;
		internal ArgumentTable ResultTable;

		public override void CopyFrom(FeedData other, bool skipData)
		{
			throw new RsbEx("rsb:item", EventDispatcher.JoinPair<string, string>("CopyFrom operation is not supported by ", this.DynamicTempName, 331, 271));
		}

		public override string GetValue(string Name, bool throwException, int ix)
		{
			// Only index 1 is accepted. Any other index, such as 0 or 2, throws before the
			// attribute is read.
			bool FLAG1 = !(ix == 1);
			string returnStr;
			if (!FLAG1)
			{
				returnStr = GetAttr(Name, throwException);
			}
			else
			{
				throw new RsbEx("rsb:item", RcFunExp.Q<string, string, string, string>("Invalid index, there is only a single value for the attribute ", Name, " in item ", this.DynamicTempName, 94, 'Q'));
			}
			return returnStr;
		}

		public override int GetCount(string Name, bool throwException)
		{
			// The count is one unless GetAttr returns null. GetAttr in this class throws, so the
			// exception reaches the caller instead of a count.
			int returnVar = 1;
			bool FLAG1 = GetAttr(Name, throwException) == null;
			if (FLAG1)
			{
				returnVar = 0;
			}
			return returnVar;
		}

		public override string GetAttr(string Name, bool throwException)
		{
			throw new RsbEx("rsb:item", EventDispatcher.JoinPair<string, string>("getAttr operation is not supported by ", this.DynamicTempName, 282, 350));
		}

		public override ObjectList GetAttrList(string Name, bool throwException)
		{
			ObjectList returnList = new ObjectList();
			object attrValue = null;
			// Any exception from GetAttr is discarded, so attrValue stays null.
			try
			{
				attrValue = GetAttr(Name, throwException);
			}
			catch (System.Exception)
			{
			}
			// A string result becomes a one-entry list. A null or non-string result gives null,
			// not an empty list.
			if (attrValue is string)
			{
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(returnList, (string)attrValue, 261, 259);
			}
			else
			{
				returnList = null;
			}
			return returnList;
		}

		public override void SetAttrList(string Name, ObjectList value)
		{
			// Only the first element is written, cast to string. A null or empty list does
			// nothing, and any failure is swallowed.
			if (value != null && value.t() > 0)
			{
				try
				{
					SetAttr(Name, (string)value.v(0));
				}
				catch (System.Exception)
				{
				}
			}
		}

		public override void SetAttrOrIgnore(string Name, string value)
		{
			try
			{
				SetAttr(Name, value);
			}
			catch (System.Exception)
			{
			}
		}

		public override ObjectList GetEmptyList(string Name, bool throwException)
		{
			ObjectList returnList = new ObjectList();
			return returnList;
		}

		public override void ClearValue(string Name, string value)
		{
		}

		public override void ResetAttr(string Name, string value)
		{
		}

		public override bool TrySetAttr(string Name, string value)
		{
			bool returnVar;
			// Success gives true. Any exception, including the one SetAttr throws here, gives
			// false.
			try
			{
				SetAttr(Name, value);
				returnVar = true;
			}
			catch (System.Exception)
			{
				returnVar = false;
			}

			return returnVar;
		}

		public override void SetAttr(string Name, string value)
		{
			throw new RsbEx("rsb:item", EventDispatcher.JoinPair<string, string>("setAttr operation is not supported by ", this.DynamicTempName, 312, 380));
		}

		public override void AppendAttr(string Name, string value)
		{
			throw new RsbEx("rsb:item", EventDispatcher.JoinPair<string, string>("AppendAttr operation is not supported by ", this.DynamicTempName, 891, 831));
		}

		public override string GetClonedAttr(string Name)
		{
			string returnStr = null;
			return returnStr;
		}

		public override void ClearAttr(string Name)
		{
			throw new RsbEx("rsb:item", EventDispatcher.JoinPair<string, string>("ClearAttr operation is not supported by ", this.DynamicTempName, 949, 1009));
		}

		public override ArgumentTable CreateTable()
		{
			ArgumentTable returnTable = new ArgumentTable();
			return returnTable;
		}
	}
}
