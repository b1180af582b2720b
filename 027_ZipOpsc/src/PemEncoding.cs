using System;
using System.Collections;
using System.Text;

namespace ZipOpsc
{
	/// <summary>
	/// The text and byte helpers the ZipOpsc classes share: the default (platform) encoding and
	/// named encodings, the byte-preserving ISO-8859-1 ("safe") form, substrings by start and end
	/// index, hex parsing and formatting.
	/// </summary>
	internal sealed class PemEncoding
	{
		private static readonly Encoding SafeEncoding = Encoding.GetEncoding(28591);

		internal static Encoding DefaultEncoding()
		{
			return Encoding.Default;
		}

		/// <summary>The value's bytes, low byte first, without its high zero bytes (one byte at least).</summary>
		internal static byte[] PackLength(int value)
		{
			int count = 4;
			while (count > 1 && (value & (255 << (8 * (count - 1)))) == 0)
			{
				count--;
			}
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++, value >>= 8)
			{
				bytes[i] = (byte)value;
			}
			return bytes;
		}

		internal static byte[] EncodeDefault(string text)
		{
			return DefaultEncoding().GetBytes(text);
		}

		internal static string DecodeDefault(byte[] data)
		{
			return DefaultEncoding().GetString(data);
		}

		internal static string DecodeRange(byte[] data, int offset, int count)
		{
			return DefaultEncoding().GetString(data, offset, count);
		}

		/// <summary>A null or empty encoding name means the default encoding.</summary>
		internal static byte[] EncodeNamed(string text, string encodingName)
		{
			return string.IsNullOrEmpty(encodingName) ? EncodeDefault(text) : Encoding.GetEncoding(encodingName).GetBytes(text);
		}

		internal static string DecodeNamed(byte[] data, string encodingName)
		{
			return string.IsNullOrEmpty(encodingName) ? DecodeDefault(data) : Encoding.GetEncoding(encodingName).GetString(data);
		}

		internal static byte[] EncodeSafe(string text)
		{
			return SafeEncoding.GetBytes(text);
		}

		internal static string DecodeSafe(byte[] data)
		{
			return SafeEncoding.GetString(data);
		}

		internal static string DecodeSafeRange(byte[] data, int offset, int count)
		{
			return SafeEncoding.GetString(data, offset, count);
		}

		internal static bool IsEqualIgnoreCase(string first, string second)
		{
			return string.Compare(first, second, StringComparison.OrdinalIgnoreCase) == 0;
		}

		internal static bool IsNullOrEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		/// <summary>The text from index on.</summary>
		internal static string SkipChars(string text, int index)
		{
			return text.Substring(index);
		}

		/// <summary>The text from start up to, not including, end.</summary>
		internal static string SubstringRange(string text, int start, int end)
		{
			return text.Substring(start, end - start);
		}

		/// <summary>
		/// Splits text at any of the separator characters and drops empty pieces; with trim, the
		/// white space around each piece is dropped first.
		/// </summary>
		internal static string[] Split(string text, string separators, bool trim)
		{
			ArrayList pieces = new ArrayList();
			foreach (string piece in (text ?? "").Split(separators.ToCharArray()))
			{
				string value = trim ? piece.Trim() : piece;
				if (value.Length > 0)
				{
					pieces.Add(value);
				}
			}
			return (string[])pieces.ToArray(typeof(string));
		}

		internal static bool BytesEqual(byte[] first, byte[] second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			if (first.Length != second.Length)
			{
				return false;
			}
			for (int index = 0; index < first.Length; index++)
			{
				if (first[index] != second[index])
				{
					return false;
				}
			}
			return true;
		}

		internal static byte[] CopyArray(byte[] data)
		{
			return data == null ? null : (byte[])data.Clone();
		}

		internal static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] slice = new byte[count];
			Array.Copy(data, offset, slice, 0, count);
			return slice;
		}

		internal static int ParseHex(string text)
		{
			return (int)ParseHexChecked(text);
		}

		internal static long ParseHexChecked(string text)
		{
			return Convert.ToInt64(text.Trim(), 16);
		}

		/// <summary>The low byteCount bytes of value as hex digits, most significant first.</summary>
		internal static string ReadPackedString(long value, int byteCount, bool upperCase)
		{
			string hex = (value & (byteCount >= 8 ? -1L : (1L << (byteCount * 8)) - 1)).ToString(upperCase ? "X" : "x");
			return hex.PadLeft(byteCount * 2, '0');
		}
	}
}
