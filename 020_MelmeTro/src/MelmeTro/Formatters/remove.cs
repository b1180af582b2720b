/*
 * Deletes a run of characters from the attribute value, starting at a zero-based index and
 * covering an optional count or, by default, everything to the end. Out-of-range inputs are
 * clamped or turned into a no-op, so String.Remove is only called with a valid range.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
//Usage: <rss:attr formatter="remove(integer_index[,integer_count])"/>
//Deletes characters from the attribute value; begins at the zero-based index specified by the first parameter.
	public class remove:SingleValueNotNullFormatter, RSBFormatter
	{
		#region "RSBFormatter Members"

		public string Info()
		{
			string info = "<rsb:info title='[rss:attr | remove(integer_index[, integer_count])]' desc='Deletes characters from the attribute value; begins at the zero-based index specified by the first parameter.'><ns prefix=String         name=http://www.melmetro.com/formatters/string /><input name='index' desc='The position to begin deleting the characters.' required='true' /><input name='count' desc='The optional number of characters to delete. If not provided all characters starting from the specified index will be deleted.'  /><output desc='The string that represents the attribute value after the specified number of characters has been deleted.'/></rsb:info>";
			return info;
		}

		#endregion

		#region "SingleValueFormatter Members"

		public override string Format(string aval, string[] param)
		{
			// Only the index is required; calling with no parameters at all throws an
			// RSBException.
			if(param.Length < 1) throw new RSBException(FormatterUtil.getFormatterName(this), "You must set at least one parameter.");
			if (FormatterUtil.isEmpty(aval))
				return "";
			// Negative or unreadable indexes become 0.
			int index = Math.Max(FormatterUtil.getInt(param[0], 0), 0);
			// An index at or past the end deletes nothing.
			if (index >= aval.Length)
				return aval;
			// Without a count, or with an unreadable one, the length of the value is used, which
			// removes all text from the index onward.
			int count = param.Length > 1 ? FormatterUtil.getInt(param[1], aval.Length) : aval.Length;
			// A zero or negative count leaves the value unchanged.
			if (count <= 0)
				return aval;

			// The count is capped at the characters remaining: "abcdef" with index 2 and count 10
			// gives "ab", and with count 2 it gives "abef".
			return aval.Remove(index, Math.Min(count, aval.Length-index));

		}
		#endregion
	}
}
