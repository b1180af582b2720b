/*
 * Implements ISTEXT: true only for a string argument, including the empty string; null, numbers
 * and errors give false.
 */
namespace App.Metadata
{
    internal sealed class IsTextFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISTEXT";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = args[0] is string;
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
