/*
 * Reads lines, fixed-length strings and numeric tokens byte by byte from the base reader, wrapping
 * I/O failures in ConnectionException with code 3002. ReadString decodes the bytes from
 * ReadRawBytes, which is ReadLineBytes without the line ending. The line and numeric readers use
 * GetPosition and SeekTo to give back a byte they read too far.
 */
using System;
using System.IO;
namespace QuadeRix
{
	internal sealed class LineReader3 : DataInputReader
	{
		public LineReader3(string path, string mode) : base(path, mode)
		{
		}

		public LineReader3(FileWrapper file, string mode) : base(file, mode)
		{
		}

		public LineReader3(byte[] data) : base(data)
		{
		}

		public LineReader3(StreamWrapper stream) : base(stream)
		{
		}

		public LineReader3(RandomAccessFile file) : base(file)
		{
		}

		public string ReadString()
		{
			byte[] array = this.ReadRawBytes();
			return (array == null) ? null : EncodingHelper.DecodeBytesToText(array);
		}

		public byte[] ReadRawBytes()
		{
			return this.ReadLineBytes(false);
		}

		/// <summary>
		/// Returns null only when input ends before any byte is read, so an empty line gives an
		/// empty array. CR, LF and CRLF each end a line: "ab\r\ncd" yields "ab" and leaves the
		/// position at 'c'.
		/// </summary>
		public byte[] ReadLineBytes(bool keepLineEnding)
		{
			ByteBuffer5 buffer = new ByteBuffer5();
			try
			{
				int num = base.ReadByte();
				if (num == -1)
				{
					return null;
				}
				for (; num != -1; num = base.ReadByte())
				{
					if (num == 13)
					{
						if (keepLineEnding)
						{
							ValueConverter.WriteByteTo(buffer, num);
						}
						// Position just past the CR; restoring it when the next byte is not LF
						// keeps a lone CR from swallowing the next line's first byte.
						long num2 = base.GetPosition();
						if (base.ReadByte() == 10)
						{
							if (keepLineEnding)
							{
								ValueConverter.WriteByteTo(buffer, 10);
							}
						}
						else
						{
							base.SeekTo(num2);
						}
						break;
					}
					if (num == 10)
					{
						if (keepLineEnding)
						{
							ValueConverter.WriteByteTo(buffer, num);
						}
						break;
					}
					ValueConverter.WriteByteTo(buffer, num);
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, 3002, "Read file error.");
			}
			return buffer.ToArray();
		}

		public string ReadFixedString(int length)
		{
			if (length <= 0)
			{
				return null;
			}
			byte[] buffer = new byte[length];
			string result;
			try
			{
				// Near the end of input fewer than length bytes may arrive, so only count bytes
				// are decoded.
				int count = base.ReadFully(buffer);
				result = EncodingHelper.DecodeRangeText(buffer, 0, count);
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, 3002, "Read file error.");
			}
			return result;
		}

		/// <summary>
		/// Collects a run of digit, '+', '-' and '.' bytes, so "-1.5x" gives "-1.5"; the first
		/// other byte is stepped back over so the next read gets it.
		/// </summary>
		public new string ReadByte()
		{
			ByteBuffer5 buffer = new ByteBuffer5();
			try
			{
				int num = base.ReadByte();
				if (num == -1)
				{
					return null;
				}
				for (; num != -1; num = base.ReadByte())
				{
					if (!(num == 43 || num == 45 || num == 46) && (num < 48 || num > 57))
					{
						long num2 = base.GetPosition() - 1L;
						base.SeekTo(num2);
						break;
					}
					ValueConverter.WriteByteTo(buffer, num);
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, 3002, "Read file error.");
			}
			return buffer.DecodeAll();
		}

		internal sealed class BlockState
		{
			internal BlockState()
			{
			}

			internal uint[] Words;

			internal uint Position;

			internal uint[] Buffer;
		}
	}
}
