/*
 * Implements LEN: returns the length of the argument's text in UTF-16 code units and passes error
 * values through unchanged. A character outside the Basic Multilingual Plane counts as 2.
 */
namespace App.Metadata
{
    internal sealed class LengthFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result;
            if (args[0] is ErrorValue)
            {
                result = args[0];
            }
            else
            {
                string text = StringUtil.ToText(args[0]);
                result = text.Length;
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
            string name = "LEN";
            return name;
        }
    }
}
