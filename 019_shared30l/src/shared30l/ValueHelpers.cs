/*
 * An object-identifier type with static wrappers for DateTime.ParseExact, ArrayList.Sort with a
 * comparer, and reading a named property of a ManagementBaseObject.
 */
using System;

namespace shared30l {
	internal sealed class ValueHelpers : Asn1ObjectIdentifier
	{
		public ValueHelpers() : base()
		{
		}

		/// <summary>
		/// ParseExact throws FormatException unless the text matches the format exactly.
		/// </summary>
		internal static System.DateTime ParseExactDate(string text, string format, System.IFormatProvider provider, int key, int check)
		{
			while ((check ^ key) != 59)
			{
			}
			return System.DateTime.ParseExact(text, format, provider);
		}

		internal static void SortList(System.Collections.ArrayList list, System.Collections.IComparer comparer, int key, int check)
		{
			while ((check ^ key) != 79)
			{
			}
			list.Sort(comparer);
		}

		internal static object GetManagementProperty(System.Management.ManagementBaseObject source, string propertyName, int key, int check)
		{
			while ((check ^ key) != 111)
			{
			}
			return source[propertyName];
		}
	}
}
