/*
 * Wraps byte streams, parses settings and converts between text and bytes. StreamWrapper2
 * delegates to an inner Stream. Its two subclasses swap that stream for a series of files.
 * RollingFileStream writes to names made by putting a zero-padded counter into the first run of
 * '?' in a pattern, and moves to the next name once a size limit is reached. RotatingFileReader
 * follows the same naming scheme to read such files back as one stream. KeyValueSetting splits
 * name=value text and parses typed values; text conversion goes through EncodingHelpers, which
 * falls back to System.Text.Encoding.Default when no charset is named, and CharsetSelector keeps a
 * decode/encode charset pair that it passes to those helpers.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Threading;
namespace FormulaEngine
{
// ************************************************************************
	internal class StreamWrapper2
	{
		/// <summary> </summary>
		protected internal System.IO.Stream BaseStream;
		/// <summary> This constructor stores away another <c>System.IO.Stream</c> for delegation.</summary>
		/// <param name="stream">target stream</param>
		internal StreamWrapper2(System.IO.Stream stream)
		{
			// Apart from CloseStream and GetMemoryContents, the members dereference BaseStream
			// without a null check, so a usable wrapper needs a non-null stream here.
			this.BaseStream = stream;
		}
		/// <summary> This constructor delegates to a newly constructed <c>MemoryStream</c>.</summary>
		internal StreamWrapper2() : this(new System.IO.MemoryStream())
		{
		}

		/// <summary>
		/// A null wrapper converts to a null stream. These two conversions let a Stream be assigned
		/// wherever a StreamWrapper2 is expected, which is how the file-series classes below store
		/// each opened file.
		/// </summary>
		public static implicit operator System.IO.Stream(StreamWrapper2 wrapper)
		{
			System.IO.Stream tempStream = wrapper == null?null:wrapper.BaseStream;
			return tempStream;
		}
		public static implicit operator StreamWrapper2(System.IO.Stream stream)
		{
			// Each conversion of a non-null Stream builds a new wrapper, so converting the same
			// stream twice gives two wrapper objects sharing one BaseStream.
			StreamWrapper2 tempStream = stream == null?null:new StreamWrapper2(stream);
			return tempStream;
		}

		/// <returns> Is seeking supported on this stream
		/// 
		/// </returns>
		public virtual bool IsSeekable()
		{
			return this.BaseStream.CanSeek;
		}

		/// <returns> Number of remaining bytes
		/// 
		/// </returns>
		public virtual int GetRemainingLength()
		{
			// The subtraction binds tighter than &, so the difference is masked to 31 bits before
			// the int cast: Length 10 and Position 4 give 6. The inner stream must support Length
			// and Position.
			return (int) (this.BaseStream.Length - this.BaseStream.Position & 0x7FFFFFFFL);
		}

		public virtual long SeekRelative(long offset)
		{
			// Returns the new absolute position after moving offset bytes from the current one.
			return this.BaseStream.Seek(offset, System.IO.SeekOrigin.Current);
		}

		/// <returns> -1 indicates end of stream encountered
		/// 
		/// </returns>
		public virtual int ReadNextByte()
		{
			return this.BaseStream.ReadByte();
		}
		public virtual int ReadInto(byte[] buffer)
		{
			// Fills from the start of the whole buffer; end of stream is reported as -1, as in
			// ReadBytes.
			return this.ReadBytes(buffer, 0, buffer.Length);
		}
		public virtual int ReadBytes(byte[] buffer, int offset, int count)
		{
			int tempCount = this.BaseStream.Read(buffer, offset, count);
			// Stream.Read returns 0 at end of stream; it is mapped to -1 so callers test the same
			// end marker as ReadNextByte. A count of 0 also yields -1 here.
			int tempRetVal = tempCount == 0?- 1:tempCount;
			return tempRetVal;
		}

		public virtual void WriteString(string text)
		{
			// Uses EncodingHelpers.GetBytesDefault, i.e. System.Text.Encoding.Default, so the
			// bytes depend on the machine's code page.
			this.WriteBytes(EncodingHelpers.GetBytesDefault(text));
		}
		public virtual void WriteValue(int value)
		{
			// Only the low 8 bits are written: 0x1FF writes 0xFF. The long and char overloads
			// truncate the same way.
			this.BaseStream.WriteByte((byte) value);
		}
		public virtual void WriteValue(long value)
		{
			this.BaseStream.WriteByte((byte) value);
		}
		public virtual void WriteValue(char value)
		{
			this.BaseStream.WriteByte((byte) value);
		}
		public virtual void WriteBlock(byte[] buffer, int offset, int count)
		{
			this.BaseStream.Write(buffer, offset, count);
		}
		public virtual void WriteBytes(byte[] buffer)
		{
			// Goes through the virtual WriteBlock, so a subclass override sees every whole-buffer
			// write.
			this.WriteBlock(buffer, 0, buffer.Length);
		}
		
		public virtual byte[] GetMemoryContents()
		{
			// Only a wrapper over a MemoryStream can hand back its bytes; ToArray copies all
			// content regardless of Position, and any other stream gives null.
			byte[] tempByteArray = this.BaseStream is System.IO.MemoryStream?((System.IO.MemoryStream) this.BaseStream).ToArray():null;
			return tempByteArray;
		}

		public virtual void CloseStream()
		{
			// A wrapper around a null stream closes without error.
			if (this.BaseStream != null)
			{
				this.BaseStream.Close();
			}
		}
		public virtual void FlushStream()
		{
			this.BaseStream.Flush();
		}
	}
	
	/// <summary>
	/// Writes a byte stream across a series of files, starting a new file once maxFileSize bytes
	/// have gone into the current one. With pattern "out??.dat" the files are out00.dat, out01.dat
	/// and so on. The MemoryStream from the base constructor is never written to; all output goes
	/// to CurrentStream, and bytesWritten counts only the bytes in the current file.
	/// </summary>
	internal sealed class RollingFileStream:StreamWrapper2
	{
		/// <summary>
		/// A maxFileSize of zero or less turns off both splitting and counter substitution, so the
		/// pattern is used as a literal file name. The first file is opened here, so an existing
		/// file or a create failure throws from the constructor.
		/// </summary>
		public RollingFileStream(string fileName, long maxFileSize, bool overwrite)
		{
			this.maxFileSize = maxFileSize;
			fileNamePattern = fileName;
			this.overwrite = overwrite;
			this.OpenNextFile(fileName);
        }

        /// <summary>
        /// The file being written; replaced each time OpenNextFile runs.
        /// </summary>
        internal StreamWrapper2 CurrentStream = null;

		private bool overwrite = false;

		private System.String fileNamePattern = "";

		private long maxFileSize = (long) 0;

		/// <summary>
		/// Reset to zero by each OpenNextFile and compared against maxFileSize to decide when to
		/// roll over.
		/// </summary>
		private long bytesWritten = (long) 0;

		/// <summary>
		/// Advanced only when a name is generated from the pattern, so it counts the names produced
		/// so far.
		/// </summary>
		private int fileIndex = (int) 0;

		private void  OpenNextFile(string fileName)
		{
			// The previous file is closed before the next name is built, so a close failure
			// reports code 304 with the pattern rather than the new name.
			try
			{
				if (this.CurrentStream != null)
				{
					this.CurrentStream.CloseStream();
				}
			}
			catch (System.IO.IOException e)
			{
				throw new ProcessingException(304, "Error closing file \"" + fileName + "\".");
			}
			
			this.bytesWritten = (long) 0;

			// IndexOf must be greater than 0, so a '?' as the very first character is not a
			// counter slot.
			if (maxFileSize > (long) 0 && fileName.IndexOf("?") > 0)
			{
				int laIndex = fileName.IndexOf("?");
				int tempCounter = 0;
				// Counts the contiguous '?' characters from the first one; any later, separate run
				// of '?' stays in the name unchanged.
				for (int tempPos = laIndex;tempPos < fileName.Length; tempPos++)
				{
					if (fileName[tempPos] == '?')
						tempCounter++;
					else
						break;
				}


				string newDigits;
				// Left-pads the counter with zeros to the run width and never cuts it: "log??.txt"
				// with fileIndex 7 gives "log07.txt", while index 123 gives "log123.txt".
				for (newDigits = System.Convert.ToString(fileIndex);tempCounter > newDigits.Length; ) 
					newDigits = "0" + newDigits;
				fileName = EncodingHelpers.SubstringRange(fileName, 0, laIndex) + newDigits + EncodingHelpers.SubstringFrom(fileName, laIndex + tempCounter);
				fileIndex++;

			}
			
			// With no '?' in the pattern every rollover produces the same name, so with overwrite
			// false the second file fails this check, and with overwrite true the same name is
			// opened again.
			bool fileExists = new FileHandle(fileName).Exists();
			
			if (!overwrite && fileExists)
			{
				throw new ProcessingException(8, "File \"" + fileName + "\" exists and Overwrite is set to false.");
			}
			
			try
			{
				// The file stream, cast to Stream, is wrapped through the implicit
				// Stream-to-StreamWrapper2 conversion.
				this.CurrentStream = (System.IO.Stream) new StreamProxy(new FileWriteStream(fileName));
			}
			catch (System.IO.IOException e)
			{
				throw new ProcessingException(3, "Cannot create file \"" + fileName + "\".");
			}
		}

		public override void  WriteString(string text)
		{
			// Same encoding as the base WriteString, System.Text.Encoding.Default, but routed
			// through this class's WriteBytes so size counting and rollover apply.
			this.WriteBytes(EncodingHelpers.GetNewLine().GetBytes(text));
		}

        public override void  WriteValue( long value)
        {
            // Long and char values are narrowed to int and sent through WriteValue(int), so
            // single-byte writes share one rollover and counting path.
            this.WriteValue((int) value);
        }

		public override void  WriteValue(char value)
		{
			this.WriteValue((int) value);
		}
		public override void  WriteBytes(byte[] buffer)
		{
			this.WriteBlock(buffer, 0, buffer.Length);
		}
		public override void  WriteBlock(byte[] buffer, int offset, int count)
		{
			// Null buffers and ranges outside the buffer are rejected before any byte is written,
			// so a failed call leaves bytesWritten and the current file unchanged.
			if (buffer == null)
			{
				throw new System.NullReferenceException();
			}
			if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new System.Exception();
			}
			if (count == 0)
			{
				return ;
			}
			int tempNumToWrite;
			// Splits the block at file boundaries. With maxFileSize 100, bytesWritten 90 and count
			// 25, the first pass writes 10 bytes, the full file is replaced, and the second pass
			// writes the remaining 15 to the next file.
			for (;count > 0; )
			{
				tempNumToWrite = count;
				if (maxFileSize > 0)
				{
					// If a single-byte WriteValue left the file exactly full, this is zero for one
					// pass, which writes nothing and only triggers the rollover below.
					tempNumToWrite = (int) System.Math.Min(count, maxFileSize - this.bytesWritten);
				}
				this.CurrentStream.WriteBlock(buffer, offset, tempNumToWrite);
				offset += tempNumToWrite;
				count -= tempNumToWrite;
				this.bytesWritten += tempNumToWrite;
				// The file is replaced as soon as it is full, even if no more data follows, so a
				// write ending exactly on the limit leaves a new, empty file open.
				if (maxFileSize > 0 && this.bytesWritten >= maxFileSize)
				{
					// Divert output to a new file
					this.OpenNextFile(fileNamePattern);
				}
			}
		}
		public override void  FlushStream()
		{
			// Only the current file needs flushing; earlier files were closed when they were
			// replaced.
			this.CurrentStream.FlushStream();
		}
		public override void  CloseStream()
		{
			// Earlier files in the series were already closed during rollover.
			this.CurrentStream.CloseStream();
		}
		public override void  WriteValue(int value)
		{
			// Unlike WriteBlock, this path rolls over before writing, so a file filled by single
			// bytes is replaced only when the next byte arrives.
			if (maxFileSize > 0 && this.bytesWritten >= maxFileSize)
			{
				// Divert output to a new file
				this.OpenNextFile(fileNamePattern);
			}
			try
			{
				this.CurrentStream.WriteValue(value);
			}
			catch (System.IO.IOException e)
			{
				// An IOException while writing is reported as code 3 with the pattern name.
				throw new ProcessingException(3, "Cannot create file \"" + fileNamePattern + "\".");
			}
			this.bytesWritten++;
		}
		/// <summary>
		/// Hides the base method and returns the name counter instead: how many names have been
		/// generated from the pattern, or zero when no substitution takes place.
		/// </summary>
		public int GetMemoryContents()
		{
			return fileIndex;
		}
	}

	/// <summary>
	/// Reads a series of files named from one pattern as if it were a single stream. It uses the
	/// same '?' substitution and zero padding as RollingFileStream, so it reads "out00.dat",
	/// "out01.dat" and so on in order. Unlike the writer, it substitutes whenever a '?' follows the
	/// first character, with no size condition. It moves on when the current file has no bytes
	/// left, and the series ends at the first later file that cannot be opened.
	/// </summary>
	internal sealed class RotatingFileReader:StreamWrapper2
	{
		public RotatingFileReader(string fileName)
		{
			fileNamePattern = fileName;
			// The first file must open, or the constructor throws code 4.
			this.OpenNextFile(fileName);

		}

		/// <summary>
		/// Null before the first open and after a later file fails to open. In the second case
		/// hasMoreFiles is false too, which keeps GetRemainingLength from dereferencing it.
		/// </summary>
		private StreamWrapper2 currentStream = null;

		private System.String fileNamePattern = "";

		/// <summary>
		/// Set once a pattern containing '?' is seen; a pattern without '?' reads exactly one file.
		/// </summary>
		private bool hasMoreFiles = false;

		private int fileIndex = 0;

		private void  OpenNextFile(string fileName)
		{
			// The first call is recognized by the absence of a current stream. This decides
			// whether a failure throws or quietly ends the series.
			bool isFirstFile = this.currentStream == null;
			try
			{
				if (this.currentStream != null)
				{
					this.currentStream.CloseStream();
				}
			}
			catch (System.IO.IOException e)
			{
				throw new ProcessingException(304, "Error closing file \"" + fileName + "\".");
			}
			

			if (fileName.IndexOf("?") > 0)
			{
				hasMoreFiles = true;
				int laIndex = fileName.IndexOf("?");
				int tempCounter = 0;
				for (int tempPos = laIndex;tempPos < fileName.Length; tempPos++)
				{
					if (fileName[tempPos] == '?')
						tempCounter++;
					else
						break;
				}
				string newDigits;
				for (newDigits = System.Convert.ToString(fileIndex);tempCounter > newDigits.Length; ) 
					newDigits = "0" + newDigits;
				fileName = EncodingHelpers.SubstringRange(fileName, 0, laIndex) + newDigits + EncodingHelpers.SubstringFrom(fileName, laIndex + tempCounter);
				fileIndex++;
			}
			
			// For a later file the open below is still attempted even if the file is missing, and
			// a failure there ends the series.
			bool fileDoesNotExist = !new FileHandle(fileName).Exists();
			
			// Only the first file must exist; a missing later file ends the series.
			if (isFirstFile && fileDoesNotExist)
			{
				throw new ProcessingException(4, "File \"" + fileName + "\" does not exist.");
			}

			try
			{
				this.currentStream = (System.IO.Stream) new StreamWrapper(new FileReadStream(fileName));
			}
			catch (System.IO.IOException e)
			{
				if (!isFirstFile)
				{
					// if this isn't the first input file, and the file is unreadable, shut down with no messages,
					// where a message indicates the last file to be used is the one before this current file
					this.currentStream = null;
					hasMoreFiles = false;
					// Undoes the increment made for the name that failed, so the counter then
					// equals the number of files actually opened: with "??", opening 00 and
					// failing on 01 leaves it at 1.
					fileIndex--;
					return ;
				}
				
				// Code 4 when the first file exists but cannot be opened.
				throw new ProcessingException(4, "Cannot open file \"" + fileName + "\" for reading.");
			}
		}
		public override int ReadNextByte()
		{
			// GetRemainingLength here is this class's override, which may already have moved to
			// the next file. If that file is also empty, this call moves once more, so one read
			// can pass at most two exhausted files.
			if (hasMoreFiles && this.GetRemainingLength() == 0)
			{
				this.OpenNextFile(fileNamePattern);
			}
			// Gives -1 once the series has ended and there is no current stream.
			int tempRetVal = this.currentStream == null?- 1:this.currentStream.ReadNextByte();
			return tempRetVal;
		}
		public override int ReadInto(byte[] buffer)
		{
			return this.ReadBytes(buffer, 0, buffer.Length);
		}
		public override int ReadBytes(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new System.NullReferenceException();
			}
			// Same argument checks as RollingFileStream.WriteBlock; a zero count returns 0 without
			// reading.
			if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new System.Exception();
			}
			if (count == 0)
			{
				return 0;
			}
			int tempRetVal;
			// Reads byte by byte through ReadNextByte so one block can span files: with 3 bytes
			// left in file 00 and count 5, it returns 5 bytes, 3 from file 00 and 2 from file 01.
			int tempByte = this.ReadNextByte();
			if (tempByte == - 1)
			{
				// -1 only when not even the first byte was available.
				tempRetVal = - 1;
			}
			else
			{
				buffer[offset] = (byte) tempByte;
				int tempCounter = 1;
				try
				{
					for (; tempCounter < count; )
					{
						tempByte = this.ReadNextByte();
						if (tempByte == - 1)
							break;
						if (buffer != null)
						{
							buffer[offset + tempCounter] = (byte) tempByte;
						}
						tempCounter++;
					}
				}
				catch (System.IO.IOException e)
				{}
				// An IOException partway through is swallowed, and the bytes gathered so far come
				// back as a short count.
				tempRetVal = tempCounter;
			}
			return tempRetVal;
		}
		public override long SeekRelative(long offset)
		{
			// Seeks only within the current file and never crosses into a neighbouring one.
			return this.currentStream.SeekRelative(offset);
		}
		public override int GetRemainingLength()
		{
			// When the current file is exhausted this moves to the next one, so a caller polling
			// it sees the next file's length instead of zero between files.
			if (hasMoreFiles && this.currentStream.GetRemainingLength() == 0)
			{
				this.OpenNextFile(fileNamePattern);
			}
			return this.currentStream == null?0:this.currentStream.GetRemainingLength();
		}
		public override void  CloseStream()
		{
			if (this.currentStream != null)
			{
				this.currentStream.CloseStream();
			}
		}
		public override bool IsSeekable()
		{
			// Reflects the current file only.
			return this.currentStream.IsSeekable();
		}
		public int GetMemoryContents()
		{
			// Hides the base method; after the series ends it equals the number of files opened.
			return fileIndex;
		}
	}

	/// <summary>
	/// Parses one setting written as "name=value", "name[index]=value" or a bare "name". Text
	/// without '=' becomes a flag whose name is the trimmed text. The typed accessors parse the
	/// stored value again on each call.
	/// </summary>
	internal sealed class KeyValueSetting
	{
		/// <summary>
		/// Escapes inside quoted values are left as written.
		/// </summary>
		public KeyValueSetting(string text):this(text, false)
		{
		}

		private string name = "";

		private string value = "";

		private bool isFlag = false;

		/// <summary>
		/// Parsed lazily from indexText by GetIndex; -1 means not yet parsed or not parseable.
		/// </summary>
		private int index = - 1;

		/// <summary>
		/// The text between '[' and ']' in the name; empty when the name has no bracket.
		/// </summary>
		private string indexText = "";
		public KeyValueSetting(string text, bool unescape)
		{
			// Null or empty text leaves name and value empty, isFlag false and index -1.
			if (text == null || text.Length == 0)
			{
				return ;
			}
			
			int laIndex = text.IndexOf("=");
			
			if (laIndex == - 1)
			{
				isFlag = true;
				this.name = text.Trim();
			}
			else
			{
				this.name = EncodingHelpers.SubstringRange(text, 0, laIndex).Trim();
				
				// An '=' at the last character leaves the value empty: "a=" gives name "a" and
				// value "".
				if (laIndex < text.Length - 1)
				{
					this.value = EncodingHelpers.SubstringFrom(text, laIndex + 1).Trim();
				}
				
				
				// Only a value that starts with a double quote counts as quoted. The closing quote
				// is removed only if present, so "abc and "abc" both give abc, and a lone quote
				// gives an empty value.
				if (this.value.StartsWith("\""))
				{
					int tempLen = this.value.Length;
					if (tempLen > 1 && this.value[tempLen - 1] == '"')
						tempLen--;
					this.value = EncodingHelpers.SubstringRange(this.value, 1, tempLen);

					// Escapes are expanded only for quoted values and only when requested;
					// unquoted values keep their backslashes.
					if (unescape)
					{
						// Check for escapes
						TextBuilder2 tempBuf = new TextBuilder2();
						for (int tempPos = 0; tempPos < this.value.Length; tempPos++)
						{
							// Each backslash consumes the next character: r, n and t become CR, LF
							// and tab, and any other character, such as a quote or a backslash,
							// stands for itself. A backslash in the last position is kept.
							if (this.value[tempPos] == '\\' && tempPos + 1 < this.value.Length)
							{
								tempPos++;
								if (this.value[tempPos] == 'r')
									tempBuf.AppendChar('\r');
								else
									if (this.value[tempPos] == 'n')
										tempBuf.AppendChar('\n');
									else
										if (this.value[tempPos] == 't')
											tempBuf.AppendChar('\t');
										else
											tempBuf.AppendChar(this.value[tempPos]);
						  }
							else
								tempBuf.AppendChar(this.value[tempPos]);
						}
						this.value = tempBuf.ToText();

					}
				}


			}
			
			// Check the tag for element suffix
			laIndex = this.name.IndexOf("[");
			// Only the first '[' is handled. "a[3]b" gives name "ab" and index text "3". With no
			// ']' the index text runs to the end, so "a[3" gives name "a" and index text "3".
			if (laIndex != - 1)
			{
				int laIndex1 = this.name.IndexOf("]", laIndex);
				if (laIndex1 < 0)
				{
					laIndex1 = this.name.Length;
				}

				if (laIndex1 != laIndex)
				{
					this.indexText = EncodingHelpers.SubstringRange(this.name, laIndex + 1, laIndex1);
				}
				this.name = EncodingHelpers.SubstringRange(this.name, 0, laIndex) + ((laIndex1 == this.name.Length)?"":EncodingHelpers.SubstringFrom(this.name, laIndex1 + 1));
			}
		}
		
		public int GetIndex()
		{
			// A failed parse leaves index at -1, so the parse is retried on every call; an empty
			// index text yields -1.
			if (index < 0)
			{
				try
				{
					index = System.Int32.Parse(indexText);
				}
				catch (System.Exception e)
				{
				}
			}
				
			return index;
		}
		public bool IsFlag()
		{
			return isFlag;
		}

		public bool MatchesName(string otherName)
		{
			// Case-insensitive, so "Port" matches "PORT"; any index suffix was already removed
			// from the name.
			bool tempRetVal = EncodingHelpers.EqualsIgnoreCase(this.name, otherName);
			return tempRetVal;
		}
		public string GetName()
		{
			return this.name;
		}
		public string GetValue()
		{
			return this.value;
		}
		public string GetRawValue()
		{
			// Returns the same processed value as GetValue: quotes removed and, if requested,
			// escapes expanded.
			return this.value;
		}
		public bool AsBool()
		{
			bool tempRetVal;
			string tempCheck = this.value.ToLower().Trim();
			// Comparison is made after lowercasing and trimming, so " YES " is true; any other
			// word, including an empty value, throws code 202.
			if (tempCheck.Equals("1") || tempCheck.Equals("yes") || tempCheck.Equals("true"))
			{
				tempRetVal = true;
			}
			else if (tempCheck.Equals("0") || tempCheck.Equals("no") || tempCheck.Equals("false"))
			{
				tempRetVal = false;
			}
			else
			{
				throw new ProcessingException(202, "Error parsing boolean value \"" + this.name + "\": [" + this.value + "]");
			}
			return tempRetVal;
		}
		public int AsInt()
		{
			string tempCheck = this.value.ToLower().Trim();
			int tempRetVal;
			try
			{
				// A "0x" prefix selects hexadecimal: "0x1F" gives 31, and "0xFFFFFFFF" gives -1
				// because the digits are read as a 32-bit pattern. Otherwise the value is decimal
				// with an optional sign, e.g. "-12".
				if (tempCheck.StartsWith("0x"))
				{
					tempRetVal = (int) EncodingHelpers.ParseHexInt(EncodingHelpers.SubstringFrom(tempCheck, 2));
				}
				else
					tempRetVal = System.Int32.Parse(tempCheck);
			}
			catch (System.Exception e)
			{
				// Any failure, including overflow or an empty value, becomes code 202 carrying the
				// name and the raw value.
				throw new ProcessingException(202, "Error parsing integer value \"" + this.name + "\": [" + this.value + "]");
			}
			return tempRetVal;
		}
		public long AsLong()
		{
			string tempCheck = this.value.ToLower().Trim();
			long tempRetVal;
			try
			{
				if (tempCheck.StartsWith("0x"))
				{
					// Same as AsInt with a 64-bit range: "0x10" gives 16.
					tempRetVal = EncodingHelpers.ParseHexLong(EncodingHelpers.SubstringFrom(tempCheck, 2));
				}
				else
					tempRetVal = System.Int64.Parse(tempCheck);
			}
			catch (System.Exception e)
			{
				throw new ProcessingException(202, "Error parsing long value \"" + this.name + "\": [" + this.value + "]");
			}
			return tempRetVal;
		}
	}
	/// <remarks>
	/// A set of simple constants and convenience methods for handling
	/// byte arrays and character strings.
	/// </remarks>
	internal class CommonConstants
	{
		/// <summary>
		/// Shared zero-length array returned by CopyBytes and CopyRange for null input, and by
		/// DecodeRange and EncodeRange on failure.
		/// </summary>
		public static byte[] EmptyBytes = new byte[0];
		public static char[] EmptyChars = new char[0];
		public static string EmptyString = "";

		public static string CarriageReturn;
		public static string LineFeed;
		public static string Colon;
		public static string CrLf;
		public static byte[] CarriageReturnBytes;
		public static byte[] LineFeedBytes = new byte[]{(byte) ('\n')};
		public static byte[] SpaceBytes = new byte[]{(byte) (' ')};
		public static byte[] TabBytes = new byte[]{(byte) ('\t')};
		public static byte[] CrLfBytes;
		public static byte[] HeaderEndBytes = new byte[]{(byte) ('\r'), (byte) ('\n'), (byte) ('\r'), (byte) ('\n')};
		public static string Backslash = "\\";
		public static string NewLineText;
		public static byte[] NewLineBytes;
		public static string RuntimeVersionTag;

		/// <summary>
		/// Inside EncodingHelpers and its subclasses the same name means a method returning an
		/// Encoding, so this string version must be reached through CommonConstants there.
		/// </summary>
		public static string GetNewLine()
		{
			return System.Environment.NewLine;
		}

		public static string GetRuntimeTag()
		{
			// On a runtime whose Environment.Version.Major is 4 this gives "DN4".
			return "DN" + System.Environment.Version.Major;
		}

		static CommonConstants()
		{
			// This section initializes string literals We could probably do this elsewhere, but this consolodates it and will hopefully
			// always get executed

			CarriageReturn = System.Convert.ToString('\r');
			LineFeed = System.Convert.ToString('\n');
			Colon = System.Convert.ToString(':');
			CrLf = CarriageReturn + LineFeed;
			CarriageReturnBytes = new byte[]{(byte) (Convert.ToChar(CommonConstants.CarriageReturn))};
			CrLfBytes = new byte[]{(byte) (Convert.ToChar(CommonConstants.CarriageReturn)), (byte) (Convert.ToChar(CommonConstants.LineFeed))};

			NewLineText = GetNewLine();
			// NewLineBytes is the platform line separator encoded with
			// System.Text.Encoding.Default.
			NewLineBytes = EncodingHelpers.GetBytesDefault(NewLineText);
			RuntimeVersionTag = GetRuntimeTag();
			try
			{
				// The lookup result is discarded, and any exception is ignored so that type
				// initialization cannot fail here.
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch
			(System.Exception e)
			{
			}

		}

	}
	
	/// <summary>
	/// Static conversions between strings and bytes. When no charset is named, text goes through
	/// System.Text.Encoding.Default via this class's GetNewLine. A named charset is first passed
	/// through NormalizeEncodingName, and conversion failures surface as ProcessingException. The
	/// class also copies arrays, packs integers big-endian or minimally little-endian, and splits
	/// strings.
	/// </summary>
	internal class EncodingHelpers:CommonConstants
	{
		public static byte[] CopyBytes(byte[] data)
		{
			// Null gives the shared empty array; anything else gives a new array of the same
			// length, so changes to the copy never reach data.
			byte[] tempRetVal = data == null?CommonConstants.EmptyBytes:CloneRange(data, 0, data.Length);
			return tempRetVal;
		}
		public static byte[] CopyRange(byte[] data, int offset, int count)
		{
			byte[] tempRetVal;
			if (data == null)
			{
				tempRetVal = CommonConstants.EmptyBytes;
			}
			else
			{
				// Clamps instead of throwing. With length 10, offset 12 and count 5 the result is
				// empty; offset 8 and count 5 give the last 2 bytes; a negative offset becomes 0.
				if (offset < 0)
				{
					offset = 0;
				}
				else
				{
					if (offset > data.Length)
						offset = data.Length;
				}
				if (count < 0)
				{
					count = 0;
				}
				if (offset + count > data.Length)
					count = data.Length - offset;
				tempRetVal = CloneRange(data, offset, count);
			}
			return tempRetVal;
		}
		private static byte[] CloneRange(byte[] data, int offset, int count)
		{
			byte[] newVal = new byte[count];
			CollectionHelpers.CopyArray(data, offset, newVal, 0, count);
            byte[] tempRetVal = newVal;
			return tempRetVal;
		}
		internal static byte[] DecodeBytes(int mode, byte[] data)
		{
			byte[] tempByteArray = DecodeRange(mode, data, 0, data.Length);
			return tempByteArray;
		}
		internal static byte[] DecodeRange(int mode, byte[] data, int offset, int count)
		{
			// The transformer receives the flag, the data range and the mode in that order before
			// the call in the try block. A ProcessingException from that call yields the shared
			// empty array, so callers cannot tell failure from empty output.
			ByteTransformer tempObject = new ByteTransformer(null, new System.Object());
			tempObject.fj(false);
			tempObject.V(data, offset, count);
			tempObject.fx(mode);
			byte[] tempRetVal;
			try
			{
				tempObject.fc();
			}
			catch (ProcessingException e)
			{
				tempRetVal = CommonConstants.EmptyBytes;
				return tempRetVal;
			}
			tempRetVal = tempObject.fn();
			return tempRetVal;
		}
		internal static byte[] EncodeBytes(int mode, byte[] data)
		{
			byte[] tempByteArray = EncodeRange(mode, data, 0, data.Length, false);
			return tempByteArray;
		}
		internal static byte[] EncodeRange(int mode, byte[] data, int offset, int count, bool option)
		{
			// Same sequence as DecodeRange with the caller's option passed first; EncodeBytes
			// passes false.
			ByteTransformer tempObject = new ByteTransformer(null, new System.Object());
			tempObject.wI(option);
			tempObject.a(data, offset, count);
			tempObject.fx(mode);
			byte[] tempRetVal;
			try
			{
				tempObject.fO();
			}
			catch (ProcessingException e)
			{
				tempRetVal = CommonConstants.EmptyBytes;
				return tempRetVal;
			}
			tempRetVal = tempObject.fS();
			return tempRetVal;
		}
		internal static byte[] ToMinimalBytes(int value)
		{
			// Drops high-order zero bytes but keeps at least one, then stores bytes least
			// significant first. 0x1234 gives {0x34, 0x12}, 0 gives {0x00}, and any negative value
			// gives four bytes.
			int tempCounter = 4;
			for (uint tempMask = 0xff000000; tempCounter > 1 && (value & tempMask) == 0; tempMask >>= 8)
			{
				tempCounter--;
			}
			byte[] tempRetVal = new byte[tempCounter];
			for (int tempPos = 0; tempPos < tempCounter; tempPos++)
			{
				tempRetVal[tempPos] = (byte) value;
				value >>= 8;
			}
			return tempRetVal;
		}

		internal static bool BytesEqual(byte[] first, byte[] second)
		{
			bool tempRetVal;
			// Two null arrays are equal; a single null is unequal to anything.
			if (first == null && second == null)
			{
				tempRetVal = true;
			}
			else
			{
				if (first == null || second == null || first.Length != second.Length)
				{
					tempRetVal = false;
				}
				else
				{
					tempRetVal = true;
					for (int tempPos = 0; tempPos < first.Length; tempPos++)
					{
						if (first[tempPos] != second[tempPos])
						{
							tempRetVal = false;
							break;
						}
					}
				}
			}
			return tempRetVal;
		}


		/// <summary>
		/// Splits at any single character in delimiters. With text "a, ,b" and delimiters ",",
		/// trimming without keepEmpty gives "a","b", and trimming with keepEmpty gives "a","","b".
		/// Null or empty text gives an empty array.
		/// </summary>
		public static System.String[] SplitString(System.String text, System.String delimiters, bool trim, bool keepEmpty)
		{
			System.String[] tempRetVal;
			if (text == null || text.Length == 0)
			{
				tempRetVal = new string[0];
			}
			else
			{
				char[] S = text.ToCharArray();
				char[] tS = delimiters.ToCharArray();
				ObjectList2 tempList = new ObjectList2();
				int tempStart = 0;
				for (int tempPos = 0; tempPos < S.Length; tempPos++)
				{
					for (int delimPos = 0; delimPos < tS.Length; delimPos++)
					{
						if (S[tempPos] == tS[delimPos])
						{
							int newStart = tempStart;
							int newEnd = tempPos;
							if (trim)
							{
								while (newStart < newEnd && char.IsWhiteSpace(S[newStart]))
									newStart++;
								while (newStart < newEnd && char.IsWhiteSpace(S[newEnd - 1]))
									newEnd--;
							}
							if (newStart != newEnd || keepEmpty)
								tempList.Add(EncodingHelpers.SubstringRange(text, newStart, newEnd));
							tempStart = tempPos + 1;
							break;
						}
					}
				}
				// The tail is added only when text follows the last delimiter, so a trailing
				// delimiter never adds an empty last piece even with keepEmpty: "a," gives just
				// "a".
				if (tempStart < text.Length)
				{
					string newStr = EncodingHelpers.SubstringFrom(text, tempStart);
					if (trim)
					{
						newStr = newStr.Trim();
					}
					if (newStr.Length > 0 || keepEmpty)
					{
						tempList.Add(newStr);
					}
				}
				tempRetVal = (string[]) tempList.ToArray(typeof(string));
			}
			return tempRetVal;
		}
		
		public static System.String[] SplitStringSimple(System.String text, System.String delimiters, bool trim)
		{
			return SplitString(text, delimiters, trim, false);
		}
		internal static System.String LongToText(long value, int length, bool option)
		{
			// The value is packed big-endian into length bytes, passed with the option to
			// ByteTransformer.fH, and the result is decoded with System.Text.Encoding.Default.
			string tempRetVal = DecodeDefault(ByteTransformer.fH(LongToBytes(value, length), option));
			return tempRetVal;
		}

		public static char CharAt(TextBuilder2 builder, int index)
		{
			char tempRetVal = builder.CharAt(index);
			return tempRetVal;
		}

		public static string SubstringOf(TextBuilder2 builder, int start, int end)
		{
			// The end is exclusive: start 2 and end 5 give three characters.
			string tempRetVal = builder.Substring(start, end - start);
			return tempRetVal;
		}

		public static string TailOf(TextBuilder2 builder, int start)
		{
			string tempRetVal = SubstringOf(builder, start, builder.Length());
			return tempRetVal;
		}

		public static string SubstringFrom(string text, int start)
		{
			string tempRetVal = text.Substring(start);
			return tempRetVal;
		}
		public static string SubstringRange(string text, int start, int end)
		{
			// The end index is exclusive: ("abcdef", 1, 4) gives "bcd".
			string tempRetVal = text.Substring(start, (end) - (start));
			return tempRetVal;
		}

		public static bool EqualsIgnoreCase(string first, string second)
		{
			bool tempRetVal = CompareIgnoreCase(first, second) == 0;
			return tempRetVal;

		}
		public static int CompareIgnoreCase(string first, string second)
		{

			// String.Compare with ignoreCase uses the current culture; two nulls compare equal,
			// and null sorts before any string.
			int tempRetVal = System.String.Compare(first, second, true);
			return tempRetVal;
		}

		internal static string DecodeText(byte[] data, int offset, int count, string encodingName)
		{
			string tempRetVal;
			try
			{
				// A null or empty name selects the default encoding. Otherwise the name is
				// normalized first, so "utf8" resolves to UTF-8; an unknown name or a bad range is
				// wrapped in ProcessingException.
				if (encodingName == null || encodingName.Length == 0)
				{
					tempRetVal = DecodeDefaultRange(data, offset, count);
					return tempRetVal;
				}
				System.Text.Encoding tempCoding = System.Text.Encoding.GetEncoding(NormalizeEncodingName(encodingName));
				tempRetVal = tempCoding.GetString(data, offset, count);
			}
			catch (System.Exception e)
			{
				throw new ProcessingException(e);
			}
			return tempRetVal;
		}

		/// <summary>
		/// Map some common Java encoding names into .NET names
		/// </summary>
		/// <param name="encodingName"> the encoding name to fix up
		/// </param>
		/// <returns> a "canonical" .NET encoding name
		/// </returns>
		protected static string NormalizeEncodingName(string encodingName)
		{
			string tempRetVal;
			if (IsNullOrEmpty(encodingName))
			{
				tempRetVal = encodingName;
			}
			else
			{
				// Matching uses the lowercased name, so "EUCJP" and "eucjp" both give "euc-jp"; an
				// unmatched name is returned with its original casing.
				string ln = encodingName.ToLower();
				if (ln.Equals("utf8"))
				{
					tempRetVal = "UTF-8";
				}
				else if (ln.Equals("euc") || ln.Equals("eucjp") || ln.Equals("eucjpms") || ln.Equals("eucjp-win") || ln.Equals("eucjis") || ln.Equals("euc_jp") || ln.Equals("eucjp-ms") || ln.Equals("euc-jp-ms") || ln.Equals("euc-jis-2004") || ln.Equals("euc-jp-open") || ln.Equals("ujis"))
				{
					tempRetVal = "euc-jp";
				}
				else if (ln.Equals("cp932") || ln.Equals("ms932") || ln.Equals("windows-31j") || ln.Equals("cswindows31j") || ln.Equals("sjis-win") || ln.Equals("shift_jis-2004") || ln.Equals("jis_c6220-1969-jp"))
				{
					tempRetVal = "shift_jis";

				}
				else if (ln.Equals("iso-2022-jp-1") || ln.Equals("iso-2022-jp-2") || ln.Equals("iso-2022-jp-ms") || ln.Equals("jis") || ln.Equals("jis-ms"))
				{
					tempRetVal = "iso-2022-jp";
				}
				// These are aliases for ANSI encodings
				else if (ln.Equals("ansi_x3.110-1983") || ln.Equals("iso-ir-99") || ln.Equals("csa_t500-1983") || ln.Equals("naplps") || ln.Equals("csiso99naplps"))
				{
					tempRetVal = "us-ascii";
				}
				else
				{
					tempRetVal = encodingName;
				}
			}
			return tempRetVal;
		}

		internal static string DecodeWithCharset(byte[] data, string encodingName)
		{
			try
			{
				return DecodeText(data, 0, data.Length, encodingName);
			}
			catch (System.Exception e)
			{
				throw new ProcessingException(e);
			}
		}
		internal static string DecodeDefault(byte[] data)
		{
			string tempRetVal = DecodeDefaultRange(data, 0, data.Length);
			return tempRetVal;
		}
		internal static System.Text.Encoding GetNewLine()
		{
			// Within this class and its subclasses this hides CommonConstants.GetNewLine. It is
			// the encoding behind DecodeDefault, GetBytesDefault and the text methods of
			// StreamWrapper2 and RollingFileStream.
			System.Text.Encoding tempRetVal = System.Text.Encoding.Default;
			return tempRetVal;
		}

		internal static string DecodeDefaultRange(byte[] data, int offset, int count)
		{
			string tempRetVal = GetNewLine().GetString(data, offset, count);
			return tempRetVal;
		}
		internal static string DecodePlatformText(byte[] data)
		{
			string tempRetVal = DecodePlatformRange(data, 0, data.Length);
			return tempRetVal;
		}
		internal static string DecodePlatformRange(byte[] data, int offset, int count)
		{
			string tempRetVal;
			// Windows CE uses US-ASCII; every other platform uses ISO-8859-1, which maps each byte
			// 0 to 255 to the character with the same code.
			if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				tempRetVal = DecodeText(data, offset, count, EncodingHelpers.AsciiEncodingName);
			}
			else
			{
				tempRetVal = DecodeText(data, offset, count, Latin1EncodingName);
			}
			return tempRetVal;
		}

		internal static byte[] EncodeWithCharset(string text, string encodingName)
		{
			byte[] tempRetVal;
			try
			{
				if (encodingName == null || encodingName.Length == 0)
				{
					tempRetVal = GetBytesDefault(text);
				}
				else
					tempRetVal = System.Text.Encoding.GetEncoding(NormalizeEncodingName(encodingName)).GetBytes(text);
			}
			catch (System.Exception e)
			{
				throw new ProcessingException(e);
			}
			return tempRetVal;
		}
		internal static byte[] GetBytesDefault(string text)
		{
			byte[] tempRetVal = GetNewLine().GetBytes(text);
			return tempRetVal;
		}
		internal static byte[] EncodePlatformText(string text)
		{
			byte[] tempRetVal;
			// Same platform choice as DecodePlatformRange, so the two round-trip byte values 0 to
			// 255 outside Windows CE.
			if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				tempRetVal = EncodeWithCharset(text, AsciiEncodingName);
			}
			else
			{
				tempRetVal = EncodeWithCharset(text, Latin1EncodingName);
			}
			return tempRetVal;
		}
		internal static long ParseHexInt(string text)
		{
			// Parsed as a 32-bit hex pattern and then widened, so "FFFFFFFF" gives -1, not
			// 4294967295. Any "0x" prefix must already be removed, as AsInt does.
			long tempRetVal = int.Parse(text, System.Globalization.NumberStyles.HexNumber);
			return tempRetVal;
		}
		internal static long ParseHexLong(string text)
		{
			// Parsed as a 64-bit pattern: "FFFFFFFFFFFFFFFF" gives -1.
			long tempRetVal = long.Parse(text, System.Globalization.NumberStyles.HexNumber);
			return tempRetVal;
		}

		public static byte[] LongToBytes(long value, int length)
		{
			byte[] b = new byte[length];
			WriteLongBytes(value, b, 0, length);
			byte[] tempRetVal = b;
			return tempRetVal;
		}

		public static void WriteLongBytes(long value, byte[] target, int offset, int length)
		{
			// Fills target[offset] through target[offset+length-1] big-endian. 0x010203 with
			// length 4 gives 00 01 02 03; with length 2 only 02 03 remain, and the higher bytes
			// are dropped.
			int tempBegPos = offset + length - 1;
			for (;tempBegPos >= offset; )
			{
				target[tempBegPos] = (byte) (value & 0xff);
				tempBegPos--;
				value >>= 8;
			}
		}
		/// <summary>true if the encoding is empty or null </summary>
		public static bool IsNullOrEmpty(string encodingName)
		{
			bool tempRetVal = encodingName == null || !(encodingName.Length > 0);
			return tempRetVal;
		}

		// Constants
		internal static string Utf8Name = "UTF-8";
		internal static string EmptyEncodingName = CommonConstants.EmptyString;
		internal static string AsciiEncodingName = "US-ASCII";
		internal static string Latin1EncodingName = "ISO-8859-1";
		internal static string Iso2022JpName = "ISO-2022-JP";
		internal static string ShiftJisName = "SJIS";
		/// <summary>
		/// Empty, so DecodeText and EncodeWithCharset fall back to the default encoding when this
		/// name is used.
		/// </summary>
		internal static string FallbackCharsetName = EmptyEncodingName;
		internal static string AsciiFallbackName = AsciiEncodingName;
		/// <summary>
		/// Encoded with EncodePlatformText during static initialization, so each character becomes
		/// one byte.
		/// </summary>
		internal static byte[] BeginCertificateBytes = EncodePlatformText("-----BEGIN CERTIFICATE-----");
		internal static byte[] EndCertificateBytes = EncodePlatformText("-----END CERTIFICATE-----");
		internal static String[] KnownCharsetNames = new string[]{"ISO-2022-JP", "UTF-8", "SHIFT_JIS", "EUC-JP"};
	}

	/// <summary>
	/// Holds two charset names, one for decoding and one for encoding, and applies them through
	/// EncodingHelpers; a null or empty name means System.Text.Encoding.Default. SetMode picks a
	/// preset and rebuilds the list of offered charsets. ParseCharsetSpec and GetRuntimeTag convert
	/// the pair to and from "decode/encode" text.
	/// </summary>
	internal sealed class CharsetSelector:EncodingHelpers
	{
		static CharsetSelector()
		{
			// Holds the empty name and US-ASCII, the same entries as the mode 0 instance list.
			defaultCharsets = new ObjectList2();
			defaultCharsets.Append(EncodingHelpers.EmptyEncodingName);
			defaultCharsets.Append(EncodingHelpers.AsciiEncodingName);
		}
		private ObjectList2 charsets = new ObjectList2();
		public CharsetSelector(bool detect)
		{
			if (detect)
			{
				// Preset 1 is chosen only when the default encoding's code page is 932. With
				// detect false no preset is applied, so the instance list stays empty and both
				// names stay null.
				if (EncodingHelpers.GetNewLine().CodePage == 932)
				{
					this.SetMode(1);
				}
				else
				{
					this.SetMode(0);
				}
			}
		}
		
		public CharsetSelector():this(true)
		{
		}

		private static ObjectList2 defaultCharsets;
		
		private int mode;
		
		private string decodeCharset;
		
		private string encodeCharset;

		internal void SetMode(int newMode)
		{
			// Any mode outside 0 to 1 falls back to 0. Each call replaces the charsets list
			// instead of adding to it.
			this.mode = newMode < 0 || newMode >= 2?0:newMode;
			this.charsets = new ObjectList2();
			switch (this.mode)
			{
				
				case 0:
					encodeCharset = decodeCharset = null;
					this.charsets.Append(EncodingHelpers.EmptyEncodingName);
					this.charsets.Append(EncodingHelpers.AsciiEncodingName);
					break;
				
				case 1:
					encodeCharset = EncodingHelpers.Iso2022JpName;
					// FallbackCharsetName is empty, so input is decoded with the default encoding
					// while output is encoded as ISO-2022-JP.
					decodeCharset = EncodingHelpers.FallbackCharsetName;
					this.charsets.Append(EncodingHelpers.EmptyEncodingName);
					this.charsets.Append(EncodingHelpers.AsciiEncodingName);
					this.charsets.Append(EncodingHelpers.Iso2022JpName);
					break;
				
			}
		}

		internal int GetNewLine()
		{
			// Hides the static GetNewLine of EncodingHelpers and returns the mode, 0 or 1.
			return this.mode;
		}

		internal string GetRuntimeTag()
		{
			string tempRetVal;
			// Builds "decode/encode", leaving out the slash when decode is empty and leaving out
			// encode when it is empty or equal. Decode "" with encode "ISO-2022-JP" gives
			// "ISO-2022-JP", "UTF-8" with "SJIS" gives "UTF-8/SJIS", and "UTF-8" twice gives
			// "UTF-8".
			string tempCharCode = (this.decodeCharset == null) ? CommonConstants.EmptyString : this.decodeCharset;
			if (this.encodeCharset != null && this.encodeCharset.Length > 0 && !tempCharCode.Equals(this.encodeCharset))
			{
				if ((tempCharCode.Length) > 0)
				{
					tempCharCode += "/";
				}
				tempCharCode += this.encodeCharset;
			}
			tempRetVal = tempCharCode;
			return tempRetVal;
		}

		internal void ParseCharsetSpec(string spec)
		{
			if (spec == null)
				spec = CommonConstants.EmptyString;
			// "UTF-8/SJIS" sets decode to UTF-8 and encode to SJIS. Text without a slash sets both
			// names to it, so parsing mode 1's tag "ISO-2022-JP" sets the decode name as well.
			// Null clears both to empty.
			int laIndex = spec.IndexOf("/");
			this.decodeCharset = (laIndex == - 1)?spec:EncodingHelpers.SubstringRange(spec, 0, laIndex);
			this.encodeCharset = (laIndex == - 1)?spec:EncodingHelpers.SubstringFrom(spec, laIndex + 1);
		}

		internal string DecodeText(byte[] data)
		{
			// A named decode charset is normalized and may throw ProcessingException; an empty or
			// null one uses the default encoding.
			string temp = decodeCharset != null && this.decodeCharset.Length > 0 ? EncodingHelpers.DecodeWithCharset(data, this.decodeCharset) : EncodingHelpers.DecodeDefault(data);
			return temp;
		}

		internal byte[] EncodeText(string text)
		{
			byte[] tempByteArray = encodeCharset != null && this.encodeCharset.Length > 0 ? EncodingHelpers.EncodeWithCharset(text, this.encodeCharset) : EncodingHelpers.GetBytesDefault(text);
			return tempByteArray;
		}
	}
	internal sealed class CollectionHelpers
	{
		public static void CopyArray(byte[] source, int sourceIndex, byte[] target, int targetIndex, int count)
		{
			System.Array.Copy(source, sourceIndex, target, targetIndex, count);
		}
		public static void PulseAll(System.Object monitor)
		{
			// Both Monitor calls require the caller to hold the lock on monitor, or they throw
			// SynchronizationLockException.
			System.Threading.Monitor.PulseAll(monitor);
		}
		public static void WaitFor(System.Object monitor, int timeout)
		{
			// The timeout is in milliseconds. Monitor.Wait's result, which tells whether the
			// thread was woken before the timeout, is discarded.
			System.Threading.Monitor.Wait(monitor, timeout);
		}
		public static System.Object GetItem(System.Collections.IDictionary dictionary, System.Object key)
		{
			// For a Hashtable, a missing key gives null rather than an exception.
			object tempRetVal = dictionary[key];
			return tempRetVal;
		}
		public static void SetItem(System.Collections.IDictionary dictionary, System.Object key, System.Object value)
		{
			dictionary[key] = value;
		}
		public static System.Collections.IEnumerator GetKeysEnumerator(System.Collections.IDictionary dictionary)
		{
			System.Collections.IEnumerator tempRetVal;
			// A Hashtable is cloned first, so the enumerator walks a snapshot of its keys while
			// the original may change. Any other dictionary is enumerated live.
			if (dictionary is System.Collections.Hashtable)
			{
				dictionary = (System.Collections.IDictionary) ((System.Collections.Hashtable) dictionary).Clone();
			}
			tempRetVal = GetEnumerator(dictionary.Keys);
			return tempRetVal;
		}
		public static System.Collections.IEnumerator GetEnumerator(System.Collections.ICollection collection)
		{
			System.Collections.IEnumerator tempRetVal = collection.GetEnumerator();
			return tempRetVal;
		}
		public static int GetCount(System.Collections.IDictionary dictionary)
		{
			int tempRetVal = dictionary.Count;
			return tempRetVal;
		}
	}
	/// <summary>
	/// Stores a regular expression with options built from integer flags. Match runs it over a
	/// string and hands the text and the match collection to MatchCursor.
	/// </summary>
	internal sealed class PatternMatcher {
    public PatternMatcher(string pattern) : this(pattern, 0) {
    }
		private System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.None;
		
		private string pattern = "";

		/// <param name="pattern">Regex expression
		/// </param>
		/// <param name="flags">Build flags
		/// </param>
		public PatternMatcher(String pattern, int flags)
		{
			this.options = System.Text.RegularExpressions.RegexOptions.None;
			// Flag 1 selects Singleline and takes priority over flag 2 (Multiline), so flags 3
			// gives Singleline only; flag 4 adds IgnoreCase, and flags 6 gives Multiline with
			// IgnoreCase.
			if ((flags & 1) == 1)
				this.options |= System.Text.RegularExpressions.RegexOptions.Singleline;
			else if ((flags & 2) == 2)
				this.options |= System.Text.RegularExpressions.RegexOptions.Multiline;
			if ((flags & 4) == 4)
				this.options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;

			// Always added, so case-insensitive matching does not depend on the current culture.
			this.options |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;

			this.pattern = pattern;
		}

		/// <summary>
		/// Finds all matches
		/// </summary>
		/// <param name="text">The string to scan
		/// </param>
		/// <returns> A cursor over the resulting matches
		/// </returns>
		public MatchCursor Match(System.String text)
		{
			// The pattern is only parsed here, through the static Regex.Matches, so an invalid
			// pattern throws ArgumentException at the first Match rather than in the constructor.
			MatchCursor tempRetVal = new MatchCursor(text, System.Text.RegularExpressions.Regex.Matches(text, pattern, this.options));
			return tempRetVal;
		}
	}
}
