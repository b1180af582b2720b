/*
 * Implements ISNONTEXT: the negation of the string test, so null, numbers, bools, grids and error
 * values all return true.
 */
namespace App.Metadata
{
    internal sealed class IsNonTextFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISNONTEXT";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = !(args[0] is string);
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
