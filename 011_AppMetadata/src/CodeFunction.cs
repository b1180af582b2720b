/*
 * Implements CODE: returns the numeric code of the first character of the argument's text. Error
 * values pass through, and ErrorValue.Value is returned when StringUtil.IsEmpty reports the text
 * as empty.
 */
namespace App.Metadata
{
    internal sealed class CodeFunction : ArgFunction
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
                // Guards the text[0] read below, which would throw on a zero-length string.
                if (StringUtil.IsEmpty(text))
                {
                    result = ErrorValue.Value;
                }
                else
                {
                    // The char widens to its UTF-16 code unit, so "Apple" gives 65.
                    int code = text[0];
                    result = code;
                }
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
            string name = "CODE";
            return name;
        }
    }
}
