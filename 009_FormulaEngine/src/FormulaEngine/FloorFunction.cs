/*
 * Rounds a number down to a multiple of a significance by dividing, applying StatsMath.FloorSafe
 * and multiplying back.
 */
namespace FormulaEngine
{
    internal sealed class FloorFunction : SpreadsheetFunction
    {
        // FLOOR

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            double[] significance = new double[1];

            // A zero number or a zero significance returns 0 before any division, so a zero
            // divisor never reaches FloorSafe. Opposite signs give InvalidNumber. Example: 7 and 3
            // give FloorSafe(2.333…) · 3 = 6, and −7 and −3 give FloorSafe(2.333…) · −3 = −6.
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : !FormulaUtil.TryGetDouble(args[1], significance, flags.IsEnabled())
                    ? (object)ErrorValue.InvalidValue
                    : number[0] == 0.0 || significance[0] == 0.0
                        ? (object)0.0
                        : (number[0] < 0.0 && significance[0] > 0.0 ||
                           (significance[0] < 0.0 && number[0] > 0.0))
                            ? (object)ErrorValue.InvalidNumber
                            : (object)
                                (StatsMath.FloorSafe(number[0] /
                                           significance[0]) * significance[0])
                ;
        }

        public override int MaxArgs()
        {
            return 2;
        }
        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "FLOOR";
        }
    }
}
