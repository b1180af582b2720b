/*
 * Implements REPLACE: swaps a given number of characters at a 1-based position for new text.
 * Errors in the old or the new text pass through before the position and count are read.
 */
using System;
namespace App.Metadata
{
    internal sealed class ReplaceFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            if (args[3] is ErrorValue)
            {
                return args[3];
            }
            string text = StringUtil.ToText(args[0]);
            string newText = StringUtil.ToText(args[3]);
            int[] number = new int[1];
            if (!StringUtil.TryGetInt(args[1], number, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            // Converts the 1-based position to 0-based; a position of 0 or less, or a negative
            // count, gives ErrorValue.Value.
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
            // The start is clamped, so a position past the end appends the new text.
            start = Math.Min(start, text.Length);
            TextBuilder builder = new TextBuilder();
            builder.Append(StringHelper.Slice(text, 0, start));
            builder.Append(newText);
            // Reused as the end of the replaced span. REPLACE("abcdef", 2, 3, "X") keeps "a",
            // inserts "X", skips to index 4 and appends "ef", giving "aXef".
            start = Math.Min(start + count, text.Length);
            builder.Append(StringHelper.SliceFrom(text, start));
            return builder.GetText();
        }
        public override int GetMinArgs()
        {
            int count = 4;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 4;
            return count;
        }
        public override string GetName()
        {
            string name = "REPLACE";
            return name;
        }
    }
}
