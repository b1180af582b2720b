/*
 * Joins the values of a multi-valued attribute into one string, placing the separator from
 * param[0], or a single space by default, between neighbours. A null value array is rejected with
 * an RSBException, while an empty array yields an empty string.
 */
using System;

namespace MelmeTro.Formatters
{
	public class implode : RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "([separator])]' desc='Implodes multiple values to a string separated by a separator.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='separator' desc='The optional separator.' default=' ' /><output desc='All the values of the attribute concatenated using the separator.'/>.'</rsb:info>";
			return strFormatInfo;
		}
		public string Format(string[] value, string[] param)
		{
			string sSeparator=" ";
			string sRetVal="";

			if (value==null) {
				throw new RSBException(GetType().Name, "The attribute must exist for it to be exploded.");
			}

			if (param!=null && param.Length>0) sSeparator=param[0];
			
			for (int i=0;i<value.Length;i++)
			{
				// The separator goes before every item except the first, so ["a","b","c"] with "-"
				// gives "a-b-c", and a single item gets no separator at all.
				if (i!=0) sRetVal = sRetVal + sSeparator;
				sRetVal = sRetVal + value[i];
			}
			return sRetVal;
		}

		internal sealed class KeyValue
		{
			internal string Key;
			internal string Value;
		}
	}
}
