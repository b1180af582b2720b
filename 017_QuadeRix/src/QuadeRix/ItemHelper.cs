/*
 * Static helpers over RSBItem and TypedTable. Three methods build a new table holding every key of
 * a source table with the value Get returns for it. One replaces an item with a fresh one from an
 * RSBContext, optionally carrying over its key index, and one tells whether an item has any values
 * or attributes.
 */
using MelmeTro;


namespace QuadeRix
{
	internal class ItemHelper
	{
		public ItemHelper()
		{
		}

		/// <summary>
		/// KeyList must return a ListCursor and every key must be a string, or the casts throw; the
		/// other two copy methods work the same way.
		/// </summary>
		public static TypedTable<string, object> CopyRowsToObjects(TypedTable<string, object> source)
		{
			TypedTable<string, object> copy = new TypedTable<string, object>();
			object enumerator = source.KeyList();
			while (((ListCursor)enumerator).HasNext())
			{
				string text = (string)((ListCursor)enumerator).Next();
				copy.Put(text, source.Get(text));
			}
			return copy;
		}

		public static TypedTable<string, TextBuilder> CopyRowsToBuilders(TypedTable<string, TextBuilder> source)
		{
			TypedTable<string, TextBuilder> copy = new TypedTable<string, TextBuilder>();
			object enumerator = source.KeyList();
			while (((ListCursor)enumerator).HasNext())
			{
				string text = (string)((ListCursor)enumerator).Next();
				copy.Put(text, source.Get(text));
			}
			return copy;
		}

		public static TypedTable<string, TypedList<string>> CopyRowsToStrings(TypedTable<string, TypedList<string>> source)
		{
			TypedTable<string, TypedList<string>> copy = new TypedTable<string, TypedList<string>>();
			object enumerator = source.KeyList();
			while (((ListCursor)enumerator).HasNext())
			{
				string text = (string)((ListCursor)enumerator).Next();
				copy.Put(text, source.Get(text));
			}
			return copy;
		}

		/// <summary>
		/// The key index is read before item is reassigned, because the old item is no longer
		/// reachable afterwards; when keepKeyIndex is false the passed item is never read and a
		/// plain new item comes back.
		/// </summary>
		public static RSBItem CreateItemWithKeyIndex(RSBContext context, RSBItem item, bool keepKeyIndex)
		{
			ObjectTable keyIndex = null;
			if (keepKeyIndex)
			{
				keyIndex = (ObjectTable)item.GetKeyIndex();
			}
			item = context.CreateItem();
			if (keepKeyIndex)
			{
				item.UseVectorItem(true);
				item.SetKeyIndex(keyIndex);
			}
			return item;
		}

		/// <summary>
		/// useValues picks which collection is checked: the GetValues list when true, the ListAttrs
		/// array otherwise.
		/// </summary>
		public static bool HasAnyAttributes(RSBItem item, bool useValues)
		{
			bool result = false;
			if (useValues)
			{
				if (((UntypedList)item.GetValues()).CountItems() > 0)
				{
					result = true;
				}
			}
			else if (item.ListAttrs().Length > 0)
			{
				result = true;
			}
			return result;
		}

		// The short names RsbXmlBase calls the members above by.
		public static TypedTable<string, TextBuilder> q(TypedTable<string, TextBuilder> source) { return CopyRowsToBuilders(source); }
		public static TypedTable<string, TypedList<string>> n(TypedTable<string, TypedList<string>> source) { return CopyRowsToStrings(source); }
		public static RSBItem q(RSBContext context, RSBItem item, bool keepKeyIndex) { return CreateItemWithKeyIndex(context, item, keepKeyIndex); }
		public static bool A(RSBItem item, bool useValues) { return HasAnyAttributes(item, useValues); }
	}
}
