/*
 * Turns identifiers into quoted SQL names by applying a format string to each dot-separated part.
 * It also carries the parameter prefix and option flags, which callers read through its getters.
 * The shared Default wraps each part in square brackets and uses "@" as the prefix.
 */
using System.Text;

namespace App.Data.Sql
{
    internal class NameFormatter
    {
        private string format;
        private string parameterPrefix;
        private bool upperCase;
        private bool lowerCase;
        private bool quoteParts;
        private bool stripWhitespace;
        private bool splitOnDot;

        /// <summary>
        /// The arguments are, in order: format, parameter prefix, quoteParts, stripWhitespace,
        /// splitOnDot, upperCase, lowerCase; so Default has quoteParts and splitOnDot set and
        /// changes no case.
        /// </summary>
        public static NameFormatter Default = new NameFormatter("[{0}]", "@", true, false, true, false, false);

        public NameFormatter(string format, string parameterPrefix, bool quoteParts, bool stripWhitespace, bool splitOnDot, bool upperCase, bool lowerCase)
        {
            this.format = format;
            this.parameterPrefix = parameterPrefix;
            this.upperCase = upperCase;
            this.lowerCase = lowerCase;
            this.quoteParts = quoteParts;
            this.stripWhitespace = stripWhitespace;
            this.splitOnDot = splitOnDot;
        }

        public bool ShouldQuoteParts()
        {
            return quoteParts;
        }

        public bool ShouldStripWhitespace()
        {
            return stripWhitespace;
        }

        public bool ShouldSplitOnDot()
        {
            return splitOnDot;
        }

        public bool ShouldUpperCase()
        {
            return upperCase;
        }

        public bool ShouldLowerCase()
        {
            return lowerCase;
        }

        public string FormatName(string name)
        {
            // Null, empty and the bare wildcard are returned unchanged, so "*" never becomes
            // "[*]".
            if (!(name != null && name.Length > 0))
            {
                return name;
            }
            if ("*".Equals(name))
            {
                return name;
            }
            // Upper case wins when both case flags are set; trimming happens only in these two
            // branches.
            if (ShouldUpperCase())
            {
                name = name.Trim().ToUpper();
            }
            else if (ShouldLowerCase())
            {
                name = name.Trim().ToLower();
            }
            StringBuilder result = new StringBuilder();
            // With Default, "dbo.Orders" splits into two parts and returns "[dbo].[Orders]".
            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    result.Append(".");
                }
                result.Append(string.Format(format, parts[i]));
            }
            return result.ToString();
        }

        public string GetParameterPrefix()
        {
            return parameterPrefix;
        }
    }
}
