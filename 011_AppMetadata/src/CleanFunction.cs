/*
 * Implements CLEAN: converts the argument to text and rebuilds it without any character whose code
 * is below the space character. Error values pass through, and empty text is returned as is.
 */
namespace App.Metadata
{
    internal sealed class CleanFunction : ArgFunction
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
                    TextBuilder builder = new TextBuilder(text.Length);
                    for (int i = start; i < end; i++)
                    {
                        char current = text[i];
                        // The space itself and everything above it are kept; tabs, line feeds and
                        // the other codes 0 to 31 are dropped, so "a\tb" becomes "ab".
                        if (!(current < ' '))
                        {
                            builder.Append(current);
                        }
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
            string name = "CLEAN";
            return name;
        }
    }
}
