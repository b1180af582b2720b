/*
 * Reports whether the attribute value consists only of white space, returning param[0] (default
 * "true") or param[1] (default "false"); an empty value gives the second.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class isspace: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | isspace([ifspace][, ifnotspace])]' desc='Return true (or ifspace) if there are only white-space characters in the attribute value and there is at least one character, false (or ifnotspace) otherwise.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='ifspace' desc='The optional value returned if the attribute value is a space.' default= 'true' /><input name='ifnotspace' desc='The optional value returned if the attribute value is not a space.' default= 'false' /><output desc='The string true/false or ifspace/ifnotspace as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			string ifspace=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotspace=((param!=null && param.Length>1) ? param[1] : "false");
			
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotspace;}
			for (int i=0;i<aval.Length;i++)
			{

				char xx=aval[i];
				// Tabs and line breaks count as white space just as spaces do; the scan returns
				// ifnotspace at the first other character, as at index 1 of " a ".
				if (!Char.IsWhiteSpace(xx)) {return ifnotspace;}				
			}
			return ifspace;
		}
	}
}
