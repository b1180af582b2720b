using System;
using System.IO;

namespace FormulaEngine
{
	/// ********************************************************************
	/// This class implements a file split output stream.
	/// 
	/// </summary>
	/// <seealso cref="CodedException" />
	/// <seealso cref="RollingFileReader" />
	sealed class RollingFileWriter: StreamWrapper3
	{
		// Output stream
		/// <summary>Holds File Output Stream.
		/// 
		/// </summary>
		internal FileByteStream Output = null;
		// Whether to overwrite files
		private bool overwrite = false;
		// File name pattern
		private string fileNamePattern = "";

		/// <summary>Hold FileSplitSize.
		/// 
		/// </summary>
		private long splitSize = 0L;

		/// <summary>Hold FileSplitPos.
		/// 
		/// </summary>
		private long splitPosition = 0L;

		/// <summary>Hold FileSplitNum.
		/// 
		/// </summary>
		private int fileNumber = 0;

		/// <param name="fileName">File name
		/// </param>
		/// <param name="splitSize">File split size
		/// </param>
		/// <param name="overwrite">Overwrite existing files
		/// </param>
		public RollingFileWriter(string fileName, long splitSize, bool overwrite)
		{
			// A split size of zero or less disables rolling, so everything goes to the one file
			// named here.
			this.splitSize = splitSize;
			this.fileNamePattern = fileName;
			this.overwrite = overwrite;
			// The first file is opened now, so a name clash or create failure surfaces from the
			// constructor.
			OpenNextFile(fileName);
		}
		
		/// <summary>open/create a file object  
		/// 
		/// </summary>
		/// <param name="fileName">File name
		/// </param>
		private void OpenNextFile(string fileName)
		{
			// Without a '?' placeholder every part would get the same name, so writing continues
			// in the file already open.
			if (this.Output != null && fileName.IndexOf("?") <= 0)
			{
				splitPosition = 0L;
				return;
			}
			// Closing the previous part first keeps only one output file open at a time.
			try
			{
				if (this.Output != null)
					this.Output.Close();
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(304,  "Error closing file \"" + fileName + "\".");
			}
			
			splitPosition = 0L;
			
			// A '?' at index 0 is not treated as a placeholder, because IndexOf must return more
			// than zero.
			if (this.splitSize > 0 && (fileName.IndexOf("?") > 0))
			{
				// On-the-fly
				
				int num_qm = fileName.IndexOf("?");
				// Only the first run of consecutive '?' characters counts; later '?' characters
				// stay in the name.
				int qm_length = 0;
				for (int x = num_qm; x < fileName.Length; x++)
				{
					if (fileName[x] == '?')
						qm_length++;
					else
						break;
				}
				
				// Replace ? with the file number.
				String temp_num = "" + fileNumber;
				// The number is left-padded with zeros to the run width, e.g. "out???.dat" with
				// number 7 gives "out007.dat". A number wider than the run is not truncated, so
				// 1234 gives "out1234.dat".
				for (; qm_length > temp_num.Length; )
					temp_num = "0" + temp_num;
				
				
				fileName = fileName.Substring(0, (num_qm) - (0)) + temp_num + fileName.Substring(num_qm + qm_length);
				
				// The counter is bumped after building the name, so the first part is numbered 0.
				fileNumber++;
			}
			
			bool file_exists = (new FileEntry2(fileName)).ExistsOnDisk();

            // The existence check runs before creating the stream, so an existing part aborts the
            // series with code 8 when overwriting is off.
            if (!overwrite && file_exists)            
				throw new CodedException(   8, "File \"" + fileName + "\" exists and Overwrite is set to false.");
            
			
			try
			{
				this.Output = new FileByteStream(fileName);
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(3,  "Cannot create file \"" + fileName + "\".");
			}
		}
		
		
		/// <summary>Write string to stream.
		/// 
		/// </summary>
		/// <param name="text">String to write.
		/// </param>
		public override void Write(string text)
		{
			this.Write(TextConverter.GetEnvironmentNewLine().GetBytes(text));
		}
		
		
		/// <summary>Write number to stream.
		/// 
		/// </summary>
		/// <param name="value">Number to write.
		/// </param>
		public override void Write(long value)
		{
			// The value is narrowed to Int32 and passed to Write(int), which writes it as one unit
			// and advances the position by one.
			this.Write((Int32) value);
		}
		
		
		/// <summary>Write character to stream.
		/// 
		/// </summary>
		/// <param name="value">Character to write.
		/// </param>
		public override void Write(char value)
		{
			this.Write((Int32) value);
		}
		
		

		/// <summary>Write byte array to stream.
		/// 
		/// </summary>
		/// <param name="buffer">Bytes to write.
		/// </param>
		public override void Write(byte[] buffer)
		{
			WriteBlock(buffer, 0, buffer.Length);
		}
		
		
		/// <summary>Write bytes to stream.
		/// 
		/// </summary>
		/// <param name="buffer">byte array to write
		/// </param>
		/// <param name="offset">start pos to write from
		/// </param>
		/// <param name="length">length to write
		/// </param>
		public override void WriteBlock(byte[] buffer, int offset, int length)
		{
			
			if (buffer == null)
                throw new NullReferenceException();
			
			
			// The offset + length < 0 test catches integer overflow of the sum.
			if (offset < 0 || offset > buffer.Length || length < 0 || offset + length > buffer.Length || offset + length < 0)
               throw new Exception();
			
			
			if (length == 0)
				return ;
			
			
			while (length > 0)
			{
				int count = length;
				
				// Each chunk is capped at the room left in the current part. With a split size of
				// 100, a position of 90 and a length of 25, it writes 10, rolls over, then writes
				// 15.
				if (splitSize > 0)
					count = (int) System.Math.Min((long) length, splitSize - (this.splitPosition)); ;
				
				this.Output.WriteBlock(buffer, offset, count);
				
				offset += count;
				length -= count;
				
				this.splitPosition += count;
				
				// Rolling happens right after a part fills, so an exact fit opens an empty next
				// part at once.
				if (splitSize > 0 && this.splitPosition >= splitSize)
					OpenNextFile(fileNamePattern);
			}
		}
		
		
		/// <summary>Flush the stream
		/// 
		/// </summary>
		public override void  Flush()
		{
			Output.Flush();
		}
		
		
		/// <summary>Close the stream
		/// 
		/// </summary>
		public override void  Close()
		{
			Output.Close();
		}
		
		
		
		/// <summary>Write a character to Stream.
		/// 
		/// </summary>
		/// <param name="value">Character to write.
		/// </param>
		/// <seealso cref="CodedException" />
		public override void Write(int value)
		{
			
			// Here the roll is checked before writing, unlike WriteBlock, which checks after.
			if (splitSize > 0 && this.splitPosition >= splitSize)
				OpenNextFile(fileNamePattern);
			
			try
			{
				
				this.Output.Write(value);
				
				
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(3,  "Cannot create file \"" + fileNamePattern + "\".");
			}

			splitPosition++;
		}
		
		/// <summary>Return file number written to.
		/// 
		/// </summary>
		public int GetFileIndex()
		{
			// This is the number the next part will get, which is one more than the part currently
			// open when numbering is active.
			int index = this.fileNumber;
			return index;
		}
	}
}
