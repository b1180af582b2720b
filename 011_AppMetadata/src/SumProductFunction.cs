/*
 * Multiplies entries at the same position across one or more ValueGrid arguments and sums those
 * products. Every argument must be a grid with the first grid's row and column counts, else
 * ErrorValue.k; the per-position products start at 1 and each grid multiplies its entries in.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SumProductFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count > 0;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] products = null;
            double[] number = new double[1];
            ValueGrid first = null;
            for (int i = 0; i < args.Length; i++)
            {
                ValueGrid grid;
                if (!(args[i] is ValueGrid))
                {
                    return ErrorValue.k;
                }
                grid = (ValueGrid)args[i];
                object[] values = grid.Flatten(false);
                // The first grid sizes the products array and sets the shape that later grids are
                // checked against.
                if (i == 0)
                {
                    products = new double[values.Length];
                    for (int j = 0; j < products.Length; j++)
                    {
                        products[j] = 1;
                    }
                    first = grid;
                }
                else if (grid.RowCount() != first.RowCount() || grid.ColumnCount() != first.ColumnCount())
                {
                    return ErrorValue.k;
                }
                for (int k = 0; k < values.Length; k++)
                {
                    // An entry StringUtil.f rejects sets that position to 0, and since later grids
                    // only multiply, it stays 0 in the final sum.
                    if (StringUtil.f(values[k], number, options.GetSkipHeader()))
                    {
                        products[k] *= number[0];
                    }
                    else
                    {
                        products[k] = 0;
                    }
                }
            }
            // e.g. {1, 2} and {3, 4} give 1*3 + 2*4 = 11.
            double sum = 0;
            for (int i = 0; i < products.Length; i++)
            {
                sum += products[i];
            }
            return StringUtil.uZ(sum);
        }

        public override int GetMinArgs() => 30;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SUMPRODUCT";

        public override bool IsScalar() => false;
    }
}
