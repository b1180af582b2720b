/*
 * Formats a DateTime through string.Format after turning every 'S' in the pattern into 'f'; for
 * example, "ss.SSS" becomes "ss.fff".
 */
using System;

namespace FormulaEngine
{
	internal sealed class DateFormatter
	{

		private string pattern = "";

		internal DateFormatter() : this("")
		{
		}

		internal DateFormatter(string pattern)
		{
			this.pattern = pattern;
		}

		public string Format(DateTime value)
		{
			string result = string.Format("{0:" + this.pattern.Replace('S', 'f') + "}", value);
			return result;
		}
	}
}
