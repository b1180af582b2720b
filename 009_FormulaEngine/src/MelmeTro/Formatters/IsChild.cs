/*
 * Decides whether the attribute path lies under the path given by the first parameter. FileEntry2
 * resolves both to full paths, which are then compared as text. The second and third parameters
 * supply the results for yes and no, Core.TRUE and Core.FALSE by default. Any exception while
 * resolving or comparing counts as not a child.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
    public class ischild : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | "+ GeneralHelper.GetTypeName(this) +"(path[, ifchild][, ifnotchild])]' " 
          + "desc='Returns true(or ifchild) if the parameter value is a child of the attribute path, false(or ifnotchild) otherwise.'>" + Core.FPATHNS 
          + "<input name='path' desc='The numeric value to compare with the attribute value.' required='true' />"
          + "<input name='ifchild'    desc='Value returned if the parameter value is a child of the attribute path.' default='true'  />" 
          + "<input name='ifnotchild' desc='Value returned if the parameter value is not a child of the attribute path.' default='false' />"
          + "<output desc='The string true/false or ifchild/ifnotchild as described.'/>"
          + "</rsb:info>";
    }
    public override string Format(string aval, string[] param)
    {
      // The parent path is mandatory.
      if (!(param.Length >= 1))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
      }

      // Both FileEntry2 objects are built outside the try block, so exceptions from their
      // construction propagate to the caller.
      FileEntry2 valpath = new FileEntry2(aval);
      FileEntry2 parampath = new FileEntry2(param[0]);

      bool ischild = false;

      try
      {
        // This is a prefix test on full paths that must end at a path separator,
        // and a path counts as a child of itself.
        string childFull = valpath.GetFullPath();
        string parentFull = parampath.GetFullPath();
        // With parent /a/b, the child /a/b/c passes because a separator follows the prefix, while
        // /a/bc fails. StartsWith(string) is case-sensitive and uses the current culture, so
        // /A/b/c does not count as under /a/b.
        ischild = childFull.StartsWith(parentFull)
          && (childFull.Length == parentFull.Length
              || parentFull.EndsWith("\\") || parentFull.EndsWith("/")
              || childFull[parentFull.Length] == '\\' || childFull[parentFull.Length] == '/');
      }
      catch (Exception)
      {
        ischild = false;
      }

      // Parameters beyond the third are ignored.
      string ifchild = (param != null && param.Length > 1) ? param[1] : Core.TRUE;
      string ifnotchild = (param != null && param.Length > 2) ? param[2] : Core.FALSE;

      string retVal = (ischild) ? ifchild : ifnotchild;

      return retVal;
    }

    #endregion
  }
}
