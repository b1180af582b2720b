/*
 * Parses a separator-delimited string of name=value parameters into NameValuePair2 objects kept in
 * an ObjectList, then merges numbered continuation parameters ending in "*0*", "*1*", … into one
 * pair and decodes its charset-prefixed, percent-escaped value. SplitPairs does the work and
 * ParseHeader calls it with ';'. ContainsName and FindValue then look pairs up by name through
 * NameMatches.
 */
using System;
using System.Collections;
using System.Data.Common;

namespace EltaFen
{
	internal sealed class NameValuePair2
	{
		/// <summary>
		/// Values of the mode variable i in SplitPairs: 0 while reading a name, 1 while reading a
		/// value.
		/// </summary>
		private const int StateName = 0;
		private const int StateValue = 1;
		/// <summary>
		/// With j set, whitespace is trimmed from both ends first; with l set, at most one leading
		/// and one trailing quote is then dropped, so the text inside quotes is kept as it is.
		/// </summary>
		private static string TrimSegment(char[] b, int d, int e, bool j, bool l)
		{
			if (j)
			{
				while (d < b.Length && (b[d] == '\t' || b[d] == ' ' || b[d] == '\r' || b[d] == '\n'))
				{
					d++;
				}
				while (e > d && (b[e - 1] == '\t' || b[e - 1] == ' ' || b[e - 1] == '\r' || b[e - 1] == '\n'))
				{
					e--;
				}
			}
			if (l)
			{
				if (d < e && b[d] == '"')
				{
					d++;
				}
				if (d < e && b[e - 1] == '"')
				{
					e--;
				}
			}
			return new string(b, d, e - d);
		}
		public static ObjectList ParseHeader(string b)
		{
			ArrayList arrayList = NameValuePair2.SplitPairs(b, ';');
			return arrayList as ObjectList;
		}
		/// <summary>
		/// Example: a=1; b="x;y" gives (a,1) and (b,x;y). The ';' inside quotes does not split
		/// because the quote flag is set, and the last value is flushed after the loop.
		/// </summary>
		public static ObjectList SplitPairs(string b, char d)
		{
			ArrayList arrayList = new ObjectList();
			int i = 0;
			int num = 0;
			int j = 0;
			object obj = "";
			object obj2 = "";
			bool flag = false;
			object obj3 = new char[0];
			if (b != null && b.Length > 0)
			{
				obj3 = b.ToCharArray();
			}
			num = (j = 0);
			while (j < (obj3 as char[]).Length)
			{
				char c = ((char[])obj3)[j];
				int num2 = i;
				switch (num2)
				{
				case 0:
					// A separator seen before '=' stays part of the name, so "a; b=c" yields one
					// name "a; b".
					if (c == '=')
					{
						obj = NameValuePair2.TrimSegment((char[])obj3, num, j, true, false);
						num = j + 1;
						i = 1;
					}
					break;
				case 1:
					if (c == '"')
					{
						flag = !flag;
					}
					else
					{
						if (c == d && !flag)
						{
							obj2 = NameValuePair2.TrimSegment((char[])obj3, num, j, true, true);
							((ObjectList)arrayList).c(new NameValuePair2((obj as string), (string)obj2));
							num = j + 1;
							i = 0;
						}
					}
					break;
				}
				j++;
			}
			// Input that ends while still reading a name has no '=' after it, so that text is
			// dropped.
			if (i == 1)
			{
				obj2 = NameValuePair2.TrimSegment(obj3 as char[], num, j, true, true);
				((ObjectList)arrayList).c(new NameValuePair2((obj as string), (string)obj2));
			}
			for (j = 0; j < ((ObjectList)arrayList).t(); j++)
			{
				NameValuePair2 pair = (NameValuePair2)((ObjectList)arrayList).v(j);
				// Continuation segments name*1*, name*2*, … are appended to the *0* value in order
				// and removed from the list.
				if (pair.GetName().EndsWith("*0*", StringComparison.Ordinal))
				{
					obj = pair.GetName();
					obj = (obj as string).Substring(0, (obj as string).Length - 3);
					obj2 = pair.GetValue();
					int num3 = 1;
					for (int k = 0; k < ((ObjectList)arrayList).t(); k++)
					{
						NameValuePair2 other = (NameValuePair2)((ObjectList)arrayList).v(k);
						if (other.NameMatches((obj as string) + "*" + num3 + "*"))
						{
							obj2 = (string)obj2 + other.GetValue();
							// k-- re-reads the index that shifted down after RemoveAt, and j--
							// keeps j on the current pair when an earlier entry is removed.
							arrayList.RemoveAt(k);
							if (k < j)
							{
								j--;
							}
							num3++;
							k--;
						}
					}
					// The joined value must hold two apostrophes, encoding'…'data; without them
					// the Substring calls throw.
					int num4 = (obj2 as string).IndexOf('\'');
					int startIndex = (obj2 as string).IndexOf('\'', num4 + 1);
					string text = (obj2 as string).Substring(0, num4);
					object obj4 = (obj2 as string).Substring(num4 + 1, startIndex - 1 - num4);
					object obj5 = CertificateCodec.EncodeAsciiOrLatin1Bytes((obj2 as string).Substring(startIndex + 1));
					object obj6 = new ByteBuffer3();
					((ByteBuffer3)obj6).SetEncodingName(text);
					for (int l = 0; l < ((byte[])obj5).Length; l++)
					{
						byte b2 = ((byte[])obj5)[l];
						// A byte 37 ('%') is replaced by CodecStream.V applied to the next two
						// bytes, which are then skipped.
						if (b2 == 37)
						{
							b2 = CodecStream.V((byte[])obj5, l + 1);
							l += 2;
						}
						(obj6 as ByteBuffer3).AppendInt32(b2);
					}
					pair.SetName(obj as string);
					pair.SetValue(((ByteBuffer3)obj6).ToTextAll());
				}
			}
			return arrayList as ObjectList;
		}
		public static bool ContainsName(ObjectList b, string d)
		{
			for (int i = 0; i < b.t(); i++)
			{
				NameValuePair2 pair = (NameValuePair2)b.v(i);
				if (pair.NameMatches(d))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The first pair whose name matches wins; an empty string means no match.
		/// </summary>
		public static string FindValue(ObjectList b, string d)
		{
			for (int i = 0; i < b.t(); i++)
			{
				NameValuePair2 pair = (NameValuePair2)b.v(i);
				if (pair.NameMatches(d))
				{
					return pair.GetValue();
				}
			}
			return "";
		}
		private string name = "";
		private string value = "";
		public NameValuePair2(string b, string d)
		{
			name = b;
			value = d;
		}
		public void SetName(string b)
		{
			name = b;
		}
		public string GetName()
		{
			object obj = name;
			return obj as string;
		}
		public void SetValue(string b)
		{
			value = b;
		}
		public string GetValue()
		{
			object obj = value;
			return obj as string;
		}
		public bool NameMatches(string b)
		{
			bool result = ByteConverter.EqualsIgnoreCase(b, name);
			return result;
		}
		/// <summary>
		/// The value is wrapped in quotes without escaping any quotes it contains.
		/// </summary>
		public override string ToString()
		{
			object obj = name + "=\"" + value + "\"";
			return obj as string;
		}
		internal static void AddEncodedCert(IntPtr b, byte[] d, int e, ref IntPtr j, char l, short n)
		{
			nsoftware.Sys.Internal.Public.CertLib.AddEncodedCertToStore(b, d, e, ref j);
		}
		internal static void ClearParameters<T0>(T0 b, char d, char e) where T0 : DbParameterCollection
		{
			b.Clear();
		}
		internal sealed class ParseState
		{
			internal object Owner;
			internal string Text;
			internal int Start;
			internal int End;
			internal bool IsQuoted;
			internal bool IsEscaped;
			internal bool IsDone;
			internal int Depth;
			internal int Index;
			internal bool IsValid;
			internal bool IsOpen;
			internal ExpectSession Context;
			internal ParseState()
			{
			}
		}
	}
}
