/*
 * Implements FIND: returns the 1-based position of one text inside another, optionally searching
 * from a 1-based start. A start out of range or text that is not found gives ErrorValue.Value.
 */
using System;
namespace App.Metadata
{
    internal sealed class FindFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count == 2;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            string findText = StringUtil.ToText(args[0]);
            string withinText = StringUtil.ToText(args[1]);
            int start = 0;
            if (args.Length > 2)
            {
                int[] number = new int[1];
                if (!StringUtil.TryGetInt(args[2], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                // Converts the 1-based start to a 0-based index; a start of 0 or less becomes
                // negative and fails the range check below.
                start = number[0] - 1;
            }
            object result;
            // The start must fall inside the searched text, so searching within empty text always
            // gives ErrorValue.Value.
            if (!(start >= 0 && start < withinText.Length))
            {
                result = ErrorValue.Value;
            }
            else if (findText == "")
            {
                char[] chars = new char[1];
                chars[0] = withinText[start];
                result = new string(chars);
            }
            else
            {
                // This IndexOf overload compares using the current culture and is case-sensitive.
                int index = withinText.IndexOf(findText, start);
                if (index == -1)
                {
                    result = ErrorValue.Value;
                }
                else
                {
                    // Converted back to 1-based: finding "lo" in "Hello" from start 1 gives index
                    // 3 and the result 4.
                    result = index + 1;
                }
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 3;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 2;
            return count;
        }
        public override string GetName()
        {
            string name = "FIND";
            return name;
        }
    }
}
