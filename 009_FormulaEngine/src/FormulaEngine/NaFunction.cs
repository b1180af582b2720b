/*
 * Takes no arguments and always returns ErrorValue.NotAvailable, ignoring args and flags. The
 * error is returned as a result, not thrown.
 */
namespace FormulaEngine
{
    internal sealed class NaFunction : SpreadsheetFunction
    {
        public override string FunctionName()
        {
            return "NA";
        }
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            return ErrorValue.NotAvailable;
        }

        public override int MaxArgs()
        {
            return 0;
        }
        public override int MinArgs()
        {
            return 0;
        }
    }
}
