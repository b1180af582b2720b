using System;
using System.Threading;

namespace QuadeRix
{

	/// <summary>
	/// Shared, named log sessions whose entries are passed to a background log writer.
	/// </summary>
	internal class SinkEventSession
	{

	    public const string SinkPrefix = "sinkevent://";
	    private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz";

		UntypedList queue;
	    Thread queueWriter;
		bool isChannelConnection;

		string url;
		string handle;
		int priority;
		long maxLogSize;
		int usage;
		RollingLogWriter logWriter;
		IIndexWriter2 parent;

		/// <summary>
		/// Keyed by the trimmed path; every access is made under a lock on this table.
		/// </summary>
		static ObjectTable connections = new ObjectTable();
		
		SinkEventSession(string sessionUrl, string connHandle)
		{
		    queue = new UntypedList();
			url = sessionUrl;
			handle = connHandle;
			priority = 0;
			maxLogSize = 0;
			usage = 0;
			logWriter = null;
			queueWriter = null;
			isChannelConnection = connHandle != null && connHandle.IndexOf(SinkPrefix) == 0;
		}
		
		/// <summary>
		/// Sets the writer that receives every entry of this session.
		/// </summary>
		public void SetParent(IIndexWriter2 writer)
		{
			parent = writer;
		}
		
		public string GetUrl()
		{
			return url;
		}
		
		public string GetSinkName()
		{
			return handle;
		}
		
		public int GetPriority()
		{
			return priority;
		}
		
		/// <summary>
		/// Returns the shared session for the given log target and counts the new user.
		/// </summary>
		public static SinkEventSession Acquire(string logUrl, int entryPriority, string maxSize)
		{
			SinkEventSession retObj;
			lock (connections)
			{
				retObj = null;
				string path = logUrl;
				if (path != null && path.IndexOf(SinkPrefix) != 0)
				{
					path = new FileInfoWrapper(logUrl).GetPath();
				}

				if (path != null && path.Length > 0)
				{
					string connHandle = path.Trim();
					if (connections.ContainsKey(connHandle))
					{
						retObj = (SinkEventSession)connections.Get(connHandle);
						retObj.usage = retObj.usage + 1;
						// A shared session keeps the highest priority that any user asked for, so
						// users at 2 and 5 leave it at 5; maxSize applies only from the first
						// Acquire.
						if (entryPriority > retObj.priority)
						{
							retObj.priority = entryPriority;
						}
					}
					else
					{
						retObj = new SinkEventSession(connHandle, path);
						retObj.priority = entryPriority;
						retObj.maxLogSize = FileUtils.ParseSizeBytes(maxSize);
						retObj.usage = 1;
						connections.Set(connHandle, retObj);
					}
				}
			}

			return retObj;
		}
		
		/// <summary>
		/// Returns the session for the given log target without registering a user.
		/// </summary>
		public static SinkEventSession Find(string logUrl)
		{
			SinkEventSession retObj;
			lock (connections) 
			{
				retObj = null;
				string path = logUrl;
				if (path != null && path.IndexOf(SinkPrefix) != 0)
				{
					path = new FileInfoWrapper(logUrl).GetPath();
				}

				if (path != null && path.Length > 0)
				{
					string connHandle = path.Trim();
					if (connections.ContainsKey(connHandle))
					{
						retObj = (SinkEventSession)connections.Get(connHandle);
					}
					else
					{
						// An unknown target yields a new session with usage 0 that is not stored
						// in the table.
						retObj = new SinkEventSession(connHandle, path);
					}			
				}
			}

			return retObj;
		}
		
		/// <summary>
		/// Releases one user of the session with the given key and disposes it with its last user.
		/// </summary>
		/// <param name='connKey'> Key used acquire the object.</param>
		public static void Release(string connKey)
		{
			lock (connections)
			{
				if (!FileUtils.IsNullOrEmpty(connKey) && connections.ContainsKey(connKey))
				{
					SinkEventSession object2dispose = (SinkEventSession)connections.Get(connKey);
					object2dispose.usage--;
					if (object2dispose != null && object2dispose.usage == 0) 
					{
						object2dispose.StopWriter();
						// This wait runs while the table lock is held, so Acquire, Find and
						// Release on other threads block until the writer thread has ended.
						object2dispose.WaitForWorker();
						if (connections.ContainsKey(connKey))
							connections.RemoveKey(connKey);
					}
				}
			}
		}

		public void WaitForWorker()
		{
			if (queueWriter != null)
			{
				// Spins until the writer thread ends, which happens after Stop once the writer has
				// drained its last snapshot.
				while (queueWriter.IsAlive)
				{
				}
			}
		}

		public void WriteEntryNoFields(int status, string txt)
		{
			WriteEntry(status, txt, null, true);
		}

		public void WriteEntryWithFields(int status, string txt, string[] args)
		{
			WriteEntry(status, txt, args, true);
		}

		/// <summary>
		/// Formats an entry and passes it to the parent writer and the log queue.
		/// </summary>
		public void WriteEntry(int status, string txt, string[] args, bool parseArgs)
		{
			if (FileUtils.IsNullOrEmpty(handle) || txt == null)
				return;

			// Without a parent, entries whose status exceeds priority are dropped unless the
			// status is -1; with priority 2, status 3 is dropped and status 1 is kept.
			if (parent == null && status != -1 && status > priority)
				return;
			
			string argStr = txt;
			
			if (args != null && args.Length > 0) 
			{
			  argStr = FileUtils.TrimJoin(txt, args);
			}
			
			TextBuilder logEntry = new TextBuilder();
			if (parseArgs && null == parent) 
			{
				string timeString = DateTime.Now.ToString(DateFormat);
				int i = 0;
				// Leading \r, \n and \t characters are copied ahead of the timestamp. For example,
				// "\nDone" with status 1 becomes "\n", the time, a tab, "1", a tab and then
				// TextCodec.TailOfString of the text from index 1.
				for (; i < argStr.Length; i++)
				{
					char c = argStr[i];
					if (c != '\r' && c != '\n' && c != '\t')
						break;
					logEntry.Append(c);
				}
				
				logEntry.Append(timeString).Append("\t").Append(status).Append("\t").Append(TextCodec.TailOfString(argStr, i));
			} 
			else 
			{
				// Entries for a parent, and entries with parseArgs false, are passed on without a
				// timestamp or status.
				logEntry.Append(argStr);
			}
				
			if(null != parent) 
			{
				parent.AddIndex(logEntry.ToString(), status);
			}
				
			if(!isChannelConnection)
				Enqueue(logEntry.ToString());
		}

		public bool IsEmpty()
		{
			lock (queue)
			{
				// Empty means nothing is queued and the writer was either never created or reports
				// itself stopped.
				bool stopped = logWriter == null || logWriter.IsStopped();
				return queue.CountItems() == 0 && stopped;
			}
		}

		private void StopWriter()
		{
			if (logWriter != null)
			{
				// Setting the flag under the queue lock orders it against the writer's final stop
				// check, which runs under the same lock.
				lock (queue) 
				{
					logWriter.Stop();
				}
			}
		}

		private void Enqueue(string queueText)
		{
			lock (queue)
			{
			    queue.Add(queueText);
				StartWriter();
				// PulseAll wakes a writer that is blocked in Monitor.Wait on this queue, so it
				// does not sit out its 100 ms timeout.
				Notify(queue);
			}
		}
		
		private void StartWriter()
		{
			if (logWriter == null)
				logWriter = new RollingLogWriter(handle, maxLogSize, queue);

			// One RollingLogWriter is reused. A new thread starts whenever the previous one has
			// exited, for example after its idle timeout, and Run clears the stop flag when it
			// begins.
			if (!(queueWriter != null && queueWriter.IsAlive))
			{
				queueWriter = new Thread(new ThreadStart(logWriter.Run));
				queueWriter.IsBackground = true;
				queueWriter.Start();
			}
		}

		private static void Notify(object obj)
		{
			Monitor.PulseAll(obj);
		}
	}

}
