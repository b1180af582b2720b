/*
 * Compares the attribute value numerically with param[0] and returns param[1] (default "true") on
 * equality or param[2] (default "false") otherwise. A missing param[0] raises an RSBException, and
 * both sides go through SafeDouble with 0 as the fallback.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isequal: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | isequal(value[, ifequal][, ifnotequal])]' desc='Returns true (or ifequal) if the attribute value is equal to the parameter value, false (or ifnotequal) otherwise.'><ns prefix=\"Math\"             name=\"http://www.melmetro.com/formatters/math\" /><input name='value' desc='The numeric value to compare with the attribute value.' required='true' /><input name='ifequal'    desc='The optional value returned if the attribute value is equal to the parameter value.' default='true'  /><input name='ifnotequal' desc='The optional value returned if the attribute value is not equal to the parameter value.' default='false' /><output desc='The string true/false or ifequal/ifnotequal as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			double dval;
			double cmpval;
			string ifequal;
			string ifnotequal;
			string retval;

			if (param.Length<1) 
				throw new RSBException(GetType().Name, "You must set one parameter.");

			dval = FormatterUtil.SafeDouble(aval,0);
			cmpval=FormatterUtil.SafeDouble(param[0],0);

			ifequal=((param!=null && param.Length>1) ? param[1] : "true");
			ifnotequal=((param!=null && param.Length>2) ? param[2] : "false");

			// Equality is exact comparison of the parsed doubles, so "2.50" against "2.5" matches
			// because both become 2.5, but there is no tolerance, so 2.5 against 2.5000001 does
			// not.
			retval = ((dval==cmpval) ? ifequal : ifnotequal);

			return retval;
		}
	}
}
