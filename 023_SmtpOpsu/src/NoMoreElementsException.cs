using System;
namespace SmtpOpsu
{
	
	internal sealed class NoMoreElementsException : Exception
	{
		internal NoMoreElementsException() : base("No more elements.")
		{
		}
		internal static bool MatchesPrefix<T0, T1>(T0 text, T1 prefix, short seed1, int seed2) where T0 : class where T1 : class
		{
			return (text as string).StartsWith(prefix as string);
		}
	}
}
