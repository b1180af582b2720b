/*
 * Implements PROPER: capitalizes each word of the argument's text using the current culture, and
 * passes error values through unchanged.
 */
using System;
namespace App.Metadata
{
    internal sealed class ProperFunction : ArgFunction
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
                result = this.ToProperCase(text);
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
            string name = "PROPER";
            return name;
        }
        private string ToProperCase(string text)
        {
            // Lowercasing first matters because ToTitleCase leaves fully uppercase words as they
            // are. With it, "hELLO WORLD" becomes "hello world" and then "Hello World".
            string result = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower(System.Globalization.CultureInfo.CurrentCulture));
            return result;
        }
    }
}
