/*
 * Keeps, for each formula cell, the list of cell ranges it reads, so a change at one sheet
 * position can be traced back to the cells that depend on it. Register adds ranges, FindDependents
 * checks every stored range, and Remove drops a cell's whole entry.
 */
using System;
using System.Collections.Generic;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine {
	internal sealed class DependencyIndex {
		MelmeTro.ExcelOps.calc.MyHashtable<Cell2, ListWrapper<CellRange>> dependencies = new MelmeTro.ExcelOps.calc.MyHashtable<Cell2, ListWrapper<CellRange>>();

		public void Remove(Cell2 cell) {
			dependencies.Remove(cell);
		}

		public void Register(Cell2 cell, int firstRow, int firstColumn, int lastRow, int lastColumn) {
			if (cell == null) {
				return;
			}
			ListWrapper<CellRange> ranges;
			if (dependencies.ContainsKey(cell)) {
				ranges = dependencies.Get(cell);
			}
			else {
				ranges = new ListWrapper<CellRange>();
				dependencies.Put(cell, ranges);
			}
			for (int i = 0; i < ranges.GetCount(); i++) {
				CellRange existing = ranges.ElementAt(i);
				// A range counts as a duplicate only if its sheet and all four bounds match, so
				// registering the same range twice stores it once.
				if (existing.GetSheet() == cell.GetSheet() && existing.GetFirstRow() == firstRow && existing.GetFirstColumn() == firstColumn && existing.GetLastRow() == lastRow && existing.GetLastColumn() == lastColumn) {
					return;
				}
			}
			// The stored range always takes the registering cell's own sheet; the caller supplies
			// only the bounds.
			CellRange range = new CellRange(cell.GetSheet(), firstRow, firstColumn, lastRow, lastColumn);
			ranges.Add(range);
		}

		public ListWrapper<Cell2> FindDependents(Worksheet sheet, int row, int column) {
			ListWrapper<Cell2> result = new ListWrapper<Cell2>();
			// This is a linear scan over every registered cell, not an indexed lookup.
			foreach (Cell2 cell in dependencies.Keys()) {
				ListWrapper<CellRange> ranges = dependencies.Get(cell);
				using (ListWrapperEnumerator<CellRange> enumerator = ranges.CreateEnumerator()) {
					while (enumerator.MoveNext()) {
						CellRange range = enumerator.Current;
						if (range.Contains(sheet, row, column)) {
							// A cell is added once for each of its ranges that covers the
							// position, so it can appear more than once in the result.
							result.Add(cell);
						}
					}
				}
			}
			return result;
		}

		public MyHashtable<Cell2, ListWrapper<CellRange>> GetTable()
		{
			return dependencies;
		}
	}
}
