/*
 * Produces the current system date and time as text, ignoring the attribute value, and describes
 * itself for a formatter catalogue. Info builds its title from the lowercased runtime type name,
 * so a subclass such as date gets its own title. CompareValues is a separate static helper that
 * orders two values by ordinal string comparison.
 */
using System;
namespace MelmeTro.Formatters
{
    public class Comparer : SingleValueFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | " + GetType().Name.ToLower() + "([outputformat])]' desc='Returns the current system date and time in the format specified by the parameter if one was provided.'>";

            strInfo += Core.FDATENS;

            strInfo += "<input name='outputformat' desc='The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T long time pattern), file (Windows file time), MM/dd/yy, etc.' default=' ' />";
            strInfo += "<output desc='The current system date formatted as specified.'/>";
            strInfo += "</mirorel:info>";

            return strInfo;
        }

        public  override    string Format(string aval, string[] param)
        {
            // The first parameter, when present, is passed straight to RSBDateTime.ToString as the
            // format; with no parameters a null format is passed.
            string outstr = core.RSBDateTime.Now().ToString(param != null && param.Length > 0 ? param[0] : null);
            return outstr;
        }

        /// <summary>
        /// Both arguments are cast through object to string, so a non-string argument makes the
        /// cast throw; key and check do not affect the result.
        /// </summary>
        internal static int CompareValues<T0, T1>(T0 first, T1 second, char key, char check) where T0 : class where T1 : class
        {
            return string.CompareOrdinal((string)(object)first, (string)(object)second);
        }
    }
}
