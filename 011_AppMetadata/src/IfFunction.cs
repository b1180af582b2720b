/*
 * Returns the second argument when the first converts to true, and otherwise the third argument if
 * there is one; a condition that won't convert gives ErrorValue.Value.
 */
namespace App.Metadata
{
    internal sealed class IfFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            bool[] condition = new bool[1];
            if (!StringUtil.TryToBool(args[0], condition, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            // A missing third argument and a null chosen branch both come out as the integer 0, so
            // IF(false, 1) returns 0.
            object result = condition[0] ? args[1] : args.Length > 2 ? args[2] : null;
            if (result == null)
            {
                return 0;
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int result = 3;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "IF";
            return result;
        }
    }
}
