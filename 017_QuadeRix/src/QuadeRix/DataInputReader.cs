/*
 * Reads, and for files also writes, bytes through one of three back ends: a RandomAccessFile, a
 * StreamWrapper or an in-memory byte array. Each constructor assigns one back end and leaves the
 * others null. Every method checks them in the same order: file first, then stream, then array.
 * The array branch therefore runs only when neither of the others is set. The stream branch keeps
 * its own position count, which GetPosition, Length and SeekTo rely on, and that count changes
 * only through this class's read, skip and seek calls. Writing, SetLength and GetFile need a file
 * back end.
 */
using System;

namespace QuadeRix
{
	//----------------------------------------------------------------------------
	//
	// class randomAccessIO
	//
	// Provides generalized random IO access to an object using an underlying 
	// random access collection (a RandomAccessFile, a stream or a byte array).
	//
	//----------------------------------------------------------------------------
	internal class DataInputReader
	{
		private RandomAccessFile objectFile;
		private byte[] objectByteArray;
		private int intPos;
		private StreamWrapper objectInputStream;
		/// <summary>
		/// Counts the bytes consumed from the stream back end so far; the stream itself is never
		/// asked for its position.
		/// </summary>
		private long longStreamPosition;

		public DataInputReader(string file, string mode)
		{
			objectFile = new RandomAccessFile(file, mode);

			objectByteArray = null;
			intPos = 0;
			objectInputStream = null;
			longStreamPosition = 0;
		}

		public DataInputReader(FileWrapper file, string mode)
		{
			objectFile = new RandomAccessFile(file, mode);

			objectByteArray = null;
			intPos = 0;
			objectInputStream = null;
			longStreamPosition = 0;
		}

		public DataInputReader(byte[] bytes)
		{
			objectFile = null;
			objectByteArray = null;
			intPos = 0;
			objectInputStream = null;
			longStreamPosition = 0;

			objectByteArray = (byte[])EncodingHelper.CopyBytes(bytes);
		}

		public DataInputReader(StreamWrapper inputStream)
		{
			objectFile = null;
			objectByteArray = null;
			intPos = 0;
			longStreamPosition = 0;

			objectInputStream = inputStream;
		}

		public DataInputReader(RandomAccessFile file)
		{
			objectFile = null;
			objectByteArray = null;
			intPos = 0;
			objectInputStream = null;
			longStreamPosition = 0;

			objectFile = file;
		}

		public bool HasFile()
		{
			return objectFile != null;
		}

		/// <summary>
		/// Callers can test HasFile first to avoid this exception.
		/// </summary>
		public RandomAccessFile GetFile()
		{
			if (objectFile == null)
			{
				throw new System.IO.IOException("Not a RandomAccessFile!");
			}

			return objectFile;
		}

		public int ReadByte()
		{
			if (objectFile != null)
			{
				return objectFile.ReadByte();
			}

			if (objectInputStream != null)
			{
				int next_byte = objectInputStream.ReadByte();

				// Only a real byte advances the count; -1 marks the end of the stream and is
				// passed through unchanged.
				if (next_byte > -1)
				{
					longStreamPosition++;
				}

				return next_byte;
			}

			//Range Check
			if (((int)intPos) >= objectByteArray.Length)
			{
				throw new System.IO.IOException("Byte array index out of bounds.");
			}

			// Masking yields 0 to 255, so a data byte never looks like the -1 end marker; past the
			// end this branch throws instead of returning -1.
			return ((int)objectByteArray[intPos++]) & 0xFF;
		}

		public int ReadInto(byte[] bytes, int off, int len)
		{
			if (objectFile != null)
			{
				return objectFile.ReadBytes(bytes, off, len);
			}

			if (objectInputStream != null)
			{
				int read_length = objectInputStream.ReadBlock(bytes, off, len);

				if (read_length > 0)
				{
					longStreamPosition += read_length;
				}

				return read_length;
			}

			//Mem array method.
			if (((int)intPos) >= objectByteArray.Length)
			{
				return -1; //EOF
			}

			// Clamps the request to what remains. For example, with length 10, position 7 and len
			// 5, this gives len 3, moves to position 10 and returns 3; the next call returns -1.
			if (len > (objectByteArray.Length - intPos))
			{
				len = objectByteArray.Length - intPos;
			}

			UtilityHelpers.CopyArray(objectByteArray, intPos, bytes, off, len);
			intPos += len;

			return len;
		}

		public int ReadFully(byte[] bytes)
		{
			return ReadInto(bytes, 0, bytes.Length);
		}

		public int SkipBytes(int skip)
		{
			if (objectFile != null)
			{
				return objectFile.ReadAtMost(skip);
			}

			if (objectInputStream != null)
			{
				// The requested count is added before the stream call, whatever that call returns.
				longStreamPosition += skip;

				return (int)objectInputStream.SeekTo(skip);
			}

			//Mem Array method
			if (((int)intPos) >= objectByteArray.Length)
			{
				return -1; //EOF
			}

			if (skip > (objectByteArray.Length - intPos))
			{
				skip = objectByteArray.Length - intPos;
			}

			intPos += skip;

			return skip;
		}

		/// <summary>
		/// Writes go only to a file back end; a reader over a stream or array throws an IOException
		/// with no message.
		/// </summary>
		public void WriteByte(int value)
		{
			if (objectFile != null)
			{
				objectFile.WriteByte(value);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public void WriteArray(byte[] bytes)
		{
			if (objectFile != null)
			{
				objectFile.Write(bytes);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}
		
		public void WriteRange(byte[] bytes, int off, int len)
		{
			if (objectFile != null)
			{
				objectFile.WriteRange(bytes, off, len);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public long GetPosition()
		{
			if (objectFile != null)
			{
				return objectFile.GetPosition();
			}

			if (objectInputStream != null)
			{
				return longStreamPosition;
			}

			return intPos;
		}

		public void SeekTo(long pos)
		{
			if (objectFile != null)
			{
				objectFile.Seek(pos);
			}
			else if (objectInputStream != null)
			{
				// Moves the stream back by the tracked count and then forward by pos. At position
				// 10, SeekTo(4) issues SeekTo(-10), then SeekTo(4), and records 4.
				objectInputStream.SeekTo(-longStreamPosition);
				objectInputStream.SeekTo(pos);
				longStreamPosition = pos;
			}
			else
			{
				// A pos equal to the array length is allowed and leaves the reader at its end.
				if (pos < 0 || pos > objectByteArray.Length)
				{
					throw new System.IO.IOException("Array index out of bounds.");
				}

				intPos = (int)pos;
			}
		}

		public long Length
		{
			get
			{
				if (objectFile != null)
				{
					return objectFile.Length;
				}

				if (objectInputStream != null)
				{
					// For a stream, the length is what has been consumed plus what the wrapper
					// reports as still available.
					return longStreamPosition + objectInputStream.GetAvailable();
				}

				return objectByteArray.Length;
			}
		}

		/// <summary>
		/// Passes the value to SeekSafe on the file; other back ends throw.
		/// </summary>
		public void SetLength(long lenght)
		{
			if (objectFile != null)
			{
				objectFile.SeekSafe(lenght);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public void Flush()
		{
			// Flush closes the underlying file; stream and array back ends do nothing here.
			if (objectFile != null)
			{
				objectFile.Close();
			}
		}

		public byte ReadValueByte()
		{
			if (objectFile != null)
			{
				return objectFile.ReadByteOrThrow();
			}

			if (objectInputStream != null)
			{
				int next_byte = objectInputStream.ReadByte();

				if (next_byte > -1)
				{
					longStreamPosition++;
				}
				else
				{
					throw new System.IO.IOException("End of input reached.");
				}

				return (byte)next_byte;
			}

			//Mem array method.
			if (intPos == objectByteArray.Length)
			{
				// Here only a position exactly equal to the array length counts as the end.
				throw new System.IO.IOException("End of input reached.");
			}
			else
			{
				return objectByteArray[intPos++];
			}
		}
	}
}
