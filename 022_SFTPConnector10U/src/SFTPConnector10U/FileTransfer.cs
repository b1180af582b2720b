/*
 * Tracks the local side of one transfer. A FileStreamBase.TransferState holds the buffer, offsets,
 * a stream in Attributes, a path in FileName and the IsDirty flag, while activeStream and
 * ownsStream cover a second stream. PrepareDownload opens a local Credentials object as
 * Attributes, the static PrepareUpload opens and positions a local file for reading, and
 * AttachStream and Initialize plug in caller streams instead. IsDirty is true at construction and
 * after Reset, and false once any of PrepareDownload, AttachStream or Initialize runs.
 */
namespace SFTPConnector10U
{
    using System;
    using System.IO;

    internal sealed class FileTransfer
    {
        /// <summary>
        /// Set by Initialize. Reset flushes and closes it only when ownsStream is true.
        /// </summary>
        private ChainedStream activeStream;
        /// <summary>
        /// A single flag covers both streams: the last call to set it decides whether Reset closes
        /// either one.
        /// </summary>
        private bool ownsStream;
        private string localPath;
        /// <summary>
        /// Holds most of the transfer values; the getters and setters below read and write its
        /// members directly.
        /// </summary>
        private FileStreamBase.TransferState state;

        public byte[] GetBuffer()
        {
            byte[] buffer = this.state.Buffer;
            return (byte[]) buffer;
        }

        public long GetStartByte()
        {
            long offset = this.state.Offset;
            return offset;
        }

        public void SetStartByte(long offset)
        {
            this.state.Offset = offset;
        }

        public long GetTotalBytes()
        {
            long length = this.state.Length;
            return length;
        }

        public void SetTotalBytes(long length)
        {
            this.state.Length = length;
        }

        /// <summary>
        /// A direct cast, so a non-null value of another type throws InvalidCastException.
        /// </summary>
        public ChainedStream GetStream()
        {
            object o = this.state.Attributes;
            return (ChainedStream) o;
        }

        public ChainedStream GetActiveStream()
        {
            object o = this.activeStream;
            return (o as ChainedStream);
        }

        /// <summary>
        /// Returns IsDirty: true from construction and after Reset, false after PrepareDownload,
        /// AttachStream or Initialize.
        /// </summary>
        public bool IsComplete()
        {
            bool complete = this.state.IsDirty;
            return complete;
        }

        public HttpDateTime GetCallback()
        {
            object o = this.state.Handle;
            return (o as HttpDateTime);
        }

        public void SetCallback(HttpDateTime callback)
        {
            this.state.Handle = (callback as HttpDateTime);
        }

        public long GetProcessedBytes()
        {
            long position = this.state.Position;
            return position;
        }

        public void SetProcessedBytes(long position)
        {
            this.state.Position = position;
        }

        public string GetLocalPath()
        {
            return (string) this.localPath;
        }

        public string GetRemotePath()
        {
            IComparable comparable = this.state.FileName;
            return (comparable as string);
        }

        /// <summary>
        /// The buffer reference is stored as given, and the transfer starts with IsDirty true and
        /// no streams.
        /// </summary>
        internal FileTransfer(string localPath, byte[] buffer)
        {
            this.state = new FileStreamBase.TransferState();
            this.state.Buffer = null;
            this.state.Offset = 0L;
            this.state.Length = 0L;
            this.state.Position = 0L;
            this.state.IsDirty = true;
            this.state.Attributes = null;
            this.activeStream = null;
            this.ownsStream = true;
            this.state.Handle = null;
            this.localPath = "";
            this.state.FileName = "";
            this.localPath = localPath;
            this.state.Buffer = buffer;
        }

        /// <summary>
        /// Attributes is always flushed but closed only when owned, and flush errors are swallowed
        /// so that Close still runs. For activeStream, Flush and Close share one try block, so a
        /// Flush IOException skips its Close. Both references are cleared either way.
        /// </summary>
        public void Reset()
        {
            if (this.state.Attributes != null)
            {
                try
                {
                    this.state.Attributes.Flush();
                }
                catch (IOException)
                {
                }
                if (this.ownsStream)
                {
                    try
                    {
                        this.state.Attributes.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
                this.state.Attributes = null;
            }
            if (this.activeStream != null)
            {
                if (this.ownsStream)
                {
                    try
                    {
                        this.activeStream.Flush();
                        this.activeStream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
                this.activeStream = null;
            }
            this.state.IsDirty = true;
        }

        /// <summary>
        /// The checks and the open run only when GetStringLength of localFile is above zero;
        /// otherwise no stream is opened, but the transfer is still marked active. With overwrite
        /// false, an existing file and Offset 0, it throws 0x454. With Offset 100 and no file, it
        /// throws 0x453.
        /// </summary>
        public void PrepareDownload(string localFile, bool overwrite)
        {
            object message;
            if (HttpFileReceiver.GetStringLength<string>(localFile, 435, 'Ǧ') > 0)
            {
                RemoteFile file = new RemoteFile(localFile);
                if (!overwrite && file.Exists() && (this.state.Offset == 0L))
                {
                    message = "Cannot download file: LocalFile exists and Overwrite is set to false.";
                    throw new SftpException2(0x454, (string) message);
                }
                if ((this.state.Offset > 0L) && !file.Exists())
                {
                    message = "Cannot download file: LocalFile does not exist and StartByte > 0";
                    throw new SftpException2(0x453, (string) message);
                }
                try
                {
                    // The second argument is true when overwrite is off or Offset is above zero,
                    // and false only for overwrite with Offset 0.
                    this.state.Attributes = new Credentials(localFile, !overwrite || (this.state.Offset > 0L));
                }
                catch (IOException exception)
                {
                    // An IOException is rethrown as SftpException2 0x132 with its message
                    // appended.
                    message = StringJoiner.JoinStrings<string, string>("Cannot create file: ", SftpException2.GetErrorMessage(exception), 0x221, 'ɓ');
                    throw new SftpException2(0x132, (string) message);
                }
            }
            // FileName receives localFile even when no stream was opened.
            this.state.FileName = (string) localFile;
            this.ownsStream = true;
            this.state.IsDirty = false;
        }

        /// <summary>
        /// Static: it returns a new stream that the caller must track and close. The file size is
        /// written into size[0], so the array needs at least one element.
        /// </summary>
        public static ChainedStream PrepareUpload(string localFile, long[] size, long startByte)
        {
            object stream = null;
            if (HttpFileReceiver.GetStringLength<string>(localFile, 0x27, 'r') == 0)
            {
                object message = "You must set LocalFile or UploadStream before attempting to upload.";
                throw new SftpException2(0x453, (string) message);
            }
            RemoteFile file = new RemoteFile(localFile);
            if (!file.Exists())
            {
                object missingMessage = "Cannot upload file: LocalFile does not exist.";
                throw new SftpException2(0x453, (string) missingMessage);
            }
            // The size is recorded before the open, so it is set even if opening fails.
            size[0] = file.Size();
            try
            {
                stream = new FileBackedStream(localFile);
            }
            catch (IOException exception)
            {
                object openMessage = StringJoiner.JoinStrings<string, string>("Cannot open LocalFile: ", SftpException2.GetErrorMessage(exception), 0x21a, 'ɨ');
                throw new SftpException2(0x12f, (string) openMessage);
            }
            // A startByte of 0 or below leaves the stream at its start.
            if (startByte > 0L)
            {
                try
                {
                    ((ChainedStream) stream).Seek(startByte);
                }
                catch (IOException exception3)
                {
                    object seekMessage = StringJoiner.JoinStrings<string, string>("Cannot seek into LocalFile: ", SftpException2.GetErrorMessage(exception3), 0x176, 'Ą');
                    throw new SftpException2(0x12f, (string) seekMessage);
                }
            }
            return (ChainedStream) stream;
        }

        /// <summary>
        /// Uses a caller-supplied stream as Attributes instead of opening a file; owns decides
        /// whether Reset closes it.
        /// </summary>
        public void AttachStream(ChainedStream stream, bool owns)
        {
            this.state.IsDirty = false;
            this.state.Attributes = stream;
            this.ownsStream = owns;
        }

        /// <summary>
        /// Sets activeStream and resets Length to 0. Because ownsStream is shared, owns here also
        /// governs whether Reset closes Attributes.
        /// </summary>
        public void Initialize(string remotePath, ChainedStream stream, bool owns)
        {
            object path = remotePath;
            this.state.FileName = path as string;
            this.state.IsDirty = false;
            this.activeStream = stream;
            this.ownsStream = owns;
            this.state.Length = 0L;
        }
    }
}
