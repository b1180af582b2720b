/*
 * Implements ISERROR: true for any ErrorValue argument, NotAvailable included, unlike ISERR; every
 * other value gives false.
 */
namespace App.Metadata
{
    internal sealed class IsErrorFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISERROR";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            StringUtil.ToText(args[0]);
            object result = args[0] is ErrorValue;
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
