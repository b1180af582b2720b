/*
 * Applies one of eleven aggregate functions, chosen by a code in the first argument, to the
 * remaining arguments. Codes 1 to 11 and 101 to 111 map to the same FunctionRegistry entries, so
 * the two ranges give identical results here. Any other code, or a first argument that won't
 * convert, gives ErrorValue.Value. The aggregate's result, error values included, is returned
 * unchanged. An instance flag stops re-entry, so a nested call on the same instance during
 * evaluation returns Formula2.Pending.
 */
namespace App.Metadata
{
    internal sealed class SubtotalFunction : ArgFunction
    {
        public override bool IsScalar()
        {
            bool result = false;
            return result;
        }
        public override bool AcceptsCount(int count)
        {
            bool result = count > 1;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            // Evaluation that reaches this same instance again before it has returned gets Pending
            // instead of recursing.
            if (this.evaluating)
            {
                return Formula2.Pending;
            }
            this.evaluating = true;
            try
            {
                int[] functionNumber = new int[1];
                if (!StringUtil.TryToInt(args[0], functionNumber, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                // The function code is dropped so the aggregate sees only the data arguments, so
                // SUBTOTAL(9, a, b) evaluates Sum over {a, b}.
                object[] values = new object[args.Length - 1];
                TimeUtil2.CopyArray(args, 1, values, 0, args.Length - 1);
                object result;
                switch (functionNumber[0])
                {
                    case 1:
                    case 101:
                        result = FunctionRegistry.Average.Evaluate(values, options);
                        break;
                    case 2:
                    case 102:
                        result = FunctionRegistry.Count.Evaluate(values, options);
                        break;
                    case 3:
                    case 103:
                        result = FunctionRegistry.CountA.Evaluate(values, options);
                        break;
                    case 4:
                    case 104:
                        result = FunctionRegistry.Max.Evaluate(values, options);
                        break;
                    case 5:
                    case 105:
                        result = FunctionRegistry.Min.Evaluate(values, options);
                        break;
                    case 6:
                    case 106:
                        result = FunctionRegistry.Product.Evaluate(values, options);
                        break;
                    case 7:
                    case 107:
                        result = FunctionRegistry.StdDev.Evaluate(values, options);
                        break;
                    case 8:
                    case 108:
                        result = FunctionRegistry.StdDevP.Evaluate(values, options);
                        break;
                    case 9:
                    case 109:
                        result = FunctionRegistry.Sum.Evaluate(values, options);
                        break;
                    case 10:
                    case 110:
                        result = FunctionRegistry.Var.Evaluate(values, options);
                        break;
                    case 11:
                    case 111:
                        result = FunctionRegistry.VarP.Evaluate(values, options);
                        break;
                    default:
                        result = ErrorValue.Value;
                        break;
                }
                return result;
            }
            finally
            {
                // This runs on every exit, including early returns and exceptions, so the flag
                // never stays set.
                this.evaluating = false;
            }
        }
        public override int GetMinArgs()
        {
            int result = 255;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "SUBTOTAL";
            return result;
        }
        /// <summary>
        /// True only while Evaluate is running on this instance; the flag is kept per instance, not
        /// per call.
        /// </summary>
        private bool evaluating = false;
    }
}
