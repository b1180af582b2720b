/*
 * Stores a sparse grid of cell values as a list of row lists, where a missing row or cell reads as
 * null. SetValue and SetRange grow the lists with ExcelFormatting.EnsureSize and widen the tracked
 * min and max row and column, which GetReference turns into a range name. Insert and remove shift
 * those bounds. Capacity limits cap the grid, and shrinking a limit removes rows or columns beyond
 * it. ResetCursor or LoadCursor must be called to set the scan window before NextCell walks the
 * non-null cells in row-major order.
 */
namespace QuadeRix
{
	internal sealed class CellGrid
	{
		private int maxRows;

		private ElementList rows;

		private int currentRow;

		private int currentColumn;

		private int cursorFirstColumn;

		private int maxRow;

		private int maxColumn;

		private int maxColumns;

		private int cursorFirstRow;

		private int cursorLastRow;

		private int cursorLastColumn;

		private int minRow;

		private int minColumn;

		public CellGrid()
		{
			// The defaults are 1,048,576 rows by 16,384 columns; SetCapacity and SetBlockSize
			// change them.
			this.maxRows = 1048576;
			this.maxColumns = 16384;
			this.rows = null;
			this.currentRow = 0;
			this.currentColumn = 0;
			this.cursorFirstRow = 0;
			this.cursorFirstColumn = 0;
			this.cursorLastRow = 0;
			this.cursorLastColumn = 0;
			// The min bounds start at int.MaxValue and the max bounds at -1, so the first write
			// sets both. A maxRow or maxColumn below 0 marks an empty grid, for which GetReference
			// returns "A1".
			this.minRow = int.MaxValue;
			this.minColumn = int.MaxValue;
			this.maxRow = -1;
			this.maxColumn = -1;
			this.rows = new ElementList();
		}

		public int GetCapacity()
		{
			return this.maxRows;
		}

		public int GetBlockSize()
		{
			return this.maxColumns;
		}

		public object GetValue(int row, int column)
		{
			ElementList cells = this.GetRow(row);
			return cells == null ? null : this.GetCell(cells, column);
		}

		public bool HasRow(int row)
		{
			return this.GetRow(row) == null;
		}

		public void SetCapacity(int capacity)
		{
			// Shrinking removes rows from the new limit onward. For example, going from 1048576 to
			// 10 asks RemoveRows to drop 1048566 rows at index 10, and the loop stops once the
			// list runs out.
			if (capacity < this.GetCapacity())
			{
				this.RemoveRows(capacity, this.GetCapacity() - capacity);
			}
			this.maxRows = capacity;
		}

		public void SetBlockSize(int size)
		{
			if (size < this.GetBlockSize())
			{
				this.RemoveColumns(size, this.GetBlockSize() - size);
			}
			this.maxColumns = size;
		}

		public void SetValue(int row, int column, object value)
		{
			// The row list is grown before the lookup, so InsertBefore at index row targets an
			// existing slot range.
			ExcelFormatting.EnsureSize(this.rows, row);
			ElementList cells = this.GetRow(row);
			if (cells == null)
			{
				cells = new ElementList();
				this.rows.InsertBefore(cells, row);
			}
			ExcelFormatting.EnsureSize(cells, column);
			cells.InsertBefore(value, column);
			if (row > this.maxRow)
			{
				this.maxRow = row;
			}
			if (row < this.minRow)
			{
				this.minRow = row;
			}
			if (column > this.maxColumn)
			{
				this.maxColumn = column;
			}
			if (column < this.minColumn)
			{
				this.minColumn = column;
			}
		}

		/// <summary>
		/// Unlike SetValue, maxRow and maxColumn are set to row + rowCount and column +
		/// columnCount. For example, row 2 with rowCount 3 fills rows 2 to 4 and sets maxRow to 5.
		/// </summary>
		public void SetRange(int row, int column, int rowCount, int columnCount, object value)
		{
			ExcelFormatting.EnsureSize(this.rows, row + rowCount);
			for (int i = 0; i < rowCount; i++)
			{
				ElementList cells = this.GetRow(row + i);
				if (cells == null)
				{
					cells = new ElementList();
					this.rows.InsertBefore(cells, row + i);
				}
				ExcelFormatting.EnsureSize(cells, column + columnCount);
				for (int j = 0; j < columnCount; j++)
				{
					cells.InsertBefore(value, column + j);
				}
			}
			if (row + rowCount > this.maxRow)
			{
				this.maxRow = row + rowCount;
			}
			if (row < this.minRow)
			{
				this.minRow = row;
			}
			if (column + columnCount > this.maxColumn)
			{
				this.maxColumn = column + columnCount;
			}
			if (column < this.minColumn)
			{
				this.minColumn = column;
			}
		}

		public void InsertColumns(int index, int count)
		{
			// Only rows that already reach past index get count nulls inserted there. Each row is
			// then trimmed to maxColumns, so cells pushed beyond the limit are dropped.
			for (int i = 0; i < this.rows.GetCount(); i++)
			{
				ElementList cells = this.GetRow(i);
				if (cells != null && index < cells.GetCount())
				{
					for (int j = 0; j < count; j++)
					{
						cells.InsertItem(null, index);
					}
					if (cells.GetCount() > this.maxColumns)
					{
						cells.TrimTo(this.maxColumns);
					}
				}
			}
			// The bounds shift only when the insertion is at or before maxColumn. For example,
			// with min 2 and max 5, inserting 2 columns at index 3 leaves min at 2 and makes max
			// 7.
			if (index <= this.maxColumn)
			{
				if (index <= this.minColumn)
				{
					this.minColumn += count;
				}
				this.maxColumn += count;
			}
		}

		public void InsertRows(int index, int count)
		{
			// Rows are inserted only when index is inside the row list; inserting past the end
			// changes nothing but the bounds.
			if (index < this.rows.GetCount())
			{
				for (int i = 0; i < count; i++)
				{
					this.rows.InsertItem(null, index);
				}
				if (this.rows.GetCount() > this.maxRows)
				{
					this.rows.TrimTo(this.maxRows);
				}
			}
			if (index <= this.maxRow)
			{
				if (index <= this.minRow)
				{
					this.minRow += count;
				}
				this.maxRow += count;
			}
		}

		public void RemoveColumns(int index, int count)
		{
			for (int i = 0; i < this.rows.GetCount(); i++)
			{
				ElementList cells = this.GetRow(i);
				if (cells != null && index < cells.GetCount())
				{
					for (int j = 0; j < count; j++)
					{
						// A row shorter than index + count loses only the cells it has; the loop
						// stops when the row runs out.
						if (index >= cells.GetCount())
						{
							break;
						}
						cells.RemoveAtIndex(index);
					}
				}
			}
			if (index <= this.maxColumn)
			{
				if (index <= this.minColumn)
				{
					// The bounds drop by count but are clamped to index. For example, with
					// maxColumn 5, removing 3 columns at index 4 gives 2, which is raised to 4.
					this.minColumn -= count;
					if (this.minColumn < index)
					{
						this.minColumn = index;
					}
				}
				this.maxColumn -= count;
				if (this.maxColumn < index)
				{
					this.maxColumn = index;
				}
			}
		}

		public void RemoveRows(int index, int count)
		{
			if (index < this.rows.GetCount())
			{
				for (int i = 0; i < count; i++)
				{
					if (index >= this.rows.GetCount())
					{
						break;
					}
					this.rows.RemoveAtIndex(index);
				}
			}
			// Here the bounds shift only when index is strictly below maxRow; the min and max
			// values are clamped to index as in RemoveColumns.
			if (index < this.maxRow)
			{
				if (index <= this.minRow)
				{
					this.minRow -= count;
					if (this.minRow < index)
					{
						this.minRow = index;
					}
				}
				this.maxRow -= count;
				if (this.maxRow < index)
				{
					this.maxRow = index;
				}
			}
		}

		public void ResetCursor()
		{
			this.cursorFirstRow = 0;
			this.cursorFirstColumn = 0;
			// The whole capacity becomes the scan window, so NextCell visits every stored cell.
			this.cursorLastRow = this.GetCapacity() - 1;
			this.cursorLastColumn = this.GetBlockSize() - 1;
			this.currentRow = this.cursorFirstRow;
			this.currentColumn = this.cursorFirstColumn;
		}

		public void LoadCursor(CellRange range)
		{
			this.cursorFirstRow = range.firstRow;
			this.cursorFirstColumn = range.firstColumn;
			this.cursorLastRow = range.lastRow;
			this.cursorLastColumn = range.lastColumn;
			this.currentRow = this.cursorFirstRow;
			this.currentColumn = this.cursorFirstColumn;
		}

		/// <summary>
		/// Scanning resumes from currentRow and currentColumn and skips missing rows and null
		/// cells. It is limited both by the stored list lengths and by the cursor's last row and
		/// column. cursorFirstColumn applies only when moving to a new row.
		/// </summary>
		public bool NextCell(int[] row, int[] column, object[] value)
		{
			object found = null;
			while (this.currentRow < this.rows.GetCount() && this.currentRow <= this.cursorLastRow)
			{
				ElementList cells = this.GetRow(this.currentRow);
				if (cells == null)
				{
					this.currentRow++;
					this.currentColumn = this.cursorFirstColumn;
					continue;
				}
				while (this.currentColumn < cells.GetCount() && this.currentColumn <= this.cursorLastColumn)
				{
					object cell = cells.GetItem(this.currentColumn);
					if (cell == null)
					{
						this.currentColumn++;
					}
					else
					{
						found = cell;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
				this.currentRow++;
				this.currentColumn = this.cursorFirstColumn;
			}
			// On a hit, the value and its position go into element 0 of each array and the column
			// advances past it, so the next call continues after this cell. On a miss the arrays
			// are left untouched.
			if (found != null)
			{
				value[0] = found;
				row[0] = this.currentRow;
				column[0] = this.currentColumn;
				this.currentColumn++;
			}
			return found != null;
		}

		public string GetReference()
		{
			if (this.maxRow >= 0 && this.maxColumn >= 0)
			{
				return ExcelFormatting.GetRangeName(this.minRow, this.minColumn, this.maxRow, this.maxColumn);
			}
			return "A1";
		}

		/// <summary>
		/// A row index beyond the list gives null; slots inside the list can also hold null for
		/// rows never written.
		/// </summary>
		private ElementList GetRow(int row)
		{
			if (row < this.rows.GetCount())
			{
				return (ElementList)this.rows.GetItem(row);
			}
			return null;
		}

		private object GetCell(ElementList cells, int column)
		{
			if (column < cells.GetCount())
			{
				return cells.GetItem(column);
			}
			return null;
		}
	}
}
