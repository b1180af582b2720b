using System;

namespace QuadeRix
{
	/// <summary>
	/// Formats the SQL parser's and providers' error messages, and makes the exception they
	/// throw; the kind ("QueryException", "SqlException" ...) is the first argument of Create and j.
	/// </summary>
	internal static class ExceptionFactory
	{
		internal static string o(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		internal static string Format(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		internal static string Create(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		internal static Exception Create(string kind, string format, params object[] args)
		{
			return new Exception(string.Format(format, args));
		}

		internal static Exception j(string kind, string format, params object[] args)
		{
			return new Exception(string.Format(format, args));
		}
	}
}
