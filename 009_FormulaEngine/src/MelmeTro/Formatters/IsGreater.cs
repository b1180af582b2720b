/*
 * Reads the attribute value and the first parameter as doubles. It returns the second parameter
 * (Core.TRUE by default) if the attribute value is strictly greater, otherwise the third
 * (Core.FALSE by default). greaterthan is a second name for it.
 */
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class isgreater : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members


    public string Info()
    {
      return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(value[, ifgreater][, ifnotgreater])]' "
          + "desc='Returns true(or ifgreater) if the attribute value is greater than the parameter value, "
          + "false(or ifnotgreater) otherwise.'>" + Core.FMATHNS
          + "<input name='value' desc='The numeric value to compare with the attribute value.' required='true' />"
          + "<input name='ifgreater'    desc='Value returned if the attribute value is greater than the parameter value.' default='true'  />"
          + "<input name='ifnotgreater' desc='Value returned if the attribute value is not greater than the parameter value.' default='false' />"
          + "<output desc='The string true/false or ifgreater/ifnotgreater as described.'/>"
          + "</rsb:info>";
    }
    public override string Format(string aval, string[] param)
    {
      // The comparison value is required.
      if (!(param.Length >= 1))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
      }
      // Unparseable text on either side counts as 0.0, so "abc" is greater than "-1" but not
      // greater than "0".
      double aval2 = GeneralHelper.ParseDoubleOr(aval, 0.0);
      double param2 = GeneralHelper.ParseDoubleOr(param[0], 0.0);

      string ifgreater = (param != null && param.Length > 1) ? param[1] : Core.TRUE;
      string ifnotgreater = (param != null && param.Length > 2) ? param[2] : Core.FALSE;

      // The test is strict, so 5 against 5 returns ifnotgreater.
      string retval = ((aval2 > param2) ? ifgreater : ifnotgreater);

      return retval;
    }
    #endregion

  }
  
  ///<summary>An alias for <see cref="isgreater"/></summary>
  public class greaterthan : isgreater
  { }
}
