namespace FormulaEngine
{
    /// <summary>
    /// TODAY returns the current date with the time part removed.
    /// </summary>
    internal sealed class TodayFunction : SpreadsheetFunction
    {
        // TODAY

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            // The current moment is reduced to its date part without the shared helper, so no
            // other call's date is overwritten.
            System.DateTime now = DateHelper.Now();
            return new System.DateTime(now.Date.Ticks);
        }

        public override int MaxArgs()
        {
            return 0;
        }
        public override int MinArgs()
        {
            return 0;
        }

        public override string FunctionName()
        {
            return "TODAY";
        }
    }
}
