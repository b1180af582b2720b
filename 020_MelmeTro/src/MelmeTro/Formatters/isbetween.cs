/*
 * Tests whether the numeric attribute value lies within an inclusive range given by the first two
 * parameters, returning param[2] (default "true") or param[3] (default "false"). Fewer than two
 * parameters raise an RSBException before anything is parsed. The value and both bounds go through
 * SafeDouble with 0 as the fallback, so they are compared as doubles rather than as text.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isbetween: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | isbetween(integer_lowvalue, integer_highvalue[, ifbetween][, ifnotbetween])]' desc='Returns true (or ifbetween) if the attribute value is greater than or equal to the first parameter value and less than or equal to the second parameter value, false (or ifnotbetween) otherwise.'><ns prefix=\"Math\"             name=\"http://www.melmetro.com/formatters/math\" /><input name='lowvalue' desc='The lower bound of the range to check.' required='true' /><input name='highvalue' desc='The higher bound of the range to check.' required='true' /><input name='ifbetween'    desc='The optional value returned if the attribute value is greater than or equal to the first parameter value and less than or equal to the second parameter value.' default='true'  /><input name='ifnotbetween' desc='The optional value returned if the attribute value is less than the first parameter value or greater than the second parameter value.' default='false' /><output desc='The string true/false or ifbetween/ifnotbetween as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			double dval;
			double lval;
			double hval;
			string ifbetween;
			string ifnotbetween;
			string retval;

			if (param.Length<2) 
				throw new RSBException(GetType().Name, "You must set two parameters.");

			dval = FormatterUtil.SafeDouble(aval,0);
			lval=FormatterUtil.SafeDouble(param[0],0);
			hval=FormatterUtil.SafeDouble(param[1],0);

			ifbetween=((param!=null && param.Length>2) ? param[2] : "true");
			ifnotbetween=((param!=null && param.Length>3) ? param[3] : "false");

			// Both ends are inclusive: value 5 with bounds 1 and 5 gives 5>=1 and 5<=5, so
			// ifbetween; if the low bound exceeds the high one, as with 9 and 1, no value can
			// pass.
			retval = ((dval>=lval && dval<=hval) ? ifbetween : ifnotbetween);

			return retval;
		}
	}
}
