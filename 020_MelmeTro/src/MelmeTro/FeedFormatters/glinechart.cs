/*
 * Inherits all line-chart behavior from googlelinechart unchanged and adds static wrappers around
 * ArrayList.Add, Convert.ToInt32 with a given base, and DateTime.Ticks, where only the first
 * arguments affect each result.
 */
using System;
using System.Collections;
using System.Web.UI;
using Formattersu;

namespace MelmeTro.FeedFormatters
{
	public class glinechart : googlelinechart {
		
		public glinechart() {}

		internal static int AddItem<TList, TItem>(TList list, TItem item, int keyA, int keyB) where TList : ArrayList
		{
			return list.Add(item);
		}

		internal static int ParseInt<T>(T text, int fromBase, int keyA, short keyB) where T : class
		{
			return Convert.ToInt32(text as string, fromBase);
		}

		internal static long GetTicks(ref DateTime date, int keyA, int keyB)
		{
			return date.Ticks;
		}
	}
}
