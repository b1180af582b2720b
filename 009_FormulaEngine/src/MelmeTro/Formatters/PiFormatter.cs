/*
 * Returns the constant pi as a string and rejects any argument.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class PiFormatter : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='PI ( )' desc='Returns the constant value of PI.'>"+FSQLMATH+@"<output desc='The constant value of PI.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 0)
				throw new RSBException("LOG", "Formatter does not have valued parameter.");

			// Formatted through double.ToString, as the other math formatters do.
			return (System.Math.PI) + "";
		}
	}
}
