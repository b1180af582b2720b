using System.Collections;

namespace DbOperations
{
	/// <summary>
	/// Comparisons of tokens with keywords and values; a token equals text of the same spelling.
	/// </summary>
	internal static class DateFormat
	{
		internal static bool q<T0, T1>(T0 first, T1 second, int reserved1, int reserved2)
		{
			return object.Equals(first, second);
		}

		internal static bool AreEqual<T0, T1>(T0 first, T1 second, int reserved1, int reserved2)
		{
			return object.Equals(first, second);
		}

		internal static int n<T0, T1>(T1 list, T0 item, int reserved1, int reserved2) where T1 : ArrayList
		{
			return list.Add(item);
		}
	}
}
