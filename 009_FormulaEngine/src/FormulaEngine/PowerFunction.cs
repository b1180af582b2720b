/*
 * Evaluates POWER on two arguments. The base and the exponent are each read as doubles, and a
 * failure on either gives ErrorValue.InvalidValue. Math.Pow of the pair then goes through
 * FormulaUtil.ToValueOrError.
 */
using System;

namespace FormulaEngine
{
    internal sealed class PowerFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int count)
        {
            bool accepted = count == 1;
            return accepted;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            double[] exponent = new double[1];
            object result;
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else if (!FormulaUtil.TryGetDouble(args[1], exponent, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                // No domain check comes before Math.Pow. Cases such as a negative base with a
                // fractional exponent, for which Math.Pow returns NaN, or 0 raised to a negative
                // power, which gives infinity, are handed to ToValueOrError.
                result = FormulaUtil.ToValueOrError(Math.Pow(number[0], exponent[0]));
            }
            return result;
        }

        public override int MaxArgs()
        {
            int count = 2;
            return count;
        }

        public override int MinArgs()
        {
            int count = 2;
            return count;
        }

        public override string FunctionName()
        {
            string name = "POWER";
            return name;
        }
    }
}
