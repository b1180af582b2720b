using System;
using System.Linq;
using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Exposes the values of the columns used in a query condition.
    /// </summary>    
    public class IndexedColumnItem : RSBBasicItem
    {
        private NameResolver tableParams = null;
        private ListWrapper<QueryParameter2> reportColumns = null;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public IndexedColumnItem(NameResolver excelMetaData, ListWrapper<QueryParameter2> columns)
        {
            this.tableParams = excelMetaData;
            this.reportColumns = columns;
        }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public string GetName()
        {
            return FeedContext.WherePrefix;
        }

        /// <summary>
        /// The item attributes (eg. the attribute to get the name of the item).
        /// </summary>
        public string[] ListAttrs()
        {
            // Without a condition there are no attributes.
            if (this.tableParams.agw == null || this.tableParams.agw.afq == null)
                return new string[0];

            //Give back the names of all the columns used in the condition
            ListWrapper<string> columnNames = new ListWrapper<string>();
            CreateAttributes(this.tableParams.agw.afq, columnNames);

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
        /// Return the value of the attribute.
        /// </summary>
        /// <param name="name">The name of the requested attribute, optionally followed by # and a 1-based index.</param>
        /// <returns>The value, or null if there is none.</returns>
        public string GetAttr(string name)
        {
            if (this.tableParams.agw == null || this.tableParams.agw.afq == null)
                return null;

            //Get the column values that are being asked for
            ListWrapper<string> columnValues = new ListWrapper<string>();
            string columnName = name;
            // A name like "id#2" asks for the second value of "id"; without "#", index stays -1
            // and is raised to 1.
            int index = name.IndexOf('#');
            if (index > -1)
            {
                columnName = TextHelper.Slice(name, 0, index);
                // A non-numeric suffix throws a FormatException; indexes of 0 or below become 1.
                index = int.Parse(TextHelper.Tail(name, index + 1));
            }
            if (index <= 1)
                index = 1;

            ReturnColumnValues(this.tableParams.agw.afq, this.reportColumns, columnName, columnValues);

            if (columnValues.GetCount() == 0)
                return null;

            // With several values the index is checked against the count; with a single value the
            // index is ignored.
            if (columnValues.GetCount() > 1)
            {
                if (index > columnValues.GetCount())
                    throw new RSBException("_where", string.Concat("Index out of range. The index must be between 1 and ", columnValues.GetCount(), "."));
                return columnValues.ElementAt(index - 1);
            }

            return columnValues.ElementAt(0);
        }

        //Util Methods

        // Create attributes for all the columns
        private void CreateAttributes(Condition executionDescription, ListWrapper<string> columns)
        {
            // Walks the condition tree; each compared column is listed once, lowercased, in order
            // of first appearance.
            if (executionDescription is ComparisonExpression)
            {
                string columnName = ((ComparisonExpression)executionDescription).Left.agy.ToLower();
                if (!columns.Contains(columnName))
                    columns.Add(columnName);
            }
            else if (executionDescription is LogicalExpression)
            {
                CreateAttributes(((LogicalExpression)executionDescription).Left, columns);
                CreateAttributes(((LogicalExpression)executionDescription).Right, columns);
            }
        }

        // Return column values that are asked for
        private void ReturnColumnValues(Condition execDescription, ListWrapper<QueryParameter2> parameters, string columnName, ListWrapper<string> columnValues)
        {
            // Values are collected in tree order, left before right, so the "#" index follows that
            // order.
            if (execDescription is ComparisonExpression)
            {
                ComparisonExpression comparison = (ComparisonExpression)execDescription;
                string leftName = comparison.Left.agy.ToLower();
                if (TextHelper.EqualsIgnoreCase(columnName, leftName))
                {
                    if (comparison.Right.x())
                    {
                        QueryParameter2 report = DataTypes.FindFieldByName(parameters, comparison.Right.agy);
                        if (report != null)
                            columnValues.Add(report.Value == null ? "" : GeneralHelper.ToInvariantString(report.Value));
                    }
                    else
                    {
                        columnValues.Add(comparison.Right.agy);
                    }
                }
            }
            else if (execDescription is LogicalExpression)
            {
                ReturnColumnValues(((LogicalExpression)execDescription).Left, parameters, columnName, columnValues);
                ReturnColumnValues(((LogicalExpression)execDescription).Right, parameters, columnName, columnValues);
            }
        }
    } // End of class
}
