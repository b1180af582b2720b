/*
 * Keeps per-session timing, threading, culture, GUI and recording settings on top of its base
 * sink, and routes named configuration options to their getters and setters. A stack of earlier
 * master threads lets CaptureMasterThread and ReleaseMasterThread be nested. StartClock stamps a
 * start time, and ApplyRemainingTimeout turns that start time, Retries and TimeoutMilliseconds
 * into a remaining budget. WaitWithTimeout then spends that budget in slices of at most 20 ms.
 * StartRecording opens an optional file, RecordData writes traffic to it as expect-style lines,
 * and StopRecording closes it.
 */
using MelmeTro;
using System;
using System.Threading;

namespace XmlOpsu
{
	internal class TimedSession : ILogSink
	{
		protected internal StringMatchHelper Matcher = null;
		/// <summary>
		/// Multiplied by TimeoutMilliseconds to give the wait budget in ApplyRemainingTimeout; zero
		/// makes StartClock store 0, which turns the deadline off.
		/// </summary>
		protected internal int Retries = 0;
		/// <summary>
		/// Unix time in milliseconds taken by StartClock, or 0 when no deadline is running.
		/// </summary>
		protected internal long StartTicks = 0L;		
		/// <summary>
		/// When true, RestartTimer leaves StartTicks alone, so the budget counts from the last
		/// StartClock call instead of from the latest activity.
		/// </summary>
		protected internal bool AbsoluteTimeout = false;
		/// <summary>
		/// Only ApplyOption changes this, and only to 1 or 1000, so Retries counts either
		/// milliseconds or seconds; for example, Retries 30 at 1000 gives a 30000 ms budget.
		/// </summary>
		protected internal int TimeoutMilliseconds = 1000;
		protected internal Thread MasterThread = null;
		/// <summary>
		/// Earlier MasterThread values, pushed by SetMasterThread and popped by
		/// ReleaseMasterThread; a null can be pushed when no master thread was set.
		/// </summary>
		private ObjectList threadStack = new ObjectList();

		protected internal bool SynchronizeEvents = false;
		private bool useMasterThread = true;
		private bool gui = false;
		private bool useCustomAWTEventQueue = true;
		/// <summary>
		/// When this path has zero length, StartRecording opens no stream, so recording stays off.
		/// </summary>
		private string recordFile = ILogSink.jt;
		private CharClassifier recordStream = null;
		private string tCulture = ILogSink.jt;
		private string tUICulture = ILogSink.jt;

		internal TimedSession(object sender) : 
			base(sender)
		{
						
			try 
			{
				// Applies guiDefault through SetGuiAvailable, which also checks for a web request
				// context; a Command thrown here is ignored, so construction still succeeds.
				SetGuiAvailable(guiDefault);
			}
			catch(Command ex)
			{

			}
		}
		protected internal void SetUseMasterThread(bool toUse){
			useMasterThread = toUse;
		}
		protected internal bool GetUseMasterThread(){
			bool retVal = useMasterThread;
			return retVal;
		}
		protected internal void SetSynchronizeEvents(bool toSync){
			SynchronizeEvents = toSync;
		}
		protected internal bool GetSynchronizeEvents(){
			bool retVal = SynchronizeEvents;
			return retVal;
		}
		internal void CaptureMasterThread()
		{			
			// Does nothing when UseMasterThread is off, so the thread stack is untouched.
			if(useMasterThread){
				SetMasterThread(NetworkHelpers.GetCurrentThread());
			}				
		}
		internal void SetMasterThread(Thread newThread)
		{
			// A repeat call with the thread that is already current pushes nothing onto the stack.
			if(MasterThread!=newThread){
				threadStack.AddItem(MasterThread);
				MasterThread = newThread;
			}
		}
		internal void ReleaseMasterThread()
		{
			// Restores the most recently pushed thread, or clears MasterThread once the stack is
			// empty.
			if(threadStack.ItemCount()>0){
				MasterThread = (Thread)threadStack.GetAt(threadStack.ItemCount()-1);
				threadStack.RemoveItemAt(threadStack.ItemCount()-1);				
			}else{
				MasterThread = null;
			}
			return;			
		}
		public string GetThreadCulture()
		{
			string retVal = tCulture;
			return retVal;
		}
		public void SetThreadCulture(string thisCulture)
		{
			tCulture = thisCulture;
		}
		public string GetThreadUiCulture()
		{
			string retVal = tUICulture;
			return retVal;
		}
		public void SetThreadUiCulture(string thisCulture)
		{
			tUICulture = thisCulture;
		}
		/// <summary>
		/// For each known option name, the current value is returned as a string when hQ() is true;
		/// otherwise the value from hg() (flags) or hA() (text) is stored and the empty result is
		/// returned.
		/// </summary>
		override protected internal string ApplyOption(ConfigAttribute configurationString) 
		{		
			string retVal = ILogSink.jt;			

			 if (configurationString.hM("AbsoluteTimeout"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   retVal = ReflectionMethodLocator.w(ILogSink.jt, GetAbsoluteTimeout(), 173, 129);
				   }
				   else
				   {					  						
						SetAbsoluteTimeout(configurationString.hg());					
				   }  
			}else if (configurationString.hM("UseMasterThread"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   retVal = ReflectionMethodLocator.w(ILogSink.jt, GetUseMasterThread(), 825, 789);
				   }
				   else
				   {					  						
						SetUseMasterThread(configurationString.hg());					
				   }  
			}else if (configurationString.hM("SynchronizeEvents"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   retVal = ReflectionMethodLocator.w(ILogSink.jt, GetSynchronizeEvents(), 304, 284);
				   }
				   else
				   {					  						
						SetSynchronizeEvents(configurationString.hg());					
				   }  
			}else if (configurationString.hM("TimeoutInMilliseconds"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   // Reports true only when the millisecond mode is active, meaning
					   // TimeoutMilliseconds equals 1.
					   retVal = ReflectionMethodLocator.w(ILogSink.jt, TimeoutMilliseconds == 1, 357, 329);
				   }
				   else
				   {					  						
						// True switches the timeout unit to 1 ms per Retries step, and false
						// restores 1000 ms per step.
						TimeoutMilliseconds = configurationString.hg()? 1:1000;					
				   }  

			 }else if (configurationString.hM("GuiAvailable"))
				{		   
					if (configurationString.hQ()) 
					{
						retVal = ReflectionMethodLocator.w(ILogSink.jt, IsGuiAvailable(), 693, 665);
					}
					else
					{					  						
						 SetGuiAvailable(configurationString.hg());					
					}  
				   
			}else if (configurationString.hM("RecordToFile"))
				{		   
					if (configurationString.hQ()) 
					{
						retVal = GetRecordFilePath();
					}
					else
					{					  						
						 SetRecordFilePath(configurationString.hA());					
					}  
			}else if (configurationString.hM("UseCustomAWTEventQueue"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   retVal = ReflectionMethodLocator.w("", GetUseCustomEventQueue(), 107, 71);
				   }
				   else
				   {					  						
						SetUseCustomEventQueue(configurationString.hg());					
				   }  

			} else if (configurationString.hM("ThreadCulture"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   retVal = GetThreadCulture() ;
				   }
				   else
				   {					  						
						SetThreadCulture(configurationString.hA());					
				   }  
			} else if (configurationString.hM("ThreadUICulture"))
				{		   
				   if (configurationString.hQ()) 
				   {
					   retVal = GetThreadUiCulture() ;
				   }
				   else
				   {					  						
					   SetThreadUiCulture(configurationString.hA());					
				   }  
			}
			else {				
				
				// Any option name not matched above is handled by the base class.
				retVal = base.ApplyOption(configurationString) ;
			} 				
			return retVal;
		}
		public virtual void SetAbsoluteTimeout(bool thisAbsoluteTimeout)
		{
			AbsoluteTimeout = thisAbsoluteTimeout;		
		}
		public virtual bool GetAbsoluteTimeout()
		{
			bool retVal = AbsoluteTimeout;								
			return retVal;		
		}

		public void SetRecordFilePath(string thisRecordFile)
		{
			recordFile = thisRecordFile;		
		}		
		public string GetRecordFilePath()
		{
			string retVal = recordFile;						
			return retVal;		
		}
		/// <summary>
		/// Sets the default read timeout in seconds.
		/// </summary>
		/// <param name = "seconds"> The new default read timeout, in seconds.</param>
		public virtual void SetRetries(int seconds)
		{
			lock(la) 			     
			{
				Retries = seconds;
				NetworkHelpers.ReleaseObject(la); 
			}				      					

		}
		/// <summary>
		///   Gets the default read timeout.
		/// </summary>
		/// <returns>The read timeout currently in effect, in seconds.
		/// </returns>
		public int GetRetries()
		{
			int retVal = Retries;
			return retVal;
		}
		public bool GetUseCustomEventQueue()
		{
		    bool retVal = useCustomAWTEventQueue;
		    return(retVal);
		}
		
		public void SetUseCustomEventQueue(bool useIt)
		{
		    useCustomAWTEventQueue = useIt;
		}


		internal virtual void StartClock()
		{
			// A zero Retries stores 0, which ApplyRemainingTimeout and RestartTimer both treat as
			// no deadline.
			StartTicks = Retries == 0 ? 0L : SystemHelpers2.UnixTimeMillis();
		}


		internal void EndSession()
		{				
			// Under the shared lock, optionally captures the calling thread, restarts the clock,
			// then clears kt.
			lock(la)
			{
				if (SynchronizeEvents)
				{
					CaptureMasterThread();
				}				
				StartClock();
				kt = null;
			}
		}

		public virtual void Interrupt()
		{
			// Interrupt and ThrowInterrupted both end in the same call, so a subclass that
			// overrides ThrowInterrupted changes both.
			ThrowInterrupted();
		}
	
		internal virtual void ThrowInterrupted()
		{
		    
			lock(la) 			     
			{
				// Passes a Command with code 301 to hU while holding the la lock.
				hU(new Command(301, "Interrupted."));
				NetworkHelpers.ReleaseObject(la); 
			}					
		}

		///<summary>
		///Returns an object referring to the HttpContext if running under ASP, otherwise this method
		///returns null.
		///</summary>
		private object getHttpContext()
		{
			System.Version vers = nsoftware.BribeNexSSL.BribeNexSSLException.P(643, 654);
			// Builds an assembly-qualified name for System.Web.HttpContext from the major and
			// minor parts of the version from P, so the type is found through reflection without a
			// compile-time reference.
			string asmName = "System.Web.HttpContext, System.Web, Version=" + 
				HmacSha384.GetMajorVersion(vers, 252, 178) + "." + StringTokenizer.GetMinorVersion(vers, 72, 14) + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

			System.Type httpContextType = SignerInfo.ResolveType(asmName, 702, 736);

			if (httpContextType != null)
			{
				// The static Current property is read with no instance and no index arguments.
				System.Reflection.PropertyInfo propInfo = BlockDecryptor.GetNamedProperty(httpContextType, "Current", 399, 452);
				if (propInfo != null) return propInfo.GetValue(null, null);
			}

			return null;
		}

		///<summary>
		///Returns an object referring to the HttpContext if running under ASP, otherwise this method
		///returns null.
		///</summary>
		private object getHttpContextFx1()
		{
			try {
				// Any exception from the reflection lookup is treated the same as having no web
				// context.
				return getHttpContext();
			} catch { 
				return null;
			}
		}


		public override void OnStateChanged(bool enabled)
		{
			// Raises the interrupt only when the state becomes enabled while kv is false.
			if (enabled && !kv)
			{				
				ThrowInterrupted();
			}	
		}


		public override void SetGuiAvailable(bool thisGui)
		{									
			lock(la) 			     
			{
			    gui = thisGui;
			    // Asking for a GUI gives true only when no web request context is found; asking
			    // for false always stores false.
			    if (thisGui) gui = getHttpContextFx1() == null;
			}					
		}

		public bool IsGuiAvailable()
		{
			bool retVal = gui;
			return retVal;
		}

		public virtual void RestartTimer(int read_InPosition)
		{
			// The argument is not used; the clock restarts only in relative mode and only while a
			// deadline is running.
			if (!AbsoluteTimeout && StartTicks != 0)
			{
				StartClock();
			}			
		}

		internal void ApplyRemainingTimeout()
		{	
			// With StartTicks 0 the wait is a fixed 100 ms. Otherwise, for example, StartTicks
			// 1000000, Retries 5, TimeoutMilliseconds 1000 and now 1003000 give 1000000 + 5000 -
			// 1003000 = 2000 ms.
			int remainingWait = StartTicks == 0 ? 100 : ((int)(StartTicks + (Retries * TimeoutMilliseconds) - SystemHelpers2.UnixTimeMillis()));
			WaitWithTimeout(remainingWait);
		}

		internal virtual void WaitWithTimeout(int milliseconds)
		{				
			 
			lock(la)
			{
				// A negative budget means the deadline has passed, which raises Command 201. Zero
				// passes this check but performs no wait.
				if (milliseconds < 0) 
				{
					throw new Command(201, "Timeout.");
				}

				// hU is called both before and after the wait, so each slice is bracketed by the
				// same call.
				hU();

				if (gui)
				{
					if (CharClassifier.P(811, 829))
					{
						StringFinder.w(471, 433);
					}								
				}
				
				if (milliseconds > 0)
				{	
					// Waits on la for at most 20 ms, so a longer budget needs repeated calls, each
					// of which recomputes the remaining time.
					NetworkHelpers.WriteValue(la, (milliseconds > 20) ? 20 : milliseconds);											
				}

				hU();
			} //synch
		}

		internal void StartRecording()
		{
			// Closes any stream that is already open, so repeated starts do not leave an earlier
			// file open.
			StopRecording();
			if (recordFile.Length > 0)
			{
				try 
				{
					recordStream = new CharClassifier(recordFile, true);
				}
				catch (System.IO.IOException io) 
				{
					// An IOException while opening is rethrown as Command 303.
					throw new Command(303, "Error opening file to record."); 
				}
			}
		}


		internal void StopRecording()
		{
			if (recordStream != null) 
			{
				try 
				{
					recordStream.hb();
				}
				catch (System.IO.IOException ioe) 
				{
					
				}
				finally {
					// The stream reference is cleared even when closing it fails, and that
					// IOException is ignored.
					recordStream = null;
				}
			}
		}


		internal void Record(int dir, byte[] buf, int start, int len)
		{
			RecordData(dir, buf, start, len, "");
		}

		internal void RecordData(int dir, byte[] buf, int start, int length, string s)
		{

			// Nothing is written when recording is off, or when both the byte range and the string
			// are empty.
			if ((recordStream != null) && ((length > 0) || s.Length > 0)) 
			{
				try 
				{
					// Direction 0 writes an expect -exact line and direction 1 writes a send
					// -nonewline line, each wrapping the bytes and then the string in quotes; any
					// other direction writes nothing.
					switch (dir)
					{
						case 0:
							recordStream.hh(CertificateEncoder.hO("\r\nexpect -exact \""));							
							RecordBytes(CertificateEncoder.l(buf, start, length));
							RecordBytes(CertificateEncoder.hT(s));
							recordStream.hh(CertificateEncoder.hO("\"\r\n"));
							break;

						case 1:
							recordStream.hh(CertificateEncoder.hO("\r\nsend -nonewline \""));
							RecordBytes(CertificateEncoder.l(buf, start, length));
							RecordBytes(CertificateEncoder.hT(s));
							recordStream.hh(CertificateEncoder.hO("\"\r\n"));
							break;

					}
				}
				catch (System.IO.IOException io) 
				{
					throw new Command(304, "Error writing recorded data to file."); 
				}
			}
		}

		internal void RecordBytes(byte[] ba)
		{
				try 
				{
					for (int i = 0; i < ba.Length; i++)
					{
						char c = (char) ba[i];
						
						int ivb;
												
						// CR, LF and characters from space through 'z' are written as characters.
						// Any other byte becomes a backslash and three octal digits; for example,
						// 27 gives 0, 3, 3, written as \033.
						if (c == '\r' || c == '\n' || c >= ' ' && c <= 'z')
						{
							;
						}
						else
						{
							ivb = (int) ba[i];
							string thisNum = "\\" + ((ivb & 448) >> 6) + ((ivb & 56) >> 3) + (ivb & 7);
							recordStream.hh(CertificateEncoder.hO(thisNum));							
							continue;
						}
						
						// Characters that reach this point and are special inside the quoted line
						// get a backslash in front of them.
						if (c == '\\' || c == '$' || c == '"' || c == '{' || c == '}' || c == '[' || c == ']')
						{
							recordStream.hh(CertificateEncoder.hO("\\"));
						}
						
						recordStream.hh(c);
					}
				}
				catch (System.IO.IOException io) 
				{
					throw new Command(304, "Error writing recorded data to file."); 
				}
		}

		private static bool guiDefault = true;
		internal static string[] LogLabels = new string[]{"CLIENT", "SERVER", "INFO"};
	}

}
