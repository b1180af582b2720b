using System;

namespace FormulaEngine
{
	/// ********************************************************************
	/// 
	/// <summary> This class implement various helper functions.
	/// 
	/// </summary>
	class TextConverter : TextConstants
	{
        #region work with codepage
        
		/// <summary> Retrieves the default codepage</summary>
		internal static string Utf8Name = "UTF-8";
		internal static string DefaultEncodingName = TextConstants.EmptyString;
		internal static string AsciiEncodingName = "US-ASCII";
		internal static string Latin1EncodingName = "ISO-8859-1";
		internal static string Iso2022JpName = "ISO-2022-JP";
		internal static string ShiftJisName = "SJIS";
		internal static string DefaultCharsetName = DefaultEncodingName;
		internal static string FallbackCharsetName = AsciiEncodingName;
		/// <summary>
		/// These are built in the static initializer through the Latin-1 or ASCII encoding, so the
		/// bytes are single-byte ASCII on either platform.
		/// </summary>
		internal static byte[] PemBeginMarkerBytes = StringToPlatformBytes("-----BEGIN CERTIFICATE-----");
		internal static byte[] PemEndMarkerBytes = StringToPlatformBytes("-----END CERTIFICATE-----");

		/// <summary> Converts a byte array to a string.
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <param name="offset">Start offset in byte Array
		/// </param>
		/// <param name="length">Length within byte Array
		/// 
		/// </param>
		/// <param name="charsetName">Character set name.
		/// 
		/// </param>
		/// <returns> New String converted in Unicode
		/// </returns>
		internal static string GetStringWithEncoding(byte[] data, int offset, int length, string charsetName)
		{
			
			try
			{
				// A null or empty charset uses the system default, as encoding does.
				if (charsetName == null || charsetName.Length == 0)
					return TextConverter.BytesToStringRange(data, offset, length);
				
				System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(charsetName);
				string result = encoding.GetString(data, offset, length);
				return result;
			}
			catch (System.Exception ex)
			{
				throw new CodedException(ex);
			}
		}
		
		
		/// <summary> Converts a byte array to a string.
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <param name="charsetName">Character set name.
		/// 
		/// </param>
		/// <returns> New String converted in Unicode
		/// </returns>
		internal static string DecodeWithEncodingName(byte[] data, string charsetName)
		{
			try
			{
                return TextConverter.GetStringWithEncoding(data, 0, data.Length, charsetName);
			}
			catch (System.Exception ex)
			{
				throw new CodedException(ex);
			}
		}
		
		
		/// <summary> Converts a byte array to Unicode string.
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <returns> New String converted in Unicode
		/// </returns>
		internal static string BytesToString(byte[] data)
		{
			
			string result = TextConverter.BytesToStringRange(data, 0, data.Length);
			return result;
		}
		
		/// <summary> Returns the default charset.
		/// 
		/// </summary>
		/// <returns> The charset.
		/// </returns>
		internal static System.Text.Encoding GetEnvironmentNewLine()
		{
			// This returns the system ANSI encoding despite its name. Output written from strings
			// depends on the machine's code page.
			System.Text.Encoding encoding = System.Text.Encoding.Default;
			return encoding;
		}

		/// <param name="data">Byte Array
		/// </param>
		/// <param name="offset">Start offset in byte Array.
		/// </param>
		/// <param name="length">Length within byte Array.
		/// 
		/// </param>
		internal static string BytesToStringRange(byte[] data, int offset, int length)
		{
			string result = TextConverter.GetEnvironmentNewLine().GetString(data, offset, length);
			return result;
		}
		
		
		/// <summary> Converts a byte array to Unicode string using ISO-8859-1 (US-ASCII on Windows CE).
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <returns> Unicode String
		/// </returns>
        internal static string BytesToPlatformString(byte[] data)
        {
            string result = TextConverter.BytesToPlatformRange(data, 0, data.Length);
            return result;
        }
		
		
		
		/// <summary> Converts a byte array to Unicode string using ISO-8859-1 (US-ASCII on Windows CE).
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <param name="offset">Start offset in byte Array.
		/// </param>
		/// <param name="length">Length within byte Array.
		/// 
		/// </param>
		/// <returns> Unicode String
		/// </returns>
        internal static string BytesToPlatformRange(byte[] data, int offset, int length)
        {
            string result;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                result = TextConverter.GetStringWithEncoding(data, offset, length, TextConverter.AsciiEncodingName);
            }
            else
            {
                result = GetStringWithEncoding(data, offset, length, TextConverter.Latin1EncodingName);
            }
            return result;
        }
		
		
		/// <summary> Converts a UTF-8 byte array to Unicode string.
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <returns> Unicode String
		/// </returns>
        internal static string BytesToUtf8Trimmed(byte[] data)
        {
            string result;
            // One trailing zero byte is dropped, for NUL-terminated input. A null array fails on
            // data.Length in the else branch.
            if (data != null && data.Length > 0 && data[data.Length - 1] == 0)
            {
                // ignore last zero byte if exists.
                result = TextConverter.BytesToUtf8Range(data, 0, data.Length - 1);
            }
            else
            {
                result = TextConverter.BytesToUtf8Range(data, 0, data.Length);
            }
            return result;
        }
		
		
		/// <summary> Converts a UTF-8 byte array to Unicode string.
		/// 
		/// </summary>
		/// <param name="data">Byte Array
		/// </param>
		/// <param name="offset">Start offset in byte Array.
		/// </param>
		/// <param name="length">Length within byte Array.
		/// 
		/// </param>
		/// <returns> Unicode String
		/// </returns>
		internal static string BytesToUtf8Range(byte[] data, int offset, int length)
		{
			string result = System.Text.Encoding.UTF8.GetString(data, offset, length);
			return result;
		}
		
		
		/// <summary> Converts a Unicode string to a byte array.
		/// 
		/// </summary>
		/// <param name="text">String
		/// </param>
		/// <param name="charsetName">Charset name.
		/// 
		/// </param>
		/// <returns> New Byte Array converted
		/// </returns>
		internal static byte[] StringToBytesWithEncoding(string text, string charsetName)
		{
			byte[] result;
			try
			{
				if (charsetName == null || charsetName.Length == 0)
				{
					result = TextConverter.StringToBytes(text);
				}
				else
				{
					System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(charsetName);
					result = encoding.GetBytes(text);
				}
			}
			catch (System.Exception e)
			{
				throw new CodedException(e);
			}
			return result;
		}
		
		
		/// <summary> Converts a Unicode string to a byte array.
		/// 
		/// </summary>
		/// <param name="text">String
		/// </param>
		/// <returns> New Byte Array in default character set
		/// </returns>
		internal static byte[] StringToBytes(string text)
		{
			byte[] result = TextConverter.GetEnvironmentNewLine().GetBytes(text);
			return result;
		}
		
		
		/// <summary> Converts a Unicode string to a byte array using ISO-8859-1 (US-ASCII on Windows CE).
		/// 
		/// </summary>
		/// <param name="text">String
		/// </param>
		/// <returns> New Byte Array.
		/// </returns>
		internal static byte[] StringToPlatformBytes(string text)
		{
			byte[] result;
			if ((Environment.OSVersion.Platform == PlatformID.WinCE))
			{
				result = TextConverter.StringToBytesWithEncoding(text, TextConverter.AsciiEncodingName);
			}
			else
			{
				result = TextConverter.StringToBytesWithEncoding(text, TextConverter.Latin1EncodingName);
			}
			return result;
		}
		
		
		/// <summary> Converts a Unicode string to a UTF-8 byte array.
		/// 
		/// </summary>
		/// <param name="text">String
		/// </param>
		/// <returns> New Byte Array in UTF-8.
		/// </returns>
		internal static byte[] StringToUtf8Bytes(string text)
		{
			byte[] result = System.Text.Encoding.UTF8.GetBytes(text);
			return result;
		}
		
		#endregion

		#region Helper Functions

		/// <summary> Returns a copy of a part of a byte array, with the bounds clamped to the array.
		/// 
		/// </summary>
		/// <param name="source">Byte Array
		/// </param>
		/// <param name="offset">Start offset
		/// </param>
		/// <param name="length">Length
		/// </param>
		public static byte[] SubArray(byte[] source, int offset, int length)
		{
			if (source == null)
				return TextConstants.EmptyBytes;

			// Bounds are clamped, not rejected. An offset of 8 with a length of 10 on a 12-byte
			// array copies 4 bytes. A null source gives an empty array.
			if (offset < 0)
				offset = 0;
			else if (offset > source.Length)
				offset = source.Length;

			if (length < 0)
				length = 0;

			if (offset + length > source.Length)
				length = source.Length - offset;

			return CopyRange(source, offset, length);
		}


		/// <summary> Copies a part of a byte array into a new array.
		/// 
		/// </summary>
		private static byte[] CopyRange(byte[] source, int offset, int length)
		{
			byte[] result = new byte[length];
			SystemUtil.CopyBytes(source, offset, result, 0, length);
			return result;
		}


		/// <summary> Encodes a string in the default character set with the given scheme.
		/// 
		/// </summary>
		internal static string EncodeString(int scheme, string text)
		{
			string result = BytesToString(EncodeBytes(scheme, StringToBytes(text)));
			return result;
		}


		/// <summary> Encodes a string in UTF-8 with the given scheme.
		/// 
		/// </summary>
		internal static string EncodeUtf8String(int scheme, string text)
		{
			string result = BytesToUtf8Trimmed(EncodeBytes(scheme, StringToUtf8Bytes(text)));
			return result;
		}


		/// <summary> Encodes a byte array with the given scheme.
		/// 
		/// </summary>
		internal static byte[] EncodeBytes(int scheme, byte[] data)
		{
			byte[] result = RunEncoder(scheme, data, 0, data.Length);
			return result;
		}


		/// <summary> Encodes a part of a byte array with the given scheme.
		/// Returns an empty array when encoding fails.
		/// 
		/// </summary>
		internal static byte[] RunEncoder(int scheme, byte[] data, int offset, int length)
		{
			ByteCodec codec = new ByteCodec(null, new object());
			codec.SetLineWrap(false);
			codec.SetDecodedData(data, offset, length);
			codec.SetScheme(scheme);
			try
			{
				codec.Encode();
			}
			catch (CodedException)
			{
				// Encoding failures are swallowed, so callers cannot tell an error from empty
				// input.
				return TextConstants.EmptyBytes;
			}
			return codec.GetEncodedData();
		}


		/// <summary> Decodes a string in the default character set with the given scheme.
		/// 
		/// </summary>
		public static string DecodeString(int scheme, string text)
		{
			string result = BytesToString(DecodeBytes(scheme, StringToBytes(text)));
			return result;
		}


		/// <summary> Decodes a string to UTF-8 text with the given scheme.
		/// 
		/// </summary>
		internal static string DecodeUtf8String(int scheme, string text)
		{
			string result = BytesToUtf8Trimmed(DecodeBytes(scheme, StringToUtf8Bytes(text)));
			return result;
		}


		/// <summary> Decodes a byte array with the given scheme.
		/// 
		/// </summary>
		internal static byte[] DecodeBytes(int scheme, byte[] data)
		{
			byte[] result = TextConverter.RunDecoder(scheme, data, 0, data.Length, false);
			return result;
		}


		/// <summary> Decodes a part of a byte array with the given scheme.
		/// Returns an empty array when decoding fails.
		/// 
		/// </summary>
		internal static byte[] RunDecoder(int scheme, byte[] data, int offset, int length, bool ignoreErrors)
		{
			ByteCodec codec = new ByteCodec(null, new object());
			codec.SetIgnoreErrors(ignoreErrors);
			codec.SetEncodedData(data, offset, length);
			codec.SetScheme(scheme);
			try
			{
				codec.Decode();
			}
			catch (CodedException)
			{
				// As with encoding, a decode error produces an empty array, not an exception.
				return TextConstants.EmptyBytes;
			}
			return codec.GetDecodedData();
		}


		/// <summary> Converts an integer to the shortest little-endian byte array (1 to 4 bytes) that holds it.
		/// 
		/// </summary>
		internal static byte[] IntToMinimalBytes(int value)
		{
			int size = 4;
			uint mask = 0xFF000000u;
			// The top byte is tested first, then lower bytes are dropped while they are zero.
			// 0x0100 gives two bytes {0x00, 0x01}, and 0 still gives one byte. A negative value
			// keeps all four bytes.
			while (size > 1 && (((long)mask) & value) == 0L)
			{
				size--;
				mask >>= 8;
			}

			byte[] result = new byte[size];
			for (int i = 0; i < size; i++)
			{
				// The bytes are little-endian: the lowest byte goes first.
				result[i] = (byte)value;
				value >>= 8;
			}
			return result;
		}


		/// <summary> Splits a string at any of the separator characters.
		/// 
		/// </summary>
		/// <param name="text">String to split
		/// </param>
		/// <param name="separators">Separator characters
		/// </param>
		/// <param name="trim">Trim white space of each part
		/// </param>
		/// <param name="keepEmpty">Keep empty parts
		/// </param>
		public static string[] SplitString(string text, string separators, bool trim, bool keepEmpty)
		{
			if (text == null || text.Length == 0)
				return new string[0];

			char[] chars = text.ToCharArray();
			char[] separatorChars = separators.ToCharArray();
			ObjectList3 parts = new ObjectList3();
			int start = 0;

			for (int i = 0; i < chars.Length; i++)
			{
				for (int j = 0; j < separatorChars.Length; j++)
				{
					// Any single character in separators splits the text, not the string as a
					// whole. ";" and "," split "a;b,c" into three parts.
					if (chars[i] == separatorChars[j])
					{
						int from = start;
						int to = i;
						if (trim)
						{
							while (from < to && char.IsWhiteSpace(chars[from]))
								from++;
							while (from < to && char.IsWhiteSpace(chars[to - 1]))
								to--;
						}

						// With trim on, a part of only white space counts as empty and is dropped
						// unless keepEmpty is set.
						if (from != to || keepEmpty)
							parts.Add(TextHelper.Slice(text, from, to));

						start = i + 1;
						break;
					}
				}
			}

			// The last part is trimmed like the others but added even when keepEmpty is false. A trailing
			// separator never adds an empty final part.
			if (start < text.Length)
				parts.Add(trim ? TextHelper.Tail(text, start).Trim() : TextHelper.Tail(text, start));

			return (string[])parts.ToArray(typeof(string));
		}


		/// <summary> Splits a string at any of the separator characters, skipping empty parts.
		/// 
		/// </summary>
		public static string[] SplitAndTrim(string text, string separators, bool trim)
		{
			string[] result = SplitString(text, separators, trim, false);
			return result;
		}


		/// <summary> Parses a decimal number.
		/// 
		/// </summary>
		public static long ParseDecimal(string text)
		{
			long result = ParseWithRadix(text, 10);
			return result;
		}


		/// <summary> Parses a number in radix 16 or 10.
		/// 
		/// </summary>
		public static long ParseWithRadix(string text, int radix)
		{
			// Any radix other than 16 parses as decimal. HexNumber does not accept a 0x prefix.
			long result = long.Parse(text, radix == 16 ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer);
			return result;
		}


		/// <summary> Formats a long integer through its byte representation.
		/// 
		/// </summary>
		internal static string FormatLongAsString(long value, int size, bool upperCase)
		{
			string result = BytesToString(ByteCodec.ToHex(LongToBytes(value, size), upperCase));
			return result;
		}


		/// <summary> Returns the character at a position of a text builder.
		/// 
		/// </summary>
		public static char ReadChar(TextBuilder builder, int index)
		{
			char result = builder.CharAt(index);
			return result;
		}


		/// <summary> Returns the text of a builder between two positions.
		/// 
		/// </summary>
		public static string ReadSubstring(TextBuilder builder, int start, int end)
		{
			string result = builder.Substring(start, end - start);
			return result;
		}


		/// <summary> Returns the text of a builder from a position to its end.
		/// 
		/// </summary>
		public static string ReadToEnd(TextBuilder builder, int start)
		{
			string result = ReadSubstring(builder, start, builder.GetLength());
			return result;
		}


		/// <summary> Returns the part of a string between two positions.
		/// 
		/// </summary>
		public static string Slice(string text, int start, int end)
		{
			string result = text.Substring(start, end - start);
			return result;
		}


		/// <summary> Compares two strings ignoring case.
		/// 
		/// </summary>
		public static bool EqualsIgnoreCase(string first, string second)
		{
			bool result = CompareIgnoreCase(first, second) == 0;
			return result;
		}


		/// <summary> Compares two strings ignoring case.
		/// 
		/// </summary>
		public static int CompareIgnoreCase(string first, string second)
		{
			int result = string.Compare(first, second, true);
			return result;
		}

		/// <summary>Convert a hex string to a long integer.
		/// 
		/// </summary>
		/// <param name="text">hex string
		/// </param>
		internal static long ParseHexInt(string text)
		{
			// HexNumber parsing treats "FFFFFFFF" as -1, so values with the top bit set come back
			// negative.
			return Int32.Parse(text, System.Globalization.NumberStyles.HexNumber); 
		}
		
		
		/// <summary> Convert a hex string to a long integer.
		/// 
		/// </summary>
		/// <param name="text">hex string
		/// </param>
		internal static long ParseHexLong(string text)
		{
			return long.Parse(text, System.Globalization.NumberStyles.HexNumber); 
		}
		
		
		/// <summary>Convert a long Integer to a big-endian byte array.
		/// 
		/// </summary>
		/// <param name="value">long Integer
		/// </param>
		/// <param name="size">how many bytes to return
		/// </param>
		public static byte[] LongToBytes(long value, int size)
		{
			byte[] buffer = new byte[size];
			WriteLongBigEndian(value, buffer, 0, size);
			byte[] result = buffer;
			return result;
		}
		
		
		/// <summary>Convert a long Integer to a byte array.
		/// 
		/// </summary>
		/// <param name="value">long Integer
		/// </param>
		/// <param name="target">target byte array
		/// </param>
		/// <param name="offset">start pos
		/// </param>
		/// <param name="length">length
		/// </param>
		public static void WriteLongBigEndian(long value, byte[] target, int offset, int length)
		{
            int pos = offset + length - 1;
            for (; pos >= offset; )
            {
                // Bytes are filled from the end, so the array is big-endian. A length shorter than
                // 8 keeps only the low bytes; 0x1234 with a length of 1 gives {0x34}.
                target[pos] = (byte)(value & (byte)0xff);
                pos--;
                value >>= 8;
            }
		}		
		#endregion
	}
}
