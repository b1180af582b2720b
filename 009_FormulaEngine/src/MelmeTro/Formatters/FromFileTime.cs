/*
 * Reads an attribute value as a FlexibleDateTime and renders it with an optional output format.
 * Info lists the accepted format specifiers. Parsing goes through
 * GeneralHelper.ParseOrDefaultObject, which is given the current time as its default. Any
 * exception raised while parsing or formatting is rethrown as an RSBException that carries the
 * formatter's type name.
 */
using System;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class fromfiletime : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | fromfiletime([outputformat])]' desc='Converts a valid Filetime to a valid DateTime value formatted as specified by the parameter if one was provided.'>" + Core.FDATENS  
          + "<input name='outputformat' desc='The output format specifier. Valid specifiers include d(short date pattern), D(long date pattern), f(long date/short time pattern), F(long date/time pattern), g(general short date/time pattern), G(general short date/long time pattern), r or R(RFC1123 pattern), s(sortable date/time pattern), t(short time pattern), T(long time pattern), file(windows file time), 'MM/dd/yy', etc.' />"
          + "<output desc='The filetime converted to a valid DateTime string.'/>"
          + "</rsb:info>";

      return info;

    }

    public override string Format(string aval, string[] param)
    {
      try
      {
        // FlexibleDateTime.Now() is evaluated on every call, whether or not parsing succeeds, and
        // serves as the fallback value.
        FlexibleDateTime dt = GeneralHelper.ParseOrDefaultObject(aval, FlexibleDateTime.Now());

        // When no parameter is given, null is passed as the format, so FlexibleDateTime.Format
        // decides the rendering.
        return dt.Format(param !=null && param.Length >0 ? param[0] : null);
      }
      catch (Exception e)
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(e));
      }
    }
    #endregion
  }
}
