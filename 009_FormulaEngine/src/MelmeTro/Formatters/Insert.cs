/*
 * Inserts the second parameter into the attribute value at the position given by the first
 * parameter. The index is clamped so it always falls inside the value.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class insert : SingleValueNotNullFormatter,RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | insert(index, string)]' desc='Inserts the specified string at the specified index.'>" + Core.FSTRINGNS + "<input name='index' desc='The index of the position in the original value where the new string should be inserted.' required='true' /><input name='string' desc='The string to insert into the original value.' required='true' /><output desc='The updated string.'/></rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      // Both the index and the string to insert are required.
      if (!(param.Length >=2))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Not enough arguments.");
      }
      // An unparseable index falls back to 0. The index is then clamped to 0..aval.Length, so -5
      // becomes 0 and 99 on "abc" becomes 3.
      int index = GeneralHelper.ParseIntOr(param[0], 0);

      index = Math.Max(index, 0);
      index = Math.Min(index, aval.Length);

      string s = param[1];

      // The result is TextHelper.Slice of aval up to index, then s, then TextHelper.Tail from
      // index.
      string retval = TextHelper.Slice(aval, 0, index) + s + TextHelper.Tail(aval, index);
      return retval;
    }

    #endregion
  }
} //end of namespace
