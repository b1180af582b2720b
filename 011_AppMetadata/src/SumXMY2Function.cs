/*
 * Sums the squared difference (x − y)² over pairs taken at the same index from two ValueGrid
 * arguments. Both must be grids with equal flattened lengths, else ErrorValue.u; a pair counts
 * only when StringUtil.q accepts both of its entries.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SumXMY2Function : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double sum;
            object[] first, second;
            int count;
            double[] x, y;
            int i;
            double difference;
            if (!(args[0] is ValueGrid && args[1] is ValueGrid))
            {
                return ErrorValue.u;
            }
            sum = 0;
            first = ((ValueGrid)args[0]).Flatten(false);
            second = ((ValueGrid)args[1]).Flatten(false);
            count = first.Length;
            // Only total entry counts are compared, so grids of 2×3 and 3×2 still pair up by
            // flattened index.
            if (count != second.Length)
            {
                return ErrorValue.u;
            }
            x = new double[1];
            y = new double[1];
            for (i = 0; i < count; i++)
            {
                difference = 0;
                // && stops at the first failure, so q is not run on the y entry when the x entry
                // is rejected, and that pair adds nothing to the sum.
                if (StringUtil.q(first[i], x, options.GetSkipHeader(), false, false, false, true, false) &&
                    StringUtil.q(second[i], y, options.GetSkipHeader(), false, false, false, true, false))
                {
                    difference = (x[0] - y[0]);
                    sum += difference * difference;
                }
            }

            // e.g. x {1, 2} and y {3, 4} give (−2)² + (−2)² = 8.
            return StringUtil.uZ(sum);
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "SUMXMY2";

        public override bool IsScalar() => false;
    }
}
