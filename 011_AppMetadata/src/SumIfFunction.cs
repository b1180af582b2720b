/*
 * Sums the entries whose matching entry in a criteria range passes a Criteria built from the
 * second argument. The first argument must be a ValueGrid backed by a source CellRange; an
 * optional third range, resized to the first range's shape, supplies the values to add, and the
 * two are paired by index in flattened order. Matched entries that StringUtil.f rejects are passed
 * over, and the rest are summed.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SumIfFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count > 1;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            ValueGrid range = null;
            CellRange source;
            object[] values, sumValues;
            CellRange sumSource;
            // A criteria range that is not a grid gives ErrorValue.k; a grid with no source, or
            // one StringUtil.Nu returns false for, gives ErrorValue.N.
            if (!(args[0] is ValueGrid))
            {
                return ErrorValue.k;
            }
            range = (ValueGrid)args[0];
            source = range.GetSource();
            if (source == null || !StringUtil.Nu(source))
            {
                return ErrorValue.N;
            }
            values = range.Flatten(false);
            sumValues = values;
            // By default sum the cells in the first range.
            if (args.Length > 2)
            {
                // The sum range follows the same rules: not a grid gives ErrorValue.k, and no
                // source or a false from Nu gives ErrorValue.N.
                if (!(args[2] is ValueGrid))
                {
                    return ErrorValue.k;
                }
                sumSource = ((ValueGrid)args[2]).GetSource();
                if (sumSource == null || !StringUtil.Nu(sumSource))
                {
                    return ErrorValue.N;
                }
                // The sum range keeps its top-left cell but is resized to the criteria range's size,
                // so sums line up cell for cell.
                sumSource = new CellRange(sumSource.GetSheet(), sumSource.GetFirstCol(), sumSource.GetFirstRow(), sumSource.GetFirstCol() + (source.GetLastCol() - source.GetFirstCol()), sumSource.GetFirstRow() + (source.GetLastRow() - source.GetFirstRow()));
                // The resized range has the criteria range's row and column spans, so sumValues[i]
                // lines up with values[i]; e.g. criteria over columns 1–2, rows 1–3 with a sum
                // range starting at column 4, row 5 reads columns 4–5, rows 5–7.
                sumValues = new ValueGrid(sumSource).Flatten(false);
            }
            // The Criteria is built once, after both ranges pass their checks, and its uv test is
            // applied to each criteria entry in turn.
            Criteria criteria = CriteriaFactory.Create(args[1], options);
            double sum = 0;
            double[] number = new double[1];
            for (int i = 0; i < values.Length; i++)
            {
                if (criteria.uv(values[i]))
                {
                    // A matched cell that does not convert to a number is skipped.
                    if (!StringUtil.f(sumValues[i], number, options.GetSkipHeader()))
                    {
                        continue;
                    }
                    sum += number[0];
                }
            }

            // e.g. criteria entries {1, 5, 7} with sum entries {10, 20, 30}, where uv passes 5 and
            // 7, give 50.
            return StringUtil.uZ(sum);
        }

        public override int GetMinArgs() => 3;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "SUMIF";

        public override bool IsScalar() => false;
    }
}
