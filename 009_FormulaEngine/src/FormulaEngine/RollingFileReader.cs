using System;
using System.IO;

namespace FormulaEngine
{
	/// ********************************************************************
	/// This class implements a file split input stream.
	/// 
	/// </summary>
	/// <seealso cref="CodedException" />
	/// <seealso cref="RollingFileWriter" />
	sealed class RollingFileReader:StreamWrapper3
	{
		
		// Input Stream
		/// <summary> Holds FileInputStream.
		/// 
		/// </summary>
		private FileInput input;
		
		// File name
		private string fileNamePattern = "";
		
		// Whether the name is a pattern of numbered files
		private bool multiFile = false;
		
		// File number
		private int fileNumber = 0;
		
		/// <param name="fileName">File name
		/// </param>
		public RollingFileReader(string fileName)
		{
			
			fileNamePattern = fileName;
			// The first file must exist, otherwise the constructor throws code 4.
			OpenNextFile(fileName);
		}
		
		/// <summary> Open the Next file for input
		/// 
		/// </summary>
		/// <param name="fileName">File name
		/// </param>
		/// <seealso cref="CodedException" />
		void OpenNextFile(string fileName)
		{
			try
			{
				if (this.input != null)
					this.input.Close();
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(304,  "Error closing file \"" + fileName + "\".");
			}
			
			
			// On-the-fly
			
			if (fileName.IndexOf("?") > 0)
			{
				// The multi-file flag stays set until a follow-up part fails to open.
				multiFile = true;
				
				int num_qm = fileName.IndexOf("?");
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
				for (; qm_length > temp_num.Length; )
					temp_num = "0" + temp_num;
				
				
				// The part name is built the same way as in the writer: the first run of '?' is
				// replaced by the zero-padded counter.
				fileName = fileName.Substring(0, (num_qm) - (0)) + temp_num + fileName.Substring(num_qm + qm_length);
				
				fileNumber++;
			}
			
			
			
			// Opening Existing Files
			bool file_exists = (new FileEntry2(fileName)).ExistsOnDisk();
			bool firstFile = (this.input == null);
			
			// Check if first file present when opening for input.
			if (firstFile && !file_exists)
			{
				throw new CodedException(4,  "File \"" + fileName + "\" does not exist.");
			}
			
			
			try
			{
				this.input = new FileInput(fileName);
			}
			catch (System.IO.IOException)
			{
				// A missing follow-up file ends the series
				if (!firstFile)
				{
					this.input = null;
					multiFile = false;
					// The counter is stepped back so that GetFileIndex reports the last part that
					// opened. input stays null, and reads then return -1.
					fileNumber--;
				}
				else
					throw new CodedException(4,  "Cannot open file \"" + fileName + "\" for reading.");
			}
		}


		/// <summary>Read a byte
		/// 
		/// </summary>
		/// <returns> Returns byte (0-255) or -1 (EOF)
		/// </returns>
		public override int ReadByte()
		{
			// An exhausted part switches to the next one before reading, so a single read can
			// cross a file boundary.
			if (multiFile && GetLength() == 0)
				OpenNextFile(fileNamePattern);
			
			
			int value = (this.input != null) ? this.input.ReadByte() : -1;

			return value;
        }


		/// <summary> Read bytes into a byte array.
		/// 
		/// </summary>
		/// <param name="buffer">
		/// </param>
		/// <returns> Number of bytes read
		/// </returns>
		public override int Read(byte[] buffer)
		{
			int count = Read(buffer, 0, buffer.Length);
			return count;
		}
		
		
		/// <summary> Read bytes into a byte array.
		/// 
		/// </summary>
		/// <param name="buffer">
		/// </param>
		/// <param name="offset">start position
		/// </param>
		/// <param name="length">length
		/// </param>
		/// <returns> Number of bytes read
		/// </returns>
		public override int Read(byte[] buffer, int offset, int length)
		{
			
			if (buffer == null)
                throw new NullReferenceException();

			
			if (offset < 0 || offset > buffer.Length || length < 0 || offset + length > buffer.Length || offset + length < 0)
                throw new Exception();

			
			if (length == 0)
				return 0;
			
			
			int num_read;
			
			
			int value = this.ReadByte();
			// At end of data the result is -1, not 0, even though the length requested was
			// positive.
			if (value == - 1)
				return - 1;
			
			buffer[offset] = (byte) value;

            num_read = 1;
            try
            {
                while (num_read < length)
                {
                    value = this.ReadByte();

                    if (value == -1)
                        break;

                    // The buffer cannot be null here because it was checked above.
                    if (buffer != null)
                        buffer[offset + num_read] = (byte)value;

                    num_read++;
                }
            }
            catch (IOException)
            {
                // EOF
            }

			return num_read;		
		}
		
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="position">
		/// </param>
		/// <returns>
		/// </returns>
		public override long Seek(long position)
		{
			long result = this.input.Seek(position);
			return result;
		}
		
		
		/// <summary> Returns the number of bytes that can be read from this file input stream without blocking.
		/// 
		/// </summary>
		/// <returns> Number of bytes that can be read without blocking.
		/// </returns>
		public override int GetLength()
		{
			// When the series has ended, input is null after OpenNextFile, so later calls rely on
			// multiFile having been cleared first.
			if (multiFile && this.input.GetLength() == 0)
				OpenNextFile(fileNamePattern);
			
			// At the end of the series this reports 0 instead of failing.
			int length = (this.input != null) ? this.input.GetLength() : 0;
			return length;
		}

		/// <summary>Close.
		/// 
		/// </summary>
		public override void  Close()
		{
			if (this.input != null)
				this.input.Close();	    
		}
		

		/// <summary> Returns true if last reading was at EOF.
		/// 
		/// </summary>
		/// <returns> true if EOF.
		/// </returns>
		public override bool CanSeek()
		{
			bool result = this.input.CanSeek();
			return result;
		}
		
		
		
		/// <summary> Return file number read from.
		/// 
		/// </summary>
		public int GetFileIndex()
		{
			int index = this.fileNumber;
			return index;
		}
	}
}
