/*
 * Provides a forward-only cursor over an ArrayList, plus offset, delimiters and ignoreCase fields
 * that TokenEnumerator uses, and a few static string and configuration helpers. HasNext and
 * NextItem both compare position with the list count, and NextItem advances position by one per
 * item.
 */
using System;
using System.Collections;

namespace SFTPConnector10U
{
	public class ItemEnumerator
	{	
		/// <summary>
		/// Index of the next item to return. It only moves forward, and there is no reset.
		/// </summary>
		private int position;
		private System.Collections.ArrayList items;
		internal int offset;
		internal string delimiters;
		internal bool ignoreCase;
		/// <summary>
		/// With no list, HasNext is false and NextItem throws at once.
		/// </summary>
		internal ItemEnumerator()
		{
			position = 0;
			items = null;
		}
		internal ItemEnumerator(System.Collections.ArrayList items)
		{
			position = 0;
			// The list reference is stored, not copied.
			this.items = items;
		}
		public virtual object NextItem()
		{
			// Throws NoMoreElementsException rather than returning null, so callers should test
			// HasNext first.
			if (items == null || position >= ZipOpsc.TeaCore2.GetListCount<System.Collections.ArrayList>(items, '\u03F4', '\u03EB'))
			{
				throw new NoMoreElementsException();
			}
			
			System.Collections.ArrayList list = items;
			
			int index = position;
			
			position = index + 1;
			
			object item = QuadeRix.ListItemGetter.GetItem<System.Collections.ArrayList>(list, index, '\u03C2', '\u0392');
			
			return item;
		}
		public virtual bool HasNext()
		{
			bool hasNext = items != null && position < ZipOpsc.TeaCore2.GetListCount<System.Collections.ArrayList>(items, '\u026E', '\u0271');
			
			return hasNext;
		}
		internal static object GetConfigSection<T>(T sectionName, int tag, int mark) where T : class
		{
			object section = System.Configuration.ConfigurationSettings.GetConfig((string)(object)sectionName);
			
			return section;
		}
		internal static bool IsBlank(char value, char mark, int tag)
		{
			bool blank = char.IsWhiteSpace(value);
			
			return blank;
		}
		internal static string[] SplitText<T>(T text, char[] separators, short tag, short mark) where T : class
		{
			// Consecutive separators produce empty strings: "a,,b" split on ',' gives "a", "" and
			// "b".
			System.Array parts = ((string)(object)text).Split(separators);
			
			return parts as string[];
		}
	}
	
}
