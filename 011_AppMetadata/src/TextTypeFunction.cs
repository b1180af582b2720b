/*
 * Implements T: returns the argument itself when it is a string, and StringUtil.EmptyText for
 * anything else, including numbers, bools, null and error values.
 */
namespace App.Metadata
{
    internal sealed class TextTypeFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result;
            if (args[0] is string)
            {
                result = args[0];
            }
            else
            {
                result = StringUtil.EmptyText;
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
        public override string GetName()
        {
            string name = "T";
            return name;
        }
    }
}
