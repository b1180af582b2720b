/*
 * Callback that gathers the items fired during a request into an AttributeDictionary. Without
 * boolean conversion, each item is made writable and stored as it is. With conversion, each item
 * is copied into a new item from the context and its boolean columns are rewritten as "1" or "0".
 * GetItems and GetCurrentItem hand the results back to the caller.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal sealed class ItemCollector : RSBCallback
	{
		private RSBItem currentItem;

		private AttributeDictionary items = new AttributeDictionary();

		private AttributeDictionary names = new AttributeDictionary();

		private AttributeDictionary types = new AttributeDictionary();

		private AttributeDictionary booleanColumns = new AttributeDictionary();

		private int count = 0;

		private bool useMetaOnly = false;

		private bool convertBooleans = false;

		private RSBContext context = null;

		public ItemCollector(RSBContext context, bool useMetaOnly)
		{
			this.context = context;
			this.useMetaOnly = useMetaOnly;
		}

		/// <summary>
		/// Drops the context and the collected items, so GetItems returns null afterwards.
		/// </summary>
		public void Reset()
		{
			context = null;
			this.items = null;
		}

		public void FireItem(RSBItem item)
		{
			if (!convertBooleans)
			{
				((ItemWrapper)(object)item).SetWritable(true);
				this.items.Add((object)item);
				count++;
			}
			else
			{
				if (context != null && this.items != null)
				{
					// On the first item, the boolean columns are taken from the context's meta
					// item. Its "info:attr@xs:type" and "info:attr@name" lists are read in
					// parallel, and only when they have the same length, so index i of one matches
					// index i of the other.
					if (count == 0)
					{
						currentItem = context.CreateItem();
						currentItem.CopyFrom(context.GetMetaItem());
						ItemEventArgs meta = ((ItemWrapper)(object)currentItem).GetNode();
						this.types = meta.mA("info:attr@xs:type", false);
						this.names = meta.mA("info:attr@name", false);
						this.booleanColumns = new AttributeDictionary();
						if (this.types != null && this.names != null && this.types.mp() == this.names.mp())
						{
							for (int index = 0; index < this.types.mp(); index++)
							{
								// A type counts as boolean when its lowercased text starts with
								// "bool".
								if (this.types.mB(index).ToString().ToLower().StartsWith("bool"))
								{
									this.booleanColumns.Add(this.names.mB(index));
								}
							}
						}
					}
					else if (!useMetaOnly)
					{
						// On later items, unless useMetaOnly is set, column types are read from
						// every operation in the response instead.
						TableDefinition2 operations = ((ContextAdapter)(object)context).mh().Response.ahq;
						for (KeyEnumerator keys = operations.mz(); keys.mn(); )
						{
							AttributeDictionary attributes = ((ServiceOperation)operations.mA(keys.mp())).Attributes;
							for (int index = 0; index < attributes.mp(); index++)
							{
								ColumnInfo column = (ColumnInfo)attributes.mB(index);
								if (column.T.ToString().ToLower().StartsWith("bool"))
								{
									this.booleanColumns.Add((object)column.u);
								}
							}
						}
					}
				}
				RSBItem converted = context.CreateItem();
				ItemEventArgs source = ((ItemWrapper)(object)item).GetNode();
				ItemEventArgs target = ((ItemWrapper)(object)converted).GetNode();
				target.mK(source, false);
				for (int index = 0; index < this.booleanColumns.mp(); index++)
				{
					string columnName = (string)this.booleanColumns.mB(index);
					string value = target.mB(columnName);
					// Only a value matching "true" through StringUtil.mF becomes "1". Anything
					// else, including a missing value, is written as "0".
					if (value != null && StringUtil.mF(value, "true"))
					{
						target.mc(columnName, "1");
					}
					else
					{
						target.mc(columnName, "0");
					}
				}
				this.items.Add((object)converted);
				count++;
			}
		}

		internal AttributeDictionary GetItems()
		{
			return this.items;
		}

		internal RSBItem GetCurrentItem()
		{
			return currentItem;
		}
	}
}
