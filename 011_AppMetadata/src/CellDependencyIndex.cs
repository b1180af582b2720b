/*
 * Keeps, for each formula cell, the cell ranges that cell depends on, so a change at one position
 * can be traced back to the cells that read it. Register files a range under the cell's own sheet.
 * FindDependents checks every stored range against a position. Remove drops a cell along with all
 * of its ranges.
 */
using System;
using System.Collections.Generic;

using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
	internal sealed class CellDependencyIndex
	{
		public void Remove(Cell2 cell)
		{
			dependencies.Remove(cell);
		}

		/// <summary>
		/// A null cell is ignored. A range matching an existing one in sheet and all four corners
		/// is not added again, so repeated registration keeps a single copy.
		/// </summary>
		public void Register(Cell2 cell, int firstCol, int firstRow, int lastCol, int lastRow)
		{
			if (cell == null)
			{
				return;
			}
			ItemList<CellRange> ranges;
			if (dependencies.ContainsKey(cell))
			{
				ranges = dependencies.Get(cell);
			}
			else
			{
				ranges = new ItemList<CellRange>();
				dependencies.Put(cell, ranges);
			}
			for (int i = 0; i < ranges.Nu(); i++)
			{
				var range = ranges.uk(i);
				if (range.GetSheet() == cell.GetSheet() && range.GetFirstCol() == firstCol && range.GetFirstRow() == firstRow && range.GetLastCol() == lastCol && range.GetLastRow() == lastRow)
				{
					return;
				}
			}
			var added = new CellRange(cell.GetSheet(), firstCol, firstRow, lastCol, lastRow);
			ranges.Add(added);
		}


		/// <summary>
		/// Returns the cells that registered a range containing the given position.
		/// </summary>
		public ItemList<Cell2> FindDependents(Worksheet sheet, int row, int col)
		{
			ItemList<Cell2> result = new ItemList<Cell2>();
			// A cell is added once for each of its ranges that contains the position, so
			// overlapping ranges list it more than once.
			foreach (Cell2 cell in dependencies.Keys())
			{
				var ranges = dependencies.Get(cell);
				foreach (CellRange range in ranges)
				{
					if (range.Contains(sheet, row, col))
					{
						result.Add(cell);
					}
				}
			}
			ItemList<Cell2> dependents = result;
			return dependents;
		}


		/// <summary>
		/// Returns the live field itself, so changes made through it change the index.
		/// </summary>
		public MyHashtable<Cell2, ItemList<CellRange>> GetDependencies()
		{
			MyHashtable<Cell2, ItemList<CellRange>> table = dependencies;
			return table;
		}


		private MyHashtable<Cell2, ItemList<CellRange>> dependencies = new MyHashtable<Cell2, ItemList<CellRange>>();
	}
}
