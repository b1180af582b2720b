using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// One row of a ResultTable: its column values (DbColumn) and, for a row read from the
	/// library or set whole, its raw bytes.
	/// </summary>
	internal sealed class TableRow
	{
		private ElementList values;
		internal byte[] Raw;

		public TableRow()
		{
			values = new ElementList();
		}

		public TableRow(ElementList values)
		{
			this.values = values;
		}

		public TableRow(ElementList values, byte[] raw)
		{
			this.values = values;
			Raw = raw;
		}

		public ElementList GetValues()
		{
			return values;
		}

		private DbColumn Find(string name)
		{
			for (int i = 0; i < values.GetCount(); i++)
			{
				DbColumn column = (DbColumn)values[i];
				if (column.GetName() == name)
				{
					return column;
				}
			}
			throw new ConnectionException(RfcConnection.ErrorTableIndexRange, "Field '" + name + "' not found.");
		}

		/// <summary>The text of the named column.</summary>
		public string GetText(string name)
		{
			return Find(name).GetDataString();
		}

		/// <summary>The bytes of the named column.</summary>
		public byte[] GetData(string name)
		{
			return Find(name).GetData();
		}

		public byte[] GetData(int index)
		{
			return ((DbColumn)values[index]).GetData();
		}

		/// <summary>The width of a column in bytes.</summary>
		public int GetWidth(int index)
		{
			return ((DbColumn)values[index]).GetSize();
		}

		/// <summary>Removes the columns.</summary>
		public void Clear()
		{
			values = new ElementList();
			Raw = null;
		}

		/// <summary>Adds a column description: name, width, type code, decimals and offset.</summary>
		public void AddColumn(string name, int length, int type, int decimals, int offset)
		{
			DbColumn column = new DbColumn(name, length, type, decimals, offset, length, false);
			column.SetIndex(values.GetCount());
			values.AddItem(column);
		}

		/// <summary>The decimals of a column description.</summary>
		public int GetDecimals(int index)
		{
			return ((DbColumn)values[index]).Format;
		}

		/// <summary>Sets a column's bytes; the row's raw bytes are rebuilt from the columns.</summary>
		public void SetData(int index, byte[] data)
		{
			((DbColumn)values[index]).SetRawBytes(data);
			Raw = null;
		}
	}
}
