/*
 * A DataResult over rows held in memory. The columnNames array fixes which fields exist and their
 * order, and each row in the InsertionSortList is a TypedTable keyed by the lower-cased column
 * name. A cursor that starts at -1 is advanced by Read, and GetValue finds the current row by
 * position and then the column by its lower-cased name. GetStringValue returns the column name
 * itself, and that is the name DbHelper.CountRows matches against COUNT and OutputRowsWithCount
 * uses for outputs.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class RowReader : DataResult
	{
		private string[] columnNames;
		/// <summary>
		/// Holds the current row index in Count, where -1 means before the first row or after the
		/// last.
		/// </summary>
		private MacData.MacState cursor;
		public RowReader(string[] a, InsertionSortList c)
		{
			this.cursor = new MacData.MacState();
			this.columnNames = null;
			this.schema = null;

			int y = -1;
			this.cursor.Count = y;

			this.columnNames = a;

			this.schema = c;

			int m = -1;
			this.cursor.Count = m;
		}

		/// <summary>
		/// Moves to the next row; returns false when there are no more rows.
		/// </summary>
		/// <returns></returns>
		public override bool Read()
		{
			bool result;
			// Each call advances the cursor. Past the last row, or with no rows list, the cursor
			// resets to -1 and the call returns false, so a further Read starts over at row 0.
			int num = this.cursor.Count + 1;
			this.cursor.Count = num;
			bool flag = this.schema == null || this.cursor.Count >= this.schema.GetCount();
			if (flag)
			{
				int num2 = -1;
				this.cursor.Count = num2;
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Gets the number of columns.
		/// </summary>
		/// <returns></returns>
		public override int GetFieldCount()
		{
			int result;
			bool flag = this.columnNames != null;
			if (flag)
			{
				result = this.columnNames.Length;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public override string GetStringValue(int a)
		{
			bool flag = a > -1 && a < this.columnNames.Length;
			if (!flag)
			{
				throw new Exception("index");
			}
			return this.columnNames[a] as string;
		}

		/// <summary>
		/// Gets the value of the column at the given index from the current row.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public override object GetValue(int a)
		{
			// The checks run in order: index range, a current row (cursor not -1), cursor inside
			// the row count, a non-null row, and a non-empty column name. The lookup then uses the
			// lower-cased name, so column "Name" reads key "name".
			bool flag = a <= -1 || a >= this.columnNames.Length;
			if (flag)
			{
				throw new Exception("index");
			}
			flag = this.cursor.Count == -1 || this.schema == null;
			if (flag)
			{
				throw new Exception("Invalid seek.");
			}
			flag = this.cursor.Count >= this.schema.GetCount();
			if (flag)
			{
				throw new Exception("seek");
			}
			TypedTable<string, object> row = (TypedTable<string, object>)this.schema.GetItem(this.cursor.Count);
			flag = row == null;
			if (flag)
			{
				throw new Exception("Row is null.");
			}
			object obj = this.columnNames[a];
			flag = !FileUtils.IsNullOrEmpty(obj as string);
			object result;
			if (flag)
			{
				object convert = FileUtils.ToLowerCase(obj as string);
				flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(row, convert, 600, 'ȃ');
				if (flag)
				{
					result = row.Get(convert as string);
				}
				else
				{
					throw new Exception("The column '" + (obj as string) + "' can't be found.");
				}
			}
			else
			{
				throw new Exception("The column name is null.");
			}
			return result;
		}

		public override string GetFieldName(int a)
		{
			// Returns the current row's value for the column, cast to string, so it needs a
			// positioned cursor; a non-string value throws InvalidCastException.
			string result = (string)((this.GetValue(a)));
			return (string)result;
		}

		/// <summary>
		/// Get the column data types.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>  
		public override string GetFieldTypeName(int a)
		{
			// Every column reports String, whatever its stored values are.
			string text = "String";
			return text as string;
		}
	}
}
