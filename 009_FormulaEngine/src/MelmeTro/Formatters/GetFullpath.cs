/*
 * Resolves the attribute value to an absolute path through GeneralHelper.GetFullPathSafe. The
 * fullpath subclass exposes the same behavior under a second name.
 */
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class getfullpath : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | "+ GeneralHelper.GetTypeName(this) + "()]' desc='Returns the absolute path for the specified path string.'>" + Core.FPATHNS + "<output desc='The full qualified location path.'/></rsb:info>";
    }

    public override string Format(string aval, string[] param)
    {
      // Null or empty input short-circuits to Core.EMPTY, so the path helper is only called with
      // text to resolve.
      if (GeneralHelper.IsNullOrEmpty(aval))
      {
        return Core.EMPTY;
      }
      else
          return GeneralHelper.GetFullPathSafe(aval);
    }
    #endregion
  }

  ///<summary>An alias for <see cref="getfullpath"/></summary>
  public class fullpath : getfullpath
{ }
} //end of namespace
