/*
 * Wraps each whole-word, case-insensitive occurrence of a keyword in a yellow-background span. The
 * keyword is the first parameter, escaped so regex metacharacters in it match literally.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;
namespace MelmeTro.Formatters
{
  public class highlightword : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(keyword)]' "
          + "desc='Highlights occurences of the specified keyword for easier viewing.'>" + Core.FHTMLNS 
          + "<input name='keyword' desc='The keyword to highlight.' required='true'/>"
          + "<output desc='The highlighted HTML string.' />"
          + "</rsb:info>";
    }
    public override string Format(string aval, string[] param)
    {

      // Fewer than one parameter raises an RSBException.
      if (!(param.Length >= 1))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
      }

      // $0 reinserts the matched text, so with keyword "cat" the word "Cat" keeps its casing.
      // "concat" is left alone because \b requires a word edge before the c.
      string retVal;
      // A null or empty keyword returns the input unchanged. Otherwise the pattern would be \b\b,
      // which inserts an empty span at every word boundary.
      if (GeneralHelper.IsNullOrEmpty(param[0]))
      {
        retVal = aval;
      }
      else
      {
        //The word to replace with
        string replaceWord = "<span style='background-color:#FFFF00'>$0</span>";

        //the keyword to search for, escaped so that it is matched literally
        string searchWord = "\\b" + GeneralHelper.RegexEscape(param[0]) + "\\b";

        //replace in input
        retVal = System.Text.RegularExpressions.Regex.Replace(aval, searchWord, replaceWord, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      }

      return retVal;
    }
    #endregion
  }
} //end of namespace
