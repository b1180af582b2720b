/*
 * Reports whether the attribute value is non-empty and made only of letters. It returns the first
 * parameter (Core.TRUE by default) or the second (Core.FALSE by default). isalphabetic is a second
 * name for the same check.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class isalpha : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | "+ GeneralHelper.GetTypeName(this) +"([ifalpha][, ifnotalpha])]' "
          + "desc='Returns true(or ifalpha) if all characters in the attribute value are alphabetic and there is at least one character, false(or ifnotalpha) otherwise.'>" + Core.FSTRINGNS 
          + "<input name='ifalpha' desc='The value returned if attribute value is alphabetic.' default= 'true' />"
          + "<input name='ifnotalpha' desc='The value returned if attribute value is not alphabetic.' default= 'false' />"
          + "<output desc='The string true/false or ifalpha/ifnotalpha as described.'/>"
          + "</rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      // Both return values are chosen before the test, so empty input also answers with the
      // caller's ifnotalpha.
      string isalpha    = (param != null && param.Length > 0)?param[0]:Core.TRUE;
      string isnotalpha = (param != null && param.Length > 1)?param[1]:Core.FALSE;

      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return isnotalpha;
      }

      // The scan stops at the first non-letter. Char.IsLetter accepts letters of any script, so
      // "héllo" passes while "abc1" and "a b" fail.
      for(int i=0;i<aval.Length;i++)
      {
        char c = aval[i];
        if(!Char.IsLetter(c))
        {
          return isnotalpha;
        }
      }

      return isalpha;
    }
    #endregion
  }
  public class isalphabetic : isalpha
  {}
} //end of namespace
