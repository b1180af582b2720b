/*
 * Implements ISLOGICAL: true only when the argument is a boxed bool; numbers, text that reads TRUE
 * or FALSE, errors and null all give false.
 */
namespace App.Metadata
{
    internal sealed class IsLogicalFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISLOGICAL";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = args[0] is bool;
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
