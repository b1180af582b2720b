/*
 * Folds every argument, and every entry of any ValueGrid argument, into one running int least
 * common multiple. Entries are read through StringUtil.v into a one-element int buffer and
 * combined pairwise by LeastCommonMultiple, which relies on NumericHelper.GreatestCommonDivisor.
 * The first ErrorValue met, in argument order, is returned as is, and any value StringUtil.v
 * rejects ends evaluation with ErrorValue.k.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class LcmFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count > 0;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            int[] number = new int[1];
            // The result starts at 1 so the first value combines to itself; e.g. 4, 6 and 10 step
            // the result 1 → 4 → 12 → 60.
            int result = 1;
            int i = 0;
            while (i < args.Length)
            {
                if (args[i] is ValueGrid)
                {
                    // Grids are flattened with false here, where SUM and PRODUCT pass true.
                    object[] values = ((ValueGrid)args[i]).Flatten(false);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        else if (!StringUtil.v(value, number, options.GetSkipHeader()))
                        {
                            return ErrorValue.k;
                        }
                        result = LeastCommonMultiple(number[0], result);
                    }
                }
                else if (args[i] is ErrorValue)
                {
                    return args[i];
                }
                else if (!StringUtil.v(args[i], number, options.GetSkipHeader()))
                {
                    return ErrorValue.k;
                }
                else
                {
                    result = LeastCommonMultiple(number[0], result);
                }
                i++;
            }
            return result;
        }

        public override int GetMinArgs() => 255;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "LCM";

        /// <summary>
        /// Returns first/gcd*second; for example 4 and 6 give 4/2*6 = 12.
        /// </summary>
        private int LeastCommonMultiple(int first, int second)
        {
            // Returning 0 here keeps GreatestCommonDivisor from being called with two zeros.
            if (first == 0 && second == 0)
            {
                return 0;
            }
            return first / NumericHelper.GreatestCommonDivisor(first, second) * second;
        }
    }
}
