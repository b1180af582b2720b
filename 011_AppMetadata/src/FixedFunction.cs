/*
 * Implements FIXED: rounds a number to a count of decimals, 2 by default, through the shared Round
 * function. It formats the result in the current culture, with digit grouping unless the third
 * argument is true.
 */
namespace App.Metadata
{
    internal sealed class FixedFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count > 0;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            int decimals = 2;
            if (args.Length > 1)
            {
                int[] number = new int[1];
                if (!StringUtil.TryGetInt(args[1], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                decimals = number[0];
            }
            // Grouping is on unless a third argument is given.
            bool useGrouping = true;
            if (args.Length > 2)
            {
                bool[] flag = new bool[1];
                if (!StringUtil.TryGetBool(args[2], flag, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                // A true third argument turns grouping off, hence the negation.
                useGrouping = !flag[0];
            }
            object[] roundArgs = new object[2];
            roundArgs[0] = args[0];
            roundArgs[1] = decimals;
            // Round receives the original first argument and the decimal count, and any error it
            // returns is passed back unchanged.
            object rounded = FunctionRegistry.Round.Evaluate(roundArgs, options);
            if (rounded is ErrorValue)
            {
                return rounded;
            }
            double value = (double)rounded;
            System.Text.StringBuilder format = new System.Text.StringBuilder();
            // "N" formats with group separators and "F" without them, both with a fixed number of
            // decimals.
            if (useGrouping)
            {
                format.Append("N");
            }
            else
            {
                format.Append("F");
            }
            // Negative decimals print with no fraction digits. Decimals 3 with grouping give the
            // format "N3", so 1234.5678 becomes 1,234.568 in an en-US culture, while decimals -1
            // give "N0".
            if (decimals > 0)
            {
                format.Append(decimals);
            }
            else
            {
                format.Append(0);
            }
            return value.ToString(format.ToString(), System.Globalization.CultureInfo.CurrentCulture);
        }
        public override int GetMinArgs()
        {
            int count = 3;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
        public override string GetName()
        {
            string name = "FIXED";
            return name;
        }
    }
}
