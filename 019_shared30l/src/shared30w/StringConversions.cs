using System;
using System.Collections.Generic;

namespace shared30w
{
	///////////////////////////////////////////////////////////////////////////////////
	internal sealed class StringConversions
	{
		///////////////////////////////////////////////////////////////////////////
		public static string AsString(string value)
		{
			IEnumerable<char> result = mq.P<string>(value, 209, 244);
			return result as string;
		}
		///////////////////////////////////////////////////////////////////////////
		public static string BytesToString(byte[] bytes)
		{
			IEnumerable<char> result = YJ.i(bytes, '\u03AB', '\u00B7');
			return (string)result;
		}
		///////////////////////////////////////////////////////////////////////////
		public static string ToStringValue(string value)
		{
			IEquatable<string> result = TI.Y<string>(value, 550, 567);
			return (string)result;
		}
		///////////////////////////////////////////////////////////////////////////
		public StringConversions()
		{
		}
	}
}
