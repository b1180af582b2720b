/*
 * Compares the attribute value numerically with param[0], returning param[1] (default "true") when
 * it is strictly smaller and param[2] (default "false") otherwise. Without param[0] an
 * RSBException is raised, and both sides go through SafeDouble with 0 as the fallback.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isless: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "(value[, ifless][, ifnotless])]' desc='Returns true (or ifless) if the attribute value is less than the parameter value, false (or ifnotless) otherwise.'><ns prefix=\"Math\"             name=\"http://www.melmetro.com/formatters/math\" /><input name='value' desc='The numeric value to compare with the attribute value.' required='true' /><input name='ifless'    desc='The optional value returned if the attribute value is less than the parameter value.' default='true'  /><input name='ifnotless' desc='The optional value returned if the attribute value is not less than the parameter value.' default='false' /><output desc='The string true/false or ifless/ifnotless as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			double dval;
			double cmpval;
			string ifless;
			string ifnotless;
			string retval;

			if (param.Length<1) 
				throw new RSBException(GetType().Name, "You must set one parameter.");

			dval = FormatterUtil.SafeDouble(aval,0);
			cmpval=FormatterUtil.SafeDouble(param[0],0);

			ifless=((param!=null && param.Length>1) ? param[1] : "true");
			ifnotless=((param!=null && param.Length>2) ? param[2] : "false");

			// The comparison is strict, so "3" against "3" gives ifnotless while "2.9" against "3"
			// gives ifless; values compare as numbers, so "10" is not less than "9".
			retval = ((dval<cmpval) ? ifless : ifnotless);

			return retval;
		}
	}
}
