/*
 * Generates a new random Guid on every call and ignores the attribute value. The first parameter
 * only decides whether the hyphens are kept.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class guid : SingleValueFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | guid([printslashes])]' desc='Returns a new Guid.  If true is specified as a parameter, the slashes will be included.'>" + Core.FMISCNS + "<input name='printslashes' desc='The new Guid.' default='False'/><output desc='The new Guid.'/></rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      bool printSlashes = false;

      // A missing or unparseable parameter leaves printSlashes false.
      if (param != null && param.Length > 0)
        printSlashes = GeneralHelper.ParseBoolOr(param[0], false);

      // Guid.ToString() uses the D format: 32 hex digits in 8-4-4-4-12 groups joined by hyphens.
      string retVal = System.Guid.NewGuid().ToString();

      // Removing the hyphens leaves the 32 hex digits alone, the same text as the N format.
      if (!printSlashes)
        retVal = retVal.Replace("-", "");

      return retVal;
    }
    #endregion
  }
} //end of namespace
