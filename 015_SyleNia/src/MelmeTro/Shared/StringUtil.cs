using System.Text;

namespace MelmeTro.Shared
{
    /// <summary>
    /// Text helpers of the vCard classes.
    /// </summary>
    internal static class StringUtil
    {
        /// <summary>
        /// Escapes a vCard value the way NameValuePair.GetUnescapedValue reads it back:
        /// a backslash is doubled and a line break becomes \n.
        /// </summary>
        public static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch == '\\')
                    sb.Append("\\\\");
                else if (ch == '\n')
                    sb.Append("\\n");
                else
                    sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}
