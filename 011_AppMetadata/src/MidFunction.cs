/*
 * Implements MID: returns up to a given number of characters from a 1-based start position in the
 * argument's text. Both ends are clamped to the text length.
 */
using System;
namespace App.Metadata
{
    internal sealed class MidFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            string text = StringUtil.ToText(args[0]);
            if (text.Length == 0)
            {
                return text;
            }
            int[] number = new int[1];
            if (!StringUtil.TryGetInt(args[1], number, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            // Converts the 1-based start to 0-based; a start argument of 0 or less becomes
            // negative and is rejected below, as is a negative count.
            int start = number[0] - 1;
            if (!StringUtil.TryGetInt(args[2], number, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            int count = number[0];
            if (!(start >= 0 && count >= 0))
            {
                return ErrorValue.Value;
            }
            int length = text.Length;
            // MID("Hello", 2, 3) gives start 1, end 4 and "ell". MID("Hello", 9, 2) clamps both
            // start and end to 5.
            start = Math.Min(start, length);
            int end = Math.Min(start + count, length);
            return StringHelper.Slice(text, start, end);
        }
        public override int GetMinArgs()
        {
            int count = 3;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 3;
            return count;
        }
        public override string GetName()
        {
            string name = "MID";
            return name;
        }
    }
}
