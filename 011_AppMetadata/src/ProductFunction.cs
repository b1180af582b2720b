/*
 * Multiplies all arguments together, flattening each ValueGrid argument and folding its entries
 * into one running double. Evaluation stops at the first ErrorValue, in argument order, or at the
 * first value StringUtil.f rejects, which gives ErrorValue.k. A count of accepted values decides
 * what an input with no values returns.
 */
namespace App.Metadata
{
    internal sealed class ProductFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count > 0;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double product = 1;
            // Counts the values actually multiplied; without it an input with no values would
            // report the seed 1.
            int count = 0;
            double[] number = new double[1];
            for (int k = 0; k < args.Length; k++)
            {
                if (args[k] is ValueGrid)
                {
                    // Flattened with true, as in SUM; LCM and SUMSQ pass false.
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
                        product *= number[0];
                        count++;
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
                    product *= number[0];
                    count++;
                }
            }

            // With no values, e.g. only empty grids, the result is 0 rather than 1; otherwise e.g.
            // 2, 3 and a grid {4} give 24.
            return StringUtil.uZ(count > 0 ? product : 0);
        }

        public override int GetMinArgs() => 255;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "PRODUCT";
    }
}
