/*
 * Exposes a list of RSBItem rows as a forward-only RecordSource in which every column is typed as
 * string. The constructor builds column descriptors, either from the selected names or, for "*" or
 * an empty selection, from the attributes found on the rows. Column sizes come from the
 * connection's schema items when a name matches. Callers advance with ReadNext and then read with
 * GetValue, which joins multi-valued attributes into one string. After Close drops the rows,
 * ReadNext and HasCurrentRow report false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelmeTro;
using System.Data;

namespace FormulaEngine
{
    internal class RssDataReader : RecordSource
    {

        private ListWrapper<MelmeTro.RSBItem> columns = new ListWrapper<MelmeTro.RSBItem>();

        private ListWrapper<MelmeTro.RSBItem> rows = null;

        private ListWrapper<MelmeTro.RSBItem> schemaItems = new ListWrapper<MelmeTro.RSBItem>();

        /// <summary>
        /// -1 means before the first row; the first ReadNext moves it to 0.
        /// </summary>
        private int rowIndex = -1;

        private string valueSeparator = ";";

        private CacheConnection connection;

        private GenericTable<int, int> columnMap = new GenericTable<int, int>();

        public RssDataReader(string table, ListWrapper<string> selectedColumns, ListWrapper<MelmeTro.RSBItem> items, CacheConnection cacheConnection)
        {
            // The caller's list is kept by reference as the row data.
            rows = items;
            connection = cacheConnection;

            try
            {
                // If the lookup throws, schemaItems keeps its empty list and every column gets the
                // default size.
                schemaItems = cacheConnection.GetColumnsOrSchema(table);
            }
            catch (Exception)
            {
            }
                
            // IsCacheLoaded decides whether AddColumns collapses each attribute to a single plain
            // column.
            this.BuildColumns(table, selectedColumns, cacheConnection.IsCacheLoaded());
        }

        private void BuildColumns(string table, ListWrapper<string> selectedColumns, bool singleValues)
        {
            bool allColumns = false;

            columns.Clear();

            // Example: a selection of ["*", "a"] counts as all-columns, has two entries and so
            // throws below.
            if (selectedColumns.GetCount() == 0 || selectedColumns.IndexOf("*") >= 0)
            {
                allColumns = true;
            }

            if (allColumns)
            {
                if (selectedColumns.GetCount() > 1)
                {
                    throw new RSBException("", "'*' must be the only column in the query when used.");
                }

                // Just add all the columns.
                this.AddColumns(table, singleValues);
            }
            else
            {
                for (int i = 0; i < selectedColumns.GetCount(); i++)
                {
                    // Explicit columns take their ordinal from their position in the selection,
                    // and nothing here checks that the rows carry them.
                    columns.Add(this.CreateColumn(table, selectedColumns.ElementAt(i), i));
                }
            }
        }

        /// <summary>
        /// Columns appear in order of first appearance across all rows, and the added list keeps
        /// each name once when later rows repeat it. An attribute with several values yields a
        /// "name#" column plus numbered ones: "tag" with three values gives "tag#", "tag#1",
        /// "tag#2" and "tag#3".
        /// </summary>
        private void AddColumns(string table, bool singleValues)
        {
            // With no rows no columns are produced, so a "*" query over an empty result has an
            // empty schema.
            if (rows.GetCount() == 0)
            {
                return;
            }

            int ordinal = 0;

            ListWrapper<string> added = new ListWrapper<string>();

            for (int rowIdx = 0; rowIdx < rows.GetCount(); rowIdx++)
            {
                RSBItem item = rows.ElementAt(rowIdx);

                string[] attrs = item.ListAttrs();
                
                for (int attrIdx = 0; attrIdx < attrs.Length; attrIdx++)
                {
                    string attrName = attrs[attrIdx];

                    int count = item.GetAttrCount(attrName);

                    if (singleValues)
                    {
                        // Capping at one makes every attribute a single column named exactly as
                        // the attribute.
                        count = count > 0 ? 1 : 0;
                    }

                    if (count > 1)
                    {
                        string multiName = attrName + "#";

                        if (!added.Contains(multiName))
                        {
                            RSBItem column = this.CreateColumn(table, multiName, ordinal++);
                            columns.Add(column);
                            added.Add(multiName);
                        }
                    }

                    for (int valueIdx = 0; valueIdx < count; valueIdx++)
                    {
                        string columnName;

                        if (count > 1)
                        {
                            // Numbering is 1-based: valueIdx 0 becomes "#1".
                            columnName = attrName + "#" + GeneralHelper.IntToString(valueIdx + 1);
                        }
                        else
                        {
                            columnName = attrName;
                        }

                        if (!added.Contains(columnName))
                        {
                            RSBItem column = this.CreateColumn(table, columnName, ordinal++);
                            columns.Add(column);
                            added.Add(columnName);
                        }
                    }
                }
            }
        }

        private RSBItem CreateColumn(string table, string name, int ordinal)
        {
            // Matching is case-insensitive on the "info:name" attribute and takes the first match.
            RSBItem schemaItem = this.FindSchemaItem(name);

            string columnSize = null;
            if (schemaItem != null)
            {
                columnSize = schemaItem.GetAttr("info:columnsize");
            }
            
            // An empty size is treated the same as a missing one.
            if (columnSize == null || columnSize.Length <= 0)
            {
                columnSize = FormulaEngine.SchemaHelper.DefaultColumnSize;
            }

            return FormulaEngine.SchemaHelper.CreateColumnItem(table, name, columnSize, ordinal, "string", false, true, null, "", "", "");
        }

        private RSBItem FindSchemaItem(string name)
        {
            ListWrapperEnumerator<RSBItem> enumerator = schemaItems.CreateEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    RSBItem item = enumerator.Current;

                    if (TextHelper.EqualsIgnoreCase(name, item.GetAttr("info:name")))
                    {
                        return item;
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                    ((IDisposable)enumerator).Dispose();
            }

            return null;
        }

        public override List<RSBItem> GetItems()
        {
            // Returns the column descriptors, not the row data.
            List<RSBItem> items = (List<RSBItem>)columns;
            return items;
        }

        public override DataTable GetSchema()
        {
            DataTable table = MetadataProvider.BuildTable((List<RSBItem>)columns);
            return table;
        }

        public override bool ReadNext()
        {
            bool result;
            if (rows == null)
            {
                result = false;
            }
            else
            {
                rowIndex++;
                // Past the last row rowIndex keeps growing on further calls, and each of them
                // returns false.
                result = (rowIndex < rows.GetCount());
            }

            return result;
        }

        public override bool HasCurrentRow()
        {
            bool result;
            if (rows == null)
            {
                result = false;
            }
            else if (rowIndex < 0)
            {
                result = false;
            }
            else if (rowIndex >= rows.GetCount())
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Reads the current row, so ReadNext must have returned true before this is called.
        /// </summary>
        public override object GetValue(int index)
        {
            // The column index should exist in the columns
            bool inRange = index >= 0 && index < columns.GetCount();
            if (!inRange)
            {
                throw new Exception("IndexOutOfRangeException");
            }

            RSBItem column = columns.ElementAt(index);
            // Retrieve the column name to find the value
            string columnName = column.GetAttr(SchemaHelper.ColumnNameAttr, 0);
            
            RSBItem row = rows.ElementAt(rowIndex);
            object value = null; 
            // The lookup uses the column's name attribute; a name the row does not carry yields
            // null.
            int count = row.GetAttrCount(columnName);

            if (count == 0)
            {
                value = null;
            }
            else if (count == 1)
            {
                value = row.GetAttr(columnName);
            }
            else
            {
                // Every value is followed by the separator, so values "a" and "b" give "a;b;" with
                // a trailing semicolon.
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    builder.Append(row.GetAttr(columnName, i));
                    builder.Append(valueSeparator);
                }

                value = builder.ToString();
            }

            return value;
        }

        public override void Close()
        {
            rows = null;
            rowIndex = -1;
        }

        public override bool HasRows()
        {
            return rows.GetCount() > 0;
        }
    }
}
