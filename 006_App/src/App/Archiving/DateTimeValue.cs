using System;
using System.Globalization;

namespace App.Archiving {
	/// <summary>
	/// A date and time that the file formatters print in a named format.
	/// </summary>
	internal sealed class DateTimeValue {

		private DateTime value;

		public DateTimeValue(DateTime value)
		{
			this.value = value;
		}

		/// <summary>
		/// The format is a .NET date and time format, such as "s" for the sortable form.
		/// </summary>
		public string Format(string format)
		{
			return value.ToString(format, CultureInfo.InvariantCulture);
		}
	}
}
