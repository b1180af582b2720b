/*
 * Serves as a base for configurable components, holding process-wide defaults set once in the
 * static constructor, a required lock object, a charset setting and two error slots. Errors stored
 * by SetLastError and SetPendingError are raised later by ThrowPendingErrors, while ReportError
 * hands a code and message to the overridable OnError hook. ConfigureFromQuery reads or writes
 * named settings, some of them static and so shared by every instance. It also carries small
 * comparison, conversion and integer-parsing helpers.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace shared30l
{
	internal class CryptoProviderBase : IDisposable
	{
		/// <summary>
		/// Numeric codes carried by ServiceException; NoError (0) is the code ReportError sends
		/// with "OK" when there is no error.
		/// </summary>
		public const int NoError = 0;
		public const int ErrorBadFormat = 508;
		public const int ErrorNotSupported = 201;
		public const int ErrorInvalidArgument = 202;
		public const int ErrorBufferTooSmall = 285;
		public const int ErrorBadHandle = 301;
		public const int ErrorBadPadding = 303;
		public const int ErrorBadKeySize = 304;
		public const int ErrorBadBlockSize = 305;
		public const int ErrorBadIv = 306;
		public const int ErrorInternal = 699;
		public const int ErrorOverflow = 700;
		public const int ErrorBadFlags = 702;
		public const int ErrorUnknown = -1;
		protected internal const int MaxChunkSize = 65536;
		public const int CarriageReturnCode = 13;
		public const int LineFeedCode = 10;
		public const int StepOne = 1;
		public const int StepTwo = 2;
		public const int StepThree = 3;
		public const int StepZero = 0;
		public const int PhaseOne = 1;
		public const int PhaseTwo = 2;
		public const int PhaseThree = 3;
		public const int PhaseZero = 0;
		public const int OptionOne = 1;
		public const int OptionTwo = 2;
		public const int OptionThree = 3;
		public const int OptionZero = 0;
		protected static bool isMono;
		public static byte[] emptyBytes;
		public static char[] emptyChars;
		public static String emptyString;
		public static String carriageReturn;
		public static String lineFeed;
		public static String newLine;
		public static String colonSeparator;
		public static byte[] crByte;
		public static byte[] lfByte;
		public static byte[] crLfBytes;
		public static byte[] doubleCrLfBytes;
		public static String defaultNewLine;
		public static byte[] defaultNewLineBytes;
		public static String backslash;
		public static bool usePlatformSecurity;
		public static bool useFipsCompliant;

		public static bool IsMonoRuntime() {
			bool result = isMono;
			return(result);
		}
		/// <summary>
		/// Runs once before the type is first used; crLfBytes holds bytes 13,10 and doubleCrLfBytes
		/// repeats that pair.
		/// </summary>
		static CryptoProviderBase() {
			isMono = false;
			emptyBytes = new byte[0];
			emptyChars = new char[0];
			emptyString = "";
			carriageReturn = "\r";
			lineFeed = "\n";
			newLine = CryptoParameters.ConcatStrings(carriageReturn,lineFeed,412,387);
			colonSeparator = ":";
			crByte = new byte[1];
			lfByte = new byte[1];
			crLfBytes = new byte[2];
			doubleCrLfBytes = new byte[4];
			usePlatformSecurity = true;
			useFipsCompliant = false;
			crByte[0] = 13;
			lfByte[0] = 10;
			crLfBytes[0] = 13; crLfBytes[1] = 10;
			doubleCrLfBytes[0] = 13; doubleCrLfBytes[1] = 10; doubleCrLfBytes[2] = 13; doubleCrLfBytes[3] = 10;
			defaultNewLine = newLine;
			defaultNewLineBytes = ArraySlicer.ToBytes(defaultNewLine);
			backslash = "\\";
			// Any exception from reading the config section is swallowed, because an exception
			// escaping a static constructor would leave the whole type unusable.
			try { DeflateEncoder.GetConfigSection("",278,372); } catch(Exception) {}
			// When a type named Mono.Runtime is found, platform security starts switched off;
			// ConfigureFromQuery can still turn it back on.
			if(DsaPrivateParams.FindType("Mono.Runtime",515,554)!=null) {
				isMono = true;
				usePlatformSecurity = false;
			}
		}

		public bool hasCustomConfig = false;
		protected internal ContentTypeHeader settings = new ContentTypeHeader(false);
		protected internal ServiceException lastError = null;
		protected internal ServiceException pendingError = null;
		protected internal bool disposed = false;
		protected internal Object syncObject = null;

		/// <summary>
		/// A null lock object throws ServiceException with code 202 before any other state is set.
		/// GetCodePageMode and SetCharsetMode are virtual, so a subclass override runs here before
		/// that subclass's own constructor body.
		/// </summary>
		protected internal CryptoProviderBase(Object lockObject) {
			SetSyncObject(lockObject);
			SetCharsetMode(GetCodePageMode());
		}
		public Object GetSyncObject() {
			Object result = syncObject;
			return(result);
		}
		public void SetSyncObject(Object lockObject) {
			if(lockObject==null) throw new ServiceException(ErrorInvalidArgument,"Synchronization object cannot be null.");
			syncObject = lockObject;
		}
		protected internal virtual int GetCodePageMode() {
			int mode;
			// Mode 1 is chosen only when the default encoding's code page is 932; every other code
			// page gives 0.
			if(CertificateStoreProvider.GetCodePage(ArraySlicer.GetDefaultEncoding(),800,883)==932) mode = 1; else mode = 0;
			return(mode);
		}
		/// <summary>
		/// The finalizer reuses Dispose and swallows its exceptions, since an exception leaving a
		/// finalizer can end the process.
		/// </summary>
		~CryptoProviderBase() {
			try { Dispose(); } catch {}
		}
		public void Dispose() {
			// The first call passes true to DisposeCore and later calls pass false, because
			// disposed is set in finally even when DisposeCore throws.
			try { DisposeCore(!disposed); } finally { disposed = true; }
		}
		public virtual void DisposeCore(bool disposing) {}
		public virtual void ReleaseCore(bool releasing) {}
		public virtual void SetCharsetMode(int mode) {
			settings.SetMode(mode);
		}
		public virtual int GetCharsetMode() {
			int mode = settings.GetMode();
			return(mode);
		}
		public virtual void SetCharset(String charset) {
			settings.Parse(charset);
		}
		public virtual String GetCharset() {
			String charset = settings.GetFullType();
			return(charset);
		}
		public virtual void SetLastError(Exception error) {
			// A null argument clears the slot. Otherwise only the first error is kept until the
			// slot is cleared, and any other exception type is wrapped in a ServiceException.
			if(error==null) { lastError = null; return; }

			if(lastError==null) lastError = (error is ServiceException?(ServiceException)error:new ServiceException(error));
		}
		protected internal ServiceException GetLastError() {
			ServiceException error = lastError;
			return(error);
		}
		/// <summary>
		/// lastError is raised first; when both slots are set, pendingError stays and is thrown on
		/// the next call. Each slot is cleared in finally as its exception leaves, so no error is
		/// raised twice.
		/// </summary>
		protected internal void ThrowPendingErrors() {
			if(lastError!=null) {
				ServiceException error = lastError; try { throw error; } finally { lastError = null; }
			}
			if(pendingError!=null) {
				ServiceException error = pendingError; try { throw error; } finally { pendingError = null; }
			}
		}
		public void SetPendingError(ServiceException error) {
			pendingError = error;
		}

		/// <summary>
		/// A setting holding only a key is a read: the current value comes back as a string and
		/// nothing changes. A setting with a value is a write and returns the empty string. Any
		/// other name throws ServiceException with code 202.
		/// </summary>
		protected internal virtual String ConfigureFromQuery(KeyValueSetting setting) {
			String result = emptyString;
			if(setting.MatchesKey("UsePlatformSecurityAPI")) {
				// usePlatformSecurity and useFipsCompliant are static fields, so a write here
				// changes them for every instance.
				if(!setting.IsKeyOnly()) usePlatformSecurity = setting.ParseBool(); else result = ODataQueryWriter.ConcatValues(emptyString,usePlatformSecurity,0,24);
			} else if(setting.MatchesKey("UseFIPSCompliantAPI")) {
				// The FIPS flag is also passed on to CryptoFactory, so the factory's behaviour
				// follows this setting.
				if(!setting.IsKeyOnly()) { useFipsCompliant = setting.ParseBool(); CryptoFactory.SetFipsCompliant(useFipsCompliant); } else result = ODataQueryWriter.ConcatValues(emptyString,useFipsCompliant,3,27);
			} else if(setting.MatchesKey("CryptoProvider")) {
				if(!setting.IsKeyOnly()) CryptoFactory.SetProvider((object)setting.GetValue()); else result = CryptoFactory.GetProvider().GetName();
			} else if(setting.MatchesKey("charset")||setting.MatchesKey("encoding")) {
				// The names charset and encoding are aliases that act on the same setting.
				if(!setting.IsKeyOnly()) this.SetCharset(setting.GetRawValue()); else result = this.GetCharset();
			} else if(setting.MatchesKey("charsetmode")) {
				if(!setting.IsKeyOnly()) this.SetCharsetMode(setting.ParseInt()); else result = ODataQueryWriter.ConcatValues(emptyString,this.GetCharsetMode(),557,565);
			} else throw new ServiceException(ErrorInvalidArgument,"Unknown config property name \""+setting.GetKey()+"\".");
			return(result);
		}
		public String Configure(string propertyName) {
			String res = this.ConfigureFromQuery(new KeyValueSetting(propertyName));
			return res;
		}
		/// <summary>
		/// A null error is reported as code 0 with the message OK.
		/// </summary>
		public void ReportError(ServiceException error) {
			if(error!=null) OnError(error.GetErrorCode(),error.BuildMessage());
			else OnError(NoError,"OK");
		}
		/// <summary>
		/// Empty by default; subclasses override it to receive the code and message from
		/// ReportError.
		/// </summary>
		public virtual void OnError(int code,string message) {
		}
		public int BlockTransforms(string text) {
			int length = StringChecks.GetLength(text,20,119);
			return(length);
		}
		public virtual int CompareStrings(string first,string second) {
			int result = MelmeTro.RSBItemEventArgs.CompareValues(first,second,863,850);
			return(result);
		}
		public virtual int CompareCurrent(string first, string second)
		{
			// Both strings go through TransformText first, then String.CompareTo compares them
			// using the current culture.
			return EncodedSettingsSequence.TransformText(first,977,933).CompareTo(EncodedSettingsSequence.TransformText(second,587,575));
		}
		/// <summary>
		/// Compares only the first length characters of each string, or the whole string when it is
		/// shorter: "abcdef" and "abcxyz" with length 3 both become "abc" and give 0.
		/// </summary>
		public virtual int CompareWithLength(string first,string second,int length) {
			int firstLength = CryptoParameters.GetMinimum(StringChecks.GetLength(first,602,569),length,453,474);
			int secondLength = CryptoParameters.GetMinimum(StringChecks.GetLength(second,869,774),length,218,197);
			return(ArraySlicer.Slice(first,0,firstLength).CompareTo(ArraySlicer.Slice(second,0,secondLength)));
		}

		public Int32 ParseInt(String text) {
			// Null or empty text returns 0 without reaching the parse.
			if(text==null||StringChecks.GetLength(text,325,294)==0) { return 0; }
			Int32 start = 0;
			Int32 end = 0;
			// A leading '-' or '+' is stepped over so the digit scan starts after it; "+17" scans
			// from index 1 and parses "17".
			if('-'==Asn1Object.GetCharAt(text,0,9,5)) { start++; } else { if('+'==Asn1Object.GetCharAt(text,0,886,890)) { start++; } }
			// end stops at the first non-digit, so "12ab" gives end 2 and only "12" is parsed.
			for(end=start;end<StringChecks.GetLength(text,60,95)&&Asn1Object.GetCharAt(text,end,49,61)>='0'&&Asn1Object.GetCharAt(text,end,520,516)<='9';end++);
			// The parsed range keeps a leading minus, so "-42x" yields -42. Text with no digits, or a
			// value beyond Int32, returns 0 instead of throwing.
			try{ return Int32.Parse(ArraySlicer.Slice(text,('-'==Asn1Object.GetCharAt(text,0,9,5))?0:start,end)); }catch(Exception){return 0;}
		}
		/// <summary>
		/// Returns exactly what ParseInt returns, so a failed parse still shows up only as 0.
		/// </summary>
		public Int32 TryParseInt(String text) {
			Int32 value = ParseInt(text);
			return(value);
		}
		public static String BoolToString(bool flag) {
			// Booleans are written as "1" or "0", not as True or False.
			String text = flag?"1":"0";
			return(text);
		}
		public static String IntToString(int number) {
			String text = ODataQueryWriter.ConcatValues("",number,403,395);
			return(text);
		}
		public static String PassThrough(string text) {
			String value = text;
			return(value);
		}
	}
}
