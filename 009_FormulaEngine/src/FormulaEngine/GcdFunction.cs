/*
 * Finds the greatest common divisor of all integers in its arguments, which may be single values
 * or ValueBlock ranges flattened to their cells. An ErrorValue met first is returned as it is. Any
 * entry that can't be read as an integer ends the call with InvalidValue rather than being
 * skipped.
 */
using static FormulaEngine.FormulaUtil;
using static FormulaEngine.StatsMath;

namespace FormulaEngine
{
    internal sealed class GcdFunction : SpreadsheetFunction
    {
        // GCD

        public override bool AcceptsArgCount(int count)
        {
            return count > 0;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] number = new int[1];
            // The running result starts at 0 and is combined with every number in turn through
            // StatsMath.GreatestCommonDivisor, in argument order and then cell order.
            int divisor = 0;
            int j;
            for (j = 0; j < args.Length; j++)
            {
                if (args[j] is ValueBlock)
                {
                    // Cells are checked in order: an error cell is returned before any conversion
                    // is tried, and the one-slot number array is reused for every cell.
                    object[] ar = ((ValueBlock)args[j]).Flatten(true);
                    for (int i = 0; i < ar.Length; i++)
                    {
                        if (ar[i] is ErrorValue)
                        {
                            return ar[i];
                        }
                        if (!TryGetInt(ar[i], number, flags.IsEnabled()))
                        {
                            return ErrorValue.InvalidValue;
                        }
                        divisor = GreatestCommonDivisor(number[0], divisor);
                    }
                }
                else
                {
                    if (args[j] is ErrorValue)
                    {
                        return args[j];
                    }
                    if (!TryGetInt(args[j], number, flags.IsEnabled()))
                    {
                        return ErrorValue.InvalidValue;
                    }
                    divisor = GreatestCommonDivisor(number[0], divisor);
                }
            }
            // The result is returned as an int, not as a double.
            return divisor;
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
            return "GCD";
        }
    }
}
