/*
 * Classifies one argument by its runtime type and returns a code as a double: 1 for numbers, 2 for
 * strings, 4 for booleans, 16 for error values and 64 for ValueBlock ranges. Any other type gives
 * InvalidValue.
 */
namespace FormulaEngine
{
    internal sealed class TypeFunction : SpreadsheetFunction
    {
        // TYPE

        public override string FunctionName()
        {
            return "TYPE";
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            object v = args[0];
            // An error argument is reported as code 16, not passed through.
            return FormulaUtil.IsNumericType(v)
                ? 1.0
                : v is string
                    ? 2.0
                    : v is bool
                        ? 4.0
                        : v is ErrorValue
                            ? 16.0
                            : v is ValueBlock
                                ? (object)64.0
                                : ErrorValue.InvalidValue;
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 1;
        }
    }
}
