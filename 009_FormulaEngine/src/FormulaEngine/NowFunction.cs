/*
 * Returns the current moment from DateHelper.Now and takes no arguments. It is the one function
 * here that overrides IsVolatile to return true, since its value depends on the clock rather than
 * on its arguments.
 */
namespace FormulaEngine
{
    internal sealed class NowFunction : SpreadsheetFunction
    {
        // NOW

        public override string FunctionName()
        {
            return "NOW";
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            return DateHelper.Now();
        }

        public override int MaxArgs()
        {
            return 0;
        }
        public override int MinArgs()
        {
            return 0;
        }

        public override bool IsVolatile()
        {
            return true;
        }
    }
}
