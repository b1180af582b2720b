/*
 * Inserts param[1] into the attribute value at the position given by param[0], and fails with an
 * RSBException when fewer than two parameters are supplied.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class insert: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | insert(integer_index, string)]' desc='Inserts the specified string at the specified index.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='index' desc='The zero-based index of the position in the original value where the new string should be inserted.' required='true' /><input name='string' desc='The string to insert into the original value.' required='true' /><output desc='The updated string.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			int index;
			string addString;
			string retval;

			if (param.Length<2) throw new RSBException(GetType().Name, "Not enough arguments.");
			// The index is read with 0 as fallback, then clamped to the range 0 to aval.Length so
			// Substring stays in range: for "abc" with "X", index 7 becomes 3 and gives "abcX",
			// and index -2 becomes 0 and gives "Xabc".
			index=FormatterUtil.SafeInt(param[0],0);
			index = Math.Max(index,0);
			index = Math.Min(index,aval.Length);
			addString=param[1];
			retval=aval.Substring(0,index)+addString+aval.Substring(index);
			return retval;
		}
	}
}
