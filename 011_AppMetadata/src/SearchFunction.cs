/*
 * Implements SEARCH: returns the 1-based position of one text inside another through
 * WildcardCriteria, optionally searching from a 1-based start. When there is no match it gives
 * ErrorValue.Value.
 */
using System;
namespace App.Metadata
{
    internal sealed class SearchFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count == 2;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            // The pattern's error is checked before the searched text's, so the first argument's
            // error wins when both are errors.
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            if (args[1] is ErrorValue)
            {
                return args[1];
            }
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
                // The start is made 0-based before being handed to the criteria's IndexOf.
                start = number[0] - 1;
            }
            // The pattern is wrapped in a WildcardCriteria with CriteriaOperator.Empty, and that
            // class's IndexOf does the matching with the two flags given here.
            WildcardCriteria criteria = new WildcardCriteria(CriteriaOperator.Empty, findText, true, false);
            int index = criteria.IndexOf(withinText, start);
            object result;
            if (index == -1)
            {
                result = ErrorValue.Value;
            }
            else
            {
                // Converted back to 1-based, so a match at index 0 reports 1.
                result = index + 1;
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
            string name = "SEARCH";
            return name;
        }
    }
}
