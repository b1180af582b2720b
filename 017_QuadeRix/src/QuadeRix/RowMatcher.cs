/*
 * Looks up the sheets of a WorkbookDocument either by their own sheet index (called key here) or
 * by case-insensitive name, using a linear scan of GetSheet each time. It then reads, writes or
 * retypes cells on the matching sheet. Also holds the nested Buffer record and a static
 * OperatingSystem platform helper.
 */
namespace QuadeRix
{
	internal sealed class RowMatcher
	{
		/// <summary>The platform of an operating system; the last two arguments are not used.</summary>
		internal static System.PlatformID q<T0>(T0 os, int key1, int key2) where T0 : class
		{
			return ((System.OperatingSystem)(object)os).Platform;
		}

		private WorkbookDocument workbook;

		public RowMatcher(WorkbookDocument workbook)
		{
			this.workbook = workbook;
		}

		public int IndexOfName(string name)
		{
			// The returned value is the sheet's own GetSheetIndex, not the loop position, and -1
			// means no name matched.
			for (int i = 0; i < this.workbook.GetSheetCount(); i++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(name, this.workbook.GetSheet(i).GetSheetName()))
				{
					return this.workbook.GetSheet(i).GetSheetIndex();
				}
			}
			return -1;
		}

		// The sheet and the cell value of a sheet index, as the formula engine calls them.
		public Worksheet j(int key) { return FindRowByKey(key); }

		public object I(int key, int row, int column) { return GetValueAt(key, row, column); }

		public int S(string name) { return IndexOfName(name); }

		public Worksheet FindRowByKey(int key)
		{
			for (int i = 0; i < this.workbook.GetSheetCount(); i++)
			{
				if (this.workbook.GetSheet(i).GetSheetIndex() == key)
				{
					return this.workbook.GetSheet(i);
				}
			}
			return null;
		}

		public string GetNameByKey(int key)
		{
			for (int i = 0; i < this.workbook.GetSheetCount(); i++)
			{
				if (this.workbook.GetSheet(i).GetSheetIndex() == key)
				{
					// The name is read by loop position through workbook.GetSheetName(i); an
					// unknown key gives "".
					return this.workbook.GetSheetName(i);
				}
			}
			return "";
		}

		public object GetValueAt(int key, int row, int column)
		{
			for (int i = 0; i < this.workbook.GetSheetCount(); i++)
			{
				Worksheet sheet = this.workbook.GetSheet(i);
				if (sheet.GetSheetIndex() == key)
				{
					object value = sheet.GetCellValue(row, column);
					int type = sheet.GetStyleIndex(row, column);
					// Conversion is attempted only for a non-null value whose style index is 1.
					// For example, "3.5" becomes the double 3.5, while a string that fails
					// TryParseDouble comes back as it is. An unknown key returns null.
					if (value == null || type != 1)
					{
						return value;
					}
					double[] number = new double[1];
					if (ExcelFormatting.TryParseDouble((string)value, number))
					{
						return number[0];
					}
					return value;
				}
			}
			return null;
		}

		public void SetCellValue(int key, int row, int column, string value)
		{
			// There is no break, so every sheet that carries the key is updated, and the same
			// holds for SetCellRange.
			for (int i = 0; i < this.workbook.GetSheetCount(); i++)
			{
				Worksheet sheet = this.workbook.GetSheet(i);
				if (sheet.GetSheetIndex() == key)
				{
					sheet.SetCellValue(row, column, value);
				}
			}
		}

		public void SetCellRange(int key, int row, int column, int type)
		{
			for (int i = 0; i < this.workbook.GetSheetCount(); i++)
			{
				Worksheet sheet = this.workbook.GetSheet(i);
				if (sheet.GetSheetIndex() == key)
				{
					sheet.SetCellType(row, column, type);
				}
			}
		}

		internal sealed class Buffer
		{
			internal uint[] codes;

			internal int count;

			internal byte[] data;

			internal uint checksum;

			internal bool isFinal;
		}

		internal static System.PlatformID GetPlatform<T0>(T0 system, int key1, int key2) where T0 : class
		{
			return ((System.OperatingSystem)(object)system).Platform;
		}
	}
}
