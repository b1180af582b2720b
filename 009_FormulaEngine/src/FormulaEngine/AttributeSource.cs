/*
 * Declares the base for schema objects that expose named attributes and gives them a default
 * pre-check of query conditions. ValidateExpression walks a condition tree depth-first. It
 * descends both sides of each logical node. For each comparison, it looks up the left operand
 * among the context's column items to find a declared data type. The operator is then checked
 * against that type, and an RSBException with code "rsb:query" is thrown at the first comparison
 * that breaks the rule; a passing tree returns with no effect.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
    public abstract class AttributeSource
    {

        /// <summary>
        /// Retrieves a list of attributes that is supported by this
        /// schema object
        /// </summary>
        /// <returns></returns>
        public abstract ListWrapper<string> ListAttrs();

        public abstract string GetAttr(string name, SelectContext context);

        protected internal AttributeSource()
        {
        }

        /// <summary>
        /// pre validation
        /// </summary>
        /// <param name="where"></param>
        /// <param name="context"></param>
        public virtual void ValidateExpression(Condition where, SelectContext context)
        {
            // A null condition, including a missing side of a logical node, is accepted without
            // any check.
            if (where == null) return;

            // Only logical and comparison nodes are inspected; any other Condition subtype passes
            // untouched.
            if (where is LogicalExpression)
            {
                LogicalExpression and_or = (LogicalExpression)where;
                this.ValidateExpression(and_or.Left, context);
                this.ValidateExpression(and_or.Right, context);
            }
            else if (where is ComparisonExpression)
            {
                // Primary items take precedence and secondary items are used only when the primary
                // list is null; with neither there is no schema to check against, so validation is
                // skipped.
                ListWrapper<MelmeTro.RSBItem> cols = context.PrimaryItems;
                if (cols == null) { cols = context.SecondaryItems; }
                if (cols == null) return;
                ComparisonExpression pr = (ComparisonExpression)where;
                string left = pr.Left.Value;
                string op = pr.Operator;

                // A left operand that matches no column keeps this default and gets the strict
                // string rule, so for example an unknown column compared with '>' throws.
                string data_type = "string";
                ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = cols.CreateEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        MelmeTro.RSBItem col = enumerator.Current;
                        // The first column whose name matches through EqualsIgnoreCase decides the
                        // type; later columns with the same name are never reached.
                        if (col.GetAttr(SchemaHelper.ColumnNameAttr) != null && TextConverter.EqualsIgnoreCase(col.GetAttr(SchemaHelper.ColumnNameAttr), left))
                        {
                            // Lower-casing lets the names below be compared in one spelling, e.g.
                            // a declared 'Int32' becomes 'int32' and falls in the numeric group.
                            data_type = col.GetAttr(SchemaHelper.SystemDataTypeAttr).ToLower();
                            break;
                        }
                    }
                }
                finally
                {
                    // Disposal runs even after the early break or a GetAttr call that throws.
                    if (enumerator != null)
                    {
                        ((IDisposable)enumerator).Dispose();
                    }
                }
                // String
                if (TextHelper.EqualsIgnoreCase(data_type, "string"))
                {
                    if (TextHelper.EqualsIgnoreCase(op, "=") || TextHelper.EqualsIgnoreCase(op, "LIKE"))
                    {
                    }
                    else
                    {
                        throw new MelmeTro.RSBException("rsb:query", "The operator '" + op + "' cannot be used on string columns. Column: [" + left + "].");
                    }
                }
                // Number
                else if (TextHelper.EqualsIgnoreCase(data_type, "int") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:int") ||
                    TextHelper.EqualsIgnoreCase(data_type, "integer") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:integer") ||
                    TextHelper.EqualsIgnoreCase(data_type, "int32") ||
                    TextHelper.EqualsIgnoreCase(data_type, "long") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:long") ||
                    TextHelper.EqualsIgnoreCase(data_type, "decimal") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:decimal") ||
                    TextHelper.EqualsIgnoreCase(data_type, "double") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:dobule") ||
                    TextHelper.EqualsIgnoreCase(data_type, "time") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:time") ||
                    TextHelper.EqualsIgnoreCase(data_type, "datetime") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:datetime") ||
                    TextHelper.EqualsIgnoreCase(data_type, "date") ||
                    TextHelper.EqualsIgnoreCase(data_type, "xs:date"))
                {
                    // Numeric and date/time types accept the six equality and ordering operators
                    // but not LIKE; a type outside both groups, such as 'boolean', gets no
                    // operator check at all.
                    if (TextHelper.EqualsIgnoreCase(op, "=") || TextHelper.EqualsIgnoreCase(op, ">") || TextHelper.EqualsIgnoreCase(op, "<") || TextHelper.EqualsIgnoreCase(op, ">=") || TextHelper.EqualsIgnoreCase(op, "<=") || TextHelper.EqualsIgnoreCase(op, "!="))
                    {
                    }
                    else
                    {
                        throw new MelmeTro.RSBException("rsb:query", "The operator '" + op + "' cannot be used on numeric columns. Column: [" + left + "].");
                    }
                }
            }
        }
    }
}
