/*
 * Implements ISBLANK: true only when the argument is null, so an empty string, a zero or an error
 * value counts as not blank; the result is a boxed bool.
 */
namespace App.Metadata
{
    internal sealed class IsBlankFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISBLANK";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = args[0] == null;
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
