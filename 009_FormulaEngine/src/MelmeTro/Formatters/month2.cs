/*
 * Implements MONTH by checking that there is exactly one argument and passing the datetime string
 * to a shared static month instance.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class month2 : function, RSBFormatter
	{
		/// <summary>
		/// Created once and shared by every month2 call.
		/// </summary>
		private static month monthOP = new month();

		public string Info()
		{
			string sXML = @"<mirorel:info title='MONTH(date)' desc='An integer that represents the month of the specified date.'>"+Core.FSTRINGNS+@"<input name='date' desc='A datetime string.' req=true/><output desc='An integer that represents the month of the specified date.' xs:type='int'/></mirorel:info>";
            return sXML;
		}

		public override String Format(String[] param)
		{
			if (param.Length != 1)
				throw new RSBException("MONTH", "Formatter accepts 1 valued parameter.");


			// Parsing the date and producing the integer text are left to month.
			return monthOP.Format(param[0]);
		}
	}
}
