using System;
namespace FormulaEngine
{
    /// <summary>
    /// Returns the second, 0 to 59, of one argument read as a DateTime through
    /// FormulaUtil.TryGetDateTime, or InvalidValue when that read fails; the second is returned as
    /// an int.
    /// </summary>
    internal sealed class SecondFunction : SpreadsheetFunction
    {
        // SECOND

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] dateTime = new DateTime[1];
            return !FormulaUtil.TryGetDateTime(args[0], dateTime, flags.IsEnabled(), true)
                ? (object)ErrorValue.InvalidValue
                : dateTime[0].Second;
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
            return "Second";
        }
    }
}
