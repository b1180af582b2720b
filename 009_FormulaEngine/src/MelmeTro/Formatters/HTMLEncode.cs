/*
 * HTML-encodes the attribute value using GeneralHelper.HtmlEncode.
 */
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class htmlencode : SingleValueNotNullFormatter,RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title = '[rss:attr | htmlencode()]' " 
          + "desc='Converts the attribute value to an HTML encoded string.'>" + Core.FHTMLNS 
          + "<output desc='The result of HTML encoding.'/>"
          + "</rsb:info>";

    }

    public override string Format(string aval, string[] param)
    {
      // Null or empty input is normalized to Core.EMPTY and never reaches the encoder.
      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return Core.EMPTY;
      }
      else
          return GeneralHelper.HtmlEncode(aval);
    }
    #endregion
}
}
