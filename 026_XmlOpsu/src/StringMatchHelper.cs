/*
 * Picks a suffix test or a substring test on text, chosen by the XOR of the two integer arguments.
 */
using MelmeTro;

namespace XmlOpsu
{
	internal sealed class StringMatchHelper
	{


		internal static bool MatchSuffixOrContains(string text, string value, int first, int second)
		{
			switch (second ^ first)
			{
				case 117:
					return text.EndsWith(value);
				// Case 117 (second ^ first) returns whether text ends with value, and case 118
				// returns whether text contains value anywhere.
				case 118:
					return text.Contains(value);
			}
			while (true)
			{
			}
		}
	}
}
