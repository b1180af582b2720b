/*
 * Keeps a list of ranges for each cell in a Hashtable held by a ResolverCache, and finds the cells
 * that have a range covering a given sheet position. AddRule builds the lists and FindMatches
 * scans them. ClearTable, RemoveEntry and GetTable work on the same table. Wiring is a separate
 * holder of parser, cache and callback references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Collections;
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class RuleStore
	{
		public void ClearTable()
		{
			TripleDesHelper.ClearTable(this.resolverCache.Table, 121, 'X');
		}

		public void RemoveEntry(SheetEngine.Cell2 cell)
		{
			XmppItemStore.RemoveItem(this.resolverCache.Table, cell, 'ϴ', 'Ϲ');
		}

		/// <summary>
		/// A null cell is ignored. The first range for a cell creates its list, and a range that
		/// ValuesEqual reports equal to one already listed is not added again.
		/// </summary>
		public void AddRule(SheetEngine.Cell2 cell, CellRange2 range)
		{
			if (cell == null)
			{
				return;
			}
			List<CellRange2> ranges;
			if (SumXMinusY2Function.HashtableContainsKey(this.resolverCache.Table, cell, 248, '£'))
			{
				ranges = (List<CellRange2>)NetworkHelper.GetDictionaryValue(this.resolverCache.Table, cell);
			}
			else
			{
				ranges = new List<CellRange2>();
				NetworkHelper.SetDictionaryValue(this.resolverCache.Table, cell, ranges);
			}
			for (int i = 0; i < ranges.Count; i++)
			{
				CellRange2 existing = ranges[i];
				if (ConnectionFacade5.ValuesEqual(existing, range, 145, 200))
				{
					return;
				}
			}
			ranges.Add(range);
		}

		/// <summary>
		/// Returns null, not an empty list, when GetDictionaryCount reports no entries; otherwise
		/// it returns a list that may be empty. A cell is added once for each of its ranges that
		/// contains the position, so it can appear more than once.
		/// </summary>
		public List<SheetEngine.Cell2> FindMatches(int sheetIndex, int row, int column)
		{
			if (NetworkHelper.GetDictionaryCount(this.resolverCache.Table) == 0)
			{
				return null;
			}
			List<SheetEngine.Cell2> matches = new List<SheetEngine.Cell2>();
			IEnumerator enumerator = NetworkHelper.GetDictionaryKeysEnumerator(this.resolverCache.Table);
			while (enumerator.MoveNext())
			{
				SheetEngine.Cell2 cell = (SheetEngine.Cell2)enumerator.Current;
				List<CellRange2> ranges = (List<CellRange2>)NetworkHelper.GetDictionaryValue(this.resolverCache.Table, cell);
				foreach (CellRange2 range in ranges)
				{
					if (range.Contains(sheetIndex, row, column))
					{
						matches.Add(cell);
					}
				}
			}
			return matches;
		}

		public Hashtable GetTable()
		{
			object table = this.resolverCache.Table;
			return (Hashtable)table;
		}

		public RuleStore()
		{
			this.resolverCache = new global::MelmeTro.Formatters.urlresolve.ResolverCache();
			object table = new Hashtable();
			this.resolverCache.Table = (Hashtable)table;
		}

		internal static int ParseInt<T0>(T0 value, short keyA, char keyB) where T0 : class
		{
			return global::MelmeTro.DortaRo.GetAsInt((string)(object)value);
		}

		private global::MelmeTro.Formatters.urlresolve.ResolverCache resolverCache;

		internal sealed class Wiring
		{
			internal FormatParser Primary;

			internal FormatParser Secondary;

			internal FormatParser Tertiary;

			internal FormatParser Quaternary;

			internal XPathNode Cache;

			internal ChannelInfo Logger;

			internal ItemCallback Options;

			internal ItemCallback Context;

			internal Wiring()
			{
			}
		}
	}
}
