/*
 * Implements ERROR.TYPE: maps each of the seven shared error values to a code from 1 to 7.
 * Anything else, including values that are not errors, gives ErrorValue.NotAvailable.
 */
namespace App.Metadata
{
    internal sealed class ErrorTypeFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ERROR.TYPE";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object value = args[0];
            object result;
            // Matching is by reference, so only the shared static error instances are recognized;
            // any other ErrorValue object falls through to the last branch.
            if (ReferenceEquals(value, ErrorValue.Null))
            {
                result = 1;
            }
            else if (ReferenceEquals(value, ErrorValue.DivideByZero))
            {
                result = 2;
            }
            else if (ReferenceEquals(value, ErrorValue.Value))
            {
                result = 3;
            }
            else if (ReferenceEquals(value, ErrorValue.Reference))
            {
                result = 4;
            }
            else if (ReferenceEquals(value, ErrorValue.Name))
            {
                result = 5;
            }
            else if (ReferenceEquals(value, ErrorValue.Number))
            {
                result = 6;
            }
            else if (ReferenceEquals(value, ErrorValue.NotAvailable))
            {
                result = 7;
            }
            else
            {
                // A number or text argument therefore yields NotAvailable rather than a code.
                result = ErrorValue.NotAvailable;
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
    }
}
