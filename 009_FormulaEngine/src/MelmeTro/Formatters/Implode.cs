/*
 * Joins all values of a multi-valued attribute into one string. The separator from the first
 * parameter goes between neighbours and defaults to a single space.
 */
using MelmeTro.Formatters;
using MelmeTro;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  /// <summary>
  /// This Formatter 'implodes' multiple values into a single string separated by a delimiter
  /// </summary>
  public class implode : RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
        return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([separator])]' "
            + "desc='Implodes multiple values to a string separated by a separator.'>" + Core.FSTRINGNS 
            + "<input name='separator' desc='The separator.' default=' ' />"
            + "<output desc='All the values of the attribute concatenated using the separator.'/>.'</rsb:info>";
    }

    public string Format(string[] value, string[] param)
    {
      string delimiter = " ";
      string finalStr = "";
      // A null value array is an error, while an empty array yields an empty string.
      if (value == null)
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "The attribute must exist for it to be exploded");
      }

      // An empty-string parameter is honoured, so the values are concatenated directly.
      if (param != null && param.Length > 0)
        delimiter = param[0];

      for (int i = 0; i < value.Length; i++)
      {

        // The separator goes before every value except the first, so a, b, c with "," give
        // "a,b,c". A null entry adds nothing but still gets its separator.
        if (i != 0) finalStr += delimiter;
        finalStr += value[i];

      }
      return finalStr;
    }

    #endregion
  }
}
