/*
 * Reports whether an attribute value contains only letters and digits, choosing param[0] (default
 * "true") or param[1] (default "false"). An empty value gives the second choice at once; otherwise
 * each character must pass Char.IsLetterOrDigit.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isalphanum: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "([ifalphanum][, ifnotalphanum]) ]' desc='Returns true (or ifalphanum) if all characters in the attribute value are alphanumeric and there is at least one character, false (or ifnotalphanum) otherwise.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='ifalphanum' desc='The optional value returned if the attribute value contains only alphabetic or numeric characters.' default= 'true' /><input name='ifnotalphanum' desc='The optional value returned if the attribute value contains nonalphabetic or nonnumeric characters.' default= 'false' /><output desc='The string true/false or ifalphanum/ifnotalphanum as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			string ifalphanum=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotalphanum=((param!=null && param.Length>1) ? param[1] : "false");
			
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotalphanum;}
			for (int i=0;i<aval.Length;i++)
			{
				char xx=aval[i];
				// The first rejected character ends the scan, so "a1b2" runs to the end and
				// returns ifalphanum, while "a 1" stops at the space and "x_1" at the underscore,
				// both with ifnotalphanum.
				if (!Char.IsLetterOrDigit(xx)) {return ifnotalphanum;}				
			}
			return ifalphanum;
		}
	}
}
