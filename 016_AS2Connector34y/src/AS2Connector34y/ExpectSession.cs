/*
 * Keeps per-session settings and wait logic for a connector: timeout arithmetic, a stack of master
 * threads, culture strings, a GUI/event-pumping flag, and optional recording of traffic to a file
 * as an Expect-style script. ApplyConfig maps named options onto the getters and setters. A wait
 * starts with ReleaseAll, which stamps StartTicks. Repeated WaitRemaining calls then each block at
 * most 20 ms on SyncRoot and throw once the time budget goes negative. RaiseInterrupted stores an
 * error through SetException, and the wait checks it with ThrowPending before and after each wait.
 * StartRecording opens the writer held in sessionState.N, RecordStep and WriteEscaped append to
 * it, and StopRecording drops it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;

namespace AS2Connector34y
{
	internal class ExpectSession : ComponentBase
	{
		private static bool DefaultDebugMode;

		internal static string[] ModeNames;

		protected internal ac Handle;

		/// <summary>
		/// Used as a count of timeout units, not a scheduling priority: the budget is Priority *
		/// TimeoutMilliseconds, and 0 means no timeout.
		/// </summary>
		protected internal int Priority;

		/// <summary>
		/// Unix milliseconds when the current wait started, or 0 when no timeout is active.
		/// </summary>
		protected internal long StartTicks;

		protected internal bool AbsoluteTimeoutFlag;

		/// <summary>
		/// Either 1 or 1000, so Priority is counted in milliseconds or in seconds.
		/// </summary>
		protected internal int TimeoutMilliseconds;

		/// <summary>
		/// The thread that currently owns the session. Earlier owners are stacked in Handler.
		/// </summary>
		protected internal Thread MasterThread;

		protected internal bool SynchronizeEvents;

		/// <summary>
		/// True only when debug/GUI mode was requested and no HttpContext is current.
		/// </summary>
		private bool guiAvailable;

		/// <summary>
		/// N is the recording writer, V the thread culture and W the UI culture.
		/// </summary>
		private MimeEnvelope.HeaderEntry sessionState;

		internal bool Connected;

		internal string Banner;

		internal string HostName;

		internal string ErrorText;

		internal bool Recording;

		internal string Prompt;

		internal string Script;

		internal int Retries;

		internal bool Paused;

		internal bool Closed;

		internal string Label2;

		internal bool Flagged;

		internal Certificate Reader;

		internal Certificate Writer;

		internal int Depth;

		internal int Counter;

		internal bool IsOpen2;

		internal bool Dirty;

		internal bool Aborted;

		internal string Expression;

		internal EdiMimeBody Matcher;

		internal string Pattern;

		internal string Directory;

		internal string Prefix;

		internal string Output;

		internal string Username;

		internal bool Verbose;

		internal bool Active;

		internal bool Ready;

		internal IMetadataSink Dispatcher;

		internal string Marker;

		internal bool Echo;

		internal byte[] Buffer;

		internal bool Enabled;

		internal bool Locked;

		internal bool Pending;

		internal bool Muted;

		internal int Attempt;

		internal MultiFormatCodec Channel;

		internal EdiStream Sink;

		internal bool Waiting;

		internal int Sequence;

		internal bool Suspended;

		internal EdiStream FallbackSink;

		internal long Deadline;

		internal bool Quiet;

		internal bool Trace;

		internal string Command;

		internal IChunkReader Transport;

		internal bool IsConnected2;

		internal bool Authenticated;

		internal ContextBase Protocol;

		internal ExpectSession(object ae)
			: base(ae)
		{
			sessionState = new MimeEnvelope.HeaderEntry();
			Handle = null;
			Priority = 0;
			StartTicks = 0L;
			AbsoluteTimeoutFlag = false;
			TimeoutMilliseconds = 1000;
			MasterThread = null;
			Handler = new SegmentArrayList();
			SynchronizeEvents = false;
			IsLoaded = true;
			guiAvailable = false;
			base.HasData = true;
			Host = "";
			sessionState.N = null;
			sessionState.V = "";
			sessionState.W = "";
			try
			{
				try
				{
					// Chooses the mode from a runtime lookup. If that lookup throws, it falls back
					// to the static default, which is true.
					SetDebugMode(MelmeTro.As2connectorOps.As2profileDeletePartner.GetSyncContext(447, 'ǟ') != null);
				}
				catch (Exception)
				{
					SetDebugMode(DefaultDebugMode);
				}
			}
			catch (ConnectorException2)
			{
			}
		}

		protected internal void SetOpen(bool ae)
		{
			IsLoaded = ae;
		}

		protected internal bool IsOpen3()
		{
			return IsLoaded;
		}

		protected internal void SetSynchronizeEvents(bool ae)
		{
			SynchronizeEvents = ae;
		}

		protected internal bool GetException()
		{
			return SynchronizeEvents;
		}

		internal void AttachCurrentThread()
		{
			if (IsLoaded)
			{
				SetMasterThread(NetworkHelper.GetCurrentThread());
			}
		}

		/// <summary>
		/// Pushes the previous owner, which may be null, before replacing it, so PopMasterThread
		/// can restore owners in LIFO order.
		/// </summary>
		internal void SetMasterThread(Thread ae)
		{
			if (MasterThread != ae)
			{
				Handler.AddItem((object)MasterThread);
				MasterThread = ae;
			}
		}

		/// <summary>
		/// Restores the most recently pushed owner, or clears it when the stack is empty.
		/// </summary>
		internal void PopMasterThread()
		{
			if (Handler.CountItems() > 0)
			{
				MasterThread = (Thread)Handler.GetAt(Handler.CountItems() - 1);
				Handler.DeleteAt(Handler.CountItems() - 1);
			}
			else
			{
				MasterThread = null;
			}
		}

		public string GetCulture()
		{
			return sessionState.V;
		}

		public void SetCulture(string ae)
		{
			sessionState.V = ae;
		}

		public string GetUICulture()
		{
			return sessionState.W;
		}

		/// <summary>
		/// Despite its name, this sets the UI culture string read back by GetUICulture.
		/// </summary>
		public void GetConfigValue(string ae)
		{
			sessionState.W = ae;
		}

		/// <summary>
		/// Each option name either returns the current value as a string when ae.M() is true, or
		/// applies ae's value and returns "". Names not matched here go to the base class.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader ae)
		{
			if (ae.e("AbsoluteTimeout"))
			{
				if (ae.M())
				{
					return Conversions.ToString(GetAbsoluteTimeout());
				}
				SetAbsoluteTimeout(ae.D());
			}
			else if (ae.e("UseMasterThread"))
			{
				if (ae.M())
				{
					return Conversions.ToString(IsOpen3());
				}
				SetOpen(ae.D());
			}
			else if (ae.e("SynchronizeEvents"))
			{
				if (ae.M())
				{
					return Conversions.ToString(GetException());
				}
				SetSynchronizeEvents(ae.D());
			}
			else if (ae.e("TimeoutInMilliseconds"))
			{
				if (ae.M())
				{
					// Reports true only when the unit is milliseconds (1).
					return Conversions.ToString(Operators.ConditionalCompareObjectEqual((object)TimeoutMilliseconds, (object)1, false));
				}
				// True selects millisecond units (1), false selects seconds (1000).
				TimeoutMilliseconds = (ae.D() ? 1 : 1000);
			}
			else if (ae.e("GuiAvailable"))
			{
				if (ae.M())
				{
					return Conversions.ToString(IsReady());
				}
				// Setting GuiAvailable goes through SetDebugMode, so a request for true can still
				// read back false inside a web request.
				SetDebugMode(ae.D());
			}
			else if (ae.e("RecordToFile"))
			{
				if (ae.M())
				{
					return GetBufferSize();
				}
				SetRecordFile(ae.e());
			}
			else if (ae.e("UseCustomAWTEventQueue"))
			{
				if (ae.M())
				{
					return Conversions.ToString(IsCustomEventQueue());
				}
				SetCustomEventQueue(ae.D());
			}
			else if (ae.e("ThreadCulture"))
			{
				if (ae.M())
				{
					return GetCulture();
				}
				SetCulture(ae.e());
			}
			else if (ae.e("ThreadUICulture"))
			{
				if (ae.M())
				{
					return GetUICulture();
				}
				GetConfigValue(ae.e());
			}
			else
			{
				return base.ApplyConfig(ae);
			}
			return "";
		}

		public virtual void SetAbsoluteTimeout(bool ae)
		{
			AbsoluteTimeoutFlag = ae;
		}

		public virtual bool GetAbsoluteTimeout()
		{
			return AbsoluteTimeoutFlag;
		}

		/// <summary>
		/// The record file path is kept in Host, and StartRecording later opens it.
		/// </summary>
		public void SetRecordFile(string ae)
		{
			Host = ae;
		}

		public string GetBufferSize()
		{
			return Host;
		}

		public virtual void SetPriority(int ae)
		{
			object obj;
			// Priority changes under the same lock used by waits, and NetworkHelper.CloseObject is
			// called on SyncRoot before the lock is released.
			Monitor.Enter(obj = SyncRoot);
			try
			{
				Priority = ae;
				NetworkHelper.CloseObject(SyncRoot);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		public int GetText()
		{
			return Priority;
		}

		public bool IsCustomEventQueue()
		{
			return base.HasData;
		}

		public void SetCustomEventQueue(bool ae)
		{
			base.HasData = ae;
		}

		/// <summary>
		/// Starts a new wait: it takes ownership when SynchronizeEvents is on, restarts the timer
		/// and clears any stored error.
		/// </summary>
		internal void ReleaseAll()
		{
			object obj;
			Monitor.Enter(obj = SyncRoot);
			try
			{
				if (SynchronizeEvents)
				{
					AttachCurrentThread();
				}
				RecordStartTime();
				base.Error = null;
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		internal virtual void RecordStartTime()
		{
			// With Priority 0 StartTicks stays 0, which WaitRemaining reads as "no deadline".
			StartTicks = ((Priority == 0) ? 0 : TimeUtilities.UnixTimeMilliseconds());
		}

		public virtual void Interrupt()
		{
			RaiseInterrupted();
		}

		internal virtual void RaiseInterrupted()
		{
			object obj;
			Monitor.Enter(obj = SyncRoot);
			try
			{
				SetException(new ConnectorException2(301, "Interrupted."));
				NetworkHelper.CloseObject(SyncRoot);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		private object GetHttpContext()
		{
			object obj = NumberHelper.h(757, 659);
			// Builds an assembly-qualified name for System.Web.HttpContext from a computed version
			// and reads its static Current property through reflection. Without System.Web it
			// returns null.
			string text = "System.Web.HttpContext, System.Web, Version=" + Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(Sha224Hash.j(obj as Version, 444, 387), "."), Sha224Hash.j((Version)obj, 555, 619))) + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			object type = EdiGroupNode2.ResolveType(text, 263, 348);
			if (type as Type != null)
			{
				PropertyInfo property = BinaryResultReader.FindProperty((Type)type, "Current", 821, 892) as PropertyInfo;
				if (property != null)
				{
					return property.GetValue(null, null);
				}
			}
			return null;
		}

		/// <summary>
		/// Any reflection failure counts as "no HttpContext".
		/// </summary>
		private object TryGetHttpContext()
		{
			try
			{
				return GetHttpContext();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Only an explicit dispose of a live object interrupts pending waits.
		/// </summary>
		public override void ReleaseResources(bool ae)
		{
			if (ae && !base.IsDisposed)
			{
				RaiseInterrupted();
			}
		}

		public override void SetDebugMode(bool ae)
		{
			object obj;
			Monitor.Enter(obj = SyncRoot);
			try
			{
				guiAvailable = ae;
				if (ae)
				{
					// An active HttpContext means the code runs under ASP.NET, so GUI mode is
					// turned off there.
					guiAvailable = (TryGetHttpContext() == null);
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		public override bool IsReady()
		{
			return guiAvailable;
		}

		/// <summary>
		/// Without an absolute timeout, an active timer is restarted here, so the deadline slides
		/// forward instead of being fixed at the start.
		/// </summary>
		public virtual void CheckTimeout(int ae)
		{
			if (!AbsoluteTimeoutFlag && StartTicks != 0)
			{
				RecordStartTime();
			}
		}

		internal void WaitRemaining()
		{
			// Without a deadline it waits 100 ms. Otherwise it uses the time left: Priority 30,
			// units 1000, started 5000 ms ago gives 30000 - 5000 = 25000. Past the deadline the
			// value is negative.
			int ae = (StartTicks == 0) ? 100 : ((int)(StartTicks + Priority * TimeoutMilliseconds - TimeUtilities.UnixTimeMilliseconds()));
			WaitWithTimeout(ae);
		}

		internal virtual void WaitWithTimeout(int ae)
		{
			object obj;
			Monitor.Enter(obj = SyncRoot);
			try
			{
				// A negative remaining time means the deadline has passed.
				if (ae < 0)
				{
					throw new ConnectorException2(201, "Timeout.");
				}
				ThrowPending();
				// GUI message processing runs only when GUI mode is on and a message loop is
				// running.
				if (guiAvailable && EdiElementNode2.IsMessageLoopRunning('Ɛ', 401))
				{
					SetTaskCommand.ProcessEvents('ʊ', 653);
				}
				if (ae > 0)
				{
					// Each wait is capped at 20 ms (25000 becomes 20), so callers loop and see
					// interrupts and timeouts promptly. A value of 0 skips waiting.
					if (ae > 20)
					{
						NetworkHelper.ApplyOptions(SyncRoot, 20);
					}
					else
					{
						NetworkHelper.ApplyOptions(SyncRoot, ae);
					}
				}
				ThrowPending();
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		internal void StartRecording()
		{
			// Closes any earlier recording first. An empty path then leaves recording off.
			StopRecording();
			if (HashDeriveBytes.GetStringLength(Host, 'ǵ', 'Ǧ') > 0)
			{
				try
				{
					sessionState.N = new LocalFileWriter(Host, true);
				}
				catch (IOException)
				{
					// An open failure is reported as connector error 303.
					throw new ConnectorException2(303, "Error opening file to record.");
				}
			}
		}

		internal void StopRecording()
		{
			if (sessionState.N == null)
			{
				return;
			}
			try
			{
				try
				{
					sessionState.N.Close();
				}
				catch (IOException)
				{
				}
			}
			finally
			{
				// The writer is cleared even when Close fails, so a later StartRecording begins
				// clean.
				sessionState.N = null;
			}
		}

		internal void RecordBytes(int ae, byte[] @as, int au, int bb)
		{
			RecordStep(ae, @as, au, bb, "");
		}

		internal void RecordStep(int ae, byte[] @as, int au, int bb, string bc)
		{
			// Skips when not recording, or when there are neither bytes nor extra text to write.
			if (sessionState.N == null || (bb <= 0 && HashDeriveBytes.GetStringLength(bc, 'ɔ', 'ɇ') <= 0))
			{
				return;
			}
			try
			{
				// Mode 0 logs received data as an expect line and mode 1 logs sent data as a send
				// line. Other modes write nothing.
				switch (ae)
				{
				case 0:
					sessionState.N.Write(CertificateCodec.EncodeDefault("\r\nexpect -exact \""));
					WriteEscaped(CertificateCodec.SliceBytes(@as, au, bb));
					WriteEscaped(CertificateCodec.EncodeLatin(bc));
					sessionState.N.Write(CertificateCodec.EncodeDefault("\"\r\n"));
					break;
				case 1:
					sessionState.N.Write(CertificateCodec.EncodeDefault("\r\nsend -nonewline \""));
					WriteEscaped(CertificateCodec.SliceBytes(@as, au, bb));
					WriteEscaped(CertificateCodec.EncodeLatin(bc));
					sessionState.N.Write(CertificateCodec.EncodeDefault("\"\r\n"));
					break;
				}
			}
			catch (IOException)
			{
				throw new ConnectorException2(304, "Error writing recorded data to file.");
			}
		}

		internal void WriteEscaped(byte[] ae)
		{
			try
			{
				for (int i = 0; i < ae.Length; i++)
				{
					char c = (char)ae[i];
					// Bytes outside space to 'z', except CR and LF, are written as three octal
					// digits. Tab (9) gives 9>>6=0, 9>>3&7=1, 9&7=1, so "\011".
					if (!(c == '\n' || c == '\r' || (c >= ' ' && c <= 'z')))
					{
						int num = ae[i];
						sessionState.N.Write(CertificateCodec.EncodeDefault("\\" + Conversions.ToString(num >> 6 & 7) + Conversions.ToString(num >> 3 & 7) + Conversions.ToString(num & 7)));
					}
					else
					{
						// These characters are special in Tcl strings, so they get a backslash
						// prefix.
						if (c == '\\' || c == '$' || c == '"' || c == '{' || c == '}' || c == '[' || c == ']')
						{
							sessionState.N.Write(CertificateCodec.EncodeDefault("\\"));
						}
						sessionState.N.Write(c);
					}
				}
			}
			catch (IOException)
			{
				throw new ConnectorException2(304, "Error writing recorded data to file.");
			}
		}

		static ExpectSession()
		{
			DefaultDebugMode = true;
			// The order gives indices 0 CLIENT, 1 SERVER, 2 INFO.
			ModeNames = new string[3] { "CLIENT", "SERVER", "INFO" };
		}
	}
}
