/*
 * Returns the character count of the attribute value as a string.
 */
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class getlength : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | getlength()]' desc='Returns the number of characters in the attribute value.'>" + Core.FSTRINGNS + "<output desc='The number of characters.'/></rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      // Null or empty input answers "0" before aval.Length is read. Length counts UTF-16 code
      // units, so "abc" gives "3" and a character outside the Basic Multilingual Plane counts as
      // 2.
      if (GeneralHelper.IsNullOrEmpty(aval))
        return GeneralHelper.IntToString(0);
      else
        return GeneralHelper.IntToString(aval.Length);
    }
    #endregion
  }
}
