/*
 * Averages every number found in its arguments, which may be single values or ValueBlock ranges
 * flattened to their cells. The first ErrorValue met, in argument order, is returned at once, and
 * entries that can't be read as numbers are skipped without being counted. DivideByZero is
 * returned when nothing was counted.
 */
namespace FormulaEngine
{
    internal sealed class AverageFunction : SpreadsheetFunction
    {
        // AVERAGE

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double sum = 0.0;
            int count = 0;
            double[] num;
            for (int j = 0; j < args.Length; j++)
            {
                if (args[j] is ValueBlock)
                {
                    // The block's cells are walked one by one after flattening, and an error in
                    // any cell ends the whole call.
                    object[] ar = ((ValueBlock)args[j]).Flatten(true);
                    for (int i = 0; i < ar.Length; i++)
                    {
                        if (ar[i] is ErrorValue)
                        {
                            return ar[i];
                        }
                        if (FormulaUtil.TryGetDouble(ar[i], num = new double[1], flags.IsEnabled()))
                        {
                            sum += num[0];
                            count++;
                        }
                    }
                }
                else if (args[j] is ErrorValue)
                {
                    return args[j];
                }
                else if (FormulaUtil.TryGetDouble(args[j], num = new double[1], flags.IsEnabled()))
                {
                    sum += num[0];
                    count++;
                }
            }
            // Example: an argument 2 plus a block holding 4 and an entry TryGetDouble rejects give
            // sum 6 over count 2, so 3.
            return count == 0
                   ? (object)ErrorValue.DivideByZero
                   : FormulaUtil.ToValueOrError(sum / count);
        }

        public override int MaxArgs()
        {
            return 255;
        }
        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "AVERAGE";
        }
    }
}
