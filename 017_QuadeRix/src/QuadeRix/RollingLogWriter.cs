/*
 * Drains a shared queue of log lines into a UTF-8 file on a background thread and rotates the file
 * once its tracked size reaches a limit. Run snapshots and clears the queue under the queue's
 * lock, then writes outside that lock. The thread ends on its own after an idle period or after
 * Stop. The stats fields serve as both the rotation bookkeeping and the stop flag.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace QuadeRix
{

	/// <summary>
	/// Background writer that moves queued entries into a size-limited, rotating log file.
	/// </summary>
	internal sealed class RollingLogWriter
	{
		const  int LOG_FILE_POLL_DELAY_SECS = 2000;
		const  int LOG_FILE_MAX_SIZE_BYTES = 512000;

		string LogFile;
		TextWriter LogFileWriterObject = null;
		
		/// <summary>
		/// Start holds the rotation limit, Source the queue, End the FileInfoWrapper.R value read
		/// at open, flush or close, Cursor the UTF-8 bytes written since then, and IsIndefinite the
		/// stop flag.
		/// </summary>
		Asn1Integer.ReadState stats = new Asn1Integer.ReadState();

		/// <summary>
		/// Static, so all instances serialize opens, writes and closes on one lock; RotateLogs
		/// re-enters it through CloseLog and OpenLog.
		/// </summary>
		static object LOCK_OBJ = new object();

		/// <summary>
		/// Constructor.
		/// </summary>
		public RollingLogWriter(string logFile, long log_size, UntypedList _queue) 
		{
			this.LogFile = logFile;
			stats.Start = log_size;
			stats.Source = _queue;
			stats.End = 0;
			stats.Cursor = 0;
			stats.IsIndefinite = false;
		}
		
		/// <summary>
		/// This method is run by a background thread and writes the 
		/// queued entries to the log file.
		/// </summary> 
		public void Run() 
		{
		    stats.IsIndefinite = false;
			if (FileUtils.IsNullOrEmpty(LogFile)) 
			{
			    stats.IsIndefinite = true;
				return;
			}
			
			try 
			{
				OpenLog();
				bool stopping = false;
				long lastWriteTime = CurrentMillis() + LOG_FILE_POLL_DELAY_SECS;
				for (;;) 
				{
					if (stats.IsIndefinite)
					    stopping = true;
					
					UntypedList queueContents;
					lock (stats.Source)
					{
						queueContents = new UntypedList();
						queueContents.AddRange(stats.Source);
						stats.Source.Clear();
					}
					
					int nLogEntries = queueContents.CountItems();
					
					// Idle exit: after a write at time t the deadline is t+2000 ms, so empty polls
					// about every 100 ms end the thread just past that point, and the next Enqueue
					// starts a new one.
					if (CurrentMillis() > lastWriteTime && 0 == nLogEntries) 
					{
						break;
					}
					
					for (int i = 0; i < nLogEntries; i++) 
					{
						// Only the last entry of each snapshot forces a flush, so a batch costs
						// one flush unless the byte count passes the limit first.
						WriteLog((string)queueContents.PeekAt(i), (i == nLogEntries - 1));
					}
					
					lock (stats.Source)
					{
						// Once Stop has been seen at the top of the loop, one more snapshot is
						// drained before returning, so entries queued before Stop still reach the
						// file.
						if (stats.IsIndefinite && stopping)
						{
							return;
						}

						if (0 == nLogEntries)
						{
							Monitor.Wait(stats.Source, 100);
						} 
						else 
						{
							lastWriteTime = CurrentMillis() + LOG_FILE_POLL_DELAY_SECS;
						}
					}
				}
			} 
			catch(Exception) 
			{
			} 
			finally 
			{
				try 
				{
					CloseLog();
					stats.IsIndefinite = true;
				} 
				catch(Exception)
				{
				}
			}
		}
		
		public void Stop()
		{
			stats.IsIndefinite = true;
		}
		
		public bool IsStopped()
		{
			return stats.IsIndefinite;
		}
		
		void OpenLog() 
		{
			lock (LOCK_OBJ) 
			{
				if (LogFileWriterObject == null) 
				{
					LogFileWriterObject = new StreamWriter(LogFile, true, Encoding.UTF8);
					stats.End = new FileInfoWrapper(LogFile).R;
					stats.Cursor = 0;
				}
			}
		}
		
		void WriteLog(string strData, bool blFlush) 
		{
			lock(LOCK_OBJ) 
			{
				if (LogFileWriterObject != null && strData != null) 
				{
					RotateLogs();
					LogFileWriterObject.WriteLine(strData);
					stats.Cursor += FileUtils.GetUtf8Bytes(strData).Length;
									
					if (blFlush || stats.Cursor > LOG_FILE_MAX_SIZE_BYTES) 
					{
						LogFileWriterObject.Flush();
						stats.Cursor = 0;
						stats.End = new FileInfoWrapper(LogFile).R;
					}
				}
			}
		}
		
		void CloseLog() 
		{
			lock (LOCK_OBJ) 
			{
				if (LogFileWriterObject != null) 
				{
					LogFileWriterObject.Close();
				}
				stats.End = new FileInfoWrapper(LogFile).R;
				stats.Cursor = 0;
				LogFileWriterObject = null;
			}
		}
		
		void RotateLogs() 
		{
			if (stats.Start > 0)
			{
				// Rotation is off when the limit is zero or less. Otherwise, the file is closed,
				// rotated and reopened before the entry that would reach the limit is written.
				if (stats.Cursor + stats.End >= stats.Start)
				{
					CloseLog();
					FileUtils.RotateLogFile(LogFile);
					OpenLog();
				}
			}
		}

	    private static long CurrentMillis()
	    {
		    DateTime now = DateTime.Now;
		    // A tick is 100 ns, so dividing by 10000 gives milliseconds; these values are only
		    // compared with each other.
		    return (now.Ticks - 621355968000000000L) / 10000L;
	    }
	}
}
