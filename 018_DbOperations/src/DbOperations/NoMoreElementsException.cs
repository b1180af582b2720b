/*
 * Defines an exception with a fixed "No more elements." message, plus static helpers. These read a
 * DbParameter's value, create an empty temporary file through Path.GetTempFileName, and remove a
 * range from a StringBuilder, ignoring their extra arguments.
 */
using System;
using System.Data.Common;
using System.IO;

namespace DbOperations
{
	internal sealed class NoMoreElementsException : System.Exception
	{
		internal NoMoreElementsException() : base("No more elements.")
		{
		}

		internal static object GetParameterValue<T0>(T0 parameter, short check, char seed) where T0 : DbParameter
		{
			return parameter.Value;
		}

		internal static string CreateTempFilePath(char check, char seed)
		{
			return Path.GetTempFileName();
		}

		internal static System.Text.StringBuilder P(System.Text.StringBuilder builder, int startIndex, int length, int reserved1, int reserved2)
		{
			return builder.Remove(startIndex, length);
		}
	}
}
