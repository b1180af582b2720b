/*
 * Describes a rectangular block of cells on one sheet by zero-based first and last row and column,
 * built from numbers or from a reference string. Both constructors go through Init, which orders
 * each pair so first never exceeds last; Contains and ToString rely on that order.
 * CellRange.Invalid has -1 for every bound and a null sheet.
 */
using System;

namespace App.Metadata
{
	internal sealed class CellRange
	{
		public static CellRange Invalid = new CellRange(null, -1, -1, -1, -1);

		private Worksheet sheet;
		private int firstRow = -1;
		private int firstCol = -1;
		private int lastRow = -1;
		private int lastCol = -1;

		public CellRange(Worksheet sheet, int firstRow, int firstCol, int lastRow, int lastCol)
		{
			this.Init(sheet, firstRow, firstCol, lastRow, lastCol);
		}

		/// <summary>
		/// Splits reference at its first colon into two corner texts; without a colon the same text
		/// is both corners, giving a single-cell range. Values read back from the one-element
		/// arrays after the StringUtil.e calls become the corners.
		/// </summary>
		public CellRange(Worksheet sheet, string reference)
		{
			int index = -1;
			string text = null;
			string text2 = null;
			if (((index = reference.IndexOf(":")) != -1))
			{
				text = StringHelper.L(reference, 0, index);
				text2 = StringHelper.uS(reference, (index + 1));
			}
			else {
				text = (text2 = reference);
			}
			int[] startRow = new int[1];
			int[] startCol = new int[1];
			int[] endRow = new int[1];
			int[] endCol = new int[1];
			StringUtil.e(text, startRow, startCol);
			StringUtil.e(text2, endRow, endCol);
			this.Init(sheet, startRow[0], startCol[0], endRow[0], endCol[0]);
		}

		/// <summary>
		/// Swaps each reversed pair; e.g. rows 5 and 1 become firstRow 1 and lastRow 5, so the same
		/// cells are covered whichever corners were given.
		/// </summary>
		private void Init(Worksheet sheet, int firstRow, int firstCol, int lastRow, int lastCol)
		{
			this.sheet = sheet;
			this.firstRow = firstRow;
			this.firstCol = firstCol;
			this.lastRow = lastRow;
			this.lastCol = lastCol;
			// Swap values
			int num;
			if ((this.firstRow > this.lastRow))
			{
				num = this.firstRow;
				this.firstRow = this.lastRow;
				this.lastRow = num;
			}
			if ((this.firstCol > this.lastCol))
			{
				num = this.firstCol;
				this.firstCol = this.lastCol;
				this.lastCol = num;
			}
		}

		/// <summary>
		/// True only for the same sheet object, compared by reference, and a cell within the
		/// inclusive bounds.
		/// </summary>
		public bool Contains(Worksheet target, int rowIndex, int colIndex)
		{
			bool flag = (((((sheet == target) && (rowIndex >= firstRow)) && ((rowIndex <= this.lastRow) && (colIndex >= this.firstCol))) && (colIndex <= this.lastCol)));
			return flag;
		}

		public Worksheet GetSheet()
		{
			Worksheet ptr = sheet;
			return sheet;
		}

		public int GetFirstCol()
		{
			int num = firstRow;
			return firstRow;
		}

		public int GetFirstRow()
		{
			int num = firstCol;
			return firstCol;
		}

		public int GetLastCol()
		{
			int num = lastRow;
			return lastRow;
		}

		public int GetLastRow()
		{
			int num = lastCol;
			return lastCol;
		}

		public int GetColCount()
		{
			int num = (lastRow - firstRow + 1);
			return (this.lastRow - firstRow + 1);
		}

		public int GetRowCount()
		{
			int num = (lastCol - firstCol + 1);
			return (lastCol - firstCol + 1);
		}

		/// <summary>
		/// Prefixes the sheet's NY() text and an exclamation mark when a sheet is set; sheetless
		/// ranges give just the ToString text.
		/// </summary>
		public string ToReference()
		{
			TextBuilder builder = new TextBuilder();
			if ((sheet != null))
			{
				builder.uk(sheet.NY());
				builder.uk("!");
			}
			builder.uk(ToString());
			string str = builder.Nq();
			return str;
		}

		/// <summary>
		/// Always writes both corners with a colon, even for a single cell, using one-based row
		/// numbers.
		/// </summary>
		public override string ToString()
		{
			TextBuilder builder = new TextBuilder();
			builder.uk(StringUtil.ub(firstCol)).uk((object)(firstRow + 1)).uk(":").uk(StringUtil.ub(lastCol)).uk((object)(lastRow + 1));
			string str = builder.Nq();
			return str;
		}

		/// <summary>
		/// Equality looks only at the four bounds; the sheet is not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			CellRange other;
			bool flag;
			if ((obj == null))
			{
				flag = false;
				return false;
			}
			else {
				if (!(obj is CellRange))
				{
					flag = false;
				}
				else {
					other = (CellRange)obj;
					flag = ((((other.GetFirstCol() == firstRow) && (other.GetLastCol() == lastRow)) && (other.GetFirstRow() == firstCol)) && (other.GetLastRow() == lastCol));
				}
			}
			return flag;
		}
	}
}
