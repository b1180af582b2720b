/*
 * Cuts a number to a given count of decimal digits, 0 by default. It scales the number by a power
 * of ten, applies a rounding helper chosen by the sign, and scales back. If either argument fails
 * conversion the result is ErrorValue.Value, and otherwise it passes through
 * StringUtil.NormalizeNumber.
 */
namespace App.Metadata
{
    internal sealed class TruncateFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count > 0;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            if (!StringUtil.TryToDouble(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            double value = number[0];
            int digits = 0;
            if (args.Length > 1)
            {
                int[] digitsArg = new int[1];
                if (!StringUtil.TryToInt(args[1], digitsArg, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                digits = digitsArg[0];
            }
            // The scale uses the absolute digit count. For digits 2 the value is multiplied by 100
            // before rounding and divided by 100 after; for digits -2 it is divided by 100 first
            // and multiplied after, so the rounding acts on whole hundreds.
            double scale = NumericHelper.PowerOfTen(System.Math.Abs(digits));
            if (digits >= 0)
            {
                value *= scale;
            }
            else
            {
                value /= scale;
            }
            // Negative values go to RoundUpSafe and all other values go to FloorSafe.
            if (value < 0d)
            {
                value = NumericHelper.RoundUpSafe(value);
            }
            else
            {
                value = NumericHelper.FloorSafe(value);
            }
            if (digits >= 0)
            {
                value /= scale;
            }
            else
            {
                value *= scale;
            }
            return StringUtil.NormalizeNumber(value);
        }
        public override int GetMinArgs()
        {
            int result = 2;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "TRUNC";
            return result;
        }
    }
}
