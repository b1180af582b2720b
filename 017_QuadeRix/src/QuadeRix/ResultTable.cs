using System;
using System.Text;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// An internal table of an SAP function: its name, the structure it is built from, the fixed
	/// row width, the columns (name, offset, width, type) and the rows, each kept as a TableRow
	/// of column values.
	/// </summary>
	internal sealed class ResultTable
	{
		private string name = "";
		private string structureName = "";
		private int rowLength;
		private bool isUnicode;
		private int intType;
		private bool fireRows;
		private ElementList columns = new ElementList();
		private ElementList rows = new ElementList();

		/// <summary>The column type code of an ABAP type letter, as DbColumn and BusMessage use them.</summary>
		public static int TypeCodeOf(char type)
		{
			switch (type)
			{
				case 'C': return 0;
				case 'D': return 1;
				case 'P': return 2;
				case 'T': return 3;
				case 'X': return 4;
				case 'N': return 6;
				case 'F': return 7;
				case 'I': return 8;
				case 's': return 9;
				case 'b': return 10;
				case 'g': return 29;
				case 'y': return 30;
				default: return 0;
			}
		}

		public void SetFireRows(bool fire)
		{
			fireRows = fire;
		}

		public void SetUnicode(bool unicode)
		{
			isUnicode = unicode;
		}

		public void SetIntegerOrder(int integerOrder)
		{
			intType = integerOrder;
		}

		public void SetName(string tableName)
		{
			name = tableName;
		}

		public string GetName()
		{
			return name;
		}

		public void SetStructureName(string structure)
		{
			structureName = structure;
		}

		public int GetRowCount()
		{
			return rows.GetCount();
		}

		public void SetRowLength(int length)
		{
			rowLength = length;
		}

		public int GetRowLength()
		{
			return rowLength;
		}

		/// <summary>Adds a column; the type letter gives its conversion.</summary>
		public void AddColumn(string columnName, int offset, int length, char type)
		{
			AddColumn(columnName, offset, length, 0, type, "");
		}

		public void AddColumn(string columnName, int offset, int length, int decimals, char type, string text)
		{
			DbColumn column = new DbColumn(columnName, length, TypeCodeOf(type), type == 'P' ? decimals : intType, offset, length, isUnicode);
			column.SetIndex(columns.GetCount());
			columns.AddItem(column);
		}

		/// <summary>Clears the rows.</summary>
		public void ClearRows()
		{
			rows = new ElementList();
		}

		/// <summary>Adds a blank row.</summary>
		public void AddBlankRow()
		{
			rows.AddItem(new TableRow(NewColumns()));
		}

		/// <summary>Sets the row count: surplus rows are dropped, missing ones added blank.</summary>
		public void SetRowCount(int count)
		{
			while (rows.GetCount() > count)
			{
				rows.RemoveAt(rows.GetCount() - 1);
			}
			while (rows.GetCount() < count)
			{
				AddBlankRow();
			}
		}

		/// <summary>Checks that the row exists.</summary>
		public void CheckRowIndex(int row)
		{
			if (row < 0 || row >= rows.GetCount())
			{
				throw new ConnectionException(RfcConnection.ErrorTableIndexRange, "Row index out of range.");
			}
		}

		/// <summary>Adds a row from its raw bytes; convert decodes the column values.</summary>
		public void AddRow(byte[] data, SapRfcNative connection, bool fire, bool convert)
		{
			if (convert)
			{
				AddConvertedRow(data, connection);
				return;
			}
			ElementList values = new ElementList();
			for (int i = 0; i < columns.GetCount(); i++)
			{
				DbColumn column = (DbColumn)columns[i];
				int offset = Math.Min(column.GetOffset(), data.Length);
				int length = Math.Min(column.GetSize(), data.Length - offset);
				byte[] part = new byte[length];
				Array.Copy(data, offset, part, 0, length);
				values.AddItem(new DbColumn(column.GetName(), column.GetMaxLength(), column.GetColumnType(), column.Format, column.GetOffset(), column.GetSize(), isUnicode, part, connection, false));
			}
			rows.AddItem(new TableRow(values, data));
		}

		/// <summary>Escapes a value for the XML of a SOAP call.</summary>
		public static void EscapeXml(TextBuffer2 value)
		{
			value.Set(System.Security.SecurityElement.Escape(value.GetText()));
		}

		/// <summary>A SOAP date (2024-01-31) in the RFC form (20240131).</summary>
		public static void SoapDateToRfc(TextBuffer2 value)
		{
			value.Set(value.GetText().Replace("-", ""));
		}

		/// <summary>A SOAP time (13:45:00) in the RFC form (134500).</summary>
		public static void SoapTimeToRfc(TextBuffer2 value)
		{
			value.Set(value.GetText().Replace(":", ""));
		}

		public TableRow GetRow(int row)
		{
			return (TableRow)rows[row];
		}

		/// <summary>Adds a row from its raw bytes, cut into the columns by offset and width.</summary>
		public void AddConvertedRow(byte[] data, SapRfcNative connection)
		{
			ElementList values = new ElementList();
			for (int i = 0; i < columns.GetCount(); i++)
			{
				DbColumn column = (DbColumn)columns[i];
				int offset = Math.Min(column.GetOffset(), data.Length);
				int length = Math.Min(column.GetSize(), data.Length - offset);
				byte[] part = new byte[length];
				Array.Copy(data, offset, part, 0, length);
				values.AddItem(new DbColumn(column.GetName(), column.GetMaxLength(), column.GetColumnType(), column.Format, column.GetOffset(), column.GetSize(), isUnicode, part, connection, true));
			}
			rows.AddItem(new TableRow(values, data));
		}

		/// <summary>The raw bytes of a row: the bytes it came with, or its columns laid out by offset.</summary>
		public byte[] GetRowBytes(int row, SapRfcNative connection)
		{
			TableRow tableRow = GetRow(row);
			if (tableRow.Raw != null)
			{
				return tableRow.Raw;
			}
			byte[] data = new byte[rowLength];
			byte[] blank = EndianConverter.GetStringBytes(" ", isUnicode);
			for (int i = 0; i + blank.Length <= data.Length; i += blank.Length)
			{
				Array.Copy(blank, 0, data, i, blank.Length);
			}
			for (int i = 0; i < columns.GetCount() && i < tableRow.GetValues().GetCount(); i++)
			{
				DbColumn column = (DbColumn)columns[i];
				byte[] value = tableRow.GetData(i);
				if (column.GetColumnType() == 0 || column.GetColumnType() == 6 || column.GetColumnType() == 1 || column.GetColumnType() == 3)
				{
					value = EndianConverter.GetStringBytes(Encoding.Default.GetString(value), isUnicode);
				}
				int length = Math.Min(value.Length, Math.Min(column.GetSize(), data.Length - column.GetOffset()));
				if (length > 0)
				{
					Array.Copy(value, 0, data, column.GetOffset(), length);
				}
			}
			return data;
		}

		public void SetRow(int row, byte[] data)
		{
			TableRow tableRow = GetRow(row);
			tableRow.Raw = data;
		}

		/// <summary>The column definitions, without values.</summary>
		public ElementList GetColumns()
		{
			return columns;
		}

		/// <summary>The columns holding the values of one row.</summary>
		public ElementList GetColumns(int row, SapRfcNative connection)
		{
			return GetRow(row).GetValues();
		}

		private ElementList NewColumns()
		{
			ElementList values = new ElementList();
			for (int i = 0; i < columns.GetCount(); i++)
			{
				DbColumn column = (DbColumn)columns[i];
				values.AddItem(new DbColumn(column.GetName(), column.GetMaxLength(), column.GetColumnType(), column.Format, column.GetOffset(), column.GetSize(), isUnicode));
			}
			return values;
		}

		/// <summary>Adds a column by its type code (as TypeCodeOf gives it for an ABAP type letter).</summary>
		public void AddColumnOfType(string columnName, int offset, int length, int decimals, int type, string text)
		{
			DbColumn column = new DbColumn(columnName, length, type, type == 2 ? decimals : intType, offset, length, isUnicode);
			column.SetIndex(columns.GetCount());
			columns.AddItem(column);
		}
		
		/// <summary>
		/// The SOAP value of the table: one item element per row, or for a structure (table false) the
		/// columns of the first row. trim drops the trailing blanks of the values.
		/// </summary>
		public void AppendSoapValue(TextBuffer2 value, bool table, RfcConnection connection, bool trim)
		{
			if (table)
			{
				AppendSoapRows(value, connection, trim);
			}
			else if (rows.GetCount() > 0)
			{
				AppendColumns(value, GetRow(0), trim);
			}
		}
		
		/// <summary>The rows as SOAP item elements, each holding one element per column.</summary>
		public void AppendSoapRows(TextBuffer2 value, RfcConnection connection, bool trim)
		{
			for (int i = 0; i < rows.GetCount(); i++)
			{
				value.Append("<item>");
				AppendColumns(value, GetRow(i), trim);
				value.Append("</item>");
			}
		}
		
		private static void AppendColumns(TextBuffer2 value, TableRow row, bool trim)
		{
			ElementList values = row.GetValues();
			for (int i = 0; i < values.GetCount(); i++)
			{
				DbColumn column = (DbColumn)values[i];
				string text = column.GetDataString();
				if (trim)
				{
					text = text.TrimEnd(' ');
				}
				value.Append("<").Append(column.GetName()).Append(">").Append(System.Security.SecurityElement.Escape(text)).Append("</").Append(column.GetName()).Append(">");
			}
		}
		
		/// <summary>
		/// Reads the rows of the table from the SOAP reply, the return value named as the table: its
		/// item elements, or for a structure (table false) the element itself as one row. convert turns
		/// SOAP dates and times into the RFC forms (SoapDateToRfc, SoapTimeToRfc).
		/// </summary>
		public void ReadSoapRows(ISoapClientEngine engine, bool table, bool convert)
		{
			System.Xml.XmlElement element = ((TraceWriter)engine).ReturnElement(name);
			if (element == null)
			{
				return;
			}
			ClearRows();
			if (!table)
			{
				ReadRow(element, convert);
				return;
			}
			foreach (System.Xml.XmlNode item in element.ChildNodes)
			{
				if (item is System.Xml.XmlElement)
				{
					ReadRow(item, convert);
				}
			}
		}
		
		/// <summary>Reads the rows of the table parameter from the SOAP reply (see ReadSoapRows).</summary>
		public void ReadSoapTable(ISoapClientEngine engine, bool convert)
		{
			ReadSoapRows(engine, true, convert);
		}
		
		private void ReadRow(System.Xml.XmlNode item, bool convert)
		{
			AddBlankRow();
			ElementList values = GetRow(rows.GetCount() - 1).GetValues();
			for (int i = 0; i < values.GetCount(); i++)
			{
				DbColumn column = (DbColumn)values[i];
				System.Xml.XmlNode field = null;
				foreach (System.Xml.XmlNode child in item.ChildNodes)
				{
					if (child is System.Xml.XmlElement && child.LocalName == column.GetName())
					{
						field = child;
						break;
					}
				}
				if (field == null)
				{
					continue;
				}
				TextBuffer2 text = new TextBuffer2();
				text.Set(field.InnerText);
				if (convert && column.GetColumnType() == 1)
				{
					SoapDateToRfc(text);
				}
				else if (convert && column.GetColumnType() == 3)
				{
					SoapTimeToRfc(text);
				}
				column.SetDataFromString(text.GetText());
			}
		}
		public string GetStructureName()
		{
			return structureName;
		}
	}
}
