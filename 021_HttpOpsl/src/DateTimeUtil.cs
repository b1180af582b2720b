using System;
using System.Collections;
using System.Collections.Generic;

namespace	HttpOpsl
{
	sealed class DateTimeUtil
	{
		public static string DecodeChars(string text)
		{
			IEnumerable<char> chars = XteaAlgorithm2.UrlEncodeKey<string>(text, 509, 'Ƒ');
			return chars as string;
		}
		
		public static string DecodeText(string text)
		{
			IEnumerable chars = ByteBuffer.DecodeOrTrim<string>(text, 823, 817);
			return chars as string;
		}
		
		internal static DateTime AddHoursToDate(ref DateTime value, double hours, short key1, char key2)
		{
			if((key2 ^ key1) - 96 != 0)
			return default(DateTime);
			return value.AddHours(hours);
		}
	}
}
