/*
 * Implements ISREF: true when the argument is a ValueGrid whose GetSource returns a non-null
 * value, and false for any other argument.
 */
namespace App.Metadata
{
    internal sealed class IsRefFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISREF";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = args[0] is ValueGrid && ((ValueGrid)args[0]).GetSource() != null;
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
        /// <summary>
        /// The three overrides that follow depart from the inherited defaults and from the other IS
        /// functions: not scalar, volatile, and accepting references.
        /// </summary>
        public override bool IsScalar()
        {
            bool result = false;
            return result;
        }
        public override bool IsVolatile()
        {
            bool result = true;
            return result;
        }
        public override bool AcceptsReference()
        {
            bool result = true;
            return result;
        }
    }
}
