/*
 * Implements NA: takes no arguments and always returns the shared NotAvailable instance, which
 * ISNA and ERROR.TYPE recognize by reference.
 */
namespace App.Metadata
{
    internal sealed class NaFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "NA";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = ErrorValue.NotAvailable;
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 0;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 0;
            return count;
        }
    }
}
