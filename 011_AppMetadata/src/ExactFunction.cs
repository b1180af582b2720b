/*
 * Implements EXACT: compares the text of two arguments for an exact, case-sensitive match and
 * returns a bool. An error value is passed through first, with the first argument checked before
 * the second.
 */
using System;
namespace App.Metadata
{
    internal sealed class ExactFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result;
            if (args[0] is ErrorValue)
            {
                result = args[0];
            }
            else if (args[1] is ErrorValue)
            {
                result = args[1];
            }
            else
            {
                string first = StringUtil.ToText(args[0]);
                string second = StringUtil.ToText(args[1]);
                // string.Equals compares ordinally, so "a" and "A" differ and no culture rules
                // apply.
                result = first.Equals(second);
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 2;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 2;
            return count;
        }
        public override string GetName()
        {
            string name = "EXACT";
            return name;
        }
    }
}
