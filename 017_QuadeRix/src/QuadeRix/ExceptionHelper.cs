using System;

namespace QuadeRix
{
	/// <summary>
	/// The exception walk that ErrorCodeException and ResultCodeException make when they unwrap a
	/// chain of ConnectionException.
	/// </summary>
	internal static class ExceptionHelper
	{
		/// <summary>The inner exception; the last two arguments are not used.</summary>
		internal static Exception H<T0>(T0 exception, int check1, int check2) where T0 : Exception
		{
			return exception.InnerException;
		}
	}
}
