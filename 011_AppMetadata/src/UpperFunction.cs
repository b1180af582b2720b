/*
 * Implements UPPER: converts the argument's text to uppercase and passes error values through
 * unchanged.
 */
using System;
namespace App.Metadata
{
    internal sealed class UpperFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result;
            if (args[0] is ErrorValue)
            {
                result = args[0];
            }
            else
            {
                string text = StringUtil.ToText(args[0]);
                // ToUpper without arguments uses the current culture's casing rules, so the result
                // can depend on the culture the code runs under.
                result = text.ToUpper();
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
        public override string GetName()
        {
            string name = "UPPER";
            return name;
        }
    }
}
