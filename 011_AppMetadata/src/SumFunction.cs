/*
 * Adds all arguments into one double, flattening each ValueGrid argument and taking its entries in
 * order. Evaluation stops at the first ErrorValue met, whether it is an argument or a grid entry,
 * and any value StringUtil.f rejects gives ErrorValue.k instead of being skipped.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SumFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count > 0;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double sum = 0;
            double[] number = new double[1];
            for (int k = 0; k < args.Length; k++)
            {
                if (args[k] is ValueGrid)
                {
                    // Flattened with true, matching PRODUCT.
                    object[] values = ((ValueGrid)args[k]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        else if (!StringUtil.f(value, number, options.GetSkipHeader()))
                        {
                            return ErrorValue.k;
                        }
                        sum += number[0];
                    }
                }
                else if (args[k] is ErrorValue)
                {
                    return args[k];
                }
                else if (!StringUtil.f(args[k], number, options.GetSkipHeader()))
                {
                    return ErrorValue.k;
                }
                else
                {
                    sum += number[0];
                }
            }

            // Returned as a raw boxed double, not through StringUtil.uZ; e.g. 1, 2 and a grid {3,
            // 4} give 10, and no values give 0.
            return sum;
        }

        public override int GetMinArgs() => 255;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SUM";
    }
}
