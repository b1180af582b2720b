using System;
using System.IO;

namespace QuadeRix
{
    /// <summary>
    /// Splits written output across a series of files. Once the byte count for the current file
    /// reaches the limit, that file is closed and the next numbered file from the pattern is
    /// opened.
    /// </summary>
    sealed class RollingFileWriter : StreamWrapper
    {
		internal StreamWrapper InnerStream = null;
		bool overwrite = false;
		string pathPattern = "";
		/// <summary>
		/// written.i counts the bytes written to the current file and is reset to zero each time a
		/// file is opened.
		/// </summary>
		OperationArgs.CounterState written = new OperationArgs.CounterState();
		/// <summary>
		/// This number is substituted into the next file name. It starts at 0 and goes up by one
		/// after each substitution.
		/// </summary>
		int fileIndex = 0;
		
		
		public RollingFileWriter(string path, long maxSize, bool overwriteExisting) 
		{
			this.total = 0L;
			long start = 0L;
			written.i = start;
			// total holds the size limit only when FindTextIndex gives a positive result for "?".
			// Otherwise it stays 0, and every total > 0 test then turns rolling off.
			total = ConnectionHandlerBase2.FindTextIndex(path, "?", 59, 83) > 0 ? maxSize : 0L;
			pathPattern = path;
			overwrite = overwriteExisting;
			OpenNext(path);
		}
		
		
		/// <summary>
		/// Closes the current file, if there is one, then replaces the run of '?' characters
		/// starting at the first '?' with fileIndex, zero-padded to the length of the run. Example:
		/// "log??.txt" with fileIndex 3 gives "log03.txt", while fileIndex 123 is not truncated and
		/// gives "log123.txt".
		/// </summary>
		void OpenNext(string path)
		{
			bool exists;
			try{
				if (InnerStream != null) {
					InnerStream.Flush();
					InnerStream.Close();
				}
			}
			catch (IOException){
				throw new ConnectionException(304, "Error closing file \"" + path + "\".");
			}
			// Resetting the count before opening the next file makes the size limit apply to each
			// file separately.
			written.i = 0L;
			// With no limit, no number is substituted and the path is opened unchanged.
			if ((total > 0L) && (ConnectionHandlerBase2.FindTextIndex(path, "?", 59, 83) > 0)) {
				
				int start = path.IndexOf('?');
				int count = 0;
				for(int pos = (int) start; pos < path.Length; pos++) {
					if ((DotStuffedReader.CharAt(path, pos, 'Ρ', 945) == '?')) {
						count++;
					}
					else {
						break;
					}
				}
				
				string number = fileIndex.ToString();
				for(int width = (int) number.Length; width <= count - 1; width++) {
					number = "0" + number;
				}
				
				path = EncodingHelper.Substring(path, 0, (int) start) + number + EncodingHelper.SubstringFrom(path, start + count);
				fileIndex++;
			}
			exists = new FileWrapper(path).Exists();
			// This check runs for every file in the series, so with overwrite off, any existing
			// numbered file stops rolling with an exception.
			if (!overwrite && exists) {
				throw new ConnectionException(8, "File \"" + path + "\" exists and Overwrite is set to false.");
			}
			try{
				InnerStream = new BufferedStream(new FileWriteStream(path));
			}
			catch (IOException){
				throw new ConnectionException(3, "Cannot create file \"" + path + "\".");
			}
		}
		
		
		public override void Write(string text)
		{
			Write(PgpClearSignProcessor.GetEncodedBytes(EncodingHelper.CreateDefaultEncoding(), text, 327, 'Ă'));
		}
		
		
		public override void Write(long value)
		{
			Write((int) value);
		}
		
		
		public override void Write(char value)
		{
			Write((int) value);
		}
		
		
		public override void Write(byte[] data)
		{
			WriteBlock(data, 0, data.Length);
		}
		
		
		/// <summary>
		/// The size of each chunk comes from SelectLimit, applied to the bytes still to write and
		/// the bytes left before the limit. After each chunk, reaching the limit opens the next
		/// file at once, so the rollover happens right after the write that hits the limit.
		/// </summary>
		public override void WriteBlock(byte[] data, int offset, int count)
		{
			int chunk;
			if ((data == null)) {
				throw new NullReferenceException();
			}
			// Rejects ranges that fall outside the array. The last test catches offset + count
			// overflowing int.
			if ((!((offset >= 0) && (offset <= data.Length) && (count >= 0) && (offset + count <= data.Length) && !(offset + count < 0)))) {
				throw new Exception();
			}
			// An empty write returns here and never triggers a rollover.
			if ((count == 0)) {
				return;
			}
			while ((count > 0)) {
				chunk = count;
				if (total > 0L) {
					chunk = (int) ProtocolHandler.SelectLimit(count, total - written.i, '+', 4);
				}
				InnerStream.WriteBlock(data, offset, chunk);
				offset += chunk;
				count -= chunk;
				written.i += chunk;
				if ((total > 0L) && (written.i >= total)) {
					OpenNext(pathPattern);
				}
			}
		}
		
		
		public override void Close()
		{
			InnerStream.Close();
		}
		
		
		public override void Flush()
		{
			InnerStream.Flush();
		}
		
		
		/// <summary>
		/// Unlike WriteBlock, a single-value write rolls over before writing, when earlier writes
		/// have already reached the limit.
		/// </summary>
		public override void Write(int value)
		{
			if ((total > 0L) && (written.i >= total)) {
				OpenNext(pathPattern);
			}
			try{
				InnerStream.Write(value);
			}
			catch (IOException){
				throw new ConnectionException(3, "Cannot create file \"" + pathPattern + "\".");
			}
			written.i++;
		}
		
		
		/// <summary>
		/// Returns the number of file names generated so far, which is also the index the next file
		/// would get.
		/// </summary>
		public int ToArray()
		{
			int index = fileIndex;
			return index;
		}
		
	}
	
	
	/// <summary>
	/// Reads one file, or a numbered series built from a '?' pattern, as one continuous stream,
	/// moving to the next file when the current one has no bytes available.
	/// </summary>
	sealed class FileStreamReader : StreamWrapper
	{
		/// <summary>
		/// holder.H is the current read stream. It becomes null once a later numbered file fails to
		/// open.
		/// </summary>
		StyleSettings.StreamHolderType holder = new StyleSettings.StreamHolderType();
		bool numbered = false;
		
		
		public FileStreamReader(string path) 
		{
			// codeValue is the number substituted into the next file name and goes up by one after
			// each substitution.
			codeValue = 0;
			name = path;
			OpenNext(path);
		}
		
		
		/// <summary>
		/// Uses the same '?' substitution as the writer, with codeValue as the number. Only the
		/// first file (codeValue at most 1) must exist up front. For a later file, an IOException
		/// on open ends the series: the stream is cleared, numbering is switched off and codeValue
		/// steps back by one.
		/// </summary>
		void OpenNext(string path)
		{
			bool exists;
			try{
				if (holder.H != null) {
					holder.H.Flush();
					holder.H.Close();
				}
			}
			catch (IOException){
				throw new ConnectionException(304, "Error closing file \"" + path + "\".");
			}
			if (ConnectionHandlerBase2.FindTextIndex(path, "?", 821, 861) > 0) {
				numbered = true;
				
				int start = path.IndexOf('?');
				int count = 0;
				for(int pos = (int) start; pos < path.Length; pos++) {
					if ((DotStuffedReader.CharAt(path, pos, 'Ί', 922) == '?')) {
						count++;
					}
					else {
						break;
					}
				}
				
				string number = codeValue.ToString();
				for(int width = (int) number.Length; width <= count - 1; width++) {
					number = "0" + number;
				}
				
				path = EncodingHelper.Substring(path, 0, (int) start) + number + EncodingHelper.SubstringFrom(path, start + count);
				codeValue++;
			}
			exists = new FileWrapper(path).Exists();
			if ((codeValue <= 1) && !(exists)) {
				throw new ConnectionException(4, "File \"" + path + "\" does not exist.");
			}
			try{
				holder.H = new BufferedReadStream2(new FileReadStream(path));
			}
			catch (IOException){
				if (codeValue > 1) {
					holder.H = null;
					numbered = false;
					codeValue--;
				}
				else {
					throw new ConnectionException(4, "Cannot open file \"" + path + "\" for reading.");
				}
			}
		}
		
		
		public override void Close()
		{
			if (holder.H != null) {
				holder.H.Close();
			}
		}
		
		
		public override int ReadByte()
		{
			int value;
			// Checking the available bytes before each read lets reading cross into the next file.
			// GetAvailable itself may also open the next file.
			if (numbered && (GetAvailable() == 0)) {
				OpenNext(name);
			}
			// Once the series has ended, holder.H is null and -1 is returned.
			value = (holder.H == null ? -1 : holder.H.ReadByte());
			return value;
		}
		
		
		public override int Read(byte[] buffer)
		{
			int read = ReadBlock(buffer, 0, buffer.Length);
			return read;
		}
		
		
		/// <summary>
		/// Reads byte by byte through ReadByte so that a read can span file boundaries. It returns
		/// -1 only when the first byte is already at the end; otherwise it returns the count read,
		/// which may be smaller than count. An IOException after the first byte stops the loop and
		/// the partial count is returned.
		/// </summary>
		public override int ReadBlock(byte[] buffer, int offset, int count)
		{
			int value, read;
			IOException ioError;
			int result;
			if ((buffer == null)) {
				throw new NullReferenceException();
			}
			if ((!((offset >= 0) && (offset <= buffer.Length) && (count >= 0) && (offset + count <= buffer.Length) && !(offset + count < 0)))) {
				throw new Exception();
			}
			if ((count == 0)) {
				result = 0;
				return result;
			}
			value = ReadByte();
			if ((value == -1)) {
				result = -1;
				return result;
			}
			buffer[offset] = (byte) value;
			read = 1;
			try{
				while ((read < count)) {
					value = ReadByte();
					if ((value == -1)) {
						break;
					}
					if ((buffer != null)) {
						buffer[offset + read] = (byte) value;
					}
					read++;
				}
			}
			catch (IOException e){
				ioError = e;
			}
			result = read;
			return result;
		}
		
		
		public override long SeekTo(long position)
		{
			long result = ((StreamWrapper)holder.H).SeekTo(position);
			return result;
		}
		
		
		public override int GetAvailable()
		{
			int available;
			if ((numbered && (((StreamWrapper)holder.H).GetAvailable() == 0))) {
				OpenNext(name);
			}
			available = (holder.H == null ? 0 : ((StreamWrapper)holder.H).GetAvailable());
			return available;
		}
		
		
		public override void Flush()
		{
			if ((holder.H != null)) {
				holder.H.Flush();
			}
		}
		
		
		public override bool EnsureDirectory()
		{
			bool result = holder.H != null && ((StreamWrapper)holder.H).EnsureDirectory();
			return result;
		}
		
		
		/// <summary>
		/// After a series ends, codeValue has been stepped back by one.
		/// </summary>
		public int GetFileIndex()
		{
			int index = codeValue;
			return index;
		}
	}
}
