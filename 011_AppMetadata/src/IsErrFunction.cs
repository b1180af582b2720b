/*
 * Implements ISERR: true for any error value except NotAvailable, which is told apart by reference
 * to the shared instance; values that are not errors give false.
 */
namespace App.Metadata
{
    internal sealed class IsErrFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISERR";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = args[0] is ErrorValue && !ReferenceEquals(args[0], ErrorValue.NotAvailable);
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
