/*
 * Tests whether the attribute value, read as a number, lies in an inclusive range given by the
 * first two parameters. It returns the third parameter (Core.TRUE by default) or the fourth
 * (Core.FALSE by default). Parameters past the fourth are ignored.
 */
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
  public class isbetween : SingleValueNotNullFormatter, RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | isbetween(lowvalue, highvalue[, ifbetween][, ifnotbetween])]' desc='Returns true(or ifbetween) if the attribute value is greater than or equal to the first parameter value and less than or equal to the second parameter value, false(or ifnotbetween) otherwise.'>" + Core.FMATHNS + "<input name='lowvalue' desc='The lower bound of the range to check.' required='true' /><input name='highvalue' desc='The higher bound of the range to check.' required='true' /><input name='ifbetween'    desc='Value returned if the attribute value is greater than or equal to the first parameter value and less than or equal to the second parameter value.' default='true'  /><input name='ifnotbetween' desc='Value returned if the attribute value is less than the first parameter value or greater than the second parameter value.' default='false' /><output desc='The string true/false or ifbetween/ifnotbetween as described.'/></rsb:info>";
    }
    public override string Format(string aval, string[] param)
    {
      // Both bounds are required; fewer than two parameters raise an RSBException.
      if (!(param.Length >= 2))
      {
        throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter expects two parameters.");
      }

      string ifbetween = Core.TRUE;
      string ifnotbetween = Core.FALSE;

      // Any of the three numbers that fails to parse counts as 0.0, so a non-numeric value is
      // reported as between -1 and 1.
      double doubleval  = GeneralHelper.ParseDoubleOr(aval, 0.0);
      double doublelval = GeneralHelper.ParseDoubleOr(param[0], 0.0);
      double doublehval = GeneralHelper.ParseDoubleOr(param[1], 0.0);

      if (param.Length > 2)
      {
        ifbetween = param[2];
      }

      if (param.Length > 3)
      {
        ifnotbetween = param[3];
      }

      // Both ends are inclusive, so 5 is between 5 and 10. The bounds are not reordered, so with
      // low 10 and high 5 no value passes. A NaN on any side makes both comparisons false.
      string retVal = (doubleval >= doublelval && doubleval <= doublehval) ? ifbetween : ifnotbetween;

      return retVal;
    }
    #endregion
  }
} //end of namespace
