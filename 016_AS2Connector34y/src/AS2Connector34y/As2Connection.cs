/*
 * Drives a line-oriented exchange over a ConnectionContext, sending commands and payloads out and
 * collecting server replies. Outgoing data comes from sourceStream when one is set, or otherwise
 * from a named file. It is copied in chunks through WriteChunk, which writes either to a supplied
 * target stream or back to the connection. Incoming bytes collect in the shared buffer until a
 * delimiter yields the next response line, and WaitForResponse waits until Y or ReceiveData sets
 * response. Received payload can be saved through WriteData to outputStream or to a file opened by
 * OpenTargetFile, and AbortWrite releases both. ResetConnection and ReadResponseLine lock
 * SyncRoot.
 */
namespace AS2Connector34y
{
    using System;
    using System.Data;
    using System.IO;
    using System.Threading;
    using System.Web;

    using MelmeTro;



    internal class As2Connection : ConnectionContext
    {

        // Fields
        protected internal ByteBuffer buffer;
        /// <summary>
        /// Last complete line taken from the buffer; reset to null before each wait so that a
        /// non-null value marks a reply as ready.
        /// </summary>
        protected internal string response;

        /// <summary>
        /// When non-null, SendSource sends from this stream instead of from a file, and SendStream
        /// leaves its closing to PopMasterThread.
        /// </summary>
        protected internal EdiStream sourceStream;
        protected internal string sourcePath;
        /// <summary>
        /// Save target for received data; empty means no file, and every other member relies on it
        /// never being null.
        /// </summary>
        protected internal string targetPath;
        /// <summary>
        /// Chooses how OpenTargetFile reacts when it cannot open the file: 0 throws, 1 reports
        /// through ReportError, and any other value ignores the failure.
        /// </summary>
        protected internal int errorMode;
        protected internal EdiStream outputStream;
        /// <summary>
        /// Open file handle used by WriteData when no outputStream is set; AbortWrite closes it and
        /// sets it back to null.
        /// </summary>
        private RandomAccessFile fileWriter;
        protected internal int operationMode;
        /// <summary>
        /// Running byte count added to by OnDataChunk and passed to OnBlock as the progress total.
        /// </summary>
        internal long bytesReceived;
        protected internal ProgressTracker[] segments;
        /// <summary>
        /// Value that xg() must equal for UpdateStatus to give uy the value 2 instead of 1.
        /// </summary>
        internal int expectedStatus;
        internal int pendingCount;
        internal long totalLength;
        internal long bytesSent;
        internal bool isCompressed;
        internal bool isSigned;
        internal bool isEncrypted;
        internal bool isEncoded;
        internal string messageId;
        internal string sender;
        internal string receiver;
        internal MultiFormatCodec encoder;
        internal bool isCancelled;
        internal bool isBusy;
        internal int lineLength;
        internal string headerName;
        internal string headerValue;
        internal string boundary;
        internal string contentType;
        internal string fileName;
        internal bool isMdnRequested;
        internal bool isAsync;
        internal bool isClosing;
        internal bool isSent;
        internal bool isReceived;
        internal DigestAuthenticator signer;
        internal DigestAuthenticator verifier;
        internal int statusCode;
        internal int attempts;
        internal string localAddress;
        internal string remoteAddress;
        internal long timestamp;
        internal SegmentArrayList messageHeader;
        internal TraceWriter traceWriter;
        internal bool isEnabled;
        internal int timeoutSeconds;
        internal string userAgent;
        internal int port;
        internal Certificate2 certificate;
        internal bool isCompleted;
        internal SegmentArrayList partnerHeader;
        internal bool isFinished;

        // Methods
        internal As2Connection(object owner, object settings)
            : this(owner, null, settings)
        {
        }

        internal As2Connection(object owner, System.Net.Sockets.Socket socket, object settings)
            : base(owner, socket, settings)
        {
            // Paths start as empty strings rather than null, because HasOutput, GetStreamLength
            // and SetTargetPath read their Length directly.
            this.buffer = new ByteBuffer();
            this.response = null;
            this.sourceStream = null;
            this.sourcePath = "";
            this.targetPath = "";
            this.errorMode = 0;
            this.outputStream = null;
            this.fileWriter = null;
            this.bytesReceived = 0L;
            // Two separate ProgressTracker instances are stored in segments.
            ProgressTracker[] trackers = new ProgressTracker[]
            {
            new ProgressTracker(),
            new ProgressTracker()
            };
            this.segments = trackers;
            this.expectedStatus = 0;
            this.SetPriority(60);
            this.SetSynchronizeEvents(true);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal override void UpdateStatus()
        {
            // A non-zero result from Z() is kept as it is; only zero falls through to the
            // comparison against expectedStatus.
            this.uy = this.Z();
            if (this.uy == 0)
            {
                this.uy = ((this.xg() == this.expectedStatus) ? 2 : 1);
            }
        }

        public virtual void SetMode(int mode)
        {
            this.operationMode = mode;
        }

        /// <summary>
        /// Returns the local file the server response is saved to.
        /// </summary>
        public string GetHeloDomain()
        {
            return this.targetPath;
        }

        /// <summary>
        /// Saves server response to the specified local file.<br>        
        /// If the path is empty, response is not saved to a file.
        /// </summary>
        public void SetTargetPath(string path)
        {
            // Null becomes an empty string. A non-empty path clears outputStream so that WriteData
            // uses the file writer and does not write to the stream.
            this.targetPath = CertificateCodec.NullToEmpty(path);
            if (this.targetPath.Length != 0)
            {
                this.outputStream = null;
            }

        }

        /// <summary>
        /// Sends data from the given stream instead of a local file.
        /// </summary>
        /// <exclude/>
        public void SetSourceStream(EdiStream stream)
        {
            this.sourceStream = stream;
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void Finish()
        {
            // Calls xs() before setting the base field r to 1.
            this.xs();
            base.r = 1;
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void SendCommand(string command, string terminator)
        {
            this.SendCommand(command, null, terminator);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void SendCommand(string command, string argument, string terminator)
        {
            // A null command sends nothing, but the method still waits for a reply below.
            if (command != null)
            {
                if ((argument != null) && (argument.Length > 0))
                {
                    // A non-empty argument is joined to the command with a single space; for
                    // example "CMD", "ARG" and "\r\n" give "CMD ARG\r\n".
                    command = MatchReader.JoinOrReplace<string, string, string>(command, " ", argument, 211, 147);
                }

                this.SendText(ContextHelper.JoinStrings<string, string>(command, terminator, '\u01A8', '\u01E1'));
            }

            // Blocks until a full reply line is in response, or throws if the connection drops.
            this.WaitForResponse();
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void SendEncodedText(string text, int mode)
        {
            this.SendBytes(TextEncoder.F(text), mode);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void SendText(string text)
        {
            this.SendTextTo(text, null);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void SendTextTo(string text, EdiStream target)
        {
            // Mode 1 makes WriteChunk skip OnDataChunk, so command text does not add to
            // bytesReceived.
            this.WriteBytesTo(TextEncoder.F(text), 1, target);
        }

        private void SendBytes(byte[] data, int mode)
        {
            this.WriteChunk(data, 0, data.Length, mode, null);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void WriteBytesTo(byte[] data, int mode, EdiStream target)
        {
            this.WriteChunk(data, 0, data.Length, mode, target);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void WriteChunk(byte[] data, int offset, int count, int mode, EdiStream target)
        {
            // With a target stream the bytes are written locally and progress is raised. Without
            // one they go to d() along with the mode.
            if (target != null)
            {
                try
                {
                    target.WriteBytes(data, offset, count);
                    // Only modes other than 1 count toward progress.
                    if (mode != 1)
                    {
                        this.OnDataChunk(count, data);
                    }
                }
                catch (IOException ex)
                {
                    // Local write failures are turned into a ConnectorException2 with code 304.
                    throw new ConnectorException2(304, FeedItemCallback.GetExceptionMessage<System.Exception>(ex, '\u01F0', 390));
                }
            }
            else
            {
                this.d(data, offset, count, mode);
            }
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        internal void ResetConnection()
        {
            object syncRoot = this.SyncRoot;
            Monitor.Enter(syncRoot);
            try
            {
                // Only acts when xq() returns false. It then calls yR(false), drops any unread
                // bytes from the buffer and calls K(true, true).
                if (!this.xq())
                {
                    this.yR(false);
                    this.buffer.Reset();
                    this.K(true, true);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        protected internal static string ExtractHeaders(string text)
        {
            string headers = null;
            // Null and empty input both give an empty string.
            if ((text == null) || (text.Length == 0))
            {
                headers = "";
            }
            else
            {
                string terminated = null;
                // Adds a terminator so that a blank line always exists. Text ending in "\r" only
                // needs "\n\r\n" to complete "\r\n\r\n".
                terminated = As2Message.EndsWithToken<string, string>(text, "\r", 984, 905) ? ContextHelper.JoinStrings<string, string>(text, "\n\r\n", '\u034F', '\u0306') : ContextHelper.JoinStrings<string, string>(text, "\r\n\r\n", '\u00C5', '\u008C');
                int index = terminated.IndexOf("\r\n\r\n", 0);
                // Keeps everything up to and including the CRLF that ends the last header line.
                // For example "A: 1\r\nB: 2" becomes "A: 1\r\nB: 2\r\n\r\n", the blank line starts
                // at index 10, and the result is "A: 1\r\nB: 2\r\n". Any text after an earlier
                // blank line is dropped.
                headers = CertificateCodec.SliceString(terminated, 0, index + 2);
            }

            return headers;
        }

        internal byte[] ComputeCramMd5Response(byte[] challenge, string user, string password)
        {
            MultiFormatCodec codec = new MultiFormatCodec(null, this.SyncRoot);
            codec.format = 1;
            codec.SetBase64LineBreak(false);
            // The challenge is passed through the codec's Encode step, and its F() output becomes
            // the message for an HMAC-MD5 keyed with the password.
            codec.SetKeyBytes(challenge);
            codec.Encode();
            byte[] hash = (byte[])new Md5Hmac(CertificateCodec.EncodeDefault(password)).ComputeHash(codec.F());
            string digest = "";
            int index = 0;
            while (index < hash.Length)
            {
                // Each byte is masked to 0–255 and turned into hex. A single-digit result gets a
                // leading "0", so every byte adds exactly two characters, and a byte of 10 becomes
                // "0" followed by its one digit.
                string hex = (string)GetTaskCommand.TransformString<string>(CertificateCodec.IntToHex(hash[index] & 0xff), '\u00EA', '\u00D3');
                digest = ContextHelper.JoinStrings<string, string>(digest, (hex.Length == 1) ? ContextHelper.JoinStrings<string, string>("0", hex, '\u018E', '\u01C7') : hex, '\u0165', '\u012C');
                index++;
            }

            // The user name and the hex digest are joined with a space, run through the codec's
            // Decode step, and the result is returned as bytes.
            codec.SetPayload(CertificateCodec.EncodeDefault(MatchReader.JoinOrReplace<string, string, string>(user, " ", digest, 822, 886)));
            codec.Decode();
            return (byte[])codec.GetException();
        }

        protected internal bool HasOutput()
        {
            // Either a local output stream or a non-empty target path counts as having somewhere
            // to save data.
            bool flag = (this.outputStream != null) || (this.targetPath.Length != 0);
            return flag;
        }

        protected internal long GetStreamLength()
        {
            long length;
            if (this.sourceStream != null)
            {
                try
                {
                    try
                    {
                        Stream inner = (Stream)this.sourceStream.InnerStream;
                        // The remaining length is counted from the current position, so a stream
                        // that has already been partly read reports only what is left.
                        return inner.Length - inner.Position;
                    }
                    catch (IOException)
                    {
                    }

                    // If reading Length or Position throws an IOException, the stream's own
                    // ComputeLength is used instead. Any other failure, including a failed cast of
                    // InnerStream, gives 0.
                    length = this.sourceStream.ComputeLength();
                }
                catch (Exception)
                {
                    length = 0L;
                }
            }
            else
            {
                if ((this.sourcePath != null) && (this.sourcePath.Length > 0))
                {
                    SafeFile file = new SafeFile(this.sourcePath);
                    if (!file.Exists())
                    {
                        // A named file that does not exist is an error (303), while an empty or
                        // null path simply gives length 0.
                        throw new ConnectorException2(303, "Specified file does not exist.");
                    }

                    length = file.Length();
                }
                else
                {
                    length = 0L;
                }
            }

            return length;
        }

        protected internal virtual void OpenTargetFile(long offset)
        {
            try
            {
                // Offset 0 means a fresh download, so any existing file is deleted first.
                if (offset == 0L)
                {
                    SafeFile file = new SafeFile(this.targetPath);
                    if (file.Exists())
                    {
                        file.TryDelete();
                    }
                }

                this.fileWriter = new RandomAccessFile(this.targetPath, "w");
                this.fileWriter.Seek(offset);
                // To resume, the writer is positioned at offset and the file is cut to that
                // length, so no stale bytes remain after the resume point.
                if (offset > 0L)
                {
                    this.fileWriter.SetLength(offset);
                }
            }
            catch (IOException)
            {
                ConnectorException2 error = new ConnectorException2(304, MatchReader.JoinOrReplace<string, string, string>("Cannot open/write file \"", this.targetPath, "\".", 187, 251));
                switch (this.errorMode)
                {
                    case 0:
                        throw error;

                    case 1:
                        this.ReportError(error);
                        break;
                }
            }
        }

        protected internal void WriteData(byte[] data, int offset, int count, byte[] extra)
        {
            // outputStream takes priority over fileWriter. If neither is set, the data is dropped
            // silently.
            if (this.outputStream != null)
            {
                try
                {
                    this.outputStream.WriteBytes(data, offset, count);
                    // extra is written after the main bytes only when it is non-empty. It must not
                    // be null, because its Length is read.
                    if (extra.Length > 0)
                    {
                        this.outputStream.Write(extra);
                    }
                }
                catch (IOException)
                {
                    // A failed write releases both outputs before the 304 error is thrown, so no
                    // partly written handle stays open.
                    this.AbortWrite();
                    throw new ConnectorException2(304, "Cannot write to local stream.");
                }
            }
            else if (this.fileWriter != null)
            {
                try
                {
                    this.fileWriter.Write(data, offset, count);
                    if (extra.Length > 0)
                    {
                        this.fileWriter.Write(extra);
                    }
                }
                catch (IOException)
                {
                    this.AbortWrite();
                    throw new ConnectorException2(304, MatchReader.JoinOrReplace<string, string, string>("Cannot write file \"", this.targetPath, "\".", 67, 3));
                }
            }
        }

        protected internal void AbortWrite()
        {
            // The output stream is closed and cleared only when PopMasterThread returns true;
            // otherwise it is left as it is.
            if ((this.outputStream != null) && base.PopMasterThread())
            {
                try
                {
                    try
                    {
                        this.outputStream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
                finally
                {
                    this.outputStream = null;
                }
            }

            if (this.fileWriter != null)
            {
                try
                {
                    try
                    {
                        this.fileWriter.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
                finally
                {
                    // The file writer is always released and set to null, even if Close throws an
                    // IOException.
                    this.fileWriter = null;
                }
            }
        }

        protected internal void SendSource(string fileName, int mode, int format, bool option, EdiStream target)
        {
            if (this.sourceStream == null)
            {
                this.SendFile(fileName, mode, format, option, target);
            }
            else
            {
                this.SendStream(this.sourceStream, mode, format, option, target);
            }

        }

        protected internal void SendFile(string fileName, int mode, int format, bool option, EdiStream target)
        {
            EdiStream stream = null;
            try
            {
                stream = new FileBackedStream(fileName);
                // The file stream is wrapped in a buffer, and format 1 adds a DotUnstuffStream on
                // top of it before the data is sent.
                stream = (EdiStream)(Stream)new global::BufferedStream((Stream)stream);
                if (format == 1)
                {
                    stream = new DotUnstuffStream(stream);
                }

                this.SendStream(stream, mode, format, option, target);
            }
            catch (IOException)
            {
                // Failures to open or read the file are reported as code 303 with the file name.
                throw new ConnectorException2(303, MatchReader.JoinOrReplace<string, string, string>("Cannot open file \"", fileName, "\".", 854, 790));
            }
            finally
            {
                try
                {
                    // The stream is closed even after a failure, and any exception from closing,
                    // including one from a stream that was never created, is ignored.
                    stream.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        protected internal void SendStream(EdiStream stream, int mode, int format, bool option, EdiStream target)
        {
            try
            {
                this.CopyStream(stream, mode, target);
            }
            finally
            {
                // A stream that SendSource did not take from sourceStream is always closed. The
                // caller-supplied sourceStream is closed only when PopMasterThread returns true.
                if (this.sourceStream == null || base.PopMasterThread())
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void CopyStream(EdiStream stream, int mode, EdiStream target)
        {
            // The chunk size comes from BN(), and 64 KiB is used when BN() returns 0.
            byte[] chunk = new byte[(this.BN() == 0) ? 65536 : this.BN()];

            do
            {
                int read;
                try
                {
                    read = stream.ReadBytes(chunk, 0, chunk.Length);
                }
                catch (IOException ex)
                {
                    throw new ConnectorException2(305, FeedItemCallback.GetExceptionMessage<System.Exception>(ex, '\u0269', 543));
                }

                // Copying ends only when ReadBytes returns -1. Each read is forwarded with the
                // number of bytes actually read, so a short final chunk is not padded.
                if (read == -1)
                {
                    break;
                }

                this.WriteChunk(chunk, 0, read, mode, target);
            }
            while (true);
        }

        internal bool TryReceive()
        {
            bool flag = this.ReceiveData(true);
            return flag;
        }

        internal bool ReceiveData(bool consume)
        {
            int index;
            int delimiterLength;
            byte[] delimiter = (byte[])this.xk();
            // An empty delimiter from xk() means no line can ever be found, so the method reports
            // false.
            if (delimiter.Length > 0)
            {
                index = this.buffer.FindInBuffer(delimiter);
                delimiterLength = delimiter.Length;
            }
            else
            {
                index = -1;
                delimiterLength = 0;
            }

            // When a line is found, the text before the delimiter becomes response, and the line
            // plus its delimiter are removed. For example "OK\r\nX" with "\r\n" gives "OK" and
            // leaves "X".
            if ((index != -1) && consume)
            {
                byte[] bytes = (byte[])this.buffer.GetBuffer();
                this.response = this.DecodeText(bytes, 0, index);
                this.buffer.RemoveRange(0, index + delimiterLength);
            }

            // Reports whether a full line is present even when consume is false.
            return index != -1;
        }

        /// <summary>
        /// Reads a whole line from the server, waiting until one is available.
        /// </summary>
        internal virtual void WaitForResponse()
        {
            // Any stored error is thrown before waiting, and any line already in the buffer is
            // returned at once without touching the socket.
            base.ThrowPending();
            this.response = null;
            if ((this.buffer.GetLength() > 0) && this.TryReceive())
            {
                return;
            }

            this.yR(true);
            this.WaitWithTimeout(0);
            while (this.response == null)
            {
                // Each time round the loop, a false result from xq() throws the stored Error if
                // there is one, or otherwise a 32000 "Connection closed." error, so the loop
                // cannot wait forever after a disconnect.
                if (!this.xq())
                {
                    throw (this.Error == null) ? new ConnectorException2(32000, "Connection closed.") : this.Error;
                }

                this.WaitRemaining();
            }
        }

        /// <summary>
        /// Reads a whole line from the server if it is available.<br>        
        /// Synchronized version.
        /// </summary>
        internal virtual void ReadResponseLine()
        {
            object syncRoot = this.SyncRoot;
            Monitor.Enter(syncRoot);
            try
            {
                base.ThrowPending();
                this.response = null;
                if ((this.buffer.GetLength() > 0) && this.TryReceive())
                {
                    return;
                }

                // Unlike WaitForResponse, this waits only once and does not loop, so response may
                // still be null when it returns.
                this.yR(true);
                this.WaitRemaining();
                this.yR(false);
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        protected internal virtual string DecodeText(byte[] data, int offset, int count)
        {
            return CertificateCodec.DecodeAsciiRange(data, offset, count);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public override void Y(byte[] data, bool lineComplete)
        {
            // Fast path: an empty buffer and a complete line mean data is already exactly one line
            // and is decoded without searching for a delimiter.
            if ((this.buffer.GetLength() == 0) && lineComplete)
            {
                this.response = this.DecodeText(data, 0, data.Length);
            }
            else
            {
                this.buffer.AssignOrAppend(data);
                if (lineComplete)
                {
                    // Appending the delimiter lets TryReceive find the end of a line that arrived
                    // without one.
                    this.buffer.AppendString(CertificateCodec.BytesToString(this.xk()));
                }

                // While no full line is available, yR(false) is not called and the bytes stay in
                // the buffer for the next call.
                if (!this.TryReceive())
                {
                    return;
                }
            }

            this.yR(false);
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public override void OnDataChunk(int count, byte[] data)
        {
            // Progress stops counting once an error has been recorded.
            if (this.Error == null)
            {
                this.bytesReceived += count;
                this.OnBlock(0, this.bytesReceived, data);
            }
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public override void OnLine(int code, string text)
        {
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public virtual void OnTrace(int code, string text)
        {
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public virtual void OnStarted(int direction)
        {
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public virtual void OnBlock(int direction, long total, byte[] data, int offset, int count)
        {
            // Copies just the requested slice so that overrides of the three-argument overload
            // receive an array holding exactly that block.
            this.OnBlock(direction, total, CertificateCodec.SliceBytes(data, offset, count));
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public virtual void OnBlock(int direction, long total, byte[] data)
        {
        }

        /// <summary>
        /// /// <exclude/>
        /// </summary>
        public virtual void OnFinished(int direction)
        {
        }

        // Fields
        protected internal static byte[] SpaceBytes = CertificateCodec.EncodeLatin(" ");
        /// <summary>
        /// Static initializers run once, so these single-byte arrays are built one time and shared
        /// by every connection.
        /// </summary>
        protected internal static byte[] DashBytes = CertificateCodec.EncodeLatin("-");
    }
}
