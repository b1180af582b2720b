/*
 * Holds the parts of one SELECT and renders them through an IndentedWriter. Before writing, Handle
 * gathers the output names already taken by the flagged items, expanding a SourceTable into its
 * columns. It then renames any selected column whose alias collides, using the HandlerContext's
 * name counters. Finally it writes SELECT, an optional DISTINCT and the projection or *, followed
 * by FROM, WHERE, GROUP BY and ORDER BY each on a new line, with LIMIT last on the same line.
 */
using System.Collections.Generic;
using System.Globalization;

namespace App.Data.Sql
{
    internal sealed class SelectStatement : IHandler
    {
        private bool isDistinct;
        private List<ColumnItem> columns;
        /// <summary>
        /// Used only when Columns is null.
        /// </summary>
        private List<ColumnItem> fallbackColumns;
        private Dictionary<ColumnItem, bool> columnFlags;
        private LimitClause limit;
        private SqlFragment projection = new SqlFragment();
        private SqlFragment fromClause = new SqlFragment();
        /// <summary>
        /// The where, group-by and order-by fragments are created on first access to their
        /// properties; Handle tests the fields first, so rendering never creates empty ones.
        /// </summary>
        private SqlFragment whereClause;
        private SqlFragment groupByClause;
        private SqlFragment orderByClause;
        private bool isUnlimited;

        internal bool IsDistinct
        {
            get { return isDistinct; }
            set { isDistinct = value; }
        }

        internal List<ColumnItem> Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        internal List<ColumnItem> FallbackColumns
        {
            get
            {
                if (fallbackColumns == null)
                {
                    fallbackColumns = new List<ColumnItem>();
                }
                return fallbackColumns;
            }
        }

        internal Dictionary<ColumnItem, bool> ColumnFlags
        {
            get
            {
                if (columnFlags == null)
                {
                    columnFlags = new Dictionary<ColumnItem, bool>();
                }
                return columnFlags;
            }
        }

        internal LimitClause Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        internal SqlFragment Projection
        {
            get { return projection; }
        }

        internal SqlFragment FromClause
        {
            get { return fromClause; }
        }

        internal SqlFragment WhereClause
        {
            get
            {
                if (whereClause == null)
                {
                    whereClause = new SqlFragment();
                }
                return whereClause;
            }
        }

        internal SqlFragment GroupByClause
        {
            get
            {
                if (groupByClause == null)
                {
                    groupByClause = new SqlFragment();
                }
                return groupByClause;
            }
        }

        public SqlFragment OrderByClause
        {
            get
            {
                if (orderByClause == null)
                {
                    orderByClause = new SqlFragment();
                }
                return orderByClause;
            }
        }

        internal bool IsUnlimited
        {
            get { return isUnlimited; }
            set { isUnlimited = value; }
        }

        public void Handle(IndentedWriter writer, HandlerContext context)
        {
            List<string> usedNames = null;
            if (columnFlags != null && columnFlags.Count > 0)
            {
                // A SourceTable key contributes the output names of all its columns; any other
                // item contributes just its own.
                foreach (ColumnItem item in columnFlags.Keys)
                {
                    SourceTable table = item as SourceTable;
                    if (table != null)
                    {
                        foreach (ColumnItem column in table.GetColumns())
                        {
                            if (usedNames == null)
                            {
                                usedNames = new List<string>();
                            }
                            usedNames.Add(column.GetOutputName());
                        }
                    }
                    else
                    {
                        if (usedNames == null)
                        {
                            usedNames = new List<string>();
                        }
                        usedNames.Add(item.GetOutputName());
                    }
                }
            }

            List<ColumnItem> selected = Columns ?? fallbackColumns;
            if (selected != null)
            {
                foreach (ColumnItem column in selected)
                {
                    // If alias "Id" is already used and its counter is 0, the result is "Id1"; if
                    // "Id1" is itself a counter key, the loop moves on to "Id2". The base alias
                    // records the number used, and the new name starts its own counter at 0.
                    if (usedNames != null && usedNames.Contains(column.GetAlias()))
                    {
                        int counter = context.GetNameCounters()[column.GetAlias()];
                        string uniqueName;
                        do
                        {
                            counter++;
                            uniqueName = column.GetAlias() + counter.ToString(CultureInfo.InvariantCulture);
                        }
                        while (context.GetNameCounters().ContainsKey(uniqueName));
                        context.GetNameCounters()[column.GetAlias()] = counter;
                        column.SetAlias(uniqueName);
                        context.GetNameCounters()[uniqueName] = 0;
                    }
                    if (usedNames == null)
                    {
                        usedNames = new List<string>();
                    }
                    // Each column's final output name is recorded so that later columns in the
                    // same list are checked against it.
                    usedNames.Add(column.GetOutputName());
                }
            }

            // Raising the indent here and lowering it at the end makes nested selects one tab
            // deeper than their parent; the outermost goes from -1 to 0 and gets none.
            writer.IndentLevel = writer.IndentLevel + 1;
            writer.Write("SELECT ");
            if (IsDistinct)
            {
                writer.Write("DISTINCT ");
            }
            // An empty or missing projection renders as *.
            if (projection != null && !Projection.IsEmpty())
            {
                Projection.Handle(writer, context);
            }
            else
            {
                writer.Write("*");
            }
            writer.WriteLine();
            writer.Write("FROM ");
            FromClause.Handle(writer, context);
            if (whereClause != null && !WhereClause.IsEmpty())
            {
                writer.WriteLine();
                writer.Write("WHERE ");
                WhereClause.Handle(writer, context);
            }
            if (groupByClause != null && !GroupByClause.IsEmpty())
            {
                writer.WriteLine();
                writer.Write("GROUP BY ");
                GroupByClause.Handle(writer, context);
            }
            // ORDER BY is written only when the statement is unlimited or has a LIMIT; otherwise
            // the collected order does not appear in the output.
            if (orderByClause != null && !OrderByClause.IsEmpty() && (IsUnlimited || Limit != null))
            {
                writer.WriteLine();
                writer.Write("ORDER BY ");
                OrderByClause.Handle(writer, context);
            }
            // The limit follows on the same line as the last clause and relies on its own leading
            // space.
            if (Limit != null)
            {
                Limit.Handle(writer, context);
            }
            writer.IndentLevel = writer.IndentLevel - 1;
        }
    }
}
