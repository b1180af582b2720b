/*
 * Reports whether the attribute value is non-empty and made only of letters and digits. It returns
 * the first parameter (Core.TRUE by default) or the second (Core.FALSE by default). isalphanumeric
 * is another name for it.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters

{
  public class isalphanum : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([ifalphanum][, ifnotalphanum]) ]' "
          + "desc='Returns true(or ifalphanum) if all characters in the attribute value are alphanumeric and there is at least one character, false(or ifnotalphanum) otherwise.'>" + Core.FSTRINGNS 
          + "<input name='ifalphanum' desc='The value returned if attribute value is alphabetic or numeric.' default= 'true' />"
          + "<input name='ifnotalphanum' desc='The value returned if attribute value is not alphabetic or numeric.' default= 'false' />"
          + "<output desc='The string true/false or ifalphanum/ifnotalphanum as described.'/>"
          + "</rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      string ifalphanum = (param != null && param.Length > 0) ? param[0] : Core.TRUE;
      string ifnotalphanum = (param != null && param.Length > 1) ? param[1] : Core.FALSE;

      // Empty input answers ifnotalphanum.
      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return ifnotalphanum;
      }

      // Char.IsLetterOrDigit accepts letters and decimal digits of any script, so "abc123" and
      // "é9" pass. Underscores, spaces and punctuation end the scan at their first occurrence.
      for (int i = 0; i < aval.Length; i++)
      {
        char c = aval[i];
        if (!Char.IsLetterOrDigit(c))
        {
          return ifnotalphanum;
        }
      }
      return ifalphanum;
    }

    #endregion
  }
  

  ///<summary>An alias for <see cref="isalphanum"/></summary>
public class isalphanumeric : isalphanum
  { }
}
