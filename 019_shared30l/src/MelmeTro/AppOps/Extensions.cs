using System;

namespace MelmeTro.AppOps
{
	/// <summary>
	/// The string and exception helpers the AppOps operations call in the form value.else_Null(def)
	/// and ex.JoinMessages().
	/// </summary>
	internal static class Extensions
	{
		/// <summary>
		/// The value itself, or the default when the value is null or blank.
		/// </summary>
		public static string else_Null(this string value, string defaultValue)
		{
			return String.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}

		/// <summary>
		/// The message of the exception and of each inner exception, outermost first.
		/// </summary>
		public static string JoinMessages(this Exception ex)
		{
			string message = ex.Message;
			for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
			{
				message += " " + inner.Message;
			}
			return message;
		}
	}
}
