/*
 * Wraps lower-level HTTP, certificate and RSA components behind flat getter and setter methods and
 * turns their HttpOpsException failures into library-level exceptions. ForwardingSession owns a
 * HeaderReader, ConfigSession owns an RsaOperation and ForwardingClient owns an ExceptionHelper.
 * Each one creates its component in the constructor, applies default values, passes calls through
 * to it, and releases it in Dispose. Setters and actions rethrow HttpOpsException as
 * SessionException, or as EncodingException in ConfigSession, and EncodingException keeps the
 * wrapped error code for serialization. Event methods relay incoming notifications to an optional
 * listener supplied at construction, and UrlValidator supplies translated message text for
 * building errors.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Permissions;
using MelmeTro;

namespace HttpOpsl
{

	/// <summary>
	/// Exception handler.
	/// </summary>
	internal partial class SessionException : System.SystemException
	{
		/// <exclude/>
		private ListCursor.CursorState errorState;

		/// <exclude/>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Adds the stored error index under the key "code" after the base data. It is -1 after
			// the default constructor.
			base.GetObjectData(info, context);
			info.AddValue("code", this.errorState.index);
		}
		
		/// <exclude/>
		private static Exception IncludeCode(Exception e)
		{
			// Walks down the InnerException chain past every HttpOpsException layer and returns
			// the first other exception, or null if the chain ends. For example, an
			// HttpOpsException wrapping an IOException yields the IOException.
			while (e != null && e is HttpOpsException)
			{
				e = e.InnerException;
			}
			return e;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SessionException()
		{
			// Marks the error state as carrying no code, so GetObjectData serializes -1.
			this.errorState.index = -1;
		}
		
		/// <exclude/>
		internal SessionException(HttpOpsException e) : this(e.ReadMessage(), e)
		{
		}

		/// <exclude/>
		internal static string ResolveEncodingName<T0>(T0 encoding, char key, int seed) where T0 : Encoding
		{
			// Returns the encoding's web name, such as "utf-8" for Encoding.UTF8. A null argument
			// throws NullReferenceException.
			return encoding.WebName;
		}

		/// <exclude/>
		internal sealed class ExceptionDetails
		{
			/// <summary>
			/// Plain data holder. The constructor sets nothing, so every field starts as null or
			/// false, and code that reads these arrays and strings must allow for null.
			/// </summary>
			internal IHttpEvents Listener;
			internal string Url;
			internal byte[] ResponseBytes;
			internal bool MaskRequestBody;
			internal byte[] FileParts;
			internal string Boundary;
			internal byte[] BoundaryBytes;
			internal PropertyTable FormFields;
			internal bool HideResponse;
			internal string SslCert;
			internal string GenerateTestFile;
			internal string GenerateTestFileParams;
			internal bool UsesPooledConnection;
			internal bool InterruptOnError;
			internal string StatusText;
			internal string HttpVersion;
			internal byte[] ServerCertificate;
			internal TypedList<string> ErrorCodePaths;
			internal string ErrorMessageEncoding;
			internal string[] ErrorPatterns;

			internal ExceptionDetails()
			{
			}
		}

	}

	/// <summary>
	/// Provides the message resources that CreateError hands to ErrorFactory. Localize replaces a
	/// known English message with its entry in the messages table.
	/// </summary>
	public class UrlValidator : ResourceProvider
	{
		/// <exclude/>
		private TypedTable<string, string> messages = null;
		#region Class Management

		/// <exclude/>
		protected internal UrlValidator()
		{
			// The table is keyed by the English text. Localize looks up its param argument in it.
			this.messages = new TypedTable<string, string>();

			this.messages.Put("The url must begin with http:// or https://", "URLは http:// または https:// から始まる必要があります。");
		}

		#region Resource Management

		/// <exclude/>
		public string Localize(string msg, string param)
		{
			// Starts from the untranslated text, so a failed check or a missing table entry
			// returns param unchanged. The lookup key is param, while msg only feeds the check
			// against ErrorFactory.JapaneseCulture.
			string result = param;
			if (CharsetComparer.y<string, string>(msg, ErrorFactory.JapaneseCulture, 'Ģ', 353))
			{
				// The `as string` cast gives null for a missing entry or a non-string value, which
				// keeps the fallback. For example, the url message registered above is replaced,
				// and any other text passes through as given.
				string translated = this.messages.Get(param) as string;
				if (translated != null)
				{
					result = translated;
				}
			}
			return result;
		}

		/// <exclude/>
		public static RSBException CreateError(string res, string msg, params object[] parameters)
		{
			// Passes the shared Instance as the resource provider. If ErrorFactory returns
			// something other than an RSBException, the cast yields null rather than throwing.
			return ErrorFactory.CreateException(UrlValidator.Instance, res, msg, parameters) as RSBException;
		}

		#endregion
		#endregion
		/// <exclude/>
		public static UrlValidator Instance = new UrlValidator();

	}

	/// <summary>
	/// Exception thrown by ConfigSession when its RSA operation fails. It keeps the numeric code of
	/// the HttpOpsException it wraps.
	/// </summary>
	internal class EncodingException : System.SystemException
	{
		/// <exclude/>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Writes the code under "code". It stays -1 unless the object was built from an
			// HttpOpsException.
			base.GetObjectData(info, context);
			info.AddValue("code", this.code);
		}

		/// <exclude/>
		private static Exception IncludeCode(Exception e)
		{
			// Returns the innermost exception below the HttpOpsException layers, or null. This way
			// the base class never stores an HttpOpsException as InnerException.
			while (e != null && e is HttpOpsException)
			{
				e = e.InnerException;
			}
			return e;
		}

		/// <exclude/>
		private int code = -1;

		/// <exclude/>
		public EncodingException()
		{
		}
		
		/// <exclude/>
		internal EncodingException(HttpOpsException e) : this(e.ReadMessage(), e)
		{
		}

		/// <exclude/>
		public EncodingException(string message, Exception ex) : base(message, EncodingException.IncludeCode(ex))
		{
			// The code is read from the outer exception ex, although the base class keeps only its
			// unwrapped inner exception. A null ex, or one that is not an HttpOpsException, leaves
			// code at -1.
			if (ex != null && ex is HttpOpsException)
			{
				this.code = ((HttpOpsException) ex).ReadErrorCode();
			}
		}

		/// <exclude/>
		internal static Encoding GetEncoding(int codePage, int key, char seed)
		{
			// Delegates to Encoding.GetEncoding, which throws ArgumentException or
			// NotSupportedException for a code page the runtime does not know.
			return Encoding.GetEncoding(codePage);
		}

	}

	/// <summary>
	/// Wraps an HTTP connection and forwards its events.
	/// </summary>
	internal class ForwardingSession : TimerInfo, IConnectionListener, IDisposable
	{
		/// <summary>
		/// Receiver for forwarded events. It may be null, in which case every On* method does
		/// nothing, and SetHandler replaces it.
		/// </summary>
		private IHttpCallbacks callbacks;

		/// <exclude/>
		private AuthHeaderBuilder.u holder;

		#region Class Management

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ForwardingSession() : this((IHttpCallbacks) null)
		{
		}

		/// <exclude/>
		public ForwardingSession(IHttpCallbacks x)
		{
			// Cleared first so that it remains null if the HeaderReader constructor throws.
			this.holder.E = (HeaderReader) null;
			this.callbacks = null;

			this.callbacks = x;

			// Any HttpOpsException during setup is caught and dropped, so the object still
			// constructs. The reader keeps whatever values were applied before the failure.
			try
			{
				// The session passes itself for both constructor arguments.
				this.holder.E = new HeaderReader(this,this);

				// Initial values are empty strings, false and zeros. SetWaitSlots(60) is later
				// overridden by SetTimeout, and the empty thread culture by SetCulture.
				this.holder.E.YY("");
				this.holder.E.Nt(false);
				this.holder.E.Yw("");
				this.holder.E.YN(0);
				this.holder.E.Yl(0);
				this.holder.E.SetThreadCulture("");
				this.holder.E.NZ("");
				this.holder.E.N("");
				this.holder.E.SetWaitSlots(60);
				this.holder.E.Yx(0);
				this.holder.E.NJ("");
				this.holder.E.No("");
			}
			catch (HttpOpsException)
			{
			}
		}

		#region Resource Management

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		public void Dispose()
		{
			// A second Dispose is harmless because the reader is nulled after the first call.
			// Other members used after Dispose dereference the null field and throw
			// NullReferenceException.
			if(this.holder.E != null)
			{
				this.holder.E.Dispose();
				this.holder.E = null;
			}
		}

		/// <exclude/>
		public void SetHandler(IHttpCallbacks x)
		{
			this.callbacks = x;
		}

		#endregion
		#endregion
		/// <exclude/>
		public void SetFlag(bool x)
		{
			// All setters and actions below follow this pattern: HttpOpsException is rethrown as
			// SessionException. Getters such as GetCount have no try block and let exceptions pass
			// through unchanged.
			try
			{
				this.holder.E.Nt(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public int GetCount()
		{
			var m = this.holder.E.CN();
			return m;
		}

		/// <exclude/>
		public void SetMaxCount(int x)
		{
			try
			{
				this.holder.E.YN(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string GetText()
		{
			var m = this.holder.E.Cr();
			// The `as string` cast returns null instead of throwing when the reader yields a
			// non-string value. The other string and byte[] getters behave the same way.
			return m as string;
		}

		/// <exclude/>
		public void SetText(string x)
		{
			try
			{
				this.holder.E.NC(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void AddCookie(string s, string v)
		{
			// Not wrapped in try/catch, so failures pass through unchanged. The System.Net.Cookie
			// constructor throws CookieException for an invalid name such as an empty string.
			SequencePipeline.AddUnique<object, ArrayList>(this.holder.E.Ca(), new Cookie(s, v), 87, 't');
		}

		/// <exclude/>
		public void ResetFirewall()
		{
			try
			{
				// Replaces the reader's firewall settings with a new FirewallSettings object. The
				// SetFirewall* methods below each modify whatever object GetFirewallSettings
				// returns.
				this.holder.E.SetFirewallSettings(new FirewallSettings());
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetFirewallType(int x)
		{
			try
			{
				this.holder.E.GetFirewallSettings().SetProxyType(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetFirewallHost(string x)
		{
			try
			{
				this.holder.E.GetFirewallSettings().SetHost(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetFirewallPassword(string x)
		{
			try
			{
				this.holder.E.GetFirewallSettings().SetPassword(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetFirewallPort(int x)
		{
			try
			{
				this.holder.E.GetFirewallSettings().SetPort(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetFirewallUser(string x)
		{
			try
			{
				this.holder.E.GetFirewallSettings().SetUser(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public int GetSize()
		{
			var m = this.holder.E.Cd();
			return m;
		}

		/// <exclude/>
		public void SetSize(int x)
		{
			try
			{
				this.holder.E.Yl(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetOption(string x)
		{
			try
			{
				this.holder.E.YB(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetCulture(string x)
		{
			try
			{
				this.holder.E.SetThreadCulture(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetLocalHostName(string x)
		{
			try
			{
				this.holder.E.SetLocalHostName(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetAttribute(string x)
		{
			try
			{
				this.holder.E.YA(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string GetDataText()
		{
			var m = this.holder.E.CV();
			return m as string;
		}

		/// <exclude/>
		public void SetName(string x)
		{
			try
			{
				this.holder.E.NZ(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public byte[] GetDataBytes()
		{
			var m = this.holder.E.CG();
			return m as byte[];
		}

		/// <exclude/>
		public void SetDataBytes(byte[] x)
		{
			try
			{
				this.holder.E.Np(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetProxy(string x, int y)
		{
			try
			{
				// Builds a new ProxyAuthInfo from x and y on every call and passes it on.
				this.holder.E.Ns(new ProxyAuthInfo(x, y));
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetChannelPort(int x)
		{
			try
			{
				this.holder.E.CT().S(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetChannelEnabled(bool x)
		{
			try
			{
				this.holder.E.CT().w(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetChannelHost(string x)
		{
			try
			{
				this.holder.E.CT().N(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetChannelMode(int x)
		{
			try
			{
				this.holder.E.CT().k(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetChannelName(string x)
		{
			try
			{
				this.holder.E.CT().j(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetClientCertificate(int x, string y, string z, string q)
		{
			try
			{
				// Builds a new StoreCertificate from the four arguments, in order, on every call.
				this.holder.E.SetSslClientCertificate(new StoreCertificate(x, y, z, q));
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string GetDescription()
		{
			var m = this.holder.E.CL();
			return m as string;
		}

		/// <exclude/>
		public void SetTimeout(int x)
		{
			try
			{
				// Overrides the 60 applied in the constructor.
				this.holder.E.SetWaitSlots(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public byte[] GetRawBytes()
		{
			var m = this.holder.E.Ch();
			return m as byte[];
		}

		/// <exclude/>
		public void SetLimitValue(long x)
		{
			try
			{
				// Takes a long, unlike the int setters around it.
				this.holder.E.Yx(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string GetHeaderText()
		{
			var m = this.holder.E.CF();
			return m as string;
		}

		/// <exclude/>
		public string GetStatusLine()
		{
			var m = this.holder.E.CC();
			return m as string;
		}

		/// <exclude/>
		public void SetLabel(string x)
		{
			try
			{
				this.holder.E.NJ(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string GetReason()
		{
			var m = this.holder.E.CW();
			return m as string;
		}

		/// <exclude/>
		public void SetNote(string x)
		{
			try
			{
				this.holder.E.No(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string Config(string x)
		{
			try
			{
				// Unlike the plain getters, this lookup runs inside the try, so it can throw
				// SessionException.
				var m = this.holder.E.ConfigureProperty(x);
				return m as string;
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void RunCommand(string x)
		{
			try
			{
				this.holder.E.k(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void RunLocal(string x)
		{
			try
			{
				this.holder.E.l(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void RunRemote(string x)
		{
			try
			{
				this.holder.E.e(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void SetStatusText(string x)
		{
			try
			{
				this.holder.E.SetStatusText(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}
		
		/// <exclude/>
		public void CheckCodePage()
		{
			try
			{
				// Any value GetCodePageFlag returns is discarded, so CheckCodePage reports only
				// through the SessionException it may throw.
				this.holder.E.GetCodePageFlag();
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		#region Events
		/// <exclude/>
		public virtual void OnStatusChanged(int code, string reason)
		{
			// Each event method below relays its arguments unchanged to callbacks when one is set
			// and otherwise drops the event. The methods are virtual, so a subclass can intercept
			// them.
			if (this.callbacks != null)
			{
				this.callbacks.Hs(code, reason);
			}
		}

		/// <exclude/>
		public virtual void OnRecordUpdated(string user, int code, string reason)
		{
			if (this.callbacks != null)
			{
				this.callbacks.U(user, code, reason);
			}
		}

		/// <exclude/>
		public virtual void OnValueChanged(int progress, string status)
		{
			if (this.callbacks != null)
			{
				this.callbacks.HF(progress, status);
			}
		}

		/// <exclude/>
		public virtual void OnIndexChanged(int code)
		{
			if (this.callbacks != null)
			{
				this.callbacks.Iz(code);
			}
		}

		/// <exclude/>
		public virtual void OnTitleChanged(int code, string reason)
		{
			if (this.callbacks != null)
			{
				this.callbacks.Hr(code, reason);
			}
		}

		/// <exclude/>
		public virtual void OnPairChanged(string dir, string type)
		{
			if (this.callbacks != null)
			{
				this.callbacks.HL(dir, type);
			}
		}

		/// <exclude/>
		public virtual void OnItemChanged(int code, string what, string reason)
		{
			if (this.callbacks != null)
			{
				this.callbacks.n(code, what, reason);
			}
		}

		/// <exclude/>
		public virtual void OnFlagsChanged(string name, bool[] permissions)
		{
			if (this.callbacks != null)
			{
				this.callbacks.HV(name, permissions);
			}
		}

		/// <exclude/>
		public virtual void OnDetailsChanged(string name, string attribute, string value, string date, string size, bool ownerx)
		{
			if (this.callbacks != null)
			{
				this.callbacks.x(name, attribute, value, date, size, ownerx);
			}
		}

		/// <exclude/>
		public virtual void OnBlobChanged(byte[] b, string n, string a, string d, bool[] p)
		{
			if (this.callbacks != null)
			{
				this.callbacks.E(b, n, a, d, p);
			}
		}

		/// <exclude/>
		public virtual void OnNameChanged(string x)
		{
			if (this.callbacks != null)
			{
				this.callbacks.sa(x);
			}
		}

		/// <exclude/>
		public virtual void OnCountChanged(int x)
		{
			if (this.callbacks != null)
			{
				this.callbacks.sH(x);
			}
		}

		/// <exclude/>
		public virtual void OnEntryChanged(string m, int l, string k)
		{
			if (this.callbacks != null)
			{
				this.callbacks.Q(m, l, k);
			}
		}

		/// <exclude/>
		public virtual void OnPayloadChanged(int i, long p, int g, byte[] j)
		{
			if (this.callbacks != null)
			{
				this.callbacks.W(i, p, g, j);
			}
		}
		#endregion
	}

	/// <summary>
	/// Wraps an RsaOperation. Callers set the certificate, hash algorithm and data through its
	/// members, then call Commit to run it, and failures surface as EncodingException.
	/// </summary>
	internal class ConfigSession : va, IDisposable
	{
		/// <summary>
		/// Optional event receiver. Hb and HI forward to it only when it is non-null.
		/// </summary>
		private pt listener;
		internal static byte[] buffer;

		/// <exclude/>
		private bQ.X holder;

		#region Class Management

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ConfigSession() : this((pt) null)
		{
		}

		/// <exclude/>
		public ConfigSession(pt x)
		{
			// Cleared first so that it remains null if the RsaOperation constructor throws.
			this.holder.C = (RsaOperation) null;
			this.listener = null;

			this.listener = x;

			try
			{
				this.holder.C = new RsaOperation(this,this);
				// Defaults are hash algorithm id 2, empty byte arrays and file names, and both
				// flags false. SetMode replaces the algorithm id.
				this.holder.C.SetHashAlgorithmId(2);
				this.holder.C.SetSignature(new byte[0]);
				this.holder.C.SetInputData(new byte[0]);
				this.holder.C.SetInputFile("");
				this.holder.C.SetStreamData(new byte[0]);
				this.holder.C.SetOutputFile("");
				this.holder.C.SetOverwrite(false);
				this.holder.C.SetInputIsHash(false);
			}
			catch (HttpOpsException)
			{
			}
		}

		#region Resource Management

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		public void Dispose()
		{
			// Nulling after disposal makes a repeated Dispose a no-op.
			if(this.holder.C != null)
			{
				this.holder.C.Dispose();
				this.holder.C = null;
			}
		}

		#endregion
		#endregion
		/// <exclude/>
		public void Reset()
		{
			try
			{
				// Installs a fresh StoreCertificate. SetKeyName, SetPassword, SetLength and
				// SetKeyPath each change whatever certificate GetCertificate returns.
				this.holder.C.SetCertificate(new StoreCertificate());
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void SetKeyName(string x)
		{
			try
			{
				// The string is converted by CertificateCodec.EncodeUtf8 before being stored as
				// the certificate's store data.
				this.holder.C.GetCertificate().SetStoreData(CertificateCodec.EncodeUtf8(x));
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void SetPassword(string x)
		{
			try
			{
				this.holder.C.GetCertificate().SetPassword(x);
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void SetLength(int x)
		{
			try
			{
				// Sets the certificate's store type. SetKeyFormat maps format names onto these
				// same numbers.
				this.holder.C.GetCertificate().SetStoreType(x);
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void SetKeyFormat(string x)
		{
			try
			{
				// A null name is rejected with an HttpOpsException, which the catch below rethrows
				// as EncodingException.
				if (x == null)
				{
					throw new HttpOpsException("The Enum string value can't be null.");
				}

				// The name is converted by FilterCriteria.ToUpperString before lookup, and all
				// table keys are upper case. A null result falls through to the invalid-value
				// error.
				var cp = FilterCriteria.ToUpperString<string>(x, 641, 'ʢ');
				if (cp != null)
				{
					// The name table is built on first use and cached in the static
					// CertificateEncoder.axl. Its capacity of 18 matches its 18 entries.
					if (CertificateEncoder.axl == null)
					{
						var dic = new Dictionary<string, int>(18);
						dic.Add("USER", 0);
						dic.Add("MACHINE", 1);
						dic.Add("PFXFILE", 2);
						dic.Add("PFXBLOB", 3);
						dic.Add("JKSFILE", 4);
						dic.Add("JKSBLOB", 5);
						dic.Add("PEMKEY_FILE", 6);
						dic.Add("PEMKEY_BLOB", 7);
						dic.Add("PUBLIC_KEY_FILE", 8);
						dic.Add("PUBLIC_KEY_BLOB", 9);
						dic.Add("SSHPUBLIC_KEY_BLOB", 10);
						dic.Add("P7BFILE", 11);
						dic.Add("P7BBLOB", 12);
						dic.Add("SSHPUBLIC_KEY_FILE", 13);
						dic.Add("PPKFILE", 14);
						dic.Add("PPKBLOB", 15);
						dic.Add("XMLFILE", 16);
						dic.Add("XMLBLOB", 17);
						CertificateEncoder.axl = dic;
					}

					int index;
					// Each found index calls SetLength with the same number. For example,
					// "PFXBLOB" maps to 3, so case 3 calls SetLength(3) and the store type becomes
					// 3.
					if (CertificateEncoder.axl.TryGetValue(cp, out index))
					{
						switch (index)
						{
							case 0:
								this.SetLength(0);
								break;
							case 1:
								this.SetLength(1);
								break;
							case 2:
								this.SetLength(2);
								break;
							case 3:
								this.SetLength(3);
								break;
							case 4:
								this.SetLength(4);
								break;
							case 5:
								this.SetLength(5);
								break;
							case 6:
								this.SetLength(6);
								break;
							case 7:
								this.SetLength(7);
								break;
							case 8:
								this.SetLength(8);
								break;
							case 9:
								this.SetLength(9);
								break;
							case 10:
								this.SetLength(10);
								break;
							case 11:
								this.SetLength(11);
								break;
							case 12:
								this.SetLength(12);
								break;
							case 13:
								this.SetLength(13);
								break;
							case 14:
								this.SetLength(14);
								break;
							case 15:
								this.SetLength(15);
								break;
							case 16:
								this.SetLength(16);
								break;
							case 17:
								this.SetLength(17);
								break;
						}

						// Returning skips the invalid-value throw. An EncodingException raised
						// inside SetLength is not an HttpOpsException, so it passes the catch
						// below unchanged instead of being wrapped again.
						return;
					}
				}

				// Reached for names missing from the table. The message quotes the caller's
				// original text, not the converted form.
				throw new HttpOpsException("The Enum string value '" + x + "' is invalid.");
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void SetKeyPath(string x)
		{
			try
			{
				this.holder.C.GetCertificate().LoadCertificate(x);
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void SetMode(int x)
		{
			try
			{
				// Replaces the id 2 applied in the constructor.
				this.holder.C.SetHashAlgorithmId(x);
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public byte[] GetKeyBytes()
		{
			// Returns what GetLastError yields, or null when that value is not a byte array. It is
			// not wrapped, so exceptions pass through.
			var m = this.holder.C.GetLastError();
			return m as byte[];
		}

		/// <exclude/>
		public void SetKeyValue(string x)
		{
			try
			{
				// The text is turned into bytes by CipherHelper.LoadBytes, using the operation's
				// encoding name as read at call time. Changing that name later does not reconvert
				// data already stored.
				this.holder.C.SetStreamData(CipherHelper.LoadBytes(x, this.holder.C.GetEncodingName()));
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		/// <exclude/>
		public void Commit()
		{
			try
			{
				// Runs the operation with the certificate, algorithm and data set beforehand.
				// Nothing here resets them afterwards, so repeated calls reuse the same settings.
				this.holder.C.Execute();
			}
			catch (HttpOpsException de)
			{
				throw new EncodingException(de);
			}
		}

		#region Events

		/// <exclude/>
		public virtual void Hb(int code, string desc)
		{
			if (this.listener != null)
			{
				this.listener.v(code, desc);
			}
		}

		/// <exclude/>
		public virtual void HI(long i, int p)
		{
			if (this.listener != null)
			{
				this.listener.O(i, p);
			}
		}
		#endregion
	}

	/// <summary>
	/// A ForwardingSession whose constructors take an IHttpEvents listener. The argument is cast to
	/// IHttpCallbacks, so a non-null listener that does not implement it throws
	/// InvalidCastException at construction.
	/// </summary>
	internal class NumberParser : ForwardingSession
	{
		#region Class Management

		/// <summary>
		/// Default constructor.
		/// </summary>
		public NumberParser() : this((IHttpEvents) null)
		{
		}

		/// <exclude/>
		public NumberParser(IHttpEvents x) : base((IHttpCallbacks) x)
		{
		}

		#endregion

		/// <exclude/>
		internal static long ParseLong<T0>(T0 text, NumberStyles styles, int key, int seed) where T0 : class
		{
			// The double cast throws InvalidCastException when text is a non-string object.
			// long.Parse then throws ArgumentNullException for null, FormatException for malformed
			// text and OverflowException above 9223372036854775807. For example, " 42" with
			// NumberStyles.Integer gives 42.
			return long.Parse((string)(object)text, styles);
		}
	}

	/// <summary>
	/// Wraps an ExceptionHelper created in the constructor and relays its notifications to an
	/// optional ReaderContext kept in holder.x. Actions wrap HttpOpsException in SessionException.
	/// </summary>
	internal class ForwardingClient : gQ, IDisposable
	{
		/// <exclude/>
		private ExceptionHelper inner;
		/// <summary>
		/// Per-instance holder whose x field keeps the ReaderContext. The event handlers test it
		/// for null.
		/// </summary>
		private CipherParameters2.C holder;

		#region Constructors and Destructors

		/// <exclude/>
		public ForwardingClient() : this((ReaderContext) null)
		{
		}

		/// <exclude/>
		public ForwardingClient(ReaderContext p)
		{
			// The holder is created first because the next lines assign its field.
			this.holder = new CipherParameters2.C();
			this.inner = null;

			this.holder.x = null;
			this.holder.x = p;

			// An HttpOpsException during setup is swallowed, as in ForwardingSession. If the
			// ExceptionHelper constructor itself throws, inner stays null.
			try
			{
				this.inner = new ExceptionHelper(this,this);

				this.inner.f(true);
				this.inner.u("");
				this.inner.t("");
				this.inner.c("");
				this.inner.l("");
				this.inner.e(false);
				this.inner.v(true);
				this.inner.p("");
				this.inner.S("");
				this.inner.i("");
				this.inner.N("");
			}
			catch (HttpOpsException)
			{
			}
		}

		#endregion
		#region Resource Management

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		public void Dispose()
		{
			if (this.inner != null)
			{
				this.inner.Dispose();

				this.inner = null;
			}
		}

		#endregion
		/// <exclude/>
		public void SetHost(string x)
		{
			try
			{
				this.inner.u(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public int GetPort()
		{
			// Returns the element Count of what h() yields. It is not wrapped, so exceptions pass
			// through unchanged.
			var m = this.inner.h().Count;
			return m;
		}

		/// <exclude/>
		public string GetUser()
		{
			var m = this.inner.e();
			return m as string;
		}

		/// <exclude/>
		public string GetPassword()
		{
			var m = this.inner.i();
			return m as string;
		}

		/// <exclude/>
		public void SetPath(string x)
		{
			try
			{
				this.inner.i(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public string GetPath()
		{
			var m = this.inner.v();
			return m as string;
		}

		/// <exclude/>
		public bool TryConnect(string x)
		{
			try
			{
				// Returns the helper's boolean result unchanged. Only HttpOpsException is
				// translated.
				return this.inner.Z(x);
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		/// <exclude/>
		public void Disconnect()
		{
			try
			{
				this.inner.Z();
			}
			catch (HttpOpsException de)
			{
				throw new SessionException(de);
			}
		}

		#region Event Handlers

		/// <exclude/>
		public virtual void IO(string message)
		{
			// Each handler below forwards only when a ReaderContext was supplied. With none,
			// notifications are dropped.
			if (this.holder.x != null)
			{
				this.holder.x.o(message);
			}
		}

		/// <exclude/>
		public virtual void IU(string message)
		{
			if (this.holder.x != null)
			{
				this.holder.x.E(message);
			}
		}

		/// <exclude/>
		public virtual void HH(int status, string description)
		{
			if (this.holder.x != null)
			{
				this.holder.x.a(status, description);
			}
		}

		/// <exclude/>
		public virtual void In(string message)
		{
			if (this.holder.x != null)
			{
				this.holder.x.L(message);
			}
		}

		/// <exclude/>
		public virtual void IC(string message)
		{
			if (this.holder.x != null)
			{
				this.holder.x.w(message);
			}
		}

		/// <exclude/>
		public virtual void IQ(string message)
		{
			if (this.holder.x != null)
			{
				this.holder.x.r(message);
			}
		}

		/// <exclude/>
		#endregion
		/// <exclude/>
		internal static void ApplyAccept<T0, T1>(T0 request, T1 value, short key, int seed) where T0 : HttpWebRequest where T1 : class
		{
			// Copies value into the request's Accept header. The double cast throws
			// InvalidCastException when value is a non-string object.
			request.Accept = (string)(object)value;
		}
	}
}
