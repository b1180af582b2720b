using System.Collections.Generic;
using System.Web;
using System.Collections;
using System.IO;
using MelmeTro;
using static MelmeTro.AppOps.Notify;
using MelmeTro.AppOps.HTTP;



namespace QuadeRix
{
	internal sealed class IntQueue
	{
		/// <summary>Parses an integer in a radix; the last two arguments are not used.</summary>
		internal static int ParseRadix<T0>(T0 text, int radix, int key1, int key2) where T0 : class
		{
			return System.Convert.ToInt32((string)(object)text, radix);
		}

		private int capacity;
		private int count;


		public DataHolder Holder;
		private MelmeTro.AppOps.Notify.Workspace workspace;
		internal IntQueue()
		{
			workspace = new MelmeTro.AppOps.Notify.Workspace();
			capacity = 128;
			workspace.Indexes = null;
			count = 0;
			workspace.Position = 0;
			// Indexes is sized once from the initial capacity of 128.
			workspace.Indexes = new int[capacity];
		}
		public int TryEnqueue(int BID)
		{
			int result;
			// Returns 1 when the queue is full, and 0 after the id is appended at the tail.
			if (count >= capacity)
			{
				result = 1;
			}
			else
			{
				workspace.Indexes[count] = BID;
				count++;
				result = 0;
			}
			return result;
		}

		public int TryRemove(int BID)
		{
			int result;
			// Only the head can be removed, and only when its id matches BID. Any other id leaves
			// the queue unchanged and returns 1.
			if (count <= 0 || workspace.Indexes[0] != BID)
			{
				result = 1;
			}
			else
			{
				int index = 1;
				// Shifts every remaining id one slot toward the front, so removal costs time in
				// proportion to count.
				while (index < count)
				{
					workspace.Indexes[index - 1] = workspace.Indexes[index];
					index++;
				}
				count--;
				result = 0;
			}
			return result;
		}

		internal int Peek()
		{
			int result;
			if (count > 0)
			{
				result = workspace.Indexes[0];
			}
			else
			{
				// -1 signals an empty queue, so ids of -1 cannot be told apart from empty.
				result = -1;
			}
			return result;
		}

		internal bool IsFull()
		{
			return count == capacity;
		}

		internal int GetCount()
		{
			return count;
		}

		internal int GetStatus()
		{
			return workspace.Position;
		}

		internal int SetStatus(int T)
		{
			workspace.Position = T;
			return 0;
		}

		internal int SetCapacity(int value)
		{
			capacity = value;
			return 0;
		}

		internal int GetCapacity()
		{
			return capacity;
		}
	}

	// This class contains the control structures for an in-process file or stream
	// transfer. The caller can inspect how many bytes were transferred
	internal sealed class FileTransfer2
	{
		private byte[] data;

		private long bytesTransferred;
		private long totalBytes;

		private StreamWrapper stream;
		private StreamWrapper outputStream;

		private bool flushOnClose;

		private DateTimeHelper handler;
		private string localFilePath;

		public IntQueue Queue;
		private SchemaFacet.PackedInfo info;
		public void SetData(byte[] data)
		{
			this.data = data;
		}

		public byte[] GetData()
		{
			return data;
		}

		public long GetStartByte()
		{
			return info.packedValue;
		}

		public void SetStartByte(long s)
		{
			info.packedValue = s;
		}

		public long GetBytesTransferred()
		{
			return this.bytesTransferred;
		}
		public void SetBytesTransferred(long f)
		{
			this.bytesTransferred = f;
		}
		public StreamWrapper GetStream()
		{
			return stream;
		}

		public StreamWrapper GetOutputStream()
		{
			return outputStream;
		}

		public bool IsOpen()
		{
			return info.packedFlag;
		}

		public DateTimeHelper GetHandler()
		{
			return handler;
		}
		public void SetHandler(DateTimeHelper callerson)
		{
			handler = callerson;
		}

		public long GetTotalBytes()
		{
			return totalBytes;
		}

		public void SetTotalBytes(long pos)
		{
			totalBytes = pos;
		}
		public void SetLocalFile(string path)
		{
			localFilePath = path;
		}

		public string GetLocalFile()
		{
			return localFilePath;
		}
		public void SetDescription(string name)
		{
			info.packedText = name;
		}

		public string GetDescription()
		{
			return info.packedText;
		}

		internal FileTransfer2(string name, byte[] data)
		{
			this.data = null;
			info.packedValue = 0L;
			this.bytesTransferred = 0L;
			totalBytes = 0L;
			info.packedFlag = true;
			stream = null;
			outputStream = null;
			flushOnClose = true;
			handler = null;
			localFilePath = "";
			info.packedText = "";
			Queue = new IntQueue();
			this.localFilePath = name;
			this.data = data;
		}

		public void Close()
		{
			if (stream != null)
			{
				// IOExceptions from close and flush are swallowed, so Close does not throw for
				// them. The fields are cleared either way.
				try
				{
					stream.Close();
				}
				catch (IOException)
				{
				}
				if (flushOnClose)
				{
					try
					{
						stream.Flush();
					}
					catch (IOException)
					{
					}
				}
				stream = null;
			}

			// The output stream is only flushed and released here, never closed. Its owner stays
			// responsible for closing it.
			if (outputStream != null)
			{
				if (flushOnClose)
				{
					try
					{
						outputStream.Flush();
					}
					catch (IOException)
					{
					}
				}
				outputStream = null;
			}

			info.packedFlag = true;
		}

		public void Download(string path, bool OW)
		{
			// With an empty path no file is checked or opened. The description and open flag are
			// still set below.
			if (EncodeStream.GetStringLength<string>(path, 592, 615) > 0)
			{
				var localFile = new FileWrapper(path);
				// The overwrite check applies only to a fresh download. With StartByte > 0 an
				// existing file is required, not refused.
				if (!OW && localFile.Exists() && GetStartByte() == 0L)
				{
					string text = "Cannot download file: LocalFile exists and Overwrite is set to false.";
					throw new ConnectionException(1108, text);
				}

				// Resuming needs the partial file already on disk. Otherwise the start offset
				// would point past the end of nothing.
				if (GetStartByte() > 0L && !localFile.Exists())
				{
					string text = "Cannot download file: LocalFile does not exist and StartByte > 0";
					throw new ConnectionException(1107, text);
				}

				try
				{
					// The second argument is true when Overwrite is off or a resume is requested.
					// For example, OW=true with StartByte 0 gives false, and OW=true with
					// StartByte 500 gives true.
					stream = new FileWriteStream(path, !OW || GetStartByte() > 0L);
				}
				catch (IOException ex)
				{
					string text = "Cannot create file: " + ConnectionException.GetExceptionText(ex);
					throw new ConnectionException(306, text);
				}
			}

			info.packedText = path;
			flushOnClose = true;
			info.packedFlag = false;
		}

		public static StreamWrapper Upload(string path, long[] kezooBytes, long startByte)
		{
			StreamWrapper uploadStream = null;
			// Both a missing path and a missing file raise 1107. Open and seek failures raise 303.
			if (EncodeStream.GetStringLength<string>(path, 453, 498) == 0)
			{
				string text = "You must set LocalFile or UploadStream before attempting to upload.";
				throw new ConnectionException(1107, text);
			}

			var localFile = new FileWrapper(path);
			if (!localFile.Exists())
			{
				string text = "Cannot upload file: LocalFile does not exist.";
				throw new ConnectionException(1107, text);
			}

			// This reports the whole file length, not the bytes left after startByte. For example,
			// a 1000-byte file with startByte 400 yields 1000, and the stream is positioned at
			// 400.
			kezooBytes[0] = localFile.Length;
			try
			{
				uploadStream = new FileReadStream(path);
			}
			catch (IOException ex)
			{
				string text = "Cannot open LocalFile: " + ConnectionException.GetExceptionText(ex);
				throw new ConnectionException(303, text);
			}

			// A startByte of zero or less reads from the beginning without seeking.
			if (startByte > 0L)
			{
				try
				{
					uploadStream.SeekTo(startByte);
				}
				catch (IOException ex2)
				{
					string text = "Cannot seek into LocalFile: " + ConnectionException.GetExceptionText(ex2);
					throw new ConnectionException(303, text);
				}
			}

			return uploadStream;
		}

		public void SetStream(StreamWrapper fs, bool wComp)
		{
			info.packedFlag = false;
			stream = fs;
			flushOnClose = wComp;
		}

		/// <summary>
		/// Unlike SetStream, this resets bytesTransferred to zero and fills outputStream rather
		/// than stream.
		/// </summary>
		public void Initialize(string description, StreamWrapper fs, bool wComp)
		{
			info.packedText = description;
			info.packedFlag = false;
			outputStream = fs;
			flushOnClose = wComp;
			this.bytesTransferred = 0L;
		}
	}
}
