/*
 * Represents a call of an ArgFunction on an array of argument sub-formulas. Evaluation computes
 * the arguments in order at the same position and sheet, stopping early on a disallowed omitted
 * argument or, for functions that are not volatile, on the first error. It then passes the
 * collected values to the function, either with the workbook settings or with the position and
 * sheet. Formatting prints the name with comma-separated arguments, and relocation, attach, detach
 * and refresh visit each non-null argument in turn.
 */
namespace App.Metadata
{
    internal sealed class FunctionCall : Formula2
    {

        /// <summary>
        /// Function.
        /// </summary>
        private ArgFunction function;
        /// <summary>
        /// Function parameters.
        /// </summary>
        private Formula2[] parameters = new Formula2[0];

        /// <summary>
        /// The parameter array is stored as given, not copied, so later relocation writes into the
        /// caller's array.
        /// </summary>
        public FunctionCall(ArgFunction tmpFun,
            Formula2[] parameterList)
        {
            this.function = tmpFun;
            this.parameters = parameterList;
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            // The function's flags are set before the loop and again before each argument. Every
            // argument therefore starts from the function's own flags, whatever an earlier
            // argument's subtree left in the shared context.
            context.SetEnabled(this.function.IsEnabled());
            context.SetStrict(this.function.IsStrict());

            object[] operandValues = new object[this.parameters.Length];

            for (int counter = 0; counter < this.parameters.Length ; counter++ )
            {
                context.SetEnabled(this.function.IsEnabled());
                context.SetStrict(this.function.IsStrict());
                operandValues[counter] = this.parameters[counter].EvaluateCore(c1, c2,
                                                        formula, context);

                // An omitted argument that the function does not accept is reported as missing.
                if ( operandValues[counter] == Formula2.Sentinel && !this.function.AcceptsCount(counter))
                {
                    // Evaluation stops here, so later arguments are never computed.
                    return ErrorValue.MissingArgument;
                }

                // An error value ends the call at once unless the function reports itself
                // volatile, in which case errors are collected as ordinary argument values.
                // Otherwise the earliest failing argument decides the result.
                if (operandValues[counter] is ErrorValue && !this.function.IsVolatile())
                {
                    return operandValues[counter];
                }
            }


            // Constant-foldable functions receive only the values and the workbook settings; all
            // others also receive the formula's position (c1, c2) and sheet.
            if (this.function.IsConstantFoldable())
            {
                return this.function.Evaluate(operandValues,
                    formula.GetWorkbook().GetSettings());
            }
            else
            {
                return this.function.EvaluateContextFree(operandValues , c1 , c2 , formula);
            }
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            // Arguments are joined by commas with no spaces, so a function named NAME with
            // arguments 1 and 2 prints NAME(1,2).
            TextBuilder result = new TextBuilder();
            result.Append(this.function.GetName());

            result.Append("(");

            for (int counter = 0; counter < this.parameters.Length; counter++)
            {
                if (counter > 0)
                {
                    result.Append(",");
                }

                result.Append(this.parameters[counter].FormatText(c1, c2, serializer));
            }
            result.Append(")");

            return result.ToText();
        }

        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            Formula2 result;

            // A call with no arguments is returned as itself. Otherwise each argument is replaced
            // in place, and the new node holds the updated array and the same function.
            if (this.parameters == null || this.parameters.Length == 0)
            {
                result = this;
            }
            else
            {
                for (int counter = 0; counter < this.parameters.Length; counter++)
                {
                    if (this.parameters[counter] != null)
                    {
                        this.parameters[counter] = this.parameters[counter].
                            Relocate(
                            c1, c2, formula, context);
                    }
                }

                result = new FunctionCall(this.function,
                    this.parameters);
            }

            return result;
        }

        public override void AttachCell(Cell2 v)
        {

            if (this.parameters == null || this.parameters.Length == 0)
            {
                return;
            }
            else
            {
                for (int counter = 0; counter < this.parameters.Length; counter++)
                {
                    if (this.parameters[counter] != null)
                    {
                        this.parameters[counter].AttachCell(v);
                    }
                }
            }
        }

        public override void DetachCell(Cell2 v)
        {

            if (this.parameters == null || this.parameters.Length == 0)
            {
                return;
            }
            else
            {
                for (int counter = 0; counter < this.parameters.Length; counter++)
                {
                    if (this.parameters[counter] != null)
                    {
                        this.parameters[counter].DetachCell(v);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the function's IsArrayFormula flag, not the IsVolatile flag that EvaluateCore
        /// checks. Returns false when no function is set.
        /// </summary>
        public bool IsVolatile()
        {
            bool result;

            if (this.function != null)
            {
                result = this.function.IsArrayFormula();
            }
            else
            {
                result = false;
            }

            return result;
        }

        public override object Clone()
        {
            // Each argument is cloned into a fresh array, so the copy can be relocated without
            // writing into this call's arguments. The function object is shared.
            Formula2[] aCloneParams = new Formula2[this.parameters.Length];
            for (int counter = 0 ; counter < this.parameters.Length ; counter++)
            {
                aCloneParams[counter] = (Formula2)this.parameters[counter].Clone();
            }

            object result = new FunctionCall(this.function , aCloneParams);

            return result;
        }

        public override void Refresh()
        {
            if (this.parameters == null || this.parameters.Length == 0)
            {
            }
            else
            {
                for (int counter = 0; counter < this.parameters.Length; counter++)
                {
                    if (this.parameters[counter] != null)
                    {
                        this.parameters[counter].Refresh();
                    }
                }
            }
        }
    }
}
