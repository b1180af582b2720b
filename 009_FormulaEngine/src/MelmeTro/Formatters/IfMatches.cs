/*
 * Chooses between two strings by testing the attribute value and the first parameter with
 * WildcardMatcher2.IsMatch. The second parameter is returned on a match, Core.TRUE by default. The
 * third is returned otherwise, Core.FALSE by default.
 */
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class ifmatches : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members


    public string Info()
    {
      return "<rsb:info title='[rss:attr | ifmatches(value[, ifmatch][, ifnotmatch])]' "
          + "desc='If attribute value matches the first parameter, "
          + "returns the second parameter, otherwise the third.'>" + Core.FSTRINGNS 
          + "<input name='value'      desc='The value that will be compared with the attribute value.' required='true' />"
          + "<input name='ifmatch'    desc='Value returned if the attribute value matches with the parameter value.' default='true'  />"
          + "<input name='ifnotmatch' desc='Value returned if the attribute value does not match the parameter value.' default='false' />"
          + "<output desc='The result of the match.'/>"
          + "</rsb:info>";
    }
    public override string Format(string aval, string[] param)
    {
      string ifmatch = Core.TRUE;
      string ifnotmatch = Core.FALSE;

      // The first parameter is mandatory; without it an RSBException is thrown before any
      // matching.
      if (!(param.Length >= 1))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter at least.");
      }

      if (param.Length > 1)
      {
        ifmatch = param[1];
      }

      if (param.Length > 2)
      {
        ifnotmatch = param[2];
      }

      // Only the first three parameters are used; any extra ones are ignored.
      string retVal = WildcardMatcher2.IsMatch(aval, param[0]) ? ifmatch : ifnotmatch;

      return retVal;
    }

    #endregion
  }
}
