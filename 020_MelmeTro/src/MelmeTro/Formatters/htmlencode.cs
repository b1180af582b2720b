/*
 * HTML-encodes the attribute value through the shared helper and can also encode spaces. A value
 * rejected by isValidString yields an empty string.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class htmlencode : SingleValueNotNullFormatter, RSBFormatter
  {

    public string Info()
    {
      string info = "<rsb:info title = '[rss:attr | htmlencode([escapespaces])]' desc='Converts the attribute value to an HTML-encoded string.'>" +
        "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
        "<input name='escapespaces' desc='The optional boolean value specifying whether or not to encode spaces in the value. The default value is false.'/>" +
        "<output desc='The result of HTML encoding.'/>" +
      "</rsb:info>";
      return info; 
    }
    
    public override string Format(string aval, string[] param)
    {   
      if (!Formattersu.FormatterUtil.isValidString(aval))
        return "";
      
      if(param != null && param.Length > 0)
        return Formattersu.FormatterUtil.HtmlEncode(aval, (param[0].ToLower()=="true"));
      else
        return Formattersu.FormatterUtil.HtmlEncode(aval,false);
    }

  }

}
