/*
 * Converts a date-like argument into its serial number in three steps. The argument's text form
 * must be non-empty, it is then read as a DateTime, and that DateTime is read as a double.
 */
using static FormulaEngine.FormulaUtil;

using System;
namespace FormulaEngine
{
    internal sealed class DateValueFunction : SpreadsheetFunction
    {
        // DATEVALUE

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            string arg;
            DateTime[] dt = new DateTime[1];
            double[] serial = new double[1];

            // An empty text form gives InvalidValue before any date parsing, and so does either
            // read failing.
            return (arg = ToText(args[0])).Length == 0
                ? (object)ErrorValue.InvalidValue
                : TryGetDateTime(args[0], dt, flags.IsEnabled(), true) && TryGetDouble(dt[0], serial, flags.IsEnabled())
                    ? serial[0]
                    : (object)ErrorValue.InvalidValue;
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
            return "DATEVALUE";
        }
    }
}
