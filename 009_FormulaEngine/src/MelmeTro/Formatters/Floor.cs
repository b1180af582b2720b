/*
 * Rounds a numeric attribute value down to the nearest whole number and returns it as text. Info
 * describes the formatter's usage.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class floor : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
        return "<rsb:info title='[rss:attr | "+ GeneralHelper.GetTypeName(this) + "()]' desc='Returns the largest integer less than or equal to the numeric attribute value.'>" + Core.FMATHNS + "<output desc='The largest integer greater than or equal to the specified attribute value.'/></rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
        // Text that does not parse as a double falls back to 0d, giving "0". Otherwise Math.Floor
        // rounds toward negative infinity, so "7.9" becomes 7 and "-2.5" becomes -3.
        string retval = GeneralHelper.DoubleToString(Math.Floor(GeneralHelper.ParseDoubleOr(aval, 0d)));

        return retval;
    }
    #endregion
   }

} //end of namespace
