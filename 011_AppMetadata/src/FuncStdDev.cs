/*
 * Computes the standard deviation or variance of the numeric values in its arguments. The base
 * class does all the work, and its three subclasses change only the statistic kind and the name.
 * Grid arguments are flattened, the first ErrorValue is returned as is, values that fail double
 * conversion are skipped, and the rest are gathered in a NumberList. With fewer than two numbers
 * every variant returns ErrorValue.DivideByZero; otherwise the numbers go to the NumericHelper
 * routine chosen by GetStatisticKind, and the result passes through StringUtil.NormalizeNumber.
 */
namespace App.Metadata
{
    internal class StandardDeviationFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            NumberList numbers = new NumberList();
            for (int i = 0; i < args.Length; i++)
            {
                ValueGrid grid = args[i] as ValueGrid;
                if (grid != null)
                {
                    object[] values = grid.Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        // A failed conversion drops the value silently, whereas AND returns
                        // ErrorValue.Value in that case.
                        if (StringUtil.TryToDouble(value, number, options.GetSkipHeader()))
                        {
                            numbers.Add(number[0]);
                        }
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (StringUtil.TryToDouble(args[i], number, options.GetSkipHeader()))
                    {
                        numbers.Add(number[0]);
                    }
                }
            }
            // This check runs before the switch, so STDEVP and VARP of a single number also return
            // DivideByZero.
            if (numbers.GetCount() <= 1)
            {
                return ErrorValue.DivideByZero;
            }
            // The numbers are copied into a plain array because the NumericHelper routines take a
            // double[].
            double[] samples = new double[numbers.GetCount()];
            for (int i = 0; i < numbers.GetCount(); i++)
            {
                samples[i] = (double)numbers.GetAt(i);
            }
            // Kind 0 is sample standard deviation, 1 is population standard deviation, 2 is sample
            // variance and 3 is population variance; any other kind gives ErrorValue.Value.
            switch (this.GetStatisticKind())
            {
                case 1:
                    return StringUtil.NormalizeNumber(NumericHelper.PopulationStdDev(samples));
                case 2:
                    return StringUtil.NormalizeNumber(NumericHelper.SampleVariance(samples));
                case 3:
                    return StringUtil.NormalizeNumber(NumericHelper.PopulationVariance(samples));
                case 0:
                    return StringUtil.NormalizeNumber(NumericHelper.SampleStdDev(samples));
            }
            return ErrorValue.Value;
        }
        public override int GetMinArgs()
        {
            int result = 255;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "STDEV";
            return result;
        }
        public virtual bool AcceptsCount(int count)
        {
            bool result = count > 0;
            return result;
        }
        /// <summary>
        /// Subclasses override this to select their statistic, and the base returns 0, which is
        /// STDEV.
        /// </summary>
        protected internal virtual int GetStatisticKind()
        {
            int result = 0;
            return result;
        }
    }
    /// <summary>
    /// Evaluates exactly as STDEV does, but with statistic kind 1.
    /// </summary>
    internal sealed class PopulationStandardDeviationFunction : StandardDeviationFunction
    {
        protected internal override int GetStatisticKind()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "STDEVP";
            return result;
        }
    }
    /// <summary>
    /// Evaluates exactly as STDEV does, but with statistic kind 2.
    /// </summary>
    internal sealed class VarianceFunction : StandardDeviationFunction
    {
        protected internal override int GetStatisticKind()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "VAR";
            return result;
        }
    }
    /// <summary>
    /// Evaluates exactly as STDEV does, but with statistic kind 3.
    /// </summary>
    internal sealed class PopulationVarianceFunction : StandardDeviationFunction
    {
        protected internal override int GetStatisticKind()
        {
            int result = 3;
            return result;
        }
        public override string GetName()
        {
            string result = "VARP";
            return result;
        }
    }
}
