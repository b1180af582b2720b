/*
 * Computes the double factorial of one integer argument, the product of every second number from
 * it down. It gives InvalidValue for unreadable input and InvalidNumber outside 0 to 300.
 */
namespace FormulaEngine
{
    internal sealed class FactDoubleFunction : SpreadsheetFunction
    {
        // FACTDOUBLE

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] number = new int[1];
            int num;
            double answer;
            int i;
            if (!FormulaUtil.TryGetInt(args[0], number, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            num = number[0];
            if (num < 0 || num > 300)
            {
                return ErrorValue.InvalidNumber;
            }
            // The product is kept as a double and stops before 1, so 0 and 1 give 1 and 7 gives
            // 7·5·3 = 105.
            for (answer = 1.0, i = num; i > 1; i -= 2)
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
            return "FACTDOUBLE";
        }
    }
}
