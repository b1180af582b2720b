using System;
using System.Net;
using FormulaEngine;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// This class will add the value of the passed in parameter to the value of the attribute.
	/// This is useful for inexpensive, server side arithmetic.
	/// </summary>
	public class add : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns the information for this method.
		/// </summary>
		/// <returns>The information for this method.</returns>
		public string Info()
		{
			return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([value])]' " +
				"desc='Returns the sum of the numeric attribute value and the value specified by the parameter.'>" + Core.FMATHNS +
				"<input name='value' desc='The numeric value to add to the specified attribute value. Default is 1.' default='1'/>" +
				"<output desc='Result of adding the specified parameter value to the attribute value.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// This method will add the value of the parameter to the value of the attribute.
		/// </summary>
		/// <param name="aval">The value of the attribute.</param>
		/// <param name="param">The value of the parameter.</param>
		public override string Format(string aval, string[] param)
		{
			//this function takes only one parameter.
			double val1, val2;
			// This is the default addend when no parameter is given, so "5" with no parameter
			// yields 6.
			val2 = 1;
			
			// Non-numeric attribute text counts as 0, so "abc" with parameter 2 gives 2.
			val1 = GeneralHelper.ParseDoubleOr(aval, 0);

			if (param != null && param.Length > 0)
			{
				// Only the first parameter is used, and one that does not parse falls back to 1,
				// matching the default given in Info.
				val2 = GeneralHelper.ParseDoubleOr(param[0], 1);
			}
			

			return GeneralHelper.DoubleToString(val1+val2);
		}
	}
}
