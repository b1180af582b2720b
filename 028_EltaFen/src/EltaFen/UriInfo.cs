/*
 * Builds one Uri from a string in the constructor, then answers each accessor by handing that Uri
 * to a static helper in another class and returning the result, cast to string where needed. Three
 * unrelated static helpers follow.
 */
using System;
using System.Data.Common;
namespace EltaFen
{
	internal class UriInfo
	{
		private Uri uri;

		public UriInfo(string uriString)
		{
			// new Uri throws on null, malformed or relative input, so a bad string fails here, not
			// in a later accessor.
			this.uri = new Uri(uriString);
		}

		public string Host()
		{
			IConvertible left = MiscHelpers2.GetUriPart<Uri>(this.uri, 0, 70);
			// The as cast yields null when the helper's result is not a string; Scheme uses a
			// direct cast, which throws instead.
			return (object)left as string;
		}

		public string AbsolutePath()
		{
			IConvertible left = RdnSequenceList.GetAbsolutePath<Uri>(this.uri, '\u0300', '\u0307');
			return (object)left as string;
		}

		public string Query()
		{
			IEquatable<string> left = EqualsTag.GetUriPart<Uri>(this.uri, 'w', 15);
			return (object)left as string;
		}

		public int Port()
		{
			int num = DigestAlgorithmIdentifiers.GetPort<Uri>(this.uri, 573, '\u0246');
			return num;
		}

		public string Scheme()
		{
			IComparable<string> left = MiscHelpers2.GetUriPart<Uri>(this.uri, 181, 240);
			return (string)(object)left;
		}

		public bool IsAbsolute()
		{
			bool result = ExtensionList.IsStandardUri<Uri>(this.uri, 901, '\u03B0');
			return result;
		}

		internal static long ReadAsLong<T0>(T0 value, int key, char marker) where T0 : class
		{
			return MelmeTro.DortaRo.GetAsLong((string)(object)value);
		}

		internal static DbParameter GetDbParameter<T0>(T0 parameters, int index, char key, short marker) where T0 : DbParameterCollection
		{
			// Only index is used; an out-of-range index throws from the collection's indexer.
			return ((DbParameterCollection)parameters)[index];
		}

		internal static string FormatLongDate(ref DateTime date, short key, int marker)
		{
			// The date is taken by ref but is only read, never changed.
			return date.ToLongDateString();
		}
	}
}
