/*
 * Implements N: converts its argument to a number. Error values pass through, numbers keep their
 * numeric value, true and false give 1 and 0, and anything else, such as text, gives 0.
 */
namespace App.Metadata
{
    internal sealed class NumberFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "N";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result;
            if (args[0] is ErrorValue)
            {
                result = args[0];
            }
            else if (StringUtil.IsNumber(args[0]))
            {
                double[] number = new double[1];
                // The success flag is ignored because IsNumber has already accepted the argument.
                StringUtil.TryGetDouble(args[0], number, options.GetSkipHeader());
                result = number[0];
            }
            else if (args[0] is bool)
            {
                double value = (bool)args[0] ? 1d : 0d;
                result = value;
            }
            else
            {
                result = 0d;
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 1;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
    }
}
