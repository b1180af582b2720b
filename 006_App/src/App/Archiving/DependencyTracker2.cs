/*
 * Keeps, for each DependencyCell, a list of CellRange bounds the cell was registered against, and
 * finds which cells hold a range matching a sheet position. Register adds ranges, Remove drops a
 * cell together with all its ranges, and FindDependents scans every entry in the table.
 */
using System;
using System.Collections.Generic;
using MelmeTro.ExcelOps.calc;
namespace App.Archiving
{
	internal sealed class DependencyTracker2
	{
		private MyHashtable<DependencyCell, ParamList<CellRange>> table = new MyHashtable<DependencyCell, ParamList<CellRange>>();

		public DependencyTracker2()
		{
		}

		public void Remove(DependencyCell cell)
		{
			table.Remove(cell);
		}

		/// <summary>
		/// A null cell is ignored, and the range list for a cell is created on its first
		/// registration.
		/// </summary>
		public void Register(DependencyCell cell, int startRow, int startColumn, int endRow, int endColumn)
		{
			if (cell != null)
			{
				ParamList<CellRange> ranges;
				if (table.ContainsKey(cell))
				{
					ranges = table.Get(cell);
				}
				else
				{
					ranges = new ParamList<CellRange>();
					table.Put(cell, ranges);
				}
				for (int index = 0; index < ranges.jm(); index++)
				{
					CellRange existing = ranges.mA(index);
					// The add is skipped when a stored range has the same four bounds and its jj()
					// equals cell.jK(), so registering the same bounds again leaves a single
					// entry.
					if (existing.jj() == cell.jK() && existing.jK() == startRow && existing.ju() == startColumn && existing.jT() == endRow && existing.jA() == endColumn)
					{
						return;
					}
				}
				CellRange range = new CellRange(cell.jK(), startRow, startColumn, endRow, endColumn);
				ranges.Add(range);
			}
		}

		public ParamList<DependencyCell> FindDependents(Worksheet sheet, int row, int column)
		{
			ParamList<DependencyCell> dependents = new ParamList<DependencyCell>();
			IEnumerator<DependencyCell> enumerator = table.Keys().GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					DependencyCell current = enumerator.Current;
					ParamList<CellRange> ranges = table.Get(current);
					DependencyEnumerator<CellRange> enumerator2 = ranges.mz();
					try
					{
						while (enumerator2.MoveNext())
						{
							CellRange range = enumerator2.Current;
							if (range.c(sheet, row, column))
							{
								// A cell is added once for each of its ranges that matches, so it
								// can appear more than once in the result.
								dependents.Add(current);
							}
						}
					}
					finally
					{
						if (enumerator2 != null)
						{
							((IDisposable)enumerator2).Dispose();
						}
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			return dependents;
		}

		/// <summary>
		/// Returns the tracker's own table, so changes made through it change the tracker.
		/// </summary>
		public MyHashtable<DependencyCell, ParamList<CellRange>> GetTable()
		{
			return table;
		}
	}
}
