/*
 * Produces a fresh random GUID string on each call and ignores the attribute value. By default the
 * dashes are stripped from the result.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class guid : SingleValueFormatter, RSBFormatter
  {
    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | guid([printslashes])]' desc='Returns a new GUID.  If true is specified as a parameter, the slashes will be included.'>" +
        "<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />" +
        "<input name='printslashes' desc='The optional boolean value specifying whether to include slashes in the new GUID.' default='False'/>" +
        "<output desc='The new GUID.'/>" +
        "</rsb:info>";
      
      return info; 
    }
  
    public override string Format(string aval, string[] param)
    {
      bool newguid = false;

      // Only the first parameter counts, and false is passed to GetBoolean as its fallback.
      if(param != null && param.Length > 0) newguid = Formattersu.FormatterUtil.GetBoolean(param[0],false);

      string current_guid = Guid.NewGuid().ToString();
      // Guid.ToString() gives the 36-character dashed form. When the flag is false, the four
      // dashes are removed, leaving 32 hex digits.
      if (!newguid) current_guid = current_guid.Replace("-",""); 
      return current_guid;
      
    }
   
    /// <summary>
    /// Returns the position of item in the list, or -1 when ArrayList.IndexOf finds no equal
    /// element.
    /// </summary>
    internal static int FindIndex<T0, T1>(T0 list, T1 item, char key, char check) where T0 : System.Collections.ArrayList
    {
      return list.IndexOf(item);
    }
  }
}
