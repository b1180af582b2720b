/*
 * Returns, as a string, the last index at which the first parameter occurs in the attribute value,
 * searching backward from an optional second parameter.
 */
using System;

namespace MelmeTro.Formatters
{
	public class rfind : SingleValueNotNullFormatter, RSBFormatter
	{	
		public string Info()
		{
			return "<rsb:info title='[rss:attr | rfind(substring[, integer_startindex]) ]' desc='Returns the highest zero-based index at which the substring is found in the attribute value.'>" +
				"<ns prefix=String         name=http://www.melmetro.example/formatters/string />" +
				"<input name='substring' desc='The string to search for in the original value.' required='true' />" +
				"<input name='startindex' desc='The optional index at which to start the search.' />" +
				"<output desc='The index at which the substring is found.  If the substring is not found, -1 is returned.'/>" +
				"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			int i;

			if (param.Length < 1)
				throw new RSBException(GetType().Name, "You must set at least one parameter.");

			if (param.Length > 1)
				i = Convert.ToInt32(param[1]) - 1;
			else
				i = aval.Length - 1;

			// Clamping to 0..length-1 keeps LastIndexOf from throwing on an index out of range.
			if (i >= aval.Length)
				i = aval.Length - 1;

			if (i < 0)
				i = 0;

			return  Convert.ToString(aval.LastIndexOf(param[0], i));
		}
	
	}
}
