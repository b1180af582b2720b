/*
 * A DataTable shaped like an ADO.NET command schema table. The constructor adds 23 typed columns,
 * keys the table on ColumnName and sets defaults for the size and flag columns. GetOrdinal reads a
 * column's ordinal through that key, and GetRowAt returns a row by its position in Rows.
 * GetColumns and GetViewColumns in the connection base pass instances to QueryTable as the table
 * to fill.
 */
using System;
using System.Data.Common;
using System.Data;

namespace App.Archiving
{
	/// <summary>
	/// Represents the schema table of a command.
	/// </summary>
	internal class SchemaTable : DataTable
	{
		/// <summary>
		/// Column names; those assigned from SchemaTableColumn reuse the framework's standard
		/// names, and the rest are literal strings.
		/// </summary>
		public static readonly string TableNameColumn = "TableName";
		public static readonly string BaseServerNameColumn = "BaseServerName";
		public static readonly string BaseSchemaNameColumn = "BaseSchemaName";
		public static readonly string BaseCatalogNameColumn = "BaseCatalogName";
		public static readonly string BaseTableNameColumn = "BaseTableName";
		public static readonly string ColumnNameColumn = SchemaTableColumn.ColumnName;
		public static readonly string BaseColumnNameColumn = "BaseColumnName";
		public static readonly string ColumnOrdinalColumn = SchemaTableColumn.ColumnOrdinal;
		public static readonly string DataTypeColumn = SchemaTableColumn.DataType;
		public static readonly string ProviderTypeColumn = SchemaTableColumn.ProviderType;
		public static readonly string NonVersionedProviderTypeColumn = SchemaTableColumn.NonVersionedProviderType;
		public static readonly string CompactDataTypeColumn = "CompactDataType";
		public static readonly string ColumnSizeColumn = SchemaTableColumn.ColumnSize;
		public static readonly string DescriptionColumn = "Description";
		public static readonly string IsLongColumn = SchemaTableColumn.IsLong;
		public static readonly string IsKeyColumn = SchemaTableColumn.IsKey;
		public static readonly string IsUniqueColumn = SchemaTableColumn.IsUnique;
		public static readonly string IsRowVersionColumn = "IsRowVersion";
		public static readonly string IsExpressionColumn = SchemaTableColumn.IsExpression;
		public static readonly string IsHiddenColumn = "IsHidden";
		public static readonly string AllowDBNullColumn = SchemaTableColumn.AllowDBNull;
		public static readonly string IsReadOnlyColumn = "IsReadOnly";
		public static readonly string IsAutoIncrementColumn = "IsAutoIncrement";

		internal SchemaTable()
		{
			BuildColumns();
		}

		/// <summary>
		/// Calling this a second time throws DuplicateNameException, because Columns.Add rejects a
		/// column name that is already present.
		/// </summary>
		internal void BuildColumns()
		{
			this.Columns.Add(new DataColumn( ColumnNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( ColumnOrdinalColumn, typeof(int)));
			this.Columns.Add(new DataColumn( TableNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( BaseServerNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( BaseSchemaNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( BaseCatalogNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( BaseTableNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( BaseColumnNameColumn, typeof(string)));
			this.Columns.Add(new DataColumn( IsAutoIncrementColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( ColumnSizeColumn, typeof(int)));
			this.Columns.Add(new DataColumn( IsUniqueColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( IsLongColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( IsKeyColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( IsRowVersionColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( DataTypeColumn, typeof(Type)));
			this.Columns.Add(new DataColumn( NonVersionedProviderTypeColumn, typeof(Type)));
			this.Columns.Add(new DataColumn( AllowDBNullColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( ProviderTypeColumn, typeof(Type)));
			this.Columns.Add(new DataColumn( IsExpressionColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( IsHiddenColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( IsReadOnlyColumn, typeof(bool)));
			this.Columns.Add(new DataColumn( DescriptionColumn, typeof(string)));
			this.Columns.Add(new DataColumn( CompactDataTypeColumn, typeof(Int32)));

			// The key makes ColumnName unique and non-null, so adding a second row with the same
			// name throws ConstraintException. Rows.Find in GetOrdinal searches this key, and
			// GetColumns clears it.
			PrimaryKey = new DataColumn[]{Columns[ColumnNameColumn]};

			// Set defaults
			Columns[ColumnSizeColumn].DefaultValue = 2000;
			Columns[IsKeyColumn].DefaultValue = false;
			Columns[IsLongColumn].DefaultValue = false;
			Columns[IsExpressionColumn].DefaultValue = false;
			Columns[IsRowVersionColumn].DefaultValue = false;
			Columns[IsHiddenColumn].DefaultValue = false;
			Columns[IsUniqueColumn].DefaultValue = false;
			Columns[IsReadOnlyColumn].DefaultValue = true;
			Columns[AllowDBNullColumn].DefaultValue = true;
			Columns[IsAutoIncrementColumn].DefaultValue = false;
		}

		public int GetOrdinal(string columnName)
		{
			int result;
			// Find looks up ColumnName through the primary key and throws
			// MissingPrimaryKeyException when the key has been cleared; a name with no row returns
			// -1.
			DataRow row = this.Rows.Find(columnName);

			if (row == null)
			{
				result = -1;
			}
			else
			{
				// The cast throws InvalidCastException if the matched row's ColumnOrdinal is
				// DBNull.
				result = (int)row[ColumnOrdinalColumn];
			}

			return result;
		}

		public DataRow GetRowAt(int ordinal)
		{
			DataRow result;

			// The argument is a position in Rows, not a ColumnOrdinal value; with 3 rows only 0 to
			// 2 pass, and anything else throws IndexOutOfRangeException.
			if (ordinal < 0 || ordinal >= this.Rows.Count)
			{
				throw new IndexOutOfRangeException();
			}

			result = this.Rows[ordinal];
			return result;
		}
	}
}
