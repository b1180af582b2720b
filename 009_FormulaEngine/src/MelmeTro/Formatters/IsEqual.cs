/*
 * Compares the attribute value and the first parameter as doubles. It returns the second parameter
 * (Core.TRUE by default) when they are equal, otherwise the third (Core.FALSE by default).
 */
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class isequal : SingleValueNotNullFormatter,RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | isequal(value[, ifequal][, ifnotequal])]' "
          + "desc='Returns true(or ifequal) if the attribute value is equal the parameter value, "
          + "false(or ifnotequal) otherwise.'>" + Core.FMATHNS 
          + "<input name='value' desc='The numeric value to compare with the attribute value.' required='true' />"
          + "<input name='ifequal'    desc='Value returned if the attribute value is equal the parameter value.' default='true'  />" 
          + "<input name='ifnotequal' desc='Value returned if the attribute value is not equal the parameter value.' default='false' />"
          + "<output desc='The string true/false or ifequal/ifnotequal as described.'/>"
          + "</rsb:info>";
    }
    public override string Format(string aval, string[] param)
    {
      // The value to compare against is required.
      if (!(param.Length >= 1))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
      }

      string ifequal    = (param != null && param.Length > 1)?param[1]:Core.TRUE;
      string ifnotequal = (param != null && param.Length > 2)?param[2]:Core.FALSE;

      // Unparseable text on either side becomes 0.0, so "abc" equals "0". The comparison is
      // numeric, so "1.0" equals "1", while "0.3" and "0.30000000000000004" parse to different
      // doubles and are unequal.
      double valuedouble     = GeneralHelper.ParseDoubleOr(aval, 0.0);
      double paramdouble     = GeneralHelper.ParseDoubleOr(param[0], 0.0);

      return ((valuedouble == paramdouble) ? ifequal :  ifnotequal);
    }
    #endregion
  }
}
