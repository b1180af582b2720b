/*
 * Wraps each whole-word, case-insensitive occurrence of a keyword in a yellow-background span. A
 * missing parameter throws, and a keyword rejected by isValidString returns the value unchanged.
 */
using System;
using System.Text.RegularExpressions;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class highlightword : SingleValueNotNullFormatter, RSBFormatter
  {
    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | " + (this).ToString() + "(keyword)]' desc='Highlights occurrences of the specified keyword for easier viewing.'>" +
        "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
        "<input name='keyword' desc='The keyword to highlight.' required='true'/>" +
        "<output desc='The highlighted HTML string.' />" +
       "</rsb:info>";
      return info; 
    }


    public override string Format(string aval, string[] param)
    {
      if(param.Length < 1) throw new RSBException((this).ToString(), "You must set one parameter.");
      if(!Formattersu.FormatterUtil.isValidString(param[0]))  
        return aval;
      else {  
        string replace = "<span style='background-color:#FFFF00'>$0</span>";
        // RegexEncode makes the keyword's characters match literally, and \b limits matches to
        // word boundaries. For keyword "cat", "Cat catalog" highlights only "Cat". $0 puts the
        // matched text back with its original casing.
        string find = @"\b" + Formattersu.FormatterUtil.RegexEncode(param[0])  + @"\b";

        return Regex.Replace(aval, find, replace, RegexOptions.IgnoreCase);
      }
    }
  }

}
