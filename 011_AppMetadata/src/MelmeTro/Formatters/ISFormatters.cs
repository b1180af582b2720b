/*
 * Defines the def formatter, which picks its return value by whether the attribute exists, and two
 * classes that add only constructors to getdirname and divide under new names.
 */
using System.Windows.Forms;
using System.Timers;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace MelmeTro.Formatters
{
    // Returns the first parameter if the attribute does not exist, otherwise the second parameter or the original value.
    public class DefaultFormatter : SingleValueFormatter, RSBFormatter
    {
        public string Info()
        {
            string i = "<rsb:info title='[rss:attr | def([notexists][, exists])]' desc='Checks for the existence of an attribute, and returns the specified parameter value if it does not.'>" + Core.FSTRINGNS + "<input name='notexists'    desc='The value to return if the attribute value does not exist.' default=''/><input name='exists' desc='The value to return if the original attribute exists. If not specified, the original value of the attribute is returned.'/><output desc='The first parameter if the attribute does not exist, the second parameter if it does.'/></rsb:info>";
            return i;
        }

        public override string Format(string aval, string[] param) 
		{
            string i = param.Length < 2 ? aval : param[1];
            // A null aval counts as absent and returns param[0], or EMPTY when there are no
            // parameters; otherwise the result is the value chosen on the line above. For example,
            // aval "x" with {"n/a"} returns "x", and aval null returns "n/a".
            return aval == null ? (param.Length < 1 ? Core.EMPTY : param[0]) : i; 
            
        }
    }
    public class directory : getdirname { public directory() { } }
    public class DivFormatter : divide { public DivFormatter() { } }
}
