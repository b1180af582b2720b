/*
 * Evaluates LOG with an optional base. The number is read first, then the base if a second
 * argument is present. The checks then run in a fixed order: a conversion failure, then a
 * non-positive number or base, then a base of 1. Only after all of them does Math.Log(number,
 * base) go through FormulaUtil.ToValueOrError.
 */
using System;

namespace FormulaEngine
{
    internal sealed class LogFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int count)
        {
            bool accepted = count == 1;
            return accepted;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            // The base defaults to 10 and is overwritten only when a second argument is present,
            // so a single argument of 100 gives 2.
            double[] logBase = new double[]
            {
                10.0
            };
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            if (args.Length > 1 && !FormulaUtil.TryGetDouble(args[1], logBase, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            if (number[0] <= 0.0 || logBase[0] <= 0.0)
            {
                return ErrorValue.InvalidNumber;
            }
            // A base of 1 is singled out because the logarithm divides by ln 1, which is 0. For
            // example, the number 8 with base 1 gives ErrorValue.DivideByZero.
            if (logBase[0] == 1.0)
            {
                return ErrorValue.DivideByZero;
            }
            return FormulaUtil.ToValueOrError(Math.Log(number[0], logBase[0]));
        }

        public override int MaxArgs()
        {
            int count = 2;
            return count;
        }

        public override int MinArgs()
        {
            int count = 1;
            return count;
        }

        public override string FunctionName()
        {
            string name = "LOG";
            return name;
        }
    }
}
