using System;
using System.Text;
using MelmeTro;

namespace shared30E
{
	// Summary:
	//     Implements methods for quick and easy manipulation of byte arrays. Supports method chaining.
	internal class ByteBuffer
	{
		// Summary:
		//     The underlying array of bytes.
		private byte[] buffer;
		
		// Summary:
		//     Number of bytes in the byte array.
		private int count;
		
		// Summary:
		//     Fixed size of the underlying array. If this doesn't equal -1, then the value is the maximum size of
		//     the underlying array and the underlying array will never be resized.
		private int fixedSize;
		
		// Summary:
		//     If true, then the debug information will be output.  This value is can be set for speed.
		private bool debug;
		
		// Summary:
		//     Encoding of the string representation of the byte array.
		private Sa.ValueHolder encoding;

		// Summary:
		//     If true, then the debug information will be output.  This value is can be set to increase performance.
		public void SetFixed(bool value)
		{
			debug = value;
		}

		// Summary:
		//     Initializes a new instance of the ByteBuffer class.  256 initial buffer size will be used.
		public ByteBuffer()
		{
			encoding = new Sa.ValueHolder();
			encoding.j = "utf-8" as string;

			debug = false;
			buffer = new byte[256];
			fixedSize = -1;
		}
		
		// Summary:
		//     Initializes a new instance of the ByteBuffer class.  256 initial buffer size will be used.  The given
		//     value will be set as the contents of the byte array.
		//
		// Parameters:
		//   str:
		//     String to set as the contents of the byte array.
		public ByteBuffer(string str) : this(ValueUtils.lt(str))
		{
		}
		
		// Summary:
		//     Initializes a new instance of the ByteBuffer class.  256 initial buffer size will be used.  The given
		//     value will be set as the contents of the byte array.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the byte array.
		public ByteBuffer(byte[] array) : this(array, 0, array.Length)
		{
		}

		// Summary:
		//     Initializes a new instance of the ByteBuffer class.  256 initial buffer size will be used.  The given
		//     value will be set as the contents of the byte array.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the byte array.
		//
		//   offset:
		//     Offset within the array to start copying from.
		//
		//   count:
		//     Number of bytes after the offset to copy.
		public ByteBuffer(byte[] array, int offset, int count)
		{
			encoding = new Sa.ValueHolder();
			encoding.j = "utf-8" as string;

			debug = false;
			buffer = new byte[256];
			fixedSize = -1;

			SetBytes(array, offset, count);
		}
		
		// Summary:
		//     Initializes a new instance of the ByteBuffer class.
		//
		// Parameters:
		//   fixedSize:
		//     The initial buffer size and the size of the underlying array.
		public ByteBuffer(int fixedSize)
		{
			encoding = new Sa.ValueHolder();
			encoding.j = "utf-8" as string;

			debug = false;
			buffer = new byte[fixedSize];
			this.fixedSize = fixedSize;
		}
		
		// Summary:
		//     Sets the name of the encoding used to convert between strings and bytes.
		//
		// Parameters:
		//   name:
		//     Name of the encoding.
		public ByteBuffer SetEncoding(string name)
		{
			ByteBuffer d = this;

			System.IEquatable<string> c = name;
			d.encoding.j = c as string;

			object b = this;
			return b as ByteBuffer;
		}
				
		// Summary:
		//     Removes all data stored in the underlying buffer.
		public void Reset()
		{
			this.count = 0;
			bool flag = fixedSize == -1 || buffer.Length == fixedSize;
			if (!flag)
			{
				buffer = new byte[fixedSize];
			}
		}
		
		public ByteBuffer SetBytes(byte[] array, int offset, int count)
		{
			bool flag = buffer.Length > count;
			if (flag)
			{
				ArrayCopier.U(array, offset, buffer, 0, count);
			}
			else
			{
				buffer = CopyRange(array, offset, count);
			}
			this.count = count;

			object a = this;
			return a as ByteBuffer;
		}
		
		// Summary:
		//     Sets the contents of the byte array to the given value.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the byte array.
		//
		//   count:
		//     Number of bytes in the array to copy.
		public ByteBuffer SetBytesCount(byte[] array, int count)
		{
			object c = SetBytes(array, 0, count);
			return (ByteBuffer) c;
		}
		
		// Summary:
		//     Sets the contents of the byte array to the given value.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the byte array.
		public ByteBuffer Assign(byte[] array)
		{
			object b = SetBytesCount(array, array.Length);
			return b as ByteBuffer;
		}
		
		// Summary:
		//     Sets the contents of the byte array to the given value.  Uses the property Encoding to convert the
		//     string to bytes.
		//
		// Parameters:
		//   str:
		//     String to conver into bytes.
		public ByteBuffer AssignString(string str)
		{
			object a = Assign(ValueUtils.pe(str, encoding.j));
			return a as ByteBuffer;
		}
		
		public ByteBuffer AssignOrAppend(byte[] array)
		{
			return (this.count == 0) ? Assign(array) : Append(array);
		}
		
		// Summary:
		//     Sets the contents of the buffer if it is empty, otherwise adds the given bytes to the end of the buffer.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the buffer.
		//
		//   offset:
		//     Offset within the array to start copying from.
		//
		//   count:
		//     Number of bytes after the offset to copy.
		public ByteBuffer AssignOrAppendRange(byte[] array, int offset, int count)
		{
			object a = (this.count == 0) ? SetBytes(array, offset, count) : AppendRange(array, offset, offset + count);
			return (ByteBuffer) a;
		}

		// Summary:
		//     Adds the given bytes to the end of the buffer.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the buffer.
		public ByteBuffer AppendBuffer(ByteBuffer other)
		{
			Append(other.ToArray());
			object b = this;
			return (ByteBuffer) b;
		}

		// Summary:
		//     Adds the given string to the end of the buffer.  Uses the property Encoding to convert the string to
		//     bytes.
		//
		// Parameters:
		//   str:
		//     String to convert into bytes and append to the buffer.
		public ByteBuffer AppendText(string str)
		{
			object b = Append(ValueUtils.pe(str, encoding.j));
			return (ByteBuffer) b;
		}
		
		// Summary:
		//     Adds the given bytes to the end of the buffer.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the buffer.
		public ByteBuffer Append(byte[] array)
		{
			object b = AppendRange(array, 0, array.Length);
			return b as ByteBuffer;
		}
		
		// Summary:
		//     Adds the given bytes to the end of the buffer.
		//
		// Parameters:
		//   array:
		//     Bytes to copy into the buffer.
		//
		//   offset:
		//     Offset with in the array to copy from.
		//
		//   count:
		//     Number of bytes after the offset to copy.
		public ByteBuffer AppendRange(byte[] array, int offset, int count)
		{
			bool flag = array != null;
			if (flag)
			{
				int num = count - offset;
				this.EnsureCapacity(num);
				ArrayCopier.U(array, offset, buffer, this.count, num);
				this.count += num;
			}
			
			object a = this;
			return (ByteBuffer) a;
		}

		// Summary:
		//     Adds the given byte to the end of the buffer.
		//
		// Parameters:
		//   b:
		//     Byte to append to the end of the buffer.
		public ByteBuffer AppendByte(byte value)
		{
			this.EnsureCapacity(1);
			byte[] array = buffer;
			object a2;
			int num;
			this.count = (num = this.count) + 1;
			array[num] = value;
			a2 = this;
			return (ByteBuffer) a2;
		}

		// Summary:
		//     Removes the bytes in the specified range from the byte array.
		//
		// Parameters:
		//   startIndex:
		//     Start of the range to remove.
		//
		//   endIndex:
		//     End of the range to remove.
		public ByteBuffer RemoveRange(int startIndex, int endIndex)
		{
			bool flag = 0 > startIndex || startIndex >= endIndex || endIndex > this.count;
			if (!flag)
			{
				ArrayCopier.U(buffer, endIndex, buffer, startIndex, this.count - endIndex);
				this.count -= endIndex - startIndex;
			}

			object a = this;
			return a as ByteBuffer;
		}

		// Summary:
		//     Removes the bytes after the given index from the byte array.
		//
		// Parameters:
		//   startIndex:
		//     Start of the range to remove.
		public ByteBuffer RemoveFrom(int startIndex)
		{
			object b = RemoveRange(startIndex, this.count);
			return (ByteBuffer) b;
		}

		// Summary:
		//     Replaces the specified value with the new value starting from the given index.
		//
		// Parameters:
		//   oldValue:
		//     Value to replace with the new value.
		//
		//   newValue:
		//     Value to replace the old value with.
		//
		//   startIndex:
		//     Index to stat searching from.
		public ByteBuffer ReplaceFrom(byte[] oldValue, byte[] newValue, int startIndex)
		{
			bool flag = 0 <= startIndex && startIndex < this.count;
			if (flag)
			{
				while (true)
				{
					int num = this.FindFrom(oldValue, startIndex);
					bool flag2 = num == -1;
					if (flag2)
					{
						break;
					}
					int num2 = num + oldValue.Length;
					int num3 = num + newValue.Length;
					int num4 = num3 - num2;
					this.EnsureCapacity(num4);
					ArrayCopier.U(buffer, num2, buffer, num3, this.count - num2);
					ArrayCopier.U(newValue, 0, buffer, num, newValue.Length);
					startIndex = num + newValue.Length;
					this.count += num4;
				}
			}
			object a2 = this;
			return a2 as ByteBuffer;
		}
		
		// Summary:
		//     Replace any occurance of the given value with the new value.
		//
		// Parameters:
		//   oldValue:
		//     Value to replace with the new value.
		//
		//   newValue:
		//     Value to replace the old value with.
		public ByteBuffer ReplaceAll(byte[] oldValue, byte[] newValue)
		{
			object c = this.ReplaceFrom(oldValue, newValue, 0);
			return (ByteBuffer) c;
		}

		// Summary:
		//     Resizes the underlying array to increase the buffer size by at least the given.
		//
		// Parameters:
		//   bytesRequired:
		//     Number of bytes that need to be added to the buffer.
		private void EnsureCapacity(int bytesRequired)
		{
			int num = this.count + bytesRequired;
			bool flag = buffer.Length >= num;
			if (!flag)
			{
				Array array = new byte[num + num / 4];
				ArrayCopier.U(buffer, 0, (byte[]) array, 0, this.count);
				buffer = (byte[]) array;
				flag = !debug;
				if (!flag)
				{
					TripleDesCfbTransform.PumpAndCollect('ƌ', 494);
				}
			}
		}

		// Summary:
		//     Returns if the first array matches the second array starting at the beginning of the first array.
		//
		// Parameters:
		//   first:
		//     Array to check from the beginning.
		//
		//   second:
		//     Array to search for in the first.
		public static bool StartsWith(byte[] first, byte[] second)
		{
			bool flag = first.Length < second.Length;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num = 0;
				while (num < second.Length)
				{
					flag = first[num] != second[num];
					if (flag)
					{
						result = false;
						return result;
					}
					num++;
				}
				result = true;
			}
			return result;
		}

		// Summary:
		//     Returns if the first array matches the second array at the end of the first array.
		//
		// Parameters:
		//   first:
		//     Array to check from the end.
		//
		//   second:
		//     Array to search for in the first.
		public static bool EndsWith(byte[] first, byte[] second)
		{
			bool flag = first.Length < second.Length;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num = 1;
				while (num <= second.Length)
				{
					flag = first[first.Length - num] != second[second.Length - num];
					if (flag)
					{
						result = false;
						return result;
					}
					num++;
				}
				result = true;
			}
			return result;
		}

		// Summary:
		//     Searches the first array to see if the second array occurs in the fist.
		//
		// Parameters:
		//   inThis:
		//     Array to search in.
		//
		//   for:
		//     Array for which to find.
		//
		//   startIndex:
		//     Start index within the first array to start searching.
		public static int IndexOfFrom(byte[] inThis, byte[] value, int startIndex)
		{
			int num = ByteBuffer.IndexOfRange(inThis, value, startIndex, inThis.Length);
			return num;
		}
		
		// Summary:
		//     Searches the first array to see if the second array occurs in the first.
		//
		// Parameters:
		//   inThis:
		//     Array to search in.
		//
		//   for:
		//     Array for which to find.
		//
		//   startIndex:
		//     Start index within the first array to start searching.
		//
		//   endIndex:
		//     End index within the first array to finish searching.
		public static int IndexOfRange(byte[] inThis, byte[] value, int startIndex, int endIndex)
		{
			int num = endIndex - value.Length + 1;
			bool flag = value.Length == 0 || num < 0;
			int result;
			if (flag)
			{
				result = -1;
			}
			else
			{
				byte b2 = value[0];
				int i = startIndex;
				while (i < num)
				{
					flag = inThis[i] != b2;
					if (!flag)
					{
						int j;
						for (j = 1; j < value.Length; j++)
						{
							flag = inThis[i + j] != value[j];
							if (flag)
							{
								break;
							}
						}
						flag = j != value.Length;
						if (!flag)
						{
							result = i;
							return result;
						}
					}
					i++;
				}
				result = -1;
			}
			return result;
		}
		
		// Summary:
		//     Searches the given array to see if the second array occurs in the first.
		//
		// Parameters:
		//   inThis:
		//     Array to search in.
		//
		//   for:
		//     Array for which to find.
		public static int IndexOf(byte[] inThis, byte[] value)
		{
			int num = ByteBuffer.IndexOfRange(inThis, value, 0, inThis.Length);
			return num;
		}
		
		// Summary:
		//     Searches the underlying array to see if the given array occurs in the underlying array.
		//
		// Parameters:
		//   for:
		//     Array for which to find.
		//
		//   startIndex:
		//     Start index within the array to start searching.
		public int FindFrom(byte[] value, int startIndex)
		{
			int num = ByteBuffer.IndexOfRange(buffer, value, startIndex, this.count);
			return num;
		}
		
		// Summary:
		//     Searches the underlying array to see if the given array occurs in the underlying array.
		//
		// Parameters:
		//   for:
		//     Array for which to find.
		//
		//   startIndex:
		//     Start index within the array to start searching.
		//
		//   endIndex:
		//     End index within the array to finish searching.
		public int FindRange(byte[] value, int startIndex, int endIndex)
		{
			int num = ByteBuffer.IndexOfRange(buffer, value, startIndex, endIndex);
			return num;
		}
		
		// Summary:
		//     Searches the underlying array to see if the given array occurs in the underlying array.
		//
		// Parameters:
		//   inThis:
		//     Array for which to find.
		public int Find(byte[] value)
		{
			int num = ByteBuffer.IndexOfRange(buffer, value, 0, this.count);
			return num;
		}
		
		// Summary:
		//     Searches backwards through the given array to see if the second array occurs in the first.
		//
		// Parameters:
		//   inThis:
		//     Array to search in.
		//
		//   for:
		//     Array for which to find.
		//
		//   startIndex:
		//     Start index wihtin the first array to start searching.
		//
		//   endIndex:
		//     End index within the first array to finish searching.
		public static int LastIndexOfRange(byte[] inThis, byte[] value, int startIndex, int endIndex)
		{
			startIndex -= value.Length - 1;
			bool flag = startIndex < 0;
			int result;
			if (flag)
			{
				result = -1;
			}
			else
			{
				byte b2 = value[0];
				int i = startIndex;
				while (i > endIndex)
				{
					flag = inThis[i] != b2;
					if (!flag)
					{
						int j;
						for (j = 1; j < value.Length; j++)
						{
							flag = inThis[i + j] != value[j];
							if (flag)
							{
								break;
							}
						}
						flag = j != value.Length;
						if (!flag)
						{
							result = i;
							return result;
						}
					}
					i--;
				}
				result = -1;
			}
			return result;
		}
		
		// Summary:
		//     Searches backwards through the given array to see if the second array occurs in the first.
		//
		// Parameters:
		//   inThis:
		//     Array to search in.
		//
		//   for:
		//     Array for which to find.
		public static int LastIndexOf(byte[] inThis, byte[] value)
		{
			int num = ByteBuffer.LastIndexOfRange(inThis, value, inThis.Length - 1, -1);
			return num;
		}
		
		// Summary:
		//     Searches backwards through the underlying array to see if the given array occus in the underlying array.
		//
		// Parameters:
		//   for:
		//     Array for which to find.
		//
		//   startIndex:
		//     Start index within the array to start searching.
		public int LastFindFrom(byte[] value, int startIndex)
		{
			int num = ByteBuffer.LastIndexOfRange(buffer, value, startIndex, -1);
			return num;
		}
		
		// Summary:
		//     Searches backwards through the underlying array to see if the given array occurs in the underlying array.
		//
		// Parameters:
		//   inThis:
		//     Array for which to find.
		public int LastFind(byte[] value)
		{
			int num = ByteBuffer.LastIndexOfRange(buffer, value, this.count - 1, -1);
			return num;
		}

		// Summary:
		//     Returns the byte in the underlying array at the given index.
		//
		// Parameters:
		//   index:
		//     Index into the underlying array of the returned element.
		public byte ByteAt(int index)
		{
			byte result = buffer[index];
			return result;
		}
		
		// Summary:
		//     Returns a copy of the underlying array.
		public byte[] ToArray()
		{
			object array = new byte[this.count];
			ArrayCopier.U(buffer, 0, (byte[]) array, 0, this.count);

			object a = (byte[]) array;
			return a as byte[];
		}
		
		// Summary:
		//     Returns a copy of the underlying array from the given indices.
		//
		// Parameters:
		//   startIndex:
		//     Start index within the underlying array to start copying.
		//
		//   endIndex:
		//     End index within the underlying array to stop copying.
		public byte[] Slice(int startIndex, int endIndex)
		{
			Array array = new byte[endIndex - startIndex];
			ArrayCopier.U(buffer, startIndex, (byte[]) array, 0, endIndex - startIndex);
			object a2 = array as byte[];
			return (byte[]) a2;
		}
		
		// Summary:
		//     Returns a copy of the underlying array from the given indices.
		//
		// Parameters:
		//   startIndex:
		//     Start index within the underlying array to start copying.
		public byte[] SliceFrom(int startIndex)
		{
			Array array = this.Slice(startIndex, this.count);
			return array as byte[];
		}

		// Summary:
		//     Returns the number of bytes in the underlying array.
		public int GetLength()
		{
			int result = this.count;
			return result;
		}
		
		// Summary:
		//     Returns the underlying array.  Does not return a copy of it, do not edit returned array.
		public byte[] GetBuffer()
		{
			Array array = buffer;
			return (byte[]) array;
		}
		
		// Summary:
		//     Returns if the arrays are equal.
		//
		// Parameters:
		//   first:
		//     First array to check.
		//
		//   second:
		//     Second array to check.
		public static bool ContentEquals(byte[] first, byte[] second)
		{
			bool flag = first == null || second == null || first.Length != second.Length;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num = 0;
				while (num < first.Length)
				{
					flag = first[num] != second[num];
					if (flag)
					{
						result = false;
						return result;
					}
					num++;
				}
				result = true;
			}
			return result;
		}

		// Summary:
		//     Returns true if the arrays given match.
		//
		// Parameters:
		//   input:
		//     Byte array to examine.
		//
		//   offset:
		//     Offset into first.
		//
		//   match:
		//     Byte array to match.
		//
		//   count:
		//     Count of bytes to match.
		public static bool RegionEquals(byte[] input, int offset, byte[] match, int matchOffset, int count)
		{
			bool flag = input == null || match == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				flag = offset < 0;
				if (flag)
				{
					offset = 0;
				}
				flag = matchOffset < 0;
				if (flag)
				{
					matchOffset = 0;
				}
				flag = input.Length - offset < count || match.Length - matchOffset < count;
				if (flag)
				{
					result = false;
				}
				else
				{
					for (int num = 0; num < count; num++)
					{
						flag = input[offset + num] != match[matchOffset + num];
						if (flag)
						{
							result = false;
							return result;
						}
					}
					result = true;
				}
			}
			return result;
		}

		// Summary:
		//     Returns the first index that a is equal to any bytes in b.  Returns -1 if none are found.
		//
		// Parameters:
		//   a:
		//     byte[] to check for equality with bytes in b.
		//
		//   b:
		//     list of byte arrays to check a for equality.
		public static int IndexOfAny(byte[] a, byte[][] b)
		{
			int num = 0;
			while (num < b.Length)
			{
				bool flag = ByteBuffer.ContentEquals(a, b[num]);
				int result;
				if (flag)
				{
					result = num;
				}
				else
				{
					num++;
					continue;
				}
				return result;
			}
			return -1;
		}

		// Summary:
		//     Returns a portion of the given byte array.
		//
		// Parameters:
		//   array:
		//     Byte array to take a portion of.
		//
		//   offset:
		//     Offset within the array to stat copying.
		//
		//   count:
		//     Number of bytes after the offset to include in the new array.
		public static byte[] CopyRange(byte[] array, int offset, int count)
		{
			bool flag = array == null;
			byte[] result;
			if (flag)
			{
				result = ByteBuffer.Empty;
			}
			else
			{
				flag = offset < 0;
				if (flag)
				{
					offset = 0;
				}
				else
				{
					flag = offset > array.Length;
					if (flag)
					{
						offset = array.Length;
					}
				}
				flag = count < 0;
				if (flag)
				{
					count = 0;
				}
				flag = offset + count > array.Length;
				if (flag)
				{
					count = array.Length - offset;
				}
				result = ByteBuffer.CopyBytes(array, offset, count);
			}
			return result;
		}

		private static byte[] CopyBytes(byte[] source, int offset, int count)
		{
			Array array = new byte[count];
			ArrayCopier.U(source, offset, (byte[]) array, 0, count);
			Array array2 = (byte[]) array;
			return array2 as byte[];
		}

		// Summary:
		//     Decodes the buffered bytes as UTF8 and removes them from the buffer.  An incomplete UTF8 character at
		//     the end of the buffer is left in the buffer, so only full UTF8 characters will be read.
		public string PopString()
		{
			int num = 0;
			int num2 = 0;
			bool flag = this.count == 0;
			string result;
			if (flag)
			{
				result = "";
			}
			else
			{
				byte b;
				do
				{
					b = buffer[this.count - 1 - num];
					flag = (b & 128) == 0;
					if (flag)
					{
						break;
					}
					bool flag2 = false;
					for (int i = ByteBuffer.LeadByteMasks.Length; i > 0; i--)
					{
						flag = ((int) b & (int) ByteBuffer.LeadByteMasks[i - 1]) == (int) ByteBuffer.LeadByteMasks[i - 1];
						if (flag)
						{
							num2 = ((i - num == 0) ? 0 : (num + 1));
							flag2 = true;
							break;
						}
					}
					flag = flag2;
					if (flag)
					{
						break;
					}
					flag = ++num < this.count;
				}
				while (flag);
				string @string = ValueUtils.A(buffer, 0, this.count - num2, "utf-8");
				this.RemoveRange(0, this.count - num2);
				result = (string) @string;
			}
			return result;
		}
		
		public string DecodeText()
		{
			object token = ZE.u<Encoding>(DesTransform.GetEncoding('Ï', 237), buffer, 0, this.count, 300, 315);
			return (string) token;
		}
		
		// Summary:
		//     Returns the encoded string from the given range using the Encoding property.
		//
		// Parameters:
		//   startIndex:
		//     Start index into bytes.
		//
		//   endIndex:
		//     End index into bytes.
		public string GetStringRange(int startIndex, int endIndex)
		{
			string @string = ValueUtils.A(buffer, startIndex, endIndex - startIndex, encoding.j);
			return (string) @string;
		}
		
		// Summary:
		//     Returns the encode string from the underlying array using the Encoding property.
		public string GetString()
		{
			object @string = ValueUtils.A(buffer, 0, this.count, encoding.j);
			return (string) @string;
		}
		
		// Summary:
		//     Empty 'byte[]'.
		public static byte[] Empty = new byte[0];
		
		private static byte[] LeadByteMasks = new byte[]
		{
			192,
			224,
			240,
			248,
			252
		};
	}
}
