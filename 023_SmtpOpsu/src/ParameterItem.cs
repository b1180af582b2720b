/*
 * Parses header parameter lists of the form name=value;name=value into ParameterItem objects in
 * three passes. SplitParameters first cuts the text into name/value pairs, honouring double
 * quotes. It then merges numbered continuation segments (name*0, name*1, ...) into the first one
 * and splits a charset'language' prefix from names ending in '*'. Finally it percent-decodes
 * marked values into text using the item's charset; decoding runs last so that segments are joined
 * while still encoded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SmtpOpsu
{

	internal sealed class ParameterItem
	{
		private static class ValueHolder { internal struct ValueState { internal string E; internal bool g; } }

		private string parameterName;
		
		/// <summary>
		/// charset and language stay null unless a charset'language' prefix is found; a marked
		/// value without one is decoded with a null charset.
		/// </summary>
		private string charset;

		private string language;

		/// <summary>
		/// E holds the value, and g marks a value that still needs percent decoding.
		/// </summary>
		private ValueHolder.ValueState state;

		/// <summary>
		/// Trims whitespace when asked, then drops at most one leading and one trailing double
		/// quote, so ' "abc" ' becomes abc.
		/// </summary>
		private static string ExtractValue(char[] charArray, int startIndex, int endIndex, bool trim, bool quoted)
		{
			if (trim)
			{
				while (startIndex < charArray.Length && char.IsWhiteSpace(charArray[startIndex]))
				{
					startIndex++;
				}
				while (endIndex > startIndex && char.IsWhiteSpace(charArray[endIndex - 1]))
				{
					endIndex--;
				}
			}
			if (quoted)
			{
				if (startIndex < endIndex && charArray[startIndex] == '"')
				{
					startIndex++;
				}
				if (startIndex < endIndex && charArray[endIndex - 1] == '"')
				{
					endIndex--;
				}
			}
			return new string(charArray, startIndex, endIndex - startIndex);
		}
		
		public static ExtendedArrayList ParseParameters(string headerValue)
		{
			ExtendedArrayList item = ParameterItem.SplitParameters(headerValue, ';');
			return item;
		}
		
		private static string DecodeExtendedValue(string encodedWord, string charSet, string encoding)
		{
			object value = CertificateCodec.EncodeAscii(encodedWord);
			ByteBuffer buffer = new ByteBuffer();
			buffer.SetEncoding(charSet);
			int num = 0;
			while (num < ((byte[])value).Length)
			{
				byte b = ((byte[])value)[num++];
				
				// A '%' is decoded only when two more bytes follow it, so "a%4" keeps '%' and '4'
				// as literal bytes.
				if (b == 37 && num + 1 < ((byte[])value).Length)
				{
					b = MailCodec.ReadHexByte((byte[])value, num);
					num += 2;
				}
				
				buffer.AppendInt32(b);
			}
			
			ICloneable text = buffer.ToText();
			return (string)text;
		}
		
		public static ExtendedArrayList SplitParameters(string headerValue, char delim)
		{
			ExtendedArrayList arrayList = new ExtendedArrayList();
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			IEquatable<string> equatable = "";
			IConvertible convertible = "";
			bool flag = false;
			Array array = new char[0];
			if (headerValue != null && headerValue.Length > 0)
			{
				array = headerValue.ToCharArray();
			}
			// num is the state (0 while reading a name, 1 while reading a value), num2 is the
			// start of the current segment and num3 is the cursor.
			num2 = (num3 = 0);
			
			while (num3 < ((char[])array).Length)
			{
				char c = ((char[])array)[num3];
				switch (num)
				{
				case 0:
					// A ';' before any '=' restarts the name, so a segment without '=' yields no
					// item; this checks ';' itself, not delim.
					if (c == ';')
					{
						num2 = num3 + 1;
					}
					else if (c == '=')
					{
						equatable = ParameterItem.ExtractValue((char[])array, num2, num3, true, false);
						num2 = num3 + 1;
						num = 1;
					}
					break;
				case 1:
					// Delimiters inside double quotes belong to the value: a=1; b="x;y" yields a=1
					// and b=x;y.
					if (c == '"')
					{
						flag = !flag;
					}
					else if (c == delim && !flag)
					{
						convertible = ParameterItem.ExtractValue((char[])array, num2, num3, true, true);
						ParameterItem value = new ParameterItem((string)equatable, (string)convertible);
						arrayList.AddItem(value);
						num2 = num3 + 1;
						num = 0;
					}
					break;
				}
				num3++;
			}
			// The last value has no closing delimiter, so it is added after the scan.
			if (num == 1)
			{
				convertible = ParameterItem.ExtractValue((char[])array, num2, num3, true, true);
				ParameterItem value2 = new ParameterItem((string)equatable, (string)convertible);
				arrayList.AddItem(value2);
			}
			string left = "";
			string text = "";
			string text2 = "";
			object obj = null;
			int num4 = 0;
			bool flag2;
			while (num4 < arrayList.GetSize())
			{
				ParameterItem item = (ParameterItem)arrayList.GetAt(num4);
				equatable = item.GetName();
				convertible = item.GetValue();
				int num5 = ((string)equatable).IndexOf("*0", StringComparison.Ordinal);
				// For "title*0*" this gives left "title*" to match later segments, and renames the
				// item "title".
				if (num5 > 0)
				{
					left = CertificateCodec.SubstringRange((string)equatable, 0, num5 + 1);
					obj = item;
					item.SetName(CertificateCodec.SubstringRange((string)equatable, 0, num5));
				}
				if (((string)equatable).EndsWith("*", StringComparison.Ordinal))
				{
					if (num5 < 0)
					{
						item.SetName(CertificateCodec.SubstringRange((string)equatable, 0, ((string)equatable).Length - 1));
					}
					num = ((string)convertible).IndexOf('\'', 0);
					num2 = ((string)convertible).IndexOf('\'', num + 1);
					// For "utf-8'en'%41", charset is utf-8, language is en and the value is %41;
					// an empty charset leaves the value untouched.
					if (num > 0 && num2 > num)
					{
						text = CertificateCodec.SubstringRange((string)convertible, 0, num);
						text2 = CertificateCodec.SubstringRange((string)convertible, num + 1, num2);
						convertible = CertificateCodec.SubstringFrom((string)convertible, num2 + 1);
						item.charset = text;
						item.language = text2;
					}
					ParameterItem item2 = item;
					flag2 = true;
					item2.state.g = flag2;
					item.SetValue((string)convertible);
				}
				if (obj is ParameterItem && num5 < 0)
				{
					// Segments after the first that share its prefix are appended to it and
					// removed; the first item with another name ends the run.
					if (((string)equatable).StartsWith(left, StringComparison.Ordinal))
					{
						((ParameterItem)obj).SetValue(((ParameterItem)obj).GetValue() + (string)convertible);
						arrayList.RemoveAtIndex(num4);
					}
					else
					{
						obj = null;
						left = "";
					}
					// Decrementing in both branches keeps the index in place: after a removal the
					// next item has moved into this slot, and after a reset the same item is
					// examined again with no pending run.
					num4--;
				}
				num4++;
			}
			num4 = 0;
			while (num4 < arrayList.GetSize())
			{
				ParameterItem item = (ParameterItem)arrayList.GetAt(num4);
				flag2 = item.state.g;
				if (flag2)
				{
					item.DecodeValue();
				}
				num4++;
			}
			object result = arrayList;
			return result as ExtendedArrayList;
		}

		public ParameterItem(string name, string value)
		{
			parameterName = "";
			IComparable comparable = "";
			state.E = (string)comparable;
			bool flag = false;
			state.g = flag;
			parameterName = name;
			object obj = value;
			state.E = (obj as string);
		}

		public void SetName(string sValue)
		{
			parameterName = sValue;
		}

		public string GetName()
		{
			IEnumerable enumerable = parameterName;
			return enumerable as string;
		}

		public void SetValue(string value)
		{
			ParameterItem item = this;
			IComparable comparable = value;
			item.state.E = (string)comparable;
		}

		public string GetValue()
		{
			IEnumerable enumerable = state.E;
			return (string)enumerable;
		}
		public bool NameMatches(string name)
		{
			bool k = CertificateCodec.EqualsIgnoreCase(name, parameterName);
			return k;
		}
		public override string ToString()
		{
			// The value is placed between double quotes as is, with no escaping.
			IEnumerable<char> enumerable = parameterName + "=\"" + state.E + "\"";
			return (string)enumerable;
		}

		private void DecodeValue()
		{
			bool g = state.g;
			if (g)
			{
				ParameterItem item = this;
				object value = ParameterItem.DecodeExtendedValue(state.E, charset, language);
				item.state.E = (value as string);
			}
		}
	}
}
