/*
 * Exposes the column mappings in agw.afo of a query as attributes named by each mapping's M. A
 * value is the literal agy, or, when agg.x() holds, the value of the parameter that agy names. No
 * attribute can be set.
 */
using MelmeTro;


namespace FormulaEngine
{
    /// <summary>
    /// Exposes the columns of a query as attributes.
    /// </summary>
    public class ResultSetItem : RSBBasicItem
    {
        private NameResolver tableParams = null;
        private ListWrapper<QueryParameter2> reportColumns = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ResultSetItem(NameResolver execDesc, ListWrapper<QueryParameter2> columns)
        {
            this.tableParams = execDesc;
            this.reportColumns = columns;
        }

        /// <summary>
        /// A user friendly name for the item.
        /// </summary>
        public string GetName()
        {
            return FeedContext.UpdatePrefix;
        }

        /// <summary>
        /// The member attributes (columns).
        /// </summary>
        public string[] ListAttrs()
        {
            // With neither y() nor L() present the list is empty. Otherwise the names are read
            // from agw.afo.
            if (this.tableParams.y() == null && this.tableParams.L() == null)
                return new string[0];

            ListWrapper<string> columnNames = new ListWrapper<string>();

            using (ListWrapperEnumerator<ColumnMapping> iter = this.tableParams.agw.afo.CreateEnumerator())
            {
                while (iter.MoveNext())
                {
                    ColumnMapping column = iter.Current;

                    columnNames.Add(column.M);
                    // A mapping whose agg is ColumnSpec.M also lists "null:" plus its name.
                    // Example: "Name" adds "Name" and "null:Name". GetAttr matches only on M, so
                    // such a name finds no value unless a column is named that way.
                    if (ReferenceEquals(column.agg, ColumnSpec.M))
                        columnNames.Add(string.Concat("null:", column.M));
                }
            }

            return columnNames.ToArray(typeof(string));
        }

        /// <summary>
        /// Attributes cannot be set.
        /// </summary>
        public string SetAttr(string attrName, string attrValue)
        {
            return null;
        }

        /// <summary>
        /// Returns the value of the member column.
        /// </summary>
        public string GetAttr(string name)
        {
            // A null or empty name gives null, as does a query with neither y() nor L().
            if ((this.tableParams.y() == null && this.tableParams.L() == null) || name == null || name.Length == 0)
                return null;

            using (ListWrapperEnumerator<ColumnMapping> iter = this.tableParams.agw.afo.CreateEnumerator())
            {
                while (iter.MoveNext())
                {
                    ColumnMapping column = iter.Current;

                    // The match ignores case. If a parameter-backed match has no value, the search
                    // goes on to later columns with the same name and ends with null.
                    if (column.M.ToLower().Equals(name.ToLower()))
                    {
                        if (column.agg.x())
                        {
                            QueryParameter2 matchingColumn = DataTypes.FindFieldByName(this.reportColumns, column.agg.agy);
                            if (matchingColumn != null && matchingColumn.Value != null)
                                return matchingColumn.Value.ToString();
                        }
                        else
                        {
                            return column.agg.agy;
                        }
                    }
                }
            }

            return null;
        }
    }
}
