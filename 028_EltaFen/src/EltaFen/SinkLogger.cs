using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace EltaFen
{
	internal class SinkLogger
	{
		public const string SinkEventPrefix="sinkevent://";
		private const string LOG_TIME_FORMAT="yyyy-MM-dd'T'HH:mm:ss.fffzzzz";

		private string _id=null;
		private long _lastLogMsg=0;
		
		private SinkWriter _logger=null;
		private RemoteFeed.WorkerState intl=new RemoteFeed.WorkerState();

		private SinkLogger(string id,String output)
		{
			this.intl.Entries=new ObjectList();
			this._id=id;
			this.intl.Label=output;
			this.intl.Priority=0;
			this._lastLogMsg=0;
			this.intl.Attempts=0;
			this._logger=null;
			this.intl.Runner=null;
			this.intl.IsDone=(output!=null&&output.StartsWith(SinkLogger.SinkEventPrefix))?true:false;
		}

		public void SetListener(ResponseReader listener)
		{
			this.intl.Reader=listener;
		}

		public string GetName()
		{
			return (string)this._id;
		}

		public string GetFormat()
		{
			return (string)this.intl.Label;
		}

		public int GetLevel()
		{
			return this.intl.Priority;
		}

		public static SinkLogger GetOrCreate(string output,int level,string cont)
		{
			lock(SinkLogger.logList)
			{
				SinkLogger rtn=null;
				string outputs=(output==null||output.IndexOf(SinkLogger.SinkEventPrefix)==0)?output:new EntryInfo(output).GetResourcePath();

				if(outputs!=null&&outputs.Length>0)
				{
					string id=LockHolder.NormalizeAlgorithm(outputs);

					if(SinkLogger.logList.ContainsKey(id))
					{
						rtn=(SinkLogger)SinkLogger.logList[id];
						
						// An existing logger gains one user and keeps the highest level asked for,
						// so levels 2 then 4 leave Priority at 4.
						int n=rtn.intl.Attempts+1;
						
						rtn.intl.Attempts=n;
						
						if(level>rtn.intl.Priority)
							rtn.intl.Priority=level;
					}
					else
					{
						rtn=new SinkLogger(id,outputs);
						
						rtn.intl.Priority=level;
						
						// The size limit is read only when the logger is first created; the cont
						// values of later callers are ignored.
						rtn._lastLogMsg=LogSettings.ParseSize(cont);
						
						rtn.intl.Attempts=1;
						
						SinkLogger.logList.Add(id,rtn);
					}
				}
				
				return rtn;
			}
		}

		public static SinkLogger Find(string output)
		{
			lock(SinkLogger.logList)
			{
				SinkLogger rtn=null;
				string outputs=(output==null||output.IndexOf(SinkLogger.SinkEventPrefix)==0)?output:new EntryInfo(output).GetResourcePath();
	
				if(outputs!=null&&outputs.Length>0)
				{
					string id=LockHolder.NormalizeAlgorithm(outputs);
					
					if(SinkLogger.logList.ContainsKey(id))
					{
						rtn=(SinkLogger)SinkLogger.logList[id];
					}
					else
					{
						// Unlike GetOrCreate, a missing logger is built but neither registered nor
						// counted, so Release never reaches it.
						rtn=new SinkLogger(id,outputs);
					}
				}
				
				return rtn;
			}
		}

		public static void Release(string output)
		{
			lock(SinkLogger.logList)
			{
				// The key is looked up as given, without resolving or normalizing, so it must
				// match the stored id that GetName returns.
				if(!LogSettings.IsEmpty(output)&&SinkLogger.logList.ContainsKey(output))
				{
					Object logger=SinkLogger.logList[output];
					SinkLogger logorg=(SinkLogger)logger;
					int n=logorg.intl.Attempts-1;

					logorg.intl.Attempts=n;

					// At zero users the writer is asked to stop and its thread is awaited before
					// removal, all while logList stays locked, so other lookups block until the
					// writer finishes.
					if(logger as SinkLogger!=null&&((SinkLogger)logger).intl.Attempts==0)
					{
						((SinkLogger)logger).AsyncFlush();
						
						((SinkLogger)logger).WaitForThread();
						
						if(SinkLogger.logList.ContainsKey(output))
							SinkLogger.logList.Remove(output);
					}
				}
			}
		}

		public void WaitForThread()
		{
			if(this.intl.Runner!=null)
			{
				// Spins without sleeping until the writer thread ends.
				do
				{}while(this.intl.Runner.IsAlive);
			}
		}

		public void Log(int level,string msg)
		{
			this.WriteEntry(level,msg,null,true);
		}

		public void Log(int level,string msg,string[] args)
		{
			this.WriteEntry(level,msg,args,true);
		}

		public void WriteEntry(int level,string msg,string[] args,bool defer)
		{
			// Entries are dropped when there is no output or no message, or when no listener is
			// set and the level exceeds Priority; level -1 passes this filter regardless.
			if(LogSettings.IsEmpty(this.intl.Label) || msg==null){}
			else if (this.intl.Reader==null&&level!=-1&&(level>this.intl.Priority)){}
			else
			{
				string restr=msg;

				if(args!=null&&args.Length>0)
					restr=LogSettings.Format(msg,args);

				TextBuffer buffer=new TextBuffer();

				if(defer && this.intl.Reader==null)
				{
					// Deferred lines without a listener get a prefix: leading CR, LF and tab
					// characters stay in front, then come the time, a tab, the level, a tab and
					// the rest, so a newline plus Hello at level 2 becomes the newline, the time,
					// tab, 2, tab, Hello.
					string now=DateTime.Now.ToString(SinkLogger.LOG_TIME_FORMAT);
					
					int k;
					
					for(k=0; k < restr.Length; k++)
					{
						char ch1 = restr[k];
						if(ch1=='\r' || ch1=='\n' || ch1=='\t')
						{
							buffer.Append(ch1);
						}
						else
						{
							break;
						}
					}

					buffer.Append(now).Append("\t").Append((object)level).Append("\t").Append(ByteConverter.SubstringFrom(restr,k));

				}
				else
				{
					buffer.Append(restr);
				}

				if(this.intl.Reader!=null)
					this.intl.Reader.Log(buffer.ToString(),level);

				if(!this.intl.IsDone)
					this.Enqueue(buffer.ToString());
			}
		}

		public bool IsIdle()
		{
			bool isppty;

			lock(this.intl.Entries)
			{
				// Idle means nothing is queued and either no writer exists or its stop was already
				// requested.
				isppty=this.intl.Entries==null||this._logger==null||this._logger.IsStopRequested();
				
				isppty=this.intl.Entries.Count==0&&isppty==true;
			}

			return isppty;
		}

		private void AsyncFlush()
		{
			if(this._logger!=null)
			{
				lock(this.intl.Entries)
				{
					// Only sets the stop flag; Run notices it on a later pass and drains what is
					// left first.
					this._logger.RequestStop();
				}
			}
		}

		private void Enqueue(string msg)
		{
			lock(this.intl.Entries)
			{
				this.intl.Entries.Add(msg);

				// The thread is checked on every enqueue because Run exits on its own after an
				// idle spell.
				this.StartThread();

				// PulseAll is called while Entries is locked, as Monitor requires, to wake a
				// writer sleeping in WaitOn.
				SinkLogger.Notify(this.intl.Entries);
			}
		}

		private void StartThread()
		{
			if(this._logger==null)
			{
				// The writer is created once per logger and reused whenever its thread is
				// restarted.
				this._logger=new SinkWriter(this.intl.Label, this._lastLogMsg, this.intl.Entries);
			}

			if(this.intl.Runner==null||(!this.intl.Runner.IsAlive))
			{
				this.intl.Runner=new Thread(new ThreadStart(this._logger.Run));
				this.intl.Runner.Start();
			}
		}

		private static void Notify(object target)
		{
			Monitor.PulseAll(target);
		}

		private static ArgumentTable logList=new ArgumentTable();
	}

	internal sealed partial class SinkWriter
	{
		//The sink log cycle time
		private const int FLUSH_TIME=2000;
		private const int SINK_SIZE = 512000;

		private ObjectList _list;

		private long _lastLogMsg;
		private bool _stop=false;
		private TextWriter _logWriter=null;

		private RandomValues.ValueRecord Class = new RandomValues.ValueRecord();

		private static object _syncRoot = new object();

		public SinkWriter(string output,long lstLogMsg,ObjectList list)
		{
			this.Class.Label = output;
			this.Class.FirstValue = lstLogMsg;
			this._list=list;
			this._lastLogMsg=0;
			this.Class.SecondValue=0;
			this._stop=false;
		}

		//Worker thread method. 
		public void Run()
		{
			this._stop=false;
			
			if(LogSettings.IsEmpty(this.Class.Label))
			{
				this._stop=true;
			}
			else
			{
				try
				{
					// Initializing the log.
					InitializeLog();
					
					bool rsp=false;
					
					long cutTime=GetUnixTime()+FLUSH_TIME;
					
					while(true)
					{
						// rsp records that stop was already set at the top of this pass, so the
						// loop quits only after a full drain that began after the stop request.
						if(this._stop)rsp=true;
						
						ArrayList logentries;
						
						lock(this._list)
						{
							// The batch is copied and the shared list cleared under the lock, so
							// the file writes that follow happen without holding it.
							logentries=new ArrayList(this._list);
							
							this._list.Clear();
						}
						
						int entries=logentries.Count;
						
						// Exits when FLUSH_TIME (2000 ms) has passed since the last non-empty
						// batch and nothing new arrived; StartThread brings the thread back later.
						if(GetUnixTime()>cutTime && entries==0)
						{
							break;
						}
						
						for(int n=0; n < entries; n++)
						{
							// The second argument is true only for the last line of the batch.
							FlushLog((string)logentries[n], n == entries-1);
						}
						
						lock(this._list)
						{
							if(this._stop)
							{
								if(rsp)break;
							}

							// Wait for new entries when the batch was empty
							if(entries==0)
							{
								// Waits up to 100 ms or until Enqueue pulses the list.
								SinkWriter.WaitOn(this._list, 100);
							}
							else
							{
								cutTime = GetUnixTime()+FLUSH_TIME;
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
						// Any exception ends the loop silently; the log is then cleared and the
						// writer marked stopped.
						this.ClearAll();
						
						this._stop=true;
					}
					catch(Exception)
					{
					}
				}
			}
		}

		public void RequestStop()
		{
			this._stop=true;
		}

		public bool IsStopRequested()
		{
			return this._stop;
		}

		// Starts a new log once the maximum log size is reached.
		private void CheckRollover()
		{
			if(this.Class.FirstValue > 0)
			{
				// Rolls over once SecondValue plus _lastLogMsg reaches FirstValue, for example
				// 511000 + 1000 against 512000; a FirstValue of 0 or less disables it.
				if(!(this.Class.SecondValue + this._lastLogMsg < this.Class.FirstValue))
				{
					this.ClearAll();
					
					LogSettings.Delete(this.Class.Label);
					
					InitializeLog();
				}
			}
		}

		private static void WaitOn(object target,int timeout)
		{
			Monitor.Wait(target, timeout);
		}

		private static long GetUnixTime()
		{
			DateTime now=DateTime.Now;
			// 621355968000000000 is the tick count of the Unix epoch, and dividing by 10000 turns
			// ticks into milliseconds; DateTime.Now makes the count local time.
			return (now.Ticks - 621355968000000000L) / 10000L;
		}
	}
}
