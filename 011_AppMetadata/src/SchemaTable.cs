/*
 * Defines the column-metadata table that column and view-column results are loaded into. It has
 * twenty-three named columns, a primary key on ColumnName, and defaults for size and flags. The
 * static name fields fix each column's name, several reusing SchemaTableColumn constants.
 * FindOrdinal looks a row up through that key, and GetRow reads a row by position.
 */
namespace App.Metadata
{
    using System;
    using System.Data;
    using System.Data.Common;

    internal class SchemaTable : DataTable
    {
        internal SchemaTable()
        {
            // The full layout exists once construction finishes, so every instance,
            // ViewColumnTable included, starts with the same columns.
            InitializeColumns();
        }

        /// <summary>
        /// The constructor already calls this; a second call throws because DataColumnCollection
        /// rejects duplicate column names.
        /// </summary>
        internal void InitializeColumns()
        {
            Columns.Add(new DataColumn(ColumnNameColumn, typeof(string)));
            Columns.Add(new DataColumn(ColumnOrdinalColumn, typeof(int)));
            Columns.Add(new DataColumn(TableNameColumn, typeof(string)));
            Columns.Add(new DataColumn(BaseServerNameColumn, typeof(string)));
            Columns.Add(new DataColumn(BaseSchemaNameColumn, typeof(string)));
            Columns.Add(new DataColumn(BaseCatalogNameColumn, typeof(string)));
            Columns.Add(new DataColumn(BaseTableNameColumn, typeof(string)));
            Columns.Add(new DataColumn(BaseColumnNameColumn, typeof(string)));
            Columns.Add(new DataColumn(IsAutoIncrementColumn, typeof(bool)));
            Columns.Add(new DataColumn(ColumnSizeColumn, typeof(int)));
            Columns.Add(new DataColumn(IsUniqueColumn, typeof(bool)));
            Columns.Add(new DataColumn(IsLongColumn, typeof(bool)));
            Columns.Add(new DataColumn(IsKeyColumn, typeof(bool)));
            Columns.Add(new DataColumn(IsRowVersionColumn, typeof(bool)));
            Columns.Add(new DataColumn(DataTypeColumn, typeof(Type)));
            Columns.Add(new DataColumn(NonVersionedProviderTypeColumn, typeof(Type)));
            Columns.Add(new DataColumn(AllowDBNullColumn, typeof(bool)));
            Columns.Add(new DataColumn(ProviderTypeColumn, typeof(Type)));
            Columns.Add(new DataColumn(IsExpressionColumn, typeof(bool)));
            Columns.Add(new DataColumn(IsHiddenColumn, typeof(bool)));
            Columns.Add(new DataColumn(IsReadOnlyColumn, typeof(bool)));
            Columns.Add(new DataColumn(DescriptionColumn, typeof(string)));
            Columns.Add(new DataColumn(CompactDataTypeColumn, typeof(int)));
            // With ColumnName as the primary key, adding two rows with the same column name raises
            // a ConstraintException, and Rows.Find can locate rows by name.
            DataColumn[] dc = new DataColumn[1];
            dc[0] = Columns[ColumnNameColumn];
            PrimaryKey = dc;
            // Defaults apply to any value not supplied when a row is added: ColumnSize is 2000,
            // AllowDBNull and IsReadOnly are true, and every other flag set here is false.
            Columns[ColumnSizeColumn].DefaultValue = (int)2000;
            Columns[IsKeyColumn].DefaultValue = (bool)false;
            Columns[IsLongColumn].DefaultValue = (bool)false;
            Columns[IsExpressionColumn].DefaultValue = (bool)false;
            Columns[IsRowVersionColumn].DefaultValue = (bool)false;
            Columns[IsHiddenColumn].DefaultValue = (bool)false;
            Columns[IsUniqueColumn].DefaultValue = (bool)false;
            Columns[AllowDBNullColumn].DefaultValue = (bool)true;
            Columns[IsReadOnlyColumn].DefaultValue = (bool)true;
            Columns[IsAutoIncrementColumn].DefaultValue = (bool)false;
        }

        public int FindOrdinal(string columnName)
        {
            // Rows.Find needs a primary key; on an instance whose PrimaryKey was cleared, as
            // GetColumns does, it throws MissingPrimaryKeyException.
            DataRow dr = Rows.Find(columnName);
            int i;
            if (dr == null)
            {
                // -1 means no row has that name. For example, FindOrdinal("Id") returns -1 with no
                // Id row, and 3 when the Id row's ColumnOrdinal is 3.
                i = -1;
            }
            else
            {
                i = (int)dr[ColumnOrdinalColumn];
            }

            return i;
        }

        public DataRow GetRow(int index)
        {
            DataRow dr;
            // Negative indexes and indexes above Rows.Count raise IndexOutOfRangeException before
            // the row collection is read.
            if (index < 0 || index > Rows.Count)
            {
                throw new System.IndexOutOfRangeException();
            }

            dr = Rows[index];
            return dr;
        }

        /// <summary>
        /// Static readonly fields are set before any instance constructor runs, so
        /// InitializeColumns can use them even though they are declared after it.
        /// </summary>
        public static readonly String TableNameColumn = "TableName";
        public static readonly String BaseServerNameColumn = "BaseServerName";
        public static readonly String BaseSchemaNameColumn = "BaseSchemaName";
        public static readonly String BaseCatalogNameColumn = "BaseCatalogName";
        public static readonly String BaseTableNameColumn = "BaseTableName";
        /// <summary>
        /// Names taken from SchemaTableColumn match the standard ADO.NET schema-table columns; the
        /// others in this list are literal strings.
        /// </summary>
        public static readonly String ColumnNameColumn = SchemaTableColumn.ColumnName;
        public static readonly String BaseColumnNameColumn = "BaseColumnName";
        public static readonly String ColumnOrdinalColumn = SchemaTableColumn.ColumnOrdinal;
        public static readonly String DataTypeColumn = SchemaTableColumn.DataType;
        public static readonly String ProviderTypeColumn = SchemaTableColumn.ProviderType;
        public static readonly String NonVersionedProviderTypeColumn = SchemaTableColumn.NonVersionedProviderType;
        public static readonly String CompactDataTypeColumn = "CompactDataType";
        public static readonly String ColumnSizeColumn = SchemaTableColumn.ColumnSize;
        public static readonly String DescriptionColumn = "Description";
        public static readonly String IsLongColumn = SchemaTableColumn.IsLong;
        public static readonly String IsKeyColumn = SchemaTableColumn.IsKey;
        public static readonly String IsUniqueColumn = SchemaTableColumn.IsUnique;
        public static readonly String IsRowVersionColumn = "IsRowVersion";
        public static readonly String IsExpressionColumn = SchemaTableColumn.IsExpression;
        public static readonly String IsHiddenColumn = "IsHidden";
        public static readonly String AllowDBNullColumn = SchemaTableColumn.AllowDBNull;
        public static readonly String IsReadOnlyColumn = "IsReadOnly";
        public static readonly String IsAutoIncrementColumn = "IsAutoIncrement";
    }
}
