/*
 * Reports whether every character of the attribute value is numeric, returning param[0] (default
 * "true") or param[1] (default "false"), with an empty value giving the second.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isnumeric: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "([ifnum][, ifnotnum])]' desc='Returns true (or ifnum) if all characters in the attribute value are digits and there is at least one character, false (or ifnotnum) otherwise.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='ifnum' desc='The optional value returned if the attribute value is numeric.' default= 'true' /><input name='ifnotnum' desc='The optional value returned if the attribute value is not numeric.' default= 'false' /><output desc='The string true/false or ifnum/ifnotnum as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			string ifnum=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotnum=((param!=null && param.Length>1) ? param[1] : "false");
			
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotnum;}
			for (int i=0;i<aval.Length;i++)
			{
				char xx=aval[i];
				// Char.IsNumber also accepts Unicode number characters beyond 0 to 9, but signs
				// and decimal points fail, so "123" gives ifnum while "-1" and "1.5" give
				// ifnotnum.
				if (!Char.IsNumber(xx)) {return ifnotnum;}				
			}
			return ifnum;
		}
	}
}
