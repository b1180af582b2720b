/*
 * Returns one of its arguments, picked by a one-based index held in the first argument.
 */
namespace App.Metadata
{
    internal sealed class ChooseFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count > 0;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            int[] number = new int[1];
            if (!StringUtil.TryToInt(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            int index = number[0];
            // args[0] holds the index itself, so index k returns args[k]: CHOOSE(2, "a", "b") has
            // three args and yields "b", while 0 or 3 gives ErrorValue.Value.
            if (index < 1 || index >= args.Length)
            {
                return ErrorValue.Value;
            }
            // A null choice is returned as the double 0.
            return args[index] == null ? (object)0d : args[index];
        }
        public override int GetMinArgs()
        {
            int result = 30;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "CHOOSE";
            return result;
        }
    }
}
