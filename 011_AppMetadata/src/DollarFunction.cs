/*
 * Implements DOLLAR: rounds the first argument with the shared Round function to a number of
 * decimals, 2 unless a second argument is given. It then formats the rounded value as currency in
 * the current culture.
 */
namespace App.Metadata
{
    internal sealed class DollarFunction : ArgFunction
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
                // A second argument that cannot be read as an integer gives ErrorValue.Value.
                if (!StringUtil.TryGetInt(args[1], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                decimals = number[0];
            }
            // Decimals above 99 are rejected; negative values are allowed through to Round.
            if (decimals > 99)
            {
                return ErrorValue.Value;
            }
            object[] roundArgs = new object[2];
            roundArgs[0] = args[0];
            roundArgs[1] = decimals;
            // Any error from Round, including one caused by a bad first argument, is returned as
            // is.
            object rounded = FunctionRegistry.Round.Evaluate(roundArgs, options);
            if (rounded is ErrorValue)
            {
                return rounded;
            }
            double value = (double)rounded;
            // CurrentInfo is cloned because the current culture's format object can be read-only,
            // and setting CurrencyDecimalDigits on a read-only instance throws.
            System.Globalization.NumberFormatInfo format = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
            // Negative decimals still print with no fraction digits, so with -2 the rounded value
            // is shown with 0 decimals.
            format.CurrencyDecimalDigits = decimals < 0 ? 0 : decimals;
            return value.ToString("C", format);
        }
        public override int GetMinArgs()
        {
            int count = 2;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
        public override string GetName()
        {
            string name = "DOLLAR";
            return name;
        }
    }
}
