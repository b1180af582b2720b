/*
 * Returns the root portion of the path in the attribute value by delegating to
 * GeneralHelper.GetPathRootOf.
 */
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class getrootpath : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' desc='Returns the root directory for the specified path string.'>" + Core.FPATHNS + "<output desc='The root directory path.'/></rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      // Null or empty input returns Core.EMPTY directly rather than being passed to the path
      // helper.
      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return Core.EMPTY;
      }
      else
          return GeneralHelper.GetPathRootOf(aval);
    }

    #endregion

  }
}
