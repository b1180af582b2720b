/*
 * Implements RIGHT by calling LeftFunction.SliceText with fromStart false. Error passing, the
 * default count of 1 and the negative-count rule are therefore shared with LEFT.
 */
namespace App.Metadata
{
    internal sealed class RightFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count == 1;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = LeftFunction.SliceText(args, options, false);
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 2;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
        public override string GetName()
        {
            string name = "RIGHT";
            return name;
        }
    }
}
