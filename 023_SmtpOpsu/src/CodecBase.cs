/*
 * Holds the process-wide settings and byte constants shared by the codec classes, plus a
 * disposable base for instances that keep per-object state. The static constructor fills the CR/LF
 * constants and, by looking for the Mono.Runtime type, sets the default for the platform security
 * API; SetPlatformSecurity and ApplyConfig can later change these flags for the whole process.
 * Each instance needs a non-null SyncObject, under which SetError stores the first error and
 * ThrowPendingErrors rethrows and clears it. ApplyConfig reads or writes named settings, returning
 * the current value when the entry has no value.
 */
using System;

namespace SmtpOpsu
{
	internal class CodecBase : IDisposable
	{
		protected static bool runningOnMono;
		/// <summary>
		/// These arrays are shared by every instance and by other classes (Asn1Codec starts with
		/// EmptyBytes as its buffer), so their contents must not be modified.
		/// </summary>
		public static byte[] EmptyBytes;
		public static char[] EmptyChars;
		public static byte[] CarriageReturnByte;
		public static byte[] LineFeedByte;
		public static byte[] CrLfBytes;
		public static byte[] DoubleCrLfBytes;
		public static string NewLine;
		public static byte[] NewLineBytes;
		public static string Backslash;
		public static bool UsePlatformSecurityApi;
		public static bool UseFipsCompliantApi;

		internal string label;
		internal bool active;
		internal int mode;
		internal int count;
		internal long position;
		internal long total;
		internal string command;
		internal byte[] data;
		internal string response;
		internal string host;
		internal int timeout;
		internal bool busy;
		internal int port;
		internal int bufferSize;
		internal int state;
		internal IMailBuilder builder;
		internal bool secured;
		internal string localHost;
		internal int retries;
		internal string user;
		internal ILogSink logSink;
		internal int I;
		internal int j;
		internal bool B;
		internal string n;

		public bool IsDisposedFlag = false;
		protected internal HeaderEncoder SyncLock = new HeaderEncoder(false);
		protected internal SmtpException PendingError = null;
		protected internal SmtpException PendingSecondaryError = null;
		protected internal bool IsDisposed = false;
		protected internal object SyncObject = null;
		protected internal bool ManagedOnly = false;

		public static bool IsMonoRuntime()
		{
			return CodecBase.runningOnMono;
		}

		/// <summary>
		/// True when any of the four checks matches one of the Windows PlatformID values Win32NT,
		/// Win32S, Win32Windows or WinCE.
		/// </summary>
		public static bool IsWindowsPlatform()
		{
			bool a = Rc5Decryptor.F<System.OperatingSystem>(OtherName.GetOperatingSystem(321, 317), 580, 527) == System.PlatformID.Win32NT
				|| Rc5Decryptor.F<System.OperatingSystem>(OtherName.GetOperatingSystem(746, 662), 874, 801) == System.PlatformID.Win32S
				|| OtherName.GetOperatingSystem(811, 855).Platform == System.PlatformID.Win32Windows
				|| Environment.OSVersion.Platform == System.PlatformID.WinCE;
			return a;
		}

		/// <summary>
		/// Process-wide: enabling throws code 702 when running on Mono outside Windows, while
		/// disabling is always accepted.
		/// </summary>
		public static void SetPlatformSecurity(bool v)
		{
			if (v)
			{
				string e = "The 'UsePlatformSecurityAPI' functionality is unavailable in current platform.";
				if (CodecBase.IsMonoRuntime() && !CodecBase.IsWindowsPlatform())
				{
					throw new SmtpException(702, e);
				}
			}
			CodecBase.UsePlatformSecurityApi = v;
		}

		static CodecBase()
		{
			CodecBase.runningOnMono = false;
			CodecBase.EmptyBytes = new byte[ 0 ];
			CodecBase.EmptyChars = new char[ 0 ];
			CodecBase.CarriageReturnByte = new byte[ 1 ];
			CodecBase.LineFeedByte = new byte[ 1 ];
			CodecBase.CrLfBytes = new byte[ 2 ];
			CodecBase.DoubleCrLfBytes = new byte[ 4 ];

			CodecBase.UsePlatformSecurityApi = true;
			CodecBase.UseFipsCompliantApi = false;

			CodecBase.CarriageReturnByte[ 0 ] = 13;

			CodecBase.LineFeedByte[ 0 ] = 10;

			CodecBase.CrLfBytes[ 0 ] = 13;
			CodecBase.CrLfBytes[ 1 ] = 10;

			CodecBase.DoubleCrLfBytes[ 0 ] = 13;
			CodecBase.DoubleCrLfBytes[ 1 ] = 10;
			CodecBase.DoubleCrLfBytes[ 2 ] = 13;
			CodecBase.DoubleCrLfBytes[ 3 ] = 10;

			CodecBase.NewLine = "\r\n";
			CodecBase.NewLineBytes = CertificateCodec.EncodeDefault(CodecBase.NewLine);		// "\r\n"
			CodecBase.Backslash = "\\";

			// Any exception from ReadConfigSection is swallowed, so a failure there cannot stop
			// the type from initialising.
			try
			{
				QuadeRix.Worksheet.RowColumnFormats.ReadConfigSection<string>("", 437, 'Ɲ');
			}
			catch (Exception)
			{
			}

			// On Mono the platform API defaults to on only under Windows; on other runtimes the
			// default set above stays true.
			if (ProtocolVersion.ResolveType<string>("Mono.Runtime", 'ϧ', 992) != null)
			{
				CodecBase.runningOnMono = true;
				CodecBase.UsePlatformSecurityApi = CodecBase.IsWindowsPlatform();
			}
		}

		public void SetManagedOnly(bool a)
		{
			this.ManagedOnly = a;
		}

		/// <summary>
		/// True when this instance was set to managed-only or the process-wide platform API flag is
		/// off.
		/// </summary>
		public bool IsPlatformBypassed()
		{
			bool a = this.ManagedOnly || !(CodecBase.UsePlatformSecurityApi);
			return a;
		}

		/// <summary>
		/// The sync object is set first because SetError and ThrowPendingErrors lock on it.
		/// SetIntValue and GetEncodingMode are virtual, so overrides run here, before a derived
		/// constructor's body.
		/// </summary>
		protected internal CodecBase(object syncObj)
		{
			this.SetSyncObject(syncObj);
			this.SetIntValue(this.GetEncodingMode());
		}

		/// <summary>
		/// Exceptions are swallowed because an exception escaping a finalizer would end the
		/// process.
		/// </summary>
		~CodecBase()
		{
			try
			{
				Dispose();
			}
			catch
			{	// Skip error...
			}
		}

		/// <summary>
		/// The first call passes true to DisposeResources and later calls pass false. IsDisposed is
		/// set and finalization is suppressed in finally, so both happen even if DisposeResources
		/// throws.
		/// </summary>
		public void Dispose()
		{
			try
			{
				this.DisposeResources(!this.IsDisposed);
			}
			finally
			{
				this.IsDisposed = true;
				GC.SuppressFinalize(this);
			}
		}

		public virtual void DisposeResources(bool disposing) { }

		public void SetSyncObject(object obj)
		{
			if (obj == null)
			{
				throw new SmtpException(202, "Synchronization object cannot be null.");
			}
			this.SyncObject = obj;
		}

		/// <summary>
		/// Returns 1 when the default encoding's code page is 932 and 0 otherwise; the constructor
		/// passes the result to SetIntValue.
		/// </summary>
		protected internal virtual int GetEncodingMode()
		{
			int a;
			if (DsaAlgorithmBase.GetCodePage<System.Text.Encoding>(CertificateCodec.DefaultEncoding(), 237, 'ô') == 932)
			{
				a = 1;
			}
			else
			{
				a = 0;
			}
			return a;
		}

		public virtual void SetLegacyFlag(bool a) { }

		public virtual bool CanReuse()
		{
			bool a = false;
			return a;
		}

		public virtual void SetIntValue(int mode)
		{
			this.SyncLock.SetEncoding(mode);
		}

		public virtual int GetIntValue()
		{
			int a = this.SyncLock.DefaultEncoding();
			return a;
		}

		public virtual void SetStringValue(string charset)
		{
			this.SyncLock.SetTypeAndSubtype(charset);
		}

		public virtual string GetStringValue()
		{
			return this.SyncLock.LoadToken();
		}

		/// <summary>
		/// Passing null clears the stored error. Otherwise only the first error is kept until it is
		/// cleared, and any exception that is not an SmtpException is wrapped in one. The update
		/// runs between EnterLock and ReleaseResources on SyncObject.
		/// </summary>
		public virtual void SetError(Exception a)
		{
			object d = this.SyncObject;
			LockGuard.EnterLock<object>(d, 92, 44);
			try
			{
				if (a == null)
				{
					this.PendingError = null;
				}
				else if (this.PendingError == null)
				{
					this.PendingError = (a is SmtpException) ? (SmtpException)a : new SmtpException(a);
				}
			}
			finally
			{
				Pkcs12CertificateStore.ReleaseResources<object>(d, 518, 602);
			}
		}

		protected internal SmtpException GetLastError()
		{
			return this.PendingError;
		}

		/// <summary>
		/// Throws the stored primary error and clears it, so PendingSecondaryError is thrown only
		/// by a call made when no primary error is waiting. The finally blocks clear each field as
		/// it is thrown.
		/// </summary>
		protected internal void ThrowPendingErrors()
		{
			object a = this.SyncObject;
			LockGuard.EnterLock<object>(a, 413, 493);
			try
			{
				if (this.PendingError != null)
				{
					try
					{
						throw this.PendingError;
					}
					finally
					{
						this.PendingError = null;
					}
				}
				if (this.PendingSecondaryError != null)
				{
					try
					{
						throw this.PendingSecondaryError;
					}
					finally
					{
						this.PendingSecondaryError = null;
					}
				}
			}
			finally
			{
				Pkcs12CertificateStore.ReleaseResources<object>(a, 140, 208);
			}
		}

		/// <summary>
		/// Each known name acts as a getter when the entry is bare, returning the current value as
		/// text, and as a setter otherwise, returning an empty string. UseInternalSecurityAPI and
		/// UseManagedSecurityAPI are the inverse of UsePlatformSecurityAPI. Unknown names throw
		/// code 202.
		/// </summary>
		protected internal virtual string ApplyConfig(ConfigSource a)
		{
			if (a.NameEquals("UsePlatformSecurityAPI"))
			{
				if (a.IsBare())
				{
					return TextBuilder.Concat<object, object>("", (object)CodecBase.UsePlatformSecurityApi, 430, 'ư');
				}
				CodecBase.SetPlatformSecurity(a.AsBool());
			}
			else if (a.NameEquals("UseInternalSecurityAPI") || a.NameEquals("UseManagedSecurityAPI"))
			{
				if (a.IsBare())
				{
					return TextBuilder.Concat<object, object>("", (object)!CodecBase.UsePlatformSecurityApi, 363, 'ŵ');
				}
				CodecBase.SetPlatformSecurity(!a.AsBool());
			}
			else if (a.NameEquals("UseFIPSCompliantAPI"))
			{
				if (a.IsBare())
				{
					return TextBuilder.Concat<object, object>("", (object)CodecBase.UseFipsCompliantApi, 893, 'ͣ');
				}
				// The FIPS flag is process-wide, and SelectProvider is called with the new value
				// right away.
				CodecBase.UseFipsCompliantApi = a.AsBool();
				QuadeRix.CryptoProvider.SelectProvider(CodecBase.UseFipsCompliantApi);
			}
			else if (a.NameEquals("CryptoProvider"))
			{
				if (a.IsBare())
				{
					return QuadeRix.CryptoProvider.GetActiveProvider().GetProviderName();
				}
				QuadeRix.CryptoProvider.ApplyProvider(a.GetValueText());
			}
			else if (a.NameEquals("charset") || a.NameEquals("encoding"))
			{
				if (a.IsBare())
				{
					return this.GetStringValue();
				}
				this.SetStringValue(a.GetRawValue());
			}
			else if (a.NameEquals("charsetmode"))
			{
				if (a.IsBare())
				{
					return TextBuilder.Concat<object, object>("", (object)this.GetIntValue(), 811, '̵');
				}
				this.SetIntValue(a.AsInt());
			}
			else
			{
				throw new SmtpException(202, "Unknown config property name \"" + a.GetName() + "\".");
			}
			return "";
		}

		public string ApplyConfigString(string a)
		{
			return this.ApplyConfig(new ConfigSource(a));
		}

		/// <summary>
		/// A null exception reports code 0 with "OK"; otherwise the exception's code and
		/// description are passed to OnResult.
		/// </summary>
		public void ReportStatus(SmtpException a)
		{
			if (a == null)
			{
				this.OnResult(0, "OK");
			}
			else
			{
				this.OnResult(a.GetErrorCode(), a.GetDescription());
			}
		}

		public virtual void OnResult(int v1, string v2) { }

		public virtual int CompareOrdinal(string v1, string v2)
		{
			int a = ListHelper.F<string, string>(v1, v2, StringComparison.Ordinal, 'ǿ', 449);
			return a;
		}

		public virtual int CompareTrimmed(string v1, string v2)
		{
			int a = this.CompareOrdinal(AttachmentPart.V<string>(v1, 28, 49), AttachmentPart.V<string>(v2, 829, 784));
			return a;
		}

		/// <summary>
		/// Compares at most maxLength leading characters of each string, taking each bound from
		/// ComputeMinimum of that string's length and maxLength. Only v2 goes through ToLower.
		/// </summary>
		public virtual int ComparePrefix(string v1, string v2, int maxLength)
		{
			int q1 = ExtendedMailClient.ComputeMinimum(LimitedStream.GetStringLength<string>(v1, 919, 926), maxLength, 634, 590);
			int q2 = ExtendedMailClient.ComputeMinimum(LimitedStream.GetStringLength<string>(v2, 379, 370), maxLength, 79, 123);
			int a = this.CompareOrdinal(CertificateCodec.SubstringRange(AttachmentPart.V<string>(v1, 979, 1022), 0, q1), CertificateCodec.SubstringRange(v2.ToLower(), 0, q2));
			return a;
		}

		/// <summary>
		/// Like ComparePrefix, it compares leading characters up to the same bounds, but neither
		/// string is changed before the ordinal comparison.
		/// </summary>
		public virtual int CompareSuffix(string v1, string v2, int maxLength)
		{
			int q1 = ExtendedMailClient.ComputeMinimum(LimitedStream.GetStringLength<string>(v1, 918, 927), maxLength, 235, 223);
			int q2 = ExtendedMailClient.ComputeMinimum(LimitedStream.GetStringLength<string>(v2, 756, 765), maxLength, 961, 1013);
			int a = this.CompareOrdinal(CertificateCodec.SubstringRange(v1, 0, q1), CertificateCodec.SubstringRange(v2, 0, q2));
			return a;
		}
	}
}
