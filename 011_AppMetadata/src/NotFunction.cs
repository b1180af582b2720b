/*
 * Returns the boolean inverse of its single argument after StringUtil.TryToBool conversion, or
 * ErrorValue.Value when that conversion fails. An ErrorValue argument is not passed through as it
 * is in AND and OR; it goes to the conversion like any other value.
 */
namespace App.Metadata
{
    internal sealed class NotFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            bool[] flag = new bool[1];
            if (!StringUtil.TryToBool(args[0], flag, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            return !flag[0];
        }
        public override int GetMinArgs()
        {
            int result = 1;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "NOT";
            return result;
        }
    }
}
