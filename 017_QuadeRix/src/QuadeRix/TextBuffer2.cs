using System;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// The growable text and byte buffer that the protocol, PGP, EDI and script classes build
	/// their messages in. Each character holds one byte when the buffer is read as bytes
	/// (ToArray, ToBytes), and the bytes set or appended are held one to a character.
	/// </summary>
	internal class TextBuffer2
	{
		private char[] chars = new char[32];

		private int count;

		public TextBuffer2()
		{
		}

		public TextBuffer2(string text)
		{
			Append(text);
		}

		private void Reserve(int size)
		{
			if (size > chars.Length)
			{
				Array.Resize(ref chars, Math.Max(size, chars.Length * 2));
			}
		}

		// Length, text and bytes

		public int GetLength()
		{
			return count;
		}

		public int Length()
		{
			return count;
		}

		public string GetText()
		{
			return new string(chars, 0, count);
		}

		public override string ToString()
		{
			return GetText();
		}

		public string GetString()
		{
			return GetText();
		}

		public string GetValue()
		{
			return GetText();
		}

		public byte[] ToArray()
		{
			return GetBytesFrom(0);
		}

		public byte[] ToBytes()
		{
			return GetBytesFrom(0);
		}

		public byte[] GetBytes()
		{
			return GetBytesFrom(0);
		}

		public byte[] BytesFrom(int start)
		{
			return GetBytesFrom(start);
		}

		public byte[] GetBytesFrom(int start)
		{
			byte[] bytes = new byte[count - start];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)chars[start + i];
			}
			return bytes;
		}

		public char CharAt(int index)
		{
			return chars[index];
		}

		public byte ByteAt(int index)
		{
			return (byte)chars[index];
		}

		public void m(int index, char value)
		{
			chars[index] = value;
		}

		public void I(int index, byte value)
		{
			chars[index] = (char)value;
		}

		public string bv(int start)
		{
			return new string(chars, start, count - start);
		}

		// Setting the whole content

		public int Reset()
		{
			count = 0;
			return count;
		}

		public void Clear()
		{
			count = 0;
		}

		public void Initialize()
		{
			count = 0;
		}

		public int Set(string text)
		{
			count = 0;
			Append(text);
			return count;
		}

		public void Initialize(string text)
		{
			Set(text);
		}

		public int SetText(string text)
		{
			return Set(text);
		}

		public void SetValue(string text)
		{
			Set(text);
		}

		public int k(string text, int length)
		{
			count = 0;
			if (text != null)
			{
				Append(text.Substring(0, Math.Min(length, text.Length)));
			}
			return count;
		}

		public void SetRange(string text, int length)
		{
			k(text, length);
		}

		public int bo(TextBuffer2 other)
		{
			count = 0;
			AppendBuffer(other);
			return count;
		}

		public void CopyFrom(TextBuffer2 other)
		{
			bo(other);
		}

		public int P(byte[] data)
		{
			return S(data, data == null ? 0 : data.Length);
		}

		public int S(byte[] data, int length)
		{
			count = 0;
			F(data, length);
			return count;
		}

		public void SetBytes(byte[] data)
		{
			P(data);
		}

		public void SetData(byte[] data)
		{
			P(data);
		}

		public void SetFromBytes(byte[] data)
		{
			P(data);
		}

		public void Assign(byte[] data)
		{
			P(data);
		}

		public void Assign(byte[] data, int length)
		{
			S(data, length);
		}

		public void SetBytes(byte[] data, int length)
		{
			S(data, length);
		}

		// Appending

		public TextBuffer2 Append(string text)
		{
			if (text != null)
			{
				Reserve(count + text.Length);
				text.CopyTo(0, chars, count, text.Length);
				count += text.Length;
			}
			return this;
		}

		public TextBuffer2 Append(char value)
		{
			Reserve(count + 1);
			chars[count++] = value;
			return this;
		}

		public TextBuffer2 Append(object value)
		{
			return Append(value == null ? null : value.ToString());
		}

		public TextBuffer2 AppendText(string text)
		{
			return Append(text);
		}

		public TextBuffer2 AppendChar(char value)
		{
			return Append(value);
		}

		public TextBuffer2 @do(byte value)
		{
			return Append((char)value);
		}

		public TextBuffer2 v(long value)
		{
			return Append(value.ToString());
		}

		public TextBuffer2 AppendInt(int value)
		{
			return v(value);
		}

		public TextBuffer2 AppendLong(long value)
		{
			return v(value);
		}

		public TextBuffer2 b(string text, int length)
		{
			return Append(text.Substring(0, length));
		}

		public TextBuffer2 AppendRange(string text, int length)
		{
			return b(text, length);
		}

		public TextBuffer2 AppendBuffer(TextBuffer2 other)
		{
			if (other != null)
			{
				Reserve(count + other.count);
				Array.Copy(other.chars, 0, chars, count, other.count);
				count += other.count;
			}
			return this;
		}

		public TextBuffer2 F(byte[] data)
		{
			return F(data, data == null ? 0 : data.Length);
		}

		public TextBuffer2 F(byte[] data, int length)
		{
			return F(data, 0, length);
		}

		public TextBuffer2 F(byte[] data, int offset, int length)
		{
			Reserve(count + length);
			for (int i = 0; i < length; i++)
			{
				chars[count++] = (char)data[offset + i];
			}
			return this;
		}

		public TextBuffer2 b(byte[] data)
		{
			return F(data);
		}

		public TextBuffer2 AppendBytes(byte[] data)
		{
			return F(data);
		}

		public TextBuffer2 AppendBytes(byte[] data, int length)
		{
			return F(data, length);
		}

		public TextBuffer2 Append(byte[] data, int length)
		{
			return F(data, length);
		}

		public TextBuffer2 AppendRange(byte[] data, int length)
		{
			return F(data, length);
		}

		public TextBuffer2 Nm(int length, char value)
		{
			for (int i = 0; i < length; i++)
			{
				Append(value);
			}
			return this;
		}

		/// <summary>Appends the bytes as base64, in lines of 64 characters (as armor wants them) separated by CRLF.</summary>
		public TextBuffer2 ND(byte[] data, int length)
		{
			string text = Convert.ToBase64String(data, 0, length);
			for (int i = 0; i < text.Length; i += 64)
			{
				if (i > 0)
				{
					Append("\r\n");
				}
				Append(text.Substring(i, Math.Min(64, text.Length - i)));
			}
			return this;
		}

		/// <summary>Appends the text percent-encoded, keeping letters, digits and "-_.~".</summary>
		public TextBuffer2 bs(string text)
		{
			return NL(text, null);
		}

		/// <summary>Appends the text percent-encoded (UTF-8), keeping the characters that
		/// unreserved marks (indexed by character code) or, when it is null, letters, digits and "-_.~".</summary>
		public TextBuffer2 NL(string text, bool[] unreserved)
		{
			if (text == null)
			{
				return this;
			}
			foreach (byte value in Encoding.UTF8.GetBytes(text))
			{
				bool keep = unreserved != null ? value < unreserved.Length && unreserved[value] : value < 128 && (char.IsLetterOrDigit((char)value) || "-_.~".IndexOf((char)value) >= 0);
				if (keep)
				{
					Append((char)value);
				}
				else
				{
					Append("%" + value.ToString("X2"));
				}
			}
			return this;
		}

		/// <summary>Appends the text with the XML markup characters escaped.</summary>
		public TextBuffer2 ba(string text)
		{
			return Append(System.Security.SecurityElement.Escape(text));
		}

		// Removing and keeping ranges

		public void bt(int length)
		{
			count = Math.Max(0, Math.Min(length, count));
		}

		public void SetLength(int length)
		{
			Reserve(length);
			for (int i = count; i < length; i++)
			{
				chars[i] = '\0';
			}
			count = length;
		}

		public void Truncate(int length)
		{
			bt(length);
		}

		public int H(int start, int end)
		{
			Array.Copy(chars, start, chars, 0, end - start);
			count = end - start;
			return count;
		}

		public void KeepRange(int start, int end)
		{
			H(start, end);
		}

		public void db(int length)
		{
			H(Math.Min(length, count), count);
		}

		public void bg(int length)
		{
			db(length);
		}

		public void RemoveFirst(int length)
		{
			db(length);
		}

		public void RemoveFromStart(int length)
		{
			db(length);
		}

		public void RemoveLeading(int length)
		{
			db(length);
		}

		public void DropLeading(int length)
		{
			db(length);
		}

		// Trimming and case

		private int TrimRange(bool start, bool end, char value, bool whitespace)
		{
			int first = 0;
			int last = count;
			while (start && first < last && (whitespace ? char.IsWhiteSpace(chars[first]) : chars[first] == value))
			{
				first++;
			}
			while (end && last > first && (whitespace ? char.IsWhiteSpace(chars[last - 1]) : chars[last - 1] == value))
			{
				last--;
			}
			return H(first, last);
		}

		public int X()
		{
			return TrimRange(true, true, ' ', true);
		}

		public int b()
		{
			return X();
		}

		public int Trim()
		{
			return X();
		}

		/// <summary>Trim, under the name SignedServiceClient calls after setting its access key.</summary>
		public int Normalize()
		{
			return X();
		}

		public int TrimStart()
		{
			return TrimRange(true, false, ' ', true);
		}

		public int TrimEnd()
		{
			return TrimRange(false, true, ' ', true);
		}

		public int TrimChar(char value)
		{
			return TrimRange(true, true, value, false);
		}

		public int bb(char value)
		{
			return TrimRange(true, true, value, false);
		}

		public void z()
		{
			Set(GetText().ToLowerInvariant());
		}

		public void ToLower()
		{
			z();
		}

		public void D()
		{
			Set(GetText().ToUpperInvariant());
		}

		// Replacing and decoding in place

		public void NX(string oldValue, string newValue)
		{
			Set(GetText().Replace(oldValue, newValue ?? ""));
		}

		public void Replace(string oldValue, string newValue)
		{
			NX(oldValue, newValue);
		}

		/// <summary>Decodes the base64 text in place into its bytes.</summary>
		public void iA()
		{
			P(Convert.FromBase64String(GetText()));
		}

		/// <summary>Decodes the percent-encoded (UTF-8) text in place.</summary>
		public void iL()
		{
			Set(Uri.UnescapeDataString(GetText()));
		}

		// Searching and comparing

		public int IndexOf(string value)
		{
			return IndexOf(value, 0);
		}

		public int IndexOf(string value, int start)
		{
			return GetText().IndexOf(value, start, StringComparison.Ordinal);
		}

		public int dj(char value)
		{
			return Nb(value, 0);
		}

		public int IndexOfChar(char value)
		{
			return Nb(value, 0);
		}

		public int Nb(char value, int start)
		{
			return start >= count ? -1 : Array.IndexOf(chars, value, start, count - start);
		}

		public int dk(char value)
		{
			return count == 0 ? -1 : Array.LastIndexOf(chars, value, count - 1, count);
		}

		/// <summary>The last position of value, or -1.</summary>
		public int dP(string value)
		{
			return GetText().LastIndexOf(value, StringComparison.Ordinal);
		}

		public bool dn(string value)
		{
			return GetText() == value;
		}

		public bool IsEqual(string value)
		{
			return dn(value);
		}

		public bool IsEqualTo(string value)
		{
			return dn(value);
		}

		public bool dv(string value)
		{
			return string.Equals(GetText(), value, StringComparison.OrdinalIgnoreCase);
		}

		public bool EqualsText(string value)
		{
			return dv(value);
		}

		public bool dE(string value)
		{
			return GetText().StartsWith(value, StringComparison.Ordinal);
		}

		public bool StartsWith(string value)
		{
			return dE(value);
		}

		public bool dy(string value)
		{
			return GetText().EndsWith(value, StringComparison.Ordinal);
		}

		public bool EndsWith(string value)
		{
			return dy(value);
		}

		public bool bd(string value)
		{
			return IndexOf(value, 0) >= 0;
		}

		public bool Contains(string value)
		{
			return bd(value);
		}

		public bool D(byte[] data, int length)
		{
			if (data == null || data.Length < length || count < length)
			{
				return false;
			}
			for (int i = 0; i < length; i++)
			{
				if ((byte)chars[i] != data[i])
				{
					return false;
				}
			}
			return true;
		}

		public bool ContentEquals(byte[] data, int length)
		{
			return count == length && D(data, length);
		}

		// Numbers

		public int iy()
		{
			return int.Parse(GetText().Trim());
		}

		public int ToInt()
		{
			return iy();
		}

		public long ii()
		{
			return long.Parse(GetText().Trim());
		}

		public long ToLong()
		{
			return ii();
		}
	}
}
