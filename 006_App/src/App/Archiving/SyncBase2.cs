/*
 * Provides shared text and byte constants and, for each instance, a required lock object, settings
 * held in a ConfigStore and errors kept for later. The static constructor fills the constants and
 * switches off UsePlatformSecurityApi when the Mono.Runtime type loads. SetPendingException
 * records an error, which ThrowPending raises later. ApplyConfigProperty reads or writes named
 * settings; subclasses override it and pass names they do not handle on to this version.
 */
using System;

namespace App.Archiving
{
	internal class SyncBase2 : System.IDisposable
	{
		protected static bool IsDotNetRuntime;

		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static string EmptyString;

		public static string CarriageReturn;

		public static string LineFeed;

		public static string NewLine;

		public static string Colon;

		public static byte[] CarriageReturnBytes;

		public static byte[] LineFeedBytes;

		public static byte[] CrLfBytes;

		public static byte[] CrLfCrLfBytes;

		public static string NewLineTerminator;

		public static byte[] NewLineTerminatorBytes;

		public static string Backslash;

		public static bool UsePlatformSecurityApi;

		public static bool UseFipsCompliantApi;

		static SyncBase2()
		{
			IsDotNetRuntime = false;
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			EmptyString = "";
			CarriageReturn = "\r";
			LineFeed = "\n";
			NewLine = CarriageReturn + LineFeed;
			Colon = ":";
			CarriageReturnBytes = new byte[1];
			LineFeedBytes = new byte[1];
			CrLfBytes = new byte[2];
			CrLfCrLfBytes = new byte[4];
			UsePlatformSecurityApi = true;
			UseFipsCompliantApi = false;
			CarriageReturnBytes[0] = 13;
			LineFeedBytes[0] = 10;
			CrLfBytes[0] = 13;
			CrLfBytes[1] = 10;
			CrLfCrLfBytes[0] = 13;
			CrLfCrLfBytes[1] = 10;
			CrLfCrLfBytes[2] = 13;
			CrLfCrLfBytes[3] = 10;
			NewLineTerminator = NewLine;
			NewLineTerminatorBytes = EncodingUtils.mR(NewLineTerminator);
			Backslash = "\\";
			// Exceptions from this lookup are swallowed, since one leaving a static constructor
			// would make the whole type unusable.
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch (System.Exception)
			{
			}
			bool b = System.Type.GetType("Mono.Runtime") != null;
			if (b)
			{
				IsDotNetRuntime = true;
				UsePlatformSecurityApi = false;
			}
		}

		public bool IsFlagged = false;

		protected internal ConfigStore Config = new ConfigStore(false);

		protected internal ExceptionFormatter PendingException = null;

		protected internal ExceptionFormatter PendingFault = null;

		protected internal bool IsDisposed = false;

		protected internal object SyncRoot = null;

		protected internal SyncBase2(object syncRoot)
		{
			// A null sync object throws error 202 before any setting is touched; IsShiftJis is
			// virtual, so an override runs here before the derived constructor body.
			this.SetSyncRoot(syncRoot);
			this.SetConfigInt(this.IsShiftJis());
		}

		public void SetSyncRoot(object syncRoot)
		{
			bool b = syncRoot == null;
			if (b)
			{
				throw new ExceptionFormatter(202, "Synchronization object cannot be null.");
			}
			SyncRoot = syncRoot;
		}

		protected internal virtual int IsShiftJis()
		{
			int b;
			bool e = EncodingUtils.mv().CodePage == 932;
			if (e)
			{
				b = 1;
			}
			else
			{
				b = 0;
			}
			return b;
		}

		/// <summary>
		/// Exceptions are swallowed because one escaping a finalizer would end the process.
		/// </summary>
		~SyncBase2()
		{
			try
			{
				Dispose();
			}
			catch
			{
			}
		}

		public void Dispose()
		{
			try
			{
				// Release gets true only while IsDisposed is still false; the finally sets it even
				// if Release throws, so later calls and the finalizer pass false.
				this.Release(!IsDisposed);
			}
			finally
			{
				IsDisposed = true;
			}
		}

		public virtual void Release(bool disposing)
		{
		}

		public virtual void SetGuiAvailable(bool available)
		{
		}

		public virtual void SetConfigInt(int value)
		{
			Config.ml(value);
		}

		public virtual int GetConfigInt()
		{
			int b = Config.mv();
			return b;
		}

		public virtual void SetConfigString(string value)
		{
			Config.mc(value);
		}

		public virtual string GetConfigString()
		{
			string b = Config.mz();
			return b;
		}

		/// <summary>
		/// Only the first error is kept until it is cleared with null or thrown; a plain exception
		/// is wrapped so ThrowPending always throws an ExceptionFormatter.
		/// </summary>
		public virtual void SetPendingException(System.Exception exception)
		{
			bool b = exception == null;
			if (b)
			{
				PendingException = null;
			}
			else
			{
				b = PendingException == null;
				if (b)
				{
					PendingException = exception is ExceptionFormatter ? (ExceptionFormatter)exception : new ExceptionFormatter(exception);
				}
			}
		}

		/// <summary>
		/// The field is cleared in a finally as the throw leaves, so each error is raised once; the
		/// pending fault is reached only when no exception is pending.
		/// </summary>
		protected internal void ThrowPending()
		{
			bool b = PendingException != null;
			if (b)
			{
				try
				{
					throw PendingException;
				}
				finally
				{
					PendingException = null;
				}
			}
			b = PendingFault != null;
			if (b)
			{
				try
				{
					throw PendingFault;
				}
				finally
				{
					PendingFault = null;
				}
			}
		}

		/// <summary>
		/// A branch is chosen by calling property.ml with a setting name. When property.mv() is
		/// true the current value comes back as text, such as "True"; otherwise the value from
		/// property.jj, jm or jK is stored and an empty string returned. Unmatched names throw
		/// error 202.
		/// </summary>
		protected internal virtual string ApplyConfigProperty(ConnectionConfig property)
		{
			bool e = property.ml("UsePlatformSecurityAPI");
			if (e)
			{
				e = property.mv();
				if (e)
				{
					return string.Concat(EmptyString, UsePlatformSecurityApi);
				}
				UsePlatformSecurityApi = property.jj();
			}
			else
			{
				e = property.ml("UseFIPSCompliantAPI");
				if (e)
				{
					e = property.mv();
					if (e)
					{
						return string.Concat(EmptyString, UseFipsCompliantApi);
					}
					UseFipsCompliantApi = property.jj();
				}
				else
				{
					e = property.ml("charset") || property.ml("encoding");
					if (e)
					{
						e = property.mv();
						if (e)
						{
							return this.GetConfigString();
						}
						this.SetConfigString(property.jm());
					}
					else
					{
						e = property.ml("charsetmode");
						if (!e)
						{
							throw new ExceptionFormatter(202, "Unknown config property name \"" + property.mz() + "\".");
						}
						e = property.mv();
						if (e)
						{
							return string.Concat(EmptyString, this.GetConfigInt());
						}
						this.SetConfigInt(property.jK());
					}
				}
			}
			return EmptyString;
		}

		public string ApplyConfigValue(string value)
		{
			string b = this.ApplyConfigProperty(new ConnectionConfig(value));
			return b;
		}

		/// <summary>
		/// A null result is reported as code 0 with "OK".
		/// </summary>
		public void ReportResult(ExceptionFormatter result)
		{
			bool b = result != null;
			if (b)
			{
				this.ReportStatus(result.mv(), result.mz());
			}
			else
			{
				this.ReportStatus(0, "OK");
			}
		}

		public virtual void ReportStatus(int code, string message)
		{
		}

		public virtual int CompareValues(string left, string right)
		{
			int b = left.CompareTo(right);
			return b;
		}

		public virtual int CompareIgnoreCase(string left, string right)
		{
			// Both sides are lowercased with the current culture before a culture-sensitive
			// comparison; a null left argument throws.
			int b = left.ToLower().CompareTo(right.ToLower());
			return b;
		}

		public virtual int CompareLeadingChars(string left, string right, int count)
		{
			// Counts are clamped to each string's length: with count 5, "abc" passes 3 and
			// "abcdefg" passes 5 to EncodingUtils.R.
			int b = System.Math.Min(left.Length, count);
			int e = System.Math.Min(right.Length, count);
			int f = EncodingUtils.R(left, 0, b).CompareTo(EncodingUtils.R(right, 0, e));
			return f;
		}
	}
}
