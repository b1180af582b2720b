namespace QuadeRix
{
	/// <summary>
	/// Holds one pending client event so it can be raised later on the owner; only the last Set
	/// call before Execute is delivered.
	/// </summary>
	internal sealed class QueuedOperation
	{
		private const int KindNone = 0;
		private const int KindProgress = 1;
		private const int KindDirEntry = 2;
		private const int KindData = 3;
		private const int KindFinished = 4;

		private int direction;
		private string entryText;
		private bool isDirectory;
		private long entrySize;
		private FtpClient2 owner;
		private object waitObject;
		private int kind;
		private string entryName;
		private long bytesTransferred;
		private byte[] data;
		private string entryTime;

		internal QueuedOperation(FtpClient2 client, object waitObject)
		{
			owner = null;
			this.waitObject = null;
			kind = KindNone;
			direction = 0;
			entryText = "";
			entryName = "";
			isDirectory = false;
			entrySize = 0L;
			bytesTransferred = 0L;
			data = SessionBase.emptyBytes;
			entryTime = "";
			owner = client;
			this.waitObject = waitObject;
		}

		internal void Execute()
		{
			// The kind is cleared before dispatch so the slot reads as idle even if the owner
			// callback throws.
			int current = kind;
			kind = KindNone;
			switch (current)
			{
				case KindProgress:
					{
						owner.OnProgress(direction);
						break;
					}
				case KindDirEntry:
					{
						owner.RaiseDirEntry(entryText, entryName, isDirectory, entrySize, entryTime);
						break;
					}
				case KindData:
					{
						owner.OnDataBlock(direction, bytesTransferred, data);
						break;
					}
				case KindFinished:
					{
						owner.OnFinished(direction);
						break;
					}
			}
			// Released after every dispatch, including when nothing was pending, so a waiter is
			// never left blocked.
			NetworkHelper.ReleaseObject(waitObject);
		}

		internal bool IsIdle()
		{
			return kind == KindNone;
		}

		internal void SetPosition(int value)
		{
			direction = value;
			kind = KindProgress;
		}

		/// <summary>
		/// Overwrites any earlier unsent event; callers must wait for IsIdle before queueing
		/// another.
		/// </summary>
		internal void SetName(string text, string name, bool directory, long size,
			string time)
		{
			entryText = text;
			entryName = name;
			isDirectory = directory;
			entrySize = size;
			entryTime = time;
			kind = KindDirEntry;
		}

		internal void SetData(int value, long transferred, byte[] block)
		{
			direction = value;
			bytesTransferred = transferred;
			data = block;
			kind = KindData;
		}

		internal void Complete(int value)
		{
			direction = value;
			kind = KindFinished;
		}
	}
}
