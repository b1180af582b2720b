/*
 * Decodes HTML entities in the attribute value through GeneralHelper.HtmlDecode.
 */
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class htmldecode : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title = '[rss:attr | htmldecode()]' " 
          + "desc='Converts the attribute value to an HTML decoded string.'>" + Core.FHTMLNS 
          + "<output desc='The result of HTML decoding.'/>"
          + "</rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      // Null or empty input returns Core.EMPTY, so the decoder only ever sees non-empty text.
      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return Core.EMPTY;
      }
      else
          return GeneralHelper.HtmlDecode(aval);
    }
    #endregion
  }
} //end of namespace
