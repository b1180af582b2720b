/*
 * Returns the boolean true on every call. Both argument limits report zero, and the arguments are
 * never read.
 */
namespace App.Metadata
{
    internal sealed class TrueFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = true;
            return result;
        }
        public override int GetMinArgs()
        {
            int result = 0;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 0;
            return result;
        }
        public override string GetName()
        {
            string result = "TRUE";
            return result;
        }
    }
}
