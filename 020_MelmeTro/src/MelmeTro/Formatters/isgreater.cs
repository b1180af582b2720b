/*
 * Compares the attribute value numerically with a parameter and returns one of two strings the
 * caller can choose. These default to true and false.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class isgreater : SingleValueNotNullFormatter, RSBFormatter
  {
    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | " + (this).ToString() + "(value[, ifgreater][, ifnotgreater])]' desc='Returns true (or ifgreater) if the attribute value is greater than the parameter value, false (or ifnotgreater) otherwise.'>" +
        "<ns prefix=Math             name=http://www.melmetro.com/formatters/math />" +
        "<input name='value' desc='The numeric value to compare with the attribute value.' required='true' />" +
        "<input name='ifgreater'    desc='The optional value returned if the attribute value is greater than the parameter value.' default='true'  />" +
        "<input name='ifnotgreater' desc='The optional value returned if the attribute value is not greater than the parameter value.' default='false' />" +
        "<output desc='The string true/false or ifgreater/ifnotgreater as described.'/>" +
        "</rsb:info>";
      return info; 
    }

    public override string Format(string aval, string[] param)
    {
      if(param.Length < 1) throw new RSBException((this).ToString(), "You must set one parameter.");

      // Both sides are parsed with 0 passed as GetDouble's fallback. The test is strict: 10
      // against 9.5 gives ifgreater, while equal values give ifnotgreater.
      double val = Formattersu.FormatterUtil.GetDouble(aval, 0d);
      double cmp = Formattersu.FormatterUtil.GetDouble(param[0], 0d);
      string ifgreater = (param != null && param.Length > 1) ? param[1] : "true";
      string ifnotgreater = (param != null && param.Length > 2) ? param[2] : "false";

      return (val > cmp ? ifgreater : ifnotgreater);
    }

    // The text behind id is hidden in the shipped program and is not decoded here.
    internal static string Ⴐ(int id)
    {
      throw new NotSupportedException("Hidden string " + id + " is not decoded.");
    }

    /// <summary>
    /// Behaves like the method above and throws NotSupportedException for every id.
    /// </summary>
    internal static string Ⴍ(int id)
    {
      throw new NotSupportedException("Hidden string " + id + " is not decoded.");
    }
  }
}
