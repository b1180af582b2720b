/*
 * Gives the query model its attributes through one shared QueryAttributeResolver. The resolver
 * answers "Criteria" and "Criteriaq" by turning the connection's condition tree into filter text,
 * with column names in square brackets for "Criteriaq", and hands every other name to its base
 * class. QueryItemFactory creates a new ExcelQueryItem as the model each time CreateModel is
 * called.
 */
using System;
using MelmeTro;
using FormulaEngine;

namespace MelmeTro.ExceladoOps
{
    /// <summary>
    /// <p>Represents a query operation for Excel files.</p>
    /// </summary>

    public class ExcelQueryItem : AttributeSource
    {

        /// <summary>
        /// Static, so every ExcelQueryItem shares this resolver.
        /// </summary>
        private static QueryAttributeResolver Tables = new QueryAttributeResolver();


        public override ListWrapper<string> ListAttrs()
        {
            return Tables.ListAttrs();
        }

        public override string GetAttr(string name, SelectContext qryContext)
        {

            return Tables.GetAttr(name, qryContext);


        }



    }

}

namespace FormulaEngine
{
    internal class QueryAttributeResolver : SqlQueryAttributes
    {
        public override string GetAttr(string name, SelectContext qryContext)
        {
            // SecondaryItems takes the place of PrimaryItems when it is not null; column types are
            // looked up in whichever list is chosen.
            ListWrapper<RSBItem> items = qryContext.PrimaryItems;
            if (qryContext.SecondaryItems != null)
            {
                items = qryContext.SecondaryItems;
            }

            // Both names are matched ignoring case.
            if (TextHelper.EqualsIgnoreCase(name, ATTR_CRITERIA) || TextHelper.EqualsIgnoreCase(name, ATTR_CRITERIA_Q))
            {
                bool inQuotes = TextHelper.EqualsIgnoreCase(name, ATTR_CRITERIA_Q);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Text is built only when Connection, its p() result and that result's afq are all
                // non-null; otherwise the result is an empty string.
                if (qryContext.Connection != null && qryContext.Connection.p() != null && qryContext.Connection.p().afq != null)
                {
                    this.AppendCondition(qryContext.Connection.p().afq, sb, qryContext.Filters, items, qryContext.Connection.p().afo, inQuotes);
                }

                string str = sb.ToString();
                // Both branches of AppendCondition wrap their output in parentheses, so dropping
                // the first and last character removes the outer pair: "(a = 1)" becomes "a = 1".
                if (str.Length > 2)
                {
                    str = TextHelper.Slice(str, 1, str.Length - 1);
                }

                return str;
            }

            return base.GetAttr(name, qryContext);
        }

        /// <summary>
        /// Works recursively: a LogicalExpression becomes "(left AND right)" or "(left OR right)",
        /// and any other node is cast to ComparisonExpression and written as "(name OP value)".
        /// </summary>
        void AppendCondition(Condition node, System.Text.StringBuilder sb, ListWrapper<QueryParameter2> colSchema, ListWrapper<RSBItem> ctxItems, ListWrapper<ColumnMapping> funcs, bool inQuotes)
        {
            if (node is LogicalExpression)
            {
                LogicalExpression cn = ((LogicalExpression)node);
                sb.Append("(");
                this.AppendCondition(cn.Left, sb, colSchema, ctxItems, funcs, inQuotes);
                sb.Append(" ");
                switch (cn.Operator)
                {
                    case LogicalOperator.AND:
                        sb.Append("AND ");
                        break;
                    case LogicalOperator.OR:
                        sb.Append("OR ");
                        break;
                }
                this.AppendCondition(cn.Right, sb, colSchema, ctxItems, funcs, inQuotes);
                sb.Append(")");
            }
            else
            {
                ComparisonExpression term = ((ComparisonExpression)node);
                string criteriaName = term.Left.agy;
                // Each entry is compared with the name as rewritten so far, with no break, so
                // mappings can chain and the last match wins.
                using (ListWrapperEnumerator<ColumnMapping> functions = funcs.CreateEnumerator())
                {
                    while (functions.MoveNext())
                    {
                        ColumnMapping function = functions.Current;
                        if (function.f.Equals(criteriaName))
                        {
                            criteriaName = function.M;
                        }
                    }
                }

                sb.Append("(");
                if (inQuotes)
                {
                    sb.Append("[" + criteriaName + "]");
                }
                else
                {
                    sb.Append(criteriaName);
                }

                sb.Append(" ").Append(term.Operator.ToUpper()).Append(" ");
                ColumnSpec valueInfo = term.Right;
                // Defaults to "string"; the first context item whose column name matches, ignoring
                // case, supplies its lowercased system data type.
                string csType = "string";
                using (ListWrapperEnumerator<RSBItem> contextItems = ctxItems.CreateEnumerator())
                {
                    while (contextItems.MoveNext())
                    {
                        RSBItem ctxItem = contextItems.Current;
                        if (ctxItem.GetAttr(SchemaHelper.ColumnNameAttr) != null && TextConverter.EqualsIgnoreCase(ctxItem.GetAttr(SchemaHelper.ColumnNameAttr), criteriaName))
                        {
                            csType = ctxItem.GetAttr(SchemaHelper.SystemDataTypeAttr).ToLower();
                            break;
                        }
                    }
                }

                // The value is replaced with the matching parameter's value, typed EXACT for
                // non-string columns and SQL_LITERAL for string ones.
                if (term.Right.x() && colSchema != null)
                {
                    QueryParameter2 column = DataTypes.FindFieldByName(colSchema, term.Right.agy);
                    if (column != null && column.Value != null)
                    {
                        ValueKind valueType = ValueKind.SQL_LITERAL;
                        if (!csType.Equals("string"))
                        {
                            valueType = ValueKind.EXACT;
                        }

                        valueInfo = new ColumnSpec(column.Value.ToString(), valueType);
                    }
                }

                if (valueInfo.x())
                {
                    sb.Append(valueInfo.agy);
                }
                else
                {
                    // Datetime values are parsed and rewritten with DF's pattern; when parsing
                    // throws, the value is kept as it was.
                    if (csType.Equals("datetime"))
                    {
                        try
                        {
                            System.DateTime dt = FlexibleDateTime.ParseCurrentCulture(valueInfo.agy, false, true).GetDateTime();
                            valueInfo = new ColumnSpec(DF.Format(dt), valueInfo.U);
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    sb.Append(SqlTokenizer.ToSql(valueInfo));
                }

                sb.Append(")");
            }
        }
        private static String ATTR_CRITERIA = "Criteria";
        private static String ATTR_CRITERIA_Q = "Criteriaq";

        /// <summary>
        /// Writes dates in the form year-month-day, then T, then hours, minutes, seconds and
        /// fractional seconds.
        /// </summary>
        private static DateFormatter DF = new DateFormatter("yyyy-MM-dd'T'HH:mm:ss.S");
    }

    internal sealed class QueryItemFactory : SchemaProviderBase
    {
        public override AttributeSource CreateModel()
        {
            AttributeSource model = new MelmeTro.ExceladoOps.ExcelQueryItem();
            return model;
        }
    }
}
