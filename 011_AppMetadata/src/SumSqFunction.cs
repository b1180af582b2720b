/*
 * Adds the squares of all arguments and grid entries. As in SUM, the first ErrorValue met is
 * returned, but values StringUtil.f rejects are skipped instead of ending evaluation.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SumSqFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count > 0;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            double sum = 0;
            for (int k = 0; k < args.Length; k++)
            {
                if (args[k] is ValueGrid)
                {
                    // Flattened with false, unlike SUM.
                    object[] values = ((ValueGrid)args[k]).Flatten(false);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        else if (StringUtil.f(value, number, options.GetSkipHeader()))
                        {
                            // Each accepted value adds its square, e.g. 3 and 4 add 9 + 16 = 25; a
                            // rejected value adds nothing.
                            sum += number[0] * number[0];
                        }
                    }
                }
                else if (args[k] is ErrorValue)
                {
                    return args[k];
                }
                else if (StringUtil.f(args[k], number, options.GetSkipHeader()))
                {
                    sum += number[0] * number[0];
                }
            }

            // With nothing accepted, the sum stays 0.
            return StringUtil.uZ(sum);
        }

        public override int GetMinArgs() => 30;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SUMSQ";
    }
}
