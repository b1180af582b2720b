/*
 * Implements TRIM: strips leading and trailing spaces, then collapses runs of space characters
 * inside the text. Error values pass through, and empty text is returned as is.
 */
namespace App.Metadata
{
    internal sealed class TrimFunction : ArgFunction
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
                if (text.Length == 0)
                {
                    result = text;
                }
                else
                {
                    int start = 0;
                    int end = text.Length;
                    // Only the plain ' ' character is trimmed at the ends, while the inner
                    // collapsing uses StringUtil.IsSpace.
                    while (start < end && text[start] == ' ')
                    {
                        start++;
                    }
                    while (start < end && text[end - 1] == ' ')
                    {
                        end--;
                    }
                    TextBuilder builder = new TextBuilder(text.Length);
                    for (int i = start; i < end; i++)
                    {
                        char current = text[i];
                        // A space-like character is skipped when the next character is also one,
                        // so only the last of each run is kept: "  a   b  " trims to "a   b" and
                        // then becomes "a b".
                        if (StringUtil.IsSpace(current) && i + 1 < text.Length && StringUtil.IsSpace(text[i + 1]))
                        {
                            continue;
                        }
                        builder.Append(current);
                    }
                    result = builder.GetText();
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
            string name = "TRIM";
            return name;
        }
    }
}
