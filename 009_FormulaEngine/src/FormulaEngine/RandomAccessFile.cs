/*
 * Opens a file with a mode string of "r", "w" or "rw" and offers byte reads and writes, seeking,
 * truncation and line reading over one System.IO.Stream. ReadBytes reports end of file as -1
 * rather than 0.
 */
using System;
using System.IO;

namespace FormulaEngine
{

	
	/// <summary> A file opened for random access in read ("r"), write ("w") or
	/// read-write ("rw") mode.
	/// </summary>
	internal sealed class RandomAccessFile
	{
		private System.IO.Stream stream;
		private void Open(System.String path, System.String mode)
		{
			try
			{
				if (mode.Equals("r"))
				{
					// Read mode needs an existing file and lets other handles keep reading and
					// writing it.
					this.stream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                        FileShare.ReadWrite);
				}
				else if (mode.Equals("w"))
				{
					// OpenWrite opens or creates the file without truncating it, so old bytes
					// beyond what is written remain.
					this.stream = System.IO.File.OpenWrite(path);
				}
				else if (mode.Equals("rw"))
				{
					// The "rw" mode creates the file if it is missing.
					this.stream = System.IO.File.Open(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
				}
				else
				{
					throw new System.IO.IOException("Invalid argument to RandomAccessFile constructor.");
				}
			}
			catch (System.UnauthorizedAccessException e)
			{
				// Access errors surface as IOException so callers catch one type; the original is
				// not kept as the inner exception.
				throw new System.IO.IOException(e.Message);
			}
		}
		/// <summary>
		/// This constructor leaves the stream unset, so every other member needs Open to have run
		/// first.
		/// </summary>
		internal RandomAccessFile()
		{
		}
		
		internal RandomAccessFile(FileHandle file, System.String mode)
		{
			this.Open(file.FullName(), mode);
		}
		
		internal RandomAccessFile(System.String path, System.String mode)
		{
			this.Open(path, mode);
		}
		
		public void Close()
		{
			this.stream.Close();
		}
		
		public long GetPosition()
		{
			long position = this.stream.Position;
			return position;
		}
		
		internal long Size()
		{
			long size = this.stream.Length;
			return size;
		}
		
		public int ReadBytes(byte[] destination, int offset, int count)
		{
			int result;
			
			if (count == 0)
			{
				result = 0;
			}
			else
			{
				int read = this.stream.Read(destination, offset, count);
				
				// Reflect java EOF value.
				result = (read == 0)?- 1:read;
			}
			
			return result;
		}
		
		// similar to DataInput.readLine().  reads until
		// a \n, \r, or EOF.
		public System.String ReadLine()
		{
			ByteWriter writer = new ByteWriter();
			
			int current = -1;
			
			while ((current = this.stream.ReadByte()) != -1)
			{
				// A CR ends the line and swallows a following LF; any other byte is pushed back by
				// moving Position back one, so "a\rb" yields "a" and then "b".
				if (current == 13)
				{
					int next = this.stream.ReadByte();
					current = next;
					if (next != 10 && current != -1)
					{
						this.stream.Position -= 1;
					}
					break;
				}
				else if (current == 10)
				{
					break;
				}
				writer.WriteByte((System.Byte) current);
			}
			
			System.String line = EncodingHelpers.DecodeDefault(writer.ToArray());
			
			return line;
		}
		
		public byte ReadByte()
		{

			int value = this.stream.ReadByte();
			if (value == - 1)
			{
			    throw new System.IO.IOException("EOF");
			}

		    return (byte) value;
		}
		
		public void Seek(long position)
		{
			this.stream.Seek(position, System.IO.SeekOrigin.Begin);
		}
		
		public void Truncate(long length)
		{
			try
			{
				this.stream.SetLength(length);
			}
			catch (System.Exception e)
			{
				// A failed SetLength is ignored when the file already has the requested length.
				if (this.stream.Length == length)
					return ;
				throw e;
			}
		}

		public void WriteByte(int value)
		{
			this.stream.WriteByte((System.Byte) value);
		}
		
		/// <summary> Writes count bytes from source </summary>
		public void WriteBytes(byte[] source, int offset, int count)
		{
			this.stream.Write(source, offset, count);
		}
		
		/// <summary> Reads up to numBytes bytes from the file, discarding the bytes read</summary>
		public int ReadUpTo(int numBytes)
		{
			int result;
			
			if (numBytes < 1)
			{
				result = 0;
			}
			else
			{
				byte[] buffer = new byte[numBytes];
				
				// Only one Read is made, so fewer than numBytes bytes may be skipped; end of file
				// counts as 0.
				int read = this.ReadBytes(buffer, 0, numBytes);
				
				result = (read > 0)?read:0;
			}
			return result;
		}
	}
}
