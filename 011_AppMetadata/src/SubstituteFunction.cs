/*
 * Implements SUBSTITUTE: replaces old text in the first argument, either every occurrence or only
 * the one chosen by a 1-based fourth argument. The text comes back unchanged when there is nothing
 * to replace.
 */
using System;
namespace App.Metadata
{
    internal sealed class SubstituteFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count == 3;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            string text = StringUtil.ToText(args[0]);
            string oldText = StringUtil.ToText(args[1]);
            string newText = StringUtil.ToText(args[2]);
            if (args.Length <= 3)
            {
                // string.Replace throws for an empty old value, so empty old text returns the
                // input as is.
                if (oldText.Length == 0)
                {
                    return text;
                }
                // Replace compares ordinally, so matching is case-sensitive and every
                // non-overlapping occurrence is changed.
                return text.Replace(oldText, newText);
            }
            int[] number = new int[1];
            if (!StringUtil.TryGetInt(args[3], number, options.GetSkipHeader()))
            {
                return ErrorValue.Value;
            }
            int instance = number[0];
            int position = 0;
            // Steps through occurrences without overlap, leaving position just past the chosen
            // one; with fewer occurrences than requested, the text comes back unchanged.
            for (int found = 1; found <= instance; found++)
            {
                int index = text.IndexOf(oldText, position);
                if (index == -1)
                {
                    return text;
                }
                position = index + oldText.Length;
            }
            TextBuilder builder = new TextBuilder();
            // Example: "a-b-c", "-", "+", 2 finds hits at 1 and 3 and leaves position 4, so "a-b"
            // plus "+" plus "c" gives "a-b+c".
            builder.Append(StringHelper.Slice(text, 0, position - oldText.Length));
            builder.Append(newText);
            builder.Append(StringHelper.SliceFrom(text, position));
            return builder.GetText();
        }
        public override int GetMinArgs()
        {
            int count = 4;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 3;
            return count;
        }
        public override string GetName()
        {
            string name = "SUBSTITUTE";
            return name;
        }
    }
}
