/*
 * Moves bytes between the connection and its local endpoints. Outgoing data goes either to a
 * supplied stream or to DoSend. Incoming bytes gather in ReceiveBuffer until the end-of-line
 * marker from GetEol lets ParseLine cut one line into ReceivedText, which ReadResponse and
 * ProcessInput wait for while ReceiveData fills the buffer. GetSourceSize, OpenTargetFile,
 * WriteToOutput and CloseStreams handle the upload source and the download target, either
 * LocalStream or a file at TargetPath, with dataFileStream set only by OpenTargetFile.
 */
using System;
using System.IO;

namespace XmlOpsu {
	partial class StreamingConnection {
		internal void SendText(string text, int connType) {
			SendBytes(ByteEncoder.GetBytes(text), connType);
		}

		private void SendBytes(byte[] data, int connType) {
			WriteData(data, 0, data.Length, connType, null);
		}

		/// <summary>
		/// With an output stream the bytes are written there and, unless connType is 1, counted
		/// through OnData; an IOException becomes code 304. Without one, DoSend takes them.
		/// </summary>
		internal void WriteData(byte[] data, int ofs, int length, int connType, StreamWrapper2 output) {
			if (output != null)
			{
				try
				{
					output.Write(data, ofs, length);
					if (connType != 1)
					{
						OnData(length, data);
					}
				}
				catch (IOException ex)
				{
					throw new AsnDecodeException(304, ex.Message);
				}
			}
			else {
				DoSend(data, ofs, length, connType);
			}
		}

		internal void ClearBuffer() {
			lock(this.inputLock) {
				// The buffer is reset only while IsConnected reports false.
				if (this.IsConnected()) {
					return;
				}

				this.ResetTimeout(false);
				this.ReceiveBuffer.Clear();

				this.DoReceive(true, true);
			}
		}

		protected internal static String ExtractHeaders(String text)
		{
			if(text == null || text.Length == 0) {
				return BufferDefaults.DefaultHeader;
			}

			// Example: "A: b" becomes "A: b\r\n\r\n", the blank line is found at 4, and "A: b\r\n"
			// is returned; a trailing "\r" is completed rather than doubled.
			String rs = text.EndsWith("\r") ? text + "\n\r\n" : text + "\r\n\r\n";

			// extract header
			int ix = rs.IndexOf("\r\n\r\n");
			return rs.Substring(0, ix + 2);
		}

		protected internal bool HasLocalOutput()
		{
            return (LocalStream != null || TargetPath.Length != 0);
		}

		protected internal Int64 GetSourceSize() {
			FileHandle file;
			Stream stream;

			// A stream takes priority over SourcePath.
			if (this.SourceStream != null)
			{
				try
				{
					try
					{
						// Counting from Position means a partly read stream reports only its
						// remaining bytes; on IOException the wrapper's own Length() is used, and
						// any other failure yields 0.
						stream = this.SourceStream.BaseStream;
						return stream.Length - stream.Position;
					}
					catch (IOException)
					{
					}
					return this.SourceStream.Length();
				}
				catch (Exception)
				{
					return 0;
				}
			}
			else if (SourcePath != null && SourcePath.Length > 0 )
			{
				file = new FileHandle(SourcePath);
				if (!file.Exists())
				{
					throw new AsnDecodeException(303, "Specified file does not exist.");
				}

				return file.Size();
			}
			else {
				return 0;
			}
		}

		protected internal virtual void OpenTargetFile(long reqLen)
		{
			FileHandle file;
			AsnDecodeException exc;

			try
			{
				// Zero means a fresh download, so an old file is deleted; otherwise writing
				// resumes at reqLen and the file length is set to exactly reqLen.
				if (reqLen == 0)
				{
					file = new FileHandle(TargetPath);
					if (file.Exists())
					{
						file.TryDelete();
					}
				}

				this.dataFileStream = new RandomAccessStream(this.TargetPath, "w");
				this.dataFileStream.Seek(reqLen);
				
				// set stream length
				if (reqLen > 0){
					this.dataFileStream.SetLength(reqLen);
				}
			} catch (System.IO.IOException) {
				exc = new AsnDecodeException(304, "Cannot open/write file \"" + this.TargetPath + "\".");
				// ErrorAction 0 throws, 1 reports and continues, and other values swallow the
				// failure.
				switch (ErrorAction) {
					case 0: throw exc;
                    case 1: this.ReportError(exc); break;
			   }
			}
        }

		/// <summary>
		/// LocalStream wins over the file; with neither, the data is dropped. suffix must not be
		/// null.
		/// </summary>
		protected internal void WriteToOutput(byte[] data, int ofs, int length, byte[] suffix) {
			if (LocalStream != null)
			{
				try
				{
					LocalStream.Write(data, ofs, length);
					if (suffix.Length > 0)
					{
						LocalStream.Write(suffix);
					}
				}
				catch (IOException ex)
				{
					CloseStreams();
					throw new AsnDecodeException(304, "Cannot write to local stream.");
				}
			}
			else {
				if (dataFileStream != null)
				{
					try
					{
						dataFileStream.WriteSpan(data, ofs, length);
						if (suffix.Length > 0)
						{
							dataFileStream.Write(suffix);
						}
					}
					catch (IOException ex)
					{
						CloseStreams();
						throw new AsnDecodeException(304, "Cannot write file \"" + TargetPath + "\".");
					}
				}
			}
		}

		protected internal void CloseStreams()
		{
			if (LocalStream != null)
			{
				// An unfinished session keeps LocalStream open and attached, while the file stream
				// is always closed and cleared.
				if (base.IsComplete())
				{
					try
					{
						LocalStream.Close();
						
					}
					catch (IOException ex)
					{
						// it's ok to ignore error during 'finish'
					}
					finally
					{
						LocalStream = null;
					}
				}
			}
			if (dataFileStream != null)
			{
				try
				{
					dataFileStream.Close();
				}
				catch (IOException ex)
				{
					// it's ok to ignore error during 'finish'
				}
				finally
				{
					dataFileStream = null;
				}
			}
		}

		internal Boolean TryParseLine() {
			return ParseLine(true);
		}

		/// <summary>
		/// Example: buffer "OK\r\nNEXT" with eol "\r\n" gives index 2, ReceivedText "OK", and
		/// removes 4 bytes, leaving "NEXT". An empty eol never finds a line.
		/// </summary>
		internal bool ParseLine(bool doTransfer) {
			int index = -1;
			int includeLen = 0;
			byte[] strIndex = GetEol();
			byte[] data;

			// find index of eol
            if (strIndex.Length > 0)
            {
                index = ReceiveBuffer.IndexOf(strIndex);
                includeLen = strIndex.Length;
            }

			if (index != -1 && doTransfer) {
				data = ReceiveBuffer.PullBytes();
				ReceivedText = DecodeText(data, 0, index);
				ReceiveBuffer.Remove(0, index + includeLen);
			}

			return (index != -1);
		}

		internal virtual void ReadResponse() {
			((ILogSink)this).Reset();
			ReceivedText = null;

			// A line already buffered is returned without waiting.
			if (ReceiveBuffer.Size() > 0 && TryParseLine()) {
				return;
			}

			ResetTimeout(true);
			WaitWithTimeout(0);
			// ReceiveData sets ReceivedText; a closed connection raises the stored endException,
			// else code 32000.
			while (ReceivedText == null) {
				if (!IsConnected()) {
					if (endException != null) {
						throw endException;
					}

					throw new AsnDecodeException(32000, "Connection closed.");
				}

				((TimedSession)this).ApplyRemainingTimeout();
			}
		}

		internal virtual void ProcessInput() {
			lock(this.inputLock) {
				((ILogSink)this).Reset();
				ReceivedText = null;

				// Unlike ReadResponse there is a single timed wait and no loop, so ReceivedText
				// may stay null.
				if (ReceiveBuffer.Size() > 0 && TryParseLine()) {
					return;
				}

				ResetTimeout(true);
				((TimedSession)this).ApplyRemainingTimeout();
				ResetTimeout(false);
			}
		}

		protected internal virtual string DecodeText(byte[] data, int ofs, int length) {
			return ArrayHelper.ToText(data, ofs, length);
		}

		public override void ReceiveData(byte[] data, bool complete) {
			// A complete chunk on an empty buffer becomes the text whole; otherwise a copied eol
			// terminator lets the last unterminated part parse.
			if (ReceiveBuffer.Size() == 0 && complete) {
				ReceivedText = DecodeText(data, 0, data.Length);
			}
			else {
				ReceiveBuffer.Append(data);
				if (complete) {
					ReceiveBuffer.AppendTerminator(ArrayHelper.Copy(GetEol()));
				}
				if (!TryParseLine()) {
					// Without a full line the timeout stays armed.
					return;
				}
			}

			ResetTimeout(false);
		}

		public override void OnData(int count, byte[] data) {
			// Bytes are counted only before endException is set, and OnDataChunk receives the
			// running total as position.
			if (endException == null) {
				ReceivedBytes += count;
				OnDataChunk(0, ReceivedBytes, data);
			}
		}

		public override void OnStatus(int code, string text) {
		}

		public virtual void OnLine(int code, string text) {
		}

		public virtual void OnTimeout(int seconds) {
		}

		public virtual void OnDataBlock(int code, long position, byte[] data, int ofs, int length) {
			OnDataChunk(code, position, ArrayHelper.Slice(data, ofs, length));
		}

		public virtual void OnDataChunk(int code, long position, byte[] data) {
		}

		public virtual void OnProgress(int percent) {
		}
	}
}
