/*
 * Reports whether an attribute value is made only of letters, returning param[0] (default "true")
 * or param[1] (default "false"). An empty value, as judged by SafeIsEmpty, counts as not
 * alphabetic; otherwise the loop stops at the first character Char.IsLetter rejects.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isalpha: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "([ifalpha][, ifnotalpha])]' desc='Returns true (or ifalpha) if all characters in the attribute value are alphabetic and there is at least one character, false (or ifnotalpha) otherwise.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='ifalpha' desc='The optional value returned if the attribute value is alphabetic.' default= 'true' /><input name='ifnotalpha' desc='The optional value returned if the attribute value is not alphabetic.' default= 'false' /><output desc='The string true/false or ifalpha/ifnotalpha as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			string ifalpha=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotalpha=((param!=null && param.Length>1) ? param[1] : "false");
			
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotalpha;}
			for (int i=0;i<aval.Length;i++)
			{
				char xx=aval[i];
				// One failing character decides the result, so for "ab1" the scan stops at index 2
				// with ifnotalpha, while letters from any script pass.
				if (!Char.IsLetter(xx)) {return ifnotalpha;}				
			}
			return ifalpha;
		}
	}
}
