/*
 * Formats SQL identifiers by wrapping each dot-separated part in a composite format string,
 * optionally trimming and changing case first, and supplies a parameter prefix. Default uses
 * "[{0}]" and "@" with quoted and escaped set. The quoted, indexed and escaped flags are only
 * stored and returned by getters in this class; FormatName reads just the format and the two case
 * flags.
 */
using System;
using System.Text;
using MelmeTro;

namespace FormulaEngine
{
    public class SqlNameFormatter
    {
        /// <summary>
        /// Default is one shared instance, so calling SetUpperCase or SetLowerCase on it changes
        /// formatting for every user of Default.
        /// </summary>
        public static SqlNameFormatter Default = new SqlNameFormatter("[{0}]", "@", true, false, true, false, false);

        private string nameFormat;

        private string parameterPrefix;

        private bool upperCase;

        private bool lowerCase;

        private bool quoted;

        private bool indexed;

        private bool escaped;

        public SqlNameFormatter(string format, string prefix, bool quoted, bool indexed, bool escaped, bool upperCase, bool lowerCase)
        {
            this.nameFormat = format;
            this.parameterPrefix = prefix;
            this.upperCase = upperCase;
            this.lowerCase = lowerCase;
            this.quoted = quoted;
            this.indexed = indexed;
            this.escaped = escaped;
        }

        public bool IsQuoted()
        {
            bool result = this.quoted;

            return result;
        }

        public bool IsIndexed()
        {
            bool result = indexed;

            return result;
        }

        public bool IsEscaped()
        {
            bool result = escaped;

            return result;
        }

        public bool GetUpperCase()
        {
            bool result = upperCase;

            return result;
        }

        public void SetUpperCase(bool value)
        {
            this.upperCase = value;
        }

        public bool GetLowerCase()
        {
            bool result = lowerCase;

            return result;
        }

        public void SetLowerCase(bool value)
        {
            this.lowerCase = value;
        }

        public string FormatName(string name)
        {
            // Null and empty names are returned as they are, and "*" below is likewise kept rather
            // than wrapped as [*].
            if (name == null || name.Length <= 0)
            {
                return name;
            }

            if ("*".Equals(name))
            {
                return name;
            }

            // Upper case wins when both flags are set, and the name is trimmed only when a case
            // change applies.
            if (this.GetUpperCase())
            {
                name = name.Trim().ToUpper();
            }
            else if (this.GetLowerCase())
            {
                name = name.Trim().ToLower();
            }

            StringBuilder builder = new StringBuilder();
            // Each dotted part is formatted on its own: "dbo.t" with the default becomes
            // "[dbo].[t]". The closing quote of the format is doubled inside each part; dots
            // inside a name are not escaped here.
            String[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(".");
                }
                string part = parts[i];
                // A format without "{0}" gives 2 here, and a format ending in "{0}" has no closing
                // character, so both skip the doubling.
                int close = nameFormat.IndexOf("{0}") + 3;
                if (close > 2 && close < nameFormat.Length)
                {
                    string quote = nameFormat.Substring(close, 1);
                    // With the default format, the part a]b is written as [a]]b].
                    part = part.Replace(quote, quote + quote);
                }
                builder.Append(string.Format(nameFormat, part));
            }

            return builder.ToString();
        }

        public String GetParameterPrefix()
        {
            string result = this.parameterPrefix;

            return result;
        }
    }
}
