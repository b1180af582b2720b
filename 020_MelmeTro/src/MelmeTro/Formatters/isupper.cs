/*
 * Reports whether every character of the attribute value is uppercase, returning param[0] (default
 * "true") or param[1] (default "false"), with an empty value giving the second.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isupper: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | isupper([ifupper][, ifnotupper])]'desc='Returns true (or ifupper) if all letters in the attribute value are uppercase and there is at least one character that is a letter, false (or ifnotupper) otherwise.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='ifupper' desc='The optional value returned if the attribute value is uppercase.' default= 'true' /><input name='ifnotupper' desc='The optional value returned if the attribute value is not uppercase.' default= 'false' /><output desc='The string true/false or ifupper/ifnotupper as described.'/></rsb:info>";
			return strFormatInfo;
		}
		
		public override string Format(string aval, string[] param)
		{
			string ifupper=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotupper=((param!=null && param.Length>1) ? param[1] : "false");
			
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotupper;}			
			for (int i=0;i<aval.Length;i++)
			{
				char xx=aval[i];
				// Every character, not only every letter, must pass Char.IsUpper, so "ABC" runs
				// through to ifupper while "ABC1" and "A B" stop at the digit or the space with
				// ifnotupper.
				if (!Char.IsUpper(xx)) {return ifnotupper;}				
				
			}
			return ifupper;
		}
	}
}
