/*
 * Abstract base for the SQL-style formatters. Subclasses implement Format over a flat string
 * array, and the two-array overload lets a caller put extra values in front of the parameters. The
 * three static strings are namespace markers that subclasses embed in their Info descriptors.
 */
using System;

namespace MelmeTro.Formatters
{
    public abstract class function
    {
        public static String FSQLSTRING = "<ns prefix=SqlString         name=http://www.rssbus.com/formatters/string />";
        public static String FSQLDATE = "<ns prefix=SqlDate         name=http://www.rssbus.com/formatters/string />";
        public static String FSQLMATH = "<ns prefix=SqlMath        name=http://www.rssbus.com/formatters/string />";

        public abstract String Format(params String[] param);

        public String Format(String[] aval, String[] param)
        {
            FormulaEngine.ListWrapper<String> values = new FormulaEngine.ListWrapper<String>();

            if (aval!=null && aval.Length>0)
            {
                foreach (String value in aval)
                {
                    values.Add(value);
                }
            }

            // aval may be null or empty, but param is read without a null check.
            if (param.Length > 0)
            {
                foreach (String value in param)
                {
                    values.Add(value);
                }
            }

            String[] args = new String[0];
            args = values.ToArray(typeof(String));

            // args is a single String[], so overload resolution picks the abstract one-array
            // Format, not this overload. The aval values come first: aval {"x"} with param
            // {"1","2"} gives {"x","1","2"}.
            String result = Format(args);
            return result;
        }
    }
}
