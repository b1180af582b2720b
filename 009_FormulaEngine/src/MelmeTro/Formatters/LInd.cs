/*
 * Returns, as a string, the zero-based index of the first occurrence of the first parameter in the
 * attribute value, or -1 when it is absent. The search may begin at an optional start index. find
 * is another name for it.
 */
using System;
using FormulaEngine;

namespace MelmeTro.Formatters 
{
  public class lfind : SingleValueNotNullFormatter,RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(substring[, startindex]) ]' "
          + "desc='Returns the lowest index at which the substring is found in the attribute value.'>" + Core.FSTRINGNS 
          + "<input name='substring' desc='The string to search for in the original value.' required='true' />" 
          + "<input name='startindex' desc='The index at which to start the search.' default='0' />" 
          + "<output desc='The index at which the substring is found.  If the substring is not found, -1 is returned.'/>"
          + "</rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      if (!(param.Length >= 1))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
      }

      // The optional start index defaults to 0, including when it cannot be parsed.
      int startindex = (param.Length > 1 ? GeneralHelper.ParseIntOr(param[1], 0) : 0);
      // The start is first capped at the last character and then raised to at least 0. Applying
      // Max after Min keeps an empty value at 0 instead of -1. For example, start 10 in "abc"
      // becomes 2 and start -3 becomes 0.
      startindex = Math.Min(startindex, aval.Length-1);
      startindex = Math.Max(startindex, 0);

      // IndexOf(string, int) compares using the current culture, and an empty substring returns
      // startindex itself.
      string retval = GeneralHelper.IntToString(aval.IndexOf(param[0], startindex));

      return retval;
    }
    #endregion
  }

  ///<summary>An alias for <see cref="lfind"/></summary>
  public class find : lfind
  { }
}
