/*
 * Computes the factorial of one integer argument as a double product. It gives InvalidValue for
 * unreadable input and InvalidNumber for values below 0 or above 170.
 */
namespace FormulaEngine
{
    internal sealed class FactFunction : SpreadsheetFunction
    {
        // FACT

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] number = new int[1];
            double answer = 1.0;
            int i;

            if (!FormulaUtil.TryGetInt(args[0], number, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            // Values up to 170 keep the product within double range. An input of 0 leaves the loop
            // unrun and returns 1, and 5 gives 120.
            if (number[0] < 0 || number[0] > 170)
            {
                return ErrorValue.InvalidNumber;
            }
            for (i = 1; i <= number[0]; i++)
            {
                answer *= i;
            }
            return FormulaUtil.ToValueOrError(answer);
        }

        public override int MaxArgs()
        {
            return 1;
        }
        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "FACT";
        }
    }
}
