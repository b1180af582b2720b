/*
 * Binds a parsed function call to its definition from a FunctionRegistry and evaluates it against
 * one row item. Create looks the definition up and checks the argument count before any
 * evaluation, so a binding made there has a definition whose MinArgs and MaxArgs admit its
 * arguments. Evaluation turns each argument into a string: nested calls are bound and evaluated
 * recursively, column references are read from the item, and literals are taken as written. The
 * resulting list is then split into the attributes and values arrays that
 * FunctionDefinition.Execute expects.
 */
using System;
using MelmeTro;
using System.Xml.XPath;

namespace FormulaEngine
{
    public class FunctionBinding
    {
        protected internal FunctionCall Call;
        protected internal FunctionRegistry Registry;
        protected internal FunctionDefinition Definition;

        /// <summary>
        /// The private constructor forces every binding through Create, so lookup and validation
        /// cannot be skipped.
        /// </summary>
        private FunctionBinding()
        {
        }

        public static FunctionBinding Create(FunctionCall fn, FunctionRegistry fm)
        {
            FunctionBinding md = new FunctionBinding();
            md.Registry = fm;
            md.Call = fn;
            md.Definition = fm.GetDefinition(fn);
            md.Validate();
            return md;
        }

        /// <summary>
        /// Throws RSBException with code "sql:function" for an unknown name or an argument count
        /// outside MinArgs..MaxArgs; e.g. SUM, registered with 1..1, rejects both SUM() and SUM(a,
        /// b).
        /// </summary>
        private void Validate()
        {
            FunctionDefinition functionDef = this.Definition;
            if (functionDef == null)
            {
                throw new MelmeTro.RSBException("sql:function", "Unknown function encountered. Function: '" + this.Call.Name + "'.");
            }

            // verify function definition.
            if (this.Call.Arguments.CountItems() > functionDef.MaxArgs)
            {
                throw new MelmeTro.RSBException("sql:function", "Function '" + this.Call.Name + "' accepts at most " + functionDef.MaxArgs + " arguments.");
            }

            if (this.Call.Arguments.CountItems() < functionDef.MinArgs)
            {
                throw new MelmeTro.RSBException("sql:function", "Function '" + this.Call.Name + "' accepts at least " + functionDef.MinArgs + " arguments.");
            }
        }

        public FunctionDefinition GetDefinition()
        {
            return this.Definition;
        }

        public string Evaluate(MelmeTro.RSBItem item)
        {
            string result;
            result = FunctionBinding.EvaluateBinding(this, item);
            return result;
        }

        /// <summary>
        /// Returns null instead of throwing when there is no binding, registry or definition;
        /// exceptions from nested bindings and from Execute reach the caller.
        /// </summary>
        private static string EvaluateBinding(FunctionBinding binding, MelmeTro.RSBItem item)
        {
            string result;
            if (binding != null && binding.Registry != null)
            {
                FunctionCall fn = binding.Call;
                FunctionDefinition fd = binding.Definition;
                if (fd == null)
                {
                    result = null;
                }
                else
                {
                    ListWrapper<string> items = new ListWrapper<string>();
                    for (int i = 0; i < fn.Arguments.CountItems(); ++i)
                    {
                        object q = fn.Arguments.GetItem(i);
                        if (q is FunctionCall)
                        {
                            // A nested call is bound again on every evaluation, so its lookup and
                            // argument check rerun for each row and an unknown nested function
                            // throws here.
                            items.Add(FunctionBinding.EvaluateBinding(Create((FunctionCall)q, binding.Registry), item));
                        }
                        else if (q is ColumnMapping)
                        {
                            ColumnMapping symbol = (ColumnMapping)q;
                            string attr = symbol.ColumnName;
                            string[] names = attr.Split('.');
                            // With a table alias the attribute name is the alias, an underscore
                            // and the last dot-separated part of the column name: alias 'o' with
                            // column 'o.Total' reads 'o_Total'; without an alias the column name
                            // is used as written.
                            if (names.Length > 0 && symbol.TableAlias != null && !symbol.TableAlias.Equals(""))
                            {
                                attr = symbol.TableAlias + '_' + names[names.Length - 1];
                            }
                            items.Add(item.GetAttr(attr));
                        }
                        else if (q is ColumnSpec)
                        {
                            // literal values are skipped when the function definition is EXPR.
                            if (fd.Kind.Equals("EXPR") == false)
                            {
                                items.Add(((ColumnSpec)q).Value);
                            }
                        }
                    }
                    // With nothing collected, attributes is null and values is empty; an EXPR call
                    // made only of literals also lands here, because its literals were skipped
                    // above.
                    if (items.GetCount() == 0)
                    {
                        result = fd.Execute(item, fn, null, new string[0]);
                    }
                    else if (fd.Kind.Equals("EXPR") == true)
                    {
                        // EXPR do not contains any attributes argument
                        result = fd.Execute(item, fn, null, items.ToArray(typeof(System.String)));
                    }
                    else if (items.GetCount() == 1)
                    {
                        result = fd.Execute(item, fn, items.ToArray(typeof(System.String)), new string[0]);
                    }
                    else
                    {
                        // Otherwise the first argument is the attribute and the rest are values:
                        // SUBSTRING(Name, 2, 3) on Name 'Hello' gives attributes ['Hello'] and
                        // values ['2', '3'].
                        string[] attrs = new string[1];
                        attrs[0] = items.ElementAt(0);

                        string[] values = new string[items.GetCount() - 1];
                        TimeUtility.CopyArray(items.ToArray(typeof(System.String)), 1, values, 0, values.Length);
                        result = fd.Execute(item, fn, attrs, values);
                    }
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

    }
}
