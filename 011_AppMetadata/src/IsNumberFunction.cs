/*
 * Implements ISNUMBER: the answer is whatever StringUtil.IsNumber decides for the raw argument,
 * boxed as a bool, with no conversion or error handling here.
 */
namespace App.Metadata
{
    internal sealed class IsNumberFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISNUMBER";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = StringUtil.IsNumber(args[0]);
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
