/*
 * Produces a random whole number below a bound taken from the optional first parameter, with 100
 * as the default, and ignores the attribute value. All instances share one static Random, which is
 * locked during each draw because Random is not thread-safe. The subclass rand adds nothing, so it
 * behaves the same under a second name.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	//Usage: [rss:attr|random(integer_value)]
	//Returns a random integer between 0 and the parameter value.
	public class random :SingleValueFormatter, RSBFormatter
	{

        private static Random rand = new Random();

        #region "RSBFormatter Members"

        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | " + FormatterUtil.getFormatterName(this) + "([integer_value])]' desc='Returns a random integer between 0 and the parameter value.'><ns prefix=Math             name=http://www.melmetro.com/formatters/math /><input name='value' desc='The optional value that limits the highest possible random integer. Default is 100.' default='100' /><output desc='A random integer between 0 and the specified value.'/></rsb:info>";
            return info;
        }

        #endregion

		#region "SingleValueFormatter Members"

        

        public override string Format(string aval, string[] param)
        {
            int maxnum = 100;
            

            if (param != null && param.Length > 0)
            {
                // An unreadable parameter falls back to 100.
                maxnum = FormatterUtil.getInt(param[0], 100);
                
            }

            int next;
            lock (rand)
            {
                // The upper bound of Next is exclusive, so with 100 the results run from 0 to 99;
                // a bound of 0 always gives 0, and a negative bound makes Next throw.
                next = rand.Next(0, maxnum);
            }
            string returnVal = FormatterUtil.FormatInt(next);

            return returnVal;
        }
          #endregion
  }

  /// <summary>
  /// Alias of random with identical behaviour.
  /// </summary>
  public class rand : random
  {
  }

}
