/*
 * Implements ISNA: true only when the argument is the shared NotAvailable instance, compared by
 * reference; every other error value gives false.
 */
namespace App.Metadata
{
    internal sealed class IsNaFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISNA";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = ReferenceEquals(args[0], ErrorValue.NotAvailable);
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
