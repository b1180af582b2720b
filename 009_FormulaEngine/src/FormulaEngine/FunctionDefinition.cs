/*
 * Defines the contract every callable function meets, plus the concrete kinds the registry hands
 * out. That contract is a kind name, a return type, an argument range, and an Execute that returns
 * a string. The formatter-backed kind derives its signature from the formatter's own input and
 * output description and forwards calls to it. The expression kind rebuilds its text from the call
 * itself. The remaining kinds read their result from the row, the connection's cached results or
 * the first argument. FunctionBinding checks argument counts against MinArgs and MaxArgs before
 * Execute is reached.
 */
using System;
using System.Xml.XPath;
using MelmeTro;

namespace FormulaEngine
{
    public abstract class FunctionDefinition
    {
        /// <summary>
        /// Type of the function ex.COUNT
        /// </summary>
        public string Kind;

        /// <summary>
        /// Datatype that this function returns
        /// </summary>
        public string ReturnType;

        /// <summary>
        /// Max number of params this function could take
        /// </summary>
        public int MaxArgs;

        /// <summary>
        /// Minimum number of params this function takes
        /// </summary>
        public int MinArgs;



        public abstract string Execute(MelmeTro.RSBItem item, FunctionCall call, string[] attributes, string[] values);

        /// <summary>
        /// Leaves ReturnType null and both argument limits at 0; FormatterFunction fills them
        /// afterwards from its formatter.
        /// </summary>
        protected internal FunctionDefinition(string kind)
        {
            this.Kind = kind;
        }

        protected internal FunctionDefinition(string kind, string returnType, int maxArgs, int minArgs)
        {
            this.Kind = kind;
            this.ReturnType = returnType;
            // Limits of 0 or less are not stored, so the fields keep their default 0;
            // SCOPE_IDENTITY, built with 0 and 0, therefore accepts no arguments, and COUNT may be
            // called empty.
            if (maxArgs > 0)
            {
                this.MaxArgs = maxArgs;
            }

            if (minArgs > 0)
            {
                this.MinArgs = minArgs;
            }
        }
    }

    internal class FormatterFunction : FunctionDefinition
    {
        protected internal MelmeTro.RSBFormatter Formatter;

        /// <summary>
        /// Scalar function backed by a formatter
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="formatter"></param>
        public FormatterFunction(string symbol, MelmeTro.RSBFormatter formatter) : base(symbol)
        {
            this.Formatter = formatter;
            this.Kind = symbol; // may be redundant
            // Formatter must be assigned first, since LoadSignature reads its type name and Info.
            this.LoadSignature();
        }

        public override string Execute(MelmeTro.RSBItem item, FunctionCall call, string[] attributes, string[] values)
        {
            return this.Formatter.Format(attributes, values);
        }

        private void LoadSignature()
        {
            OperationInfo rp = new OperationInfo(GeneralHelper.GetTypeName(this.Formatter));
            rp.LoadDefinition(this.Formatter.Info());
            // The return type stays 'string' unless the first output attribute carries a non-empty
            // data type.
            this.ReturnType = "string";
            ObjectList3 ap = rp.GetOutputAttributes();
            if (ap.CountItems() > 0)
            {
                // This should be the return type
                ProviderState ro = (ProviderState)ap.GetItem(0);
                if (ro.DataType != null && ro.DataType.Length > 0)
                {
                    this.ReturnType = ro.DataType;
                }
            }
            // this is the parameters
            ObjectList3 aq = rp.GetInputAttributes();
            // Each declared input raises MaxArgs and each required input raises MinArgs: two
            // inputs with one required give 2 and 1.
            this.MaxArgs = aq.CountItems();
            this.MinArgs = 0;
            bool allowsAllColumns = false;
            for (int i = 0; i < aq.CountItems(); ++i)
            {
                ProviderState na = (ProviderState)aq.GetItem(i);
                if (na.Required)
                {
                    this.MinArgs++;
                }
                if (na.Name.Equals("*"))
                {
                    allowsAllColumns = true;
                }
            }
            // SingleValueFormatter raises MaxArgs by one, and SingleValueNotNullFormatter raises
            // MinArgs by one as well, so the example above would end at 3 and 2.
            if (this.Formatter is MelmeTro.Formatters.SingleValueFormatter)
            {
                this.MaxArgs++;
            }
            else if (this.Formatter is MelmeTro.Formatters.SingleValueNotNullFormatter)
            {
                this.MaxArgs++;
                this.MinArgs++;
            }
            // Applied last, an input named '*' sets MaxArgs to 255 whatever the adjustments above
            // produced; MinArgs is kept.
            if (allowsAllColumns)
            {
                this.MaxArgs = 255;
            }
        }
    }

    /// <summary>
    /// "Expression" function, don't have db correspondence.
    /// </summary>
    internal sealed class ExprFunction : FormatterFunction
    {
        internal static MelmeTro.Formatters.expr2 ExprFormatter = new MelmeTro.Formatters.expr2();

        public ExprFunction() : base("EXPR", ExprFormatter)
        {
            // Set after the base constructor, these override what LoadSignature derived, so EXPR
            // takes 1 to 255 arguments.
            this.MaxArgs = 255;
            this.MinArgs = 1;
        }

        public override string Execute(MelmeTro.RSBItem item, FunctionCall call, string[] attributes, string[] values)
        {
            // The expression text comes from the call, so the attributes array is not used; values
            // carries what FunctionBinding collected, which for EXPR excludes literals.
            string expr = this.BuildExpression(call);
            return this.Formatter.Format(new string[] { expr }, values);
        }

        private string BuildExpression(FunctionCall call)
        {
            // Placeholders count from 1 and only columns take one, so arguments Price, '*', Qty
            // build '@p1*@p2' alongside values [price, qty]; literals are appended verbatim with
            // no separator, and nested calls add no text.
            int i = 1;
            TextBuilder sb = new TextBuilder();
            for (int k = 0; k < call.Arguments.CountItems(); ++k)
            {
                object q = call.Arguments.GetItem(k);
                if (q is ColumnMapping)
                {
                    sb.Append("@p" + (i++));
                }
                else if (q is ColumnSpec)
                {
                    sb.Append(((ColumnSpec)q).Value);
                }
            }
            return sb.Text();
        }
    }

    internal sealed class AggregateFunction : FunctionDefinition
    {

        public AggregateFunction(string kind, string returnType, int maxArgs, int minArgs) : base(kind, returnType, maxArgs, minArgs) { }

        public override string Execute(MelmeTro.RSBItem item, FunctionCall call, string[] attributes, string[] values)
        {
            // Returns the row's value under the name DataTypes.BuildShortName gives for the call
            // when the row has it, else the first attribute, else the empty string.
            string result = "";

            string attr = DataTypes.BuildShortName(call);
            if (attr != null && item.GetAttr(attr) != null)
            {
                result = item.GetAttr(attr);
            }
            else if (attributes != null && attributes.Length > 0)
            {
                result = attributes[0];
            }

            return result;
        }
    }

    internal sealed class ScopeIdentityFunction : FunctionDefinition
    {
        private static string FunctionName = "SCOPE_IDENTITY";

        private CacheConnection connection;

        public ScopeIdentityFunction(CacheConnection connection) : base(ScopeIdentityFunction.FunctionName, "String", 0, 0)
        {
            this.connection = connection;
        }

        public override string Execute(MelmeTro.RSBItem item, FunctionCall call, string[] attributes, string[] values)
        {
            // Reads the key column of the table named in filterName and returns that column's
            // value from the first row of the connection's cached results.
            string table = this.connection.filterName;
            if (table != null && table.Length > 0)
            {
                try
                {
                    ListWrapper<MelmeTro.RSBItem> models = this.connection.GetTableSchema(table, 0);
                    ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = models.CreateEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            MelmeTro.RSBItem model = enumerator.Current;
                            // Only columns whose key attribute reads as true are used; the first
                            // key column that finds a non-empty cache returns at once.
                            var isModel = MelmeTro.DortaRo.GetAsBool(model.GetAttr(SchemaHelper.IsKeyAttr));
                            if (isModel)
                            {
                                var dpName = model.GetAttr(SchemaHelper.ColumnNameAttr);
                                var vals = this.connection.GetCachedResults();
                                if (vals != null && vals.GetCount() > 0)
                                {
                                    return vals.ElementAt(0).GetAttr(dpName);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            ((IDisposable)enumerator).Dispose();
                        }
                    }
                }
                catch (Exception) { }
            }
            // A missing table name, no key column, no cached rows or any exception caught above
            // all end here with null.
            return null;
        }
    }

    internal sealed class CastFunction : FunctionDefinition
    {
        public int Precision;

        public int Scale;

        public static string CastName = "CAST";

        public CastFunction() : base(CastFunction.CastName, "string", 255, 3) { }

        public override string Execute(MelmeTro.RSBItem item, FunctionCall call, string[] attributes, string[] values)
        {
            string result = null;
            // The value comes back unconverted: for CAST(Amount, ...) the evaluated Amount is the
            // only attribute, so its text is returned as is while Precision and Scale go unused.
            if (attributes != null && attributes.Length >= 1)
            {
                result = attributes[0];
            }
            return result;
        }
    }

}
