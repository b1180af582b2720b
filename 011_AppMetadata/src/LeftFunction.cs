/*
 * Implements LEFT and, through the shared SliceText helper, also RIGHT. Each takes a count of
 * characters, 1 by default, from the start or the end of the argument's text.
 */
using System;
namespace App.Metadata
{
    internal sealed class LeftFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count == 1;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result = SliceText(args, options, true);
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
            string name = "LEFT";
            return name;
        }
        /// <summary>
        /// Error values pass through. Empty text is returned before the count is read, so an
        /// invalid count with empty text still gives empty text.
        /// </summary>
        internal static object SliceText(object[] args, ScanOptions options, bool fromStart)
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
            int start = 0;
            int count = 1;
            if (args.Length > 1)
            {
                int[] number = new int[1];
                if (!StringUtil.TryGetInt(args[1], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                count = number[0];
            }
            // A negative count gives ErrorValue.Value.
            if (count < 0)
            {
                return ErrorValue.Value;
            }
            int end;
            if (fromStart)
            {
                // The end is clamped to the text length: LEFT("Hello", 3) gives end 3 and "Hel",
                // while a count of 10 gives end 5 and the whole text.
                end = Math.Min(text.Length, start + count);
                return StringHelper.Slice(text, start, end);
            }
            end = text.Length;
            // Counting back from the end, RIGHT("Hello", 3) gives start 2 and "llo"; Math.Max
            // keeps start at 0 when the count exceeds the length.
            start = Math.Max(0, end - count);
            return StringHelper.Slice(text, start, end);
        }
    }
}
