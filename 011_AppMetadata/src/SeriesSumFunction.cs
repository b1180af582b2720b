/*
 * Evaluates a power series: each coefficient is multiplied by x raised to a starting power plus
 * its position times a step, and the terms are summed. The first three arguments are read as x,
 * the starting power and the step; the fourth supplies coefficients, either every entry of a
 * ValueGrid in flattened order or a single value. The first ErrorValue among grid entries is
 * returned as is, and any value StringUtil.f rejects gives ErrorValue.k.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SeriesSumFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            double x, power, step;
            NumberList coefficients;
            object[] values;
            object value;
            double sum, coefficient;
            int i;
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            // The shared buffer is reused for every read, so each value is copied out before the
            // next call overwrites it.
            x = number[0];
            if (!StringUtil.f(args[1], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            power = number[0];
            if (!StringUtil.f(args[2], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            step = number[0];
            coefficients = new NumberList();
            if (args[3] is ValueGrid)
            {
                // The entry order from Flatten fixes which coefficient gets which exponent.
                values = ((ValueGrid)args[3]).Flatten(true);
                for (i = 0; i < values.Length; i++)
                {
                    value = values[i];
                    if (value is ErrorValue)
                    {
                        return value;
                    }
                    else if (!StringUtil.f(value, number, options.GetSkipHeader()))
                    {
                        return ErrorValue.k;
                    }
                    coefficients.Add(number[0]);
                }
            }
            else
            {
                if (!StringUtil.f(args[3], number, options.GetSkipHeader()))
                {
                    return ErrorValue.k;
                }
                coefficients.Add(number[0]);
            }
            // Term i is coefficient uk(i) times x^(power + i*step); e.g. x = 2, power 1 and step 2
            // with coefficients 3 and 4 give 3*2 + 4*8 = 38.
            sum = 0;
            for (i = 0; i < coefficients.ux(); i++)
            {
                coefficient = ((IConvertible)coefficients.uk(i)).ToDouble(null);
                sum += coefficient * Math.Pow(x, power + i * step);
            }
            return StringUtil.uZ(sum);
        }

        public override int GetMinArgs() => 4;

        public override int GetMaxArgs() => 4;

        public override string GetName() => "SERIESSUM";
    }
}
