/*
 * Defines a schema-describing DataTable and several RecordSource implementations that expose
 * result rows and their column metadata as RSBItem lists. DataReaderSource wraps an IDataReader
 * and builds one item per schema row, from the reader's schema table or from one the caller
 * supplies. It converts each fetched value by the item's data type, and Close closes the reader
 * and then releases the cache's connection. EmptyRecordSource reports no rows and an empty
 * SchemaTable. CallbackRecordSource forwards every call to another source and adds hooks after a
 * successful read, on a read failure and on close.
 */
namespace FormulaEngine {
        using System;
        using System.Data;
        using System.Data.Common;
        using System.Collections.Generic;
        using MelmeTro;

        /// <summary>
        /// A DataTable with one row per result column. Its columns use the SchemaTableColumn names
        /// where the shown code takes them from there, and literal names otherwise, so rows can be
        /// read with the same keys as a provider schema table. The static TableName field hides
        /// DataTable's TableName property, so SchemaTable.TableName gives the column name, not the
        /// table's name.
        /// </summary>
        internal sealed class SchemaTable : DataTable {

            // column names in schematable:
            public static readonly new string	TableName	= "TableName";
            public static readonly string	BaseServerName	= "BaseServerName";
            public static readonly string	BaseSchemaName	= "BaseSchemaName";
            public static readonly string	BaseCatalogName	= "BaseCatalogName";
            public static readonly string	BaseTableName	= "BaseTableName";
            public static readonly string	ColumnName	= SchemaTableColumn.ColumnName;
            public static readonly string	BaseColumnName	= "BaseColumnName";
            public static readonly string	ColumnOrdinal	= SchemaTableColumn.ColumnOrdinal;

            public static readonly string	DataType	= SchemaTableColumn.DataType;
            public static readonly string	ProviderType	= SchemaTableColumn.ProviderType;
            public static readonly string	NonVersionedProviderType	= SchemaTableColumn.NonVersionedProviderType;
            public static readonly string	CompactDataType	= "CompactDataType";

            public static readonly string	ColumnSize	= SchemaTableColumn.ColumnSize;
            public static readonly string	Description	= "Description";

            public static readonly string	IsLong	= SchemaTableColumn.IsLong;
            public static readonly string	IsKey	= SchemaTableColumn.IsKey;
            public static readonly string	IsUnique	= SchemaTableColumn.IsUnique;
            public static readonly string	IsRowVersion	= "IsRowVersion";
            public static readonly string	IsExpression	= SchemaTableColumn.IsExpression;
            public static readonly string	IsHidden	= "IsHidden";
            public static readonly string	AllowDBNull	= SchemaTableColumn.AllowDBNull;

            public static readonly string	IsReadOnly	= "IsReadOnly";
            public static readonly string	IsAutoIncrement	= "IsAutoIncrement";



            /// <summary>
            /// Columns are added at construction, so a new instance has no rows but a fully typed
            /// layout.
            /// </summary>
            internal SchemaTable() {
                InitializeColumns();
            }

            /// <summary>
            /// Must run only once per instance. The constructor already calls it, and a second call
            /// would add columns with names that already exist, which DataColumnCollection.Add
            /// rejects with DuplicateNameException.
            /// </summary>
            internal void InitializeColumns() {

                Columns.Add( new DataColumn(ColumnName,  typeof(String)));
                Columns.Add( new DataColumn(ColumnOrdinal,  typeof(int)   ));
                // Inside this class TableName resolves to the static field, so this adds a column
                // named "TableName".
                Columns.Add( new DataColumn(TableName, typeof(String)));
                Columns.Add( new DataColumn(BaseServerName,  typeof(String)));
                Columns.Add( new DataColumn(BaseSchemaName,  typeof(String)));
                Columns.Add( new DataColumn(BaseCatalogName,  typeof(String)));
                Columns.Add( new DataColumn(BaseTableName,  typeof(String)));
                Columns.Add( new DataColumn(BaseColumnName,  typeof(String)));

                Columns.Add( new DataColumn(IsAutoIncrement, typeof(bool)));
                Columns.Add( new DataColumn(ColumnSize, typeof(int)  ));         // size
                Columns.Add( new DataColumn(IsUnique, typeof(bool) ));
                Columns.Add( new DataColumn(IsLong, typeof(bool) ));
                Columns.Add( new DataColumn(IsKey, typeof(bool) ));
                Columns.Add( new DataColumn(IsRowVersion, typeof(bool) ));

                Columns.Add( new DataColumn(DataType, typeof(Type)));          // typeof(System.Type)
                Columns.Add( new DataColumn(NonVersionedProviderType, typeof(Type)));
                Columns.Add( new DataColumn(AllowDBNull, typeof(bool)));          // nulls allowed
                Columns.Add( new DataColumn(ProviderType, typeof(Type)));
                Columns.Add( new DataColumn(IsExpression, typeof(bool)));
                Columns.Add( new DataColumn(IsHidden, typeof(bool)));
                Columns.Add( new DataColumn(IsReadOnly, typeof(bool)));
                Columns.Add( new DataColumn(Description, typeof(String))); // Description
                Columns.Add( new DataColumn(CompactDataType, typeof(int)));

                // ColumnName becomes the primary key. Rows can be found with Rows.Find(name), and
                // a second row with the same column name, or a row with no name, is rejected.
                DataColumn [] cols = new DataColumn[1];
                cols[0]            = Columns[ColumnName];
                PrimaryKey         = cols;

                // Defaults fill any field a new row leaves unset. For example, a row given only
                // ColumnName and ColumnOrdinal reads ColumnSize 2000, AllowDBNull true, IsReadOnly
                // true, and false for the other flags. DataType and the text columns have no
                // default and stay DBNull.
                Columns[ColumnSize].DefaultValue  = 2000 ;
                Columns[IsKey].DefaultValue = false ;
                Columns[IsLong].DefaultValue = false ;
                Columns[IsExpression].DefaultValue = false ;
                Columns[IsRowVersion].DefaultValue = false ;
                Columns[IsHidden].DefaultValue = false ;
                Columns[IsUnique].DefaultValue = false ;
                Columns[AllowDBNull].DefaultValue   = true  ;
                Columns[IsReadOnly].DefaultValue   = true ;
                Columns[IsAutoIncrement].DefaultValue   = false;

            }

        } // class

        internal sealed class ContextBinder {

            public ContextBinder(String in_exe,String in_svcpkgname) {
                return ;
            }

            public void Configure(String name, TableSchemaBuilder schema) {
            }

            public void SetEnabled(bool enabled) {
            }

            public void Attach(ResultSchema schema, RSBContext context) {
            }

        }

        /// <summary>
        /// The contract callers read through. ReadNext advances and reports whether a row is
        /// current, GetValue reads a column of that row by ordinal, and GetItems and GetSchema
        /// describe the columns.
        /// </summary>
        public abstract class RecordSource : ResultSchema {

                internal ItemInfo Session=null;

                public abstract List<RSBItem> GetItems();
                public abstract Object GetValue(int index);
                public abstract bool HasCurrentRow();
                public abstract bool ReadNext();
                public abstract void Close();
                public abstract bool HasRows();
                /// <summary>
                /// Defaults to -1; only EmptyRecordSource overrides it in this code.
                /// </summary>
                public virtual int GetIndex() { int i = -1; return i; }

                public abstract System.Data.DataTable GetSchema();

        } // class


        /// <summary>
        /// A source with no rows: HasRows, ReadNext and HasCurrentRow all return false, whatever
        /// the number of calls.
        /// </summary>
        internal sealed class EmptyRecordSource : RecordSource {
            List<RSBItem>             items;
            int			                  index;

            /// <summary>
            /// Chains to index -1 and a new empty item list, matching the base GetIndex default.
            /// </summary>
            internal EmptyRecordSource() : this( -1 ) {
                // empty default ctr
            }

            internal EmptyRecordSource( int index ) :
                this(index, new List<RSBItem>())
            {
                // empty
            }

            /// <summary>
            /// Keeps the caller's list reference itself, so GetItems returns that same list and
            /// later changes to it show through.
            /// </summary>
            internal EmptyRecordSource( int index,List<RSBItem>  items ) {
                this.items=items;
                this.index=index;
            }

            public override int GetIndex()
            {
                int i = index;
                return i ;
            }

            public override List<RSBItem>  GetItems()
            {
                List<RSBItem>  glist = items;
                return glist;
            }

            /// <summary>
            /// Returns null for any column index, with no range check.
            /// </summary>
            public override Object GetValue(int in_column_index)
            {
                Object data = null;
                return data;
            }

            public override bool HasCurrentRow() {
                bool flag = false;
                return flag;
            }

            public override bool ReadNext() {
                bool flag = false;
                return flag;
            }

            public override void Close() {
                // nothing to close
            }

            public override bool HasRows()
            {
                bool has_rows = false;
                return has_rows ;
            }
            /// <summary>
            /// Builds a new SchemaTable on each call, so callers get the column layout with no
            /// rows, and changes made by one caller don't reach the next.
            /// </summary>
            public override DataTable GetSchema() {
                DataTable ret = new SchemaTable();
                return ret;
            }

        } // class





        internal sealed class DataReaderSource : RecordSource {

                IDataReader reader=null;
                List<RSBItem> items=null;
                /// <summary>
                /// Its connection is released in Close, after the reader is closed.
                /// </summary>
                DatabaseCache cache=null;

                internal DataReaderSource(DatabaseCache cache, IDataReader reader) : this(cache, reader, null) {
                }
                /// <summary>
                /// Mirrors the last Read result. It is false until ReadNext is first called.
                /// </summary>
                bool hasRow = false;
                /// <summary>
                /// When false, GetValue returns raw reader values, though DBNull and the two marker
                /// strings are still mapped.
                /// </summary>
                bool convertValues = true;

                DataTable schema = new DataTable();


                /// <summary>
                /// A supplied schema table takes precedence over reader.GetSchemaTable(). Items are
                /// built once, here, in schema row order, and GetValue uses the same index for the
                /// reader ordinal and the items list, so the two orders must match.
                /// </summary>
                internal DataReaderSource(DatabaseCache cache, IDataReader reader, DataTable schemaTable) {
                    this.reader = reader;
                    this.cache = cache;
                    if (schemaTable != null) {
                        schema = schemaTable;
                    }
                    else {
                        schema = reader.GetSchemaTable();
                    }
                    items = this.BuildItems(schema);
                }

                private List<RSBItem> BuildItems( DataTable table )
                {
                    // A null schema table yields an empty item list, so the source then describes
                    // no columns.
                    if( table == null ) {
                        return new List<RSBItem>();
                    }

                    List<RSBItem> ls = new List<RSBItem>();

                    foreach (DataRow row in table.Rows) {
                        ls.Add( this.CreateItem( row ) );
                    }
                    return ls;
                }

                private RSBItem CreateItem( DataRow row )
                {
                    // ColumnName and ColumnOrdinal are cast directly, so DBNull in either throws
                    // InvalidCastException. BaseTableName and IsKey accept DBNull, as "" and
                    // false.
                    string col_name = (string)row["ColumnName"];
                    string basetable = row["BaseTableName"] == DBNull.Value ? "" : (string)row["BaseTableName"];
                    bool iskey = row["IsKey"] != DBNull.Value && (bool)row["IsKey"];
                    int colOrdinal = (int) row["ColumnOrdinal"];
                    string type = DataTypes.GetTypeName((Type)row["DataType"]);
                    // IsReadOnly is optional: a missing column gives false. Its value is passed as
                    // lowercase text, so a boolean True arrives as "true".
                    bool ro = row.Table.Columns.Contains("IsReadOnly") && DortaRo.GetAsBool(Convert.ToString(row["IsReadOnly"]).ToLowerInvariant());

                    // IsExpression is kept as lowercase text: True becomes "true", a missing
                    // column gives "false", and DBNull becomes "" because Convert.ToString maps
                    // DBNull to an empty string.
                    string upd = row.Table.Columns.Contains("IsExpression") ? Convert.ToString(row["IsExpression"]).ToLowerInvariant() : "false";
                    RSBItem current = SchemaHelper.CreateColumnItem(basetable, col_name, colOrdinal,
                        type, iskey,
                        ro,
                        ""
                    );

                    current.SetAttr(SchemaHelper.IsExpressionAttr, upd);
                    return current;
                }

                public override List<RSBItem> GetItems()
                {
                    List<RSBItem> glist = items;
                    return glist;
                }

                public void SetConvertValues( bool convert )
                {
                    convertValues = convert;
                }

                /// <summary>
                /// The item at the same index supplies the target type, so an index past the item
                /// list throws even if the reader has that column.
                /// </summary>
                public override Object GetValue(int index)
                {
                    Object value = reader.GetValue( index );
                    RSBItem item = items[index];
                    value = this.ConvertValue( value, item );
                    return value;
                }

                /// <summary>
                /// The checks run in a set order. DBNull becomes null first, and the marker strings
                /// become booleans even when conversion is off; only after that is the
                /// convertValues switch checked.
                /// </summary>
                private Object ConvertValue(Object value, RSBItem item)
                {
                    if (value == DBNull.Value) {
                        return null;
                    }

                    string text = value as string;
                    if (text != null && text == "__0_false__") {
                        return false;
                    }
                    if (text != null && text == "__1_true__") {
                        return true;
                    }
                    if (!convertValues) {
                        return value;
                    }
                    // A null value is returned unchanged instead of being passed to Convert.
                    if (value == null) {
                        return value;
                    }

                    string typeName = item.GetAttr(SchemaHelper.SystemDataTypeAttr);
                    // Bool columns are handled apart from Convert.ChangeType so that text such as
                    // "1" or "true" (in any casing) maps to true; any other text, such as "yes",
                    // maps to false rather than throwing.
                    if (typeof(bool) == DataTypes.ResolveType(typeName)) {
                        if (text != null) {
                            value = string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1" || text == "__1_true__";
                        }
                        else {
                            // Non-text values go through Convert.ToBoolean, so an integer 0 gives
                            // false and 5 gives true.
                            value = Convert.ToBoolean(value);
                        }
                        return value;
                    }

                    // Other IConvertible values are coerced to the resolved type, for example a
                    // long 42 becomes the int 42 for an int column. A value that can't be
                    // converted or doesn't fit throws. Values that aren't IConvertible, such as
                    // byte arrays, are returned as they are.
                    if (value is IConvertible) {
                        value = Convert.ChangeType(value, DataTypes.ResolveType(typeName));
                    }
                    return value;
                }

                public override bool HasCurrentRow()
                {
                    bool l = hasRow;
                    return l;
                }
                /// <summary>
                /// The Read result is stored, so HasCurrentRow can report it later without
                /// advancing the reader.
                /// </summary>
                public override bool ReadNext()
                {
                    hasRow = reader.Read();
                    bool l = hasRow;
                    return l;
                }

                /// <summary>
                /// The reader is closed before the connection is released. If reader.Close throws,
                /// ReleaseConnection is not reached.
                /// </summary>
                public override void Close()
                {
                    reader.Close();
                    cache.ReleaseConnection();
                }

                /// <summary>
                /// Only a DbDataReader can report whether rows exist; any other IDataReader reports
                /// false even when it has rows.
                /// </summary>
                public override bool HasRows()
                {
                    bool has_rows;
                    if ((reader is System.Data.Common.DbDataReader))
                        has_rows = ((System.Data.Common.DbDataReader)reader).HasRows;
                    else
                        has_rows = false;

                    return has_rows;
                }

                /// <summary>
                /// Returns the same table instance on every call, either the one supplied or the
                /// one the reader gave at construction.
                /// </summary>
                public override DataTable GetSchema()
                {
                    DataTable ret = schema;
                    return ret;
                }
        } // class



        internal sealed class CallbackRecordSource : RecordSource {

            RecordSource source=null;
            Action<ResultSchema> onRead;
            Action<bool> onClose;
            Action<bool> onError;
            /// <summary>
            /// One Action&lt;bool&gt; serves as both the error hook and the close hook. It gets
            /// false after a failed read and true on close, so the argument is the only way to tell
            /// the two apart. A failed read followed by Close calls it twice.
            /// </summary>
            internal CallbackRecordSource(RecordSource a, Action<ResultSchema> b, Action<bool> c) {
                source = a;
                onRead = b;
                onError = onClose = c;
            }

            public override List<RSBItem> GetItems()
            {
                List<RSBItem> ret = source.GetItems();
                return ret;
            }
            public override Object GetValue(int u)
            {
                object ret = source.GetValue(u);
                return ret;
            }
            public override bool HasCurrentRow()
            {
                bool ret = source.HasCurrentRow();
                return ret;
            }
            public override bool ReadNext()
            {
                bool haveRow;
                try {
                    haveRow = source.ReadNext();
                    if (haveRow) {
                        if (onRead != null) {
                            // The hook receives the wrapped source, not this wrapper, and only
                            // when a row was read. The final ReadNext that returns false does not
                            // call it.
                            onRead(source);
                        }
                    }
                    return haveRow;
                }
                catch (Exception es) {
                    if (onError != null) {
                        onError(false);
                    }
                    // The exception still reaches the caller after the error hook has run.
                    throw es;
                }
            }
            public override void Close()
            {
                // The hook runs before the wrapped source is closed, so it still sees the source
                // open. If the hook throws, source.Close is not reached.
                if (onClose != null) {
                    onClose(true);
                }
                source.Close();
            }
            public override DataTable GetSchema()
            {
                DataTable ret = source.GetSchema();
                return ret;
            }
            public override bool HasRows()
            {
                bool ret = source.HasRows();
                return ret;
            }
        } // class

        internal class NamePair {
            internal string Primary;
            internal string Secondary;

        };

}
