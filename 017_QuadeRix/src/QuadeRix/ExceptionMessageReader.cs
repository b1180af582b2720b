using System;

namespace QuadeRix
{
	/// <summary>Reads the message of an exception for an error text.</summary>
	internal static class ExceptionMessageReader
	{
		internal static string GetExceptionMessage<T0>(T0 exception, int key1, int key2) where T0 : Exception
		{
			return exception.Message;
		}
	}
}
