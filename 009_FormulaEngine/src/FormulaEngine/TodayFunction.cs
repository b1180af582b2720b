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
            // Goes through the shared helper, so its state is overwritten by this call.
            DateHelper.Instance.SetDate(DateHelper.Now());
            return DateHelper.Instance.GetDatePart();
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
