/*
 * Evaluates LCM over one to 255 arguments, each a single value or a ValueBlock whose flattened
 * items are taken one by one. A running multiple starts at 1, and every integer read is combined
 * with it through LeastCommonMultiple. Values are checked in argument order and then block order.
 * The first ErrorValue met is returned unchanged, and the first value TryGetInt rejects ends the
 * call with ErrorValue.InvalidValue, even if later values are good.
 */
namespace FormulaEngine
{
    internal sealed class LcmFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int count)
        {
            // Any count of at least one is accepted here.
            bool accepted = count > 0;
            return accepted;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] value = new int[1];
            // Starting at 1 means the first value read is combined with 1 on the first step.
            int lcm = 1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] items = ((ValueBlock)args[i]).Flatten(false);
                    for (int j = 0; j < items.Length; j++)
                    {
                        object item = items[j];
                        // An error inside a block is returned as it is, before any conversion is
                        // tried on that item.
                        if (item is ErrorValue)
                        {
                            return item;
                        }
                        if (!FormulaUtil.TryGetInt(item, value, flags.IsEnabled()))
                        {
                            return ErrorValue.InvalidValue;
                        }
                        // The new value goes in as first and the running multiple as second, which
                        // is the order LeastCommonMultiple divides and multiplies in.
                        lcm = this.LeastCommonMultiple(value[0], lcm);
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    // Plain arguments follow the same order as block items: the error check first,
                    // then the integer conversion.
                    if (!FormulaUtil.TryGetInt(args[i], value, flags.IsEnabled()))
                    {
                        return ErrorValue.InvalidValue;
                    }
                    lcm = this.LeastCommonMultiple(value[0], lcm);
                }
            }
            // The int is returned boxed as it stands, without passing through
            // FormulaUtil.ToValueOrError.
            return lcm;
        }

        public override int MaxArgs()
        {
            int count = 255;
            return count;
        }

        public override int MinArgs()
        {
            int count = 1;
            return count;
        }

        public override string FunctionName()
        {
            string name = "LCM";
            return name;
        }

        /// <summary>
        /// Returns 0 when both inputs are 0, so the GCD call never sees two zeros. Example: 4 and 6
        /// give 4 / 2 * 6 = 12.
        /// </summary>
        private int LeastCommonMultiple(int first, int second)
        {
            int result;
            if (first == 0 && second == 0)
            {
                result = 0;
            }
            else
            {
                // Dividing before multiplying keeps the intermediate value no larger than the
                // result.
                result = first / StatsMath.GreatestCommonDivisor(first, second) * second;
            }
            return result;
        }
    }
}
