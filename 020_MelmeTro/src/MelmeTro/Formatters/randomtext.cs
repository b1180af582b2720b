/*
 * Generates a random string of digits and letters whose length comes from an optional parameter,
 * with 8 as the default, and ignores the attribute value. The character class at each position
 * follows a fixed pattern by index, and one static Random shared by all instances supplies the
 * values.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
    //Usage: [rss:attr|randomtext(integer_count)]
    //Returns random text for the specified amount of characters.
    public class randomtext :SingleValueFormatter, RSBFormatter
    {
        private static Random rand = new Random();
 
        #region "RSBFormatter Members"

        public string Info()
        {
            string info = "<rsb:info title='[ rss:attr | randomtext([integer_count])]' desc='Returns random text for the specified amount of characters.'><ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc /><input name='count' desc='The optional number of characters to return. The default is 8.' default='8'/><output desc='The random text.'/></rsb:info>";
            return info;
        }

        #endregion

        #region "SingleValueFormatter Members"


        public override string Format(string aval, string[] param)
        {
            int count = 8;

            // Only an array of exactly one parameter is read; with more, the default of 8 is kept.
            // Any exception from getInt is swallowed, which also leaves 8.
            if (param.Length == 1)
            {
                try
                {
                    count = FormatterUtil.getInt(param[0], 8);
                }
                catch (Exception) { }
            }

            string result = "";

            // A count of zero or less returns an empty string.
            for (int i=0; i < count; i++)
            {
                // Even indexes get a digit from 0 to 9, odd indexes divisible by 3 (3, 9, 15) get
                // an uppercase letter, and other odd indexes get a lowercase letter. For 8
                // characters the pattern is digit, lower, digit, upper, digit, lower, digit,
                // lower.
                if (i % 2 == 0)
                    result += (char)(48 + rand.Next(10));
                else if (i % 3 == 0)
                    result += (char)(65 + rand.Next(26));
                else
                    result += (char)(97 + rand.Next(26));
            }

            return result;
        }


          #endregion
    }


}
