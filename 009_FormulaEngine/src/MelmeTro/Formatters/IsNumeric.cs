/*
 * Reports whether the attribute value is non-empty and every character is a digit. It returns the
 * first parameter (Core.TRUE by default) or the second (Core.FALSE by default). isdigit is another
 * name for it.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class isnumeric : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members


    public string Info()
    {
      return "<rsb:info title='[rss:attr | "+ GeneralHelper.GetTypeName(this) +"([ifnum][, ifnotnum])]' " 
          + "desc='Returns true(or ifnum) if all characters in the attribute value are digits and there is at least one character, false(or ifnotnum) otherwise.'>"+ Core.FSTRINGNS 
          + "<input name='ifnum' desc='The value returned if attribute value is numeric.' default= 'true' />"
          + "<input name='ifnotnum' desc='The value returned if attribute value is not numeric.' default= 'false' />" 
          + "<output desc='The string true/false or ifnum/ifnotnum as described.'/>" 
          + "</rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      string ifnum = (param != null && param.Length > 0)?param[0]:Core.TRUE;
      string ifnotnum = (param != null && param.Length > 1)?param[1]:Core.FALSE;

      // Empty input is not numeric and answers ifnotnum.
      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return ifnotnum;
      }

      // This is a character test, not a number parse. "-5", "1.5" and " 7" fail on the sign, point
      // and space. Char.IsDigit also accepts decimal digits from other scripts.
      for(int i=0;i<aval.Length;i++)
      {
        char c = aval[i];
        if(!Char.IsDigit(c))
        {
          return ifnotnum;
        }
      }

      return ifnum;
    }
    #endregion
  }
  
	///<summary>An alias for Isnumeric</summary>
  public class isdigit : isnumeric
  { }

} //end of namespace
