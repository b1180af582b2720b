/*
 * Converts HTML entities in the attribute value back to plain characters through the shared
 * helper. It returns an empty string when isValidString rejects the value.
 */
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class htmldecode : SingleValueNotNullFormatter, RSBFormatter
  {

    public string Info()
    {
      string info = "<rsb:info title = '[rss:attr | htmldecode()]' desc='Converts the attribute value to an HTML-decoded string.'>" +
        "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
        "<output desc='The result of HTML decoding.'/>" +
       "</rsb:info>";
      return info; 
    }
    
    public override string Format(string aval, string[] param)
    {   
      if (!Formattersu.FormatterUtil.isValidString(aval))
        return "";
      
      return Formattersu.FormatterUtil.HtmlDecode(aval);
    }
  }

}
