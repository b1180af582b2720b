using System;

namespace QuadeRix
{
	/// <summary>
	/// Wraps the key manager and forwards its events to a registered callback.
	/// </summary>
	class DictionaryLookup
		: IRemoteCommands, IDisposable
	{
		SignedInfoBuilder.SignerContext context = new SignedInfoBuilder.SignerContext();

		/// <summary>
		/// Creates the wrapper with no callback, so events are dropped until RegisterCallback is
		/// called.
		/// </summary>
		public DictionaryLookup() : this(null)
		{
		}

		public DictionaryLookup(IRecordWriter callback)
		{
			// The field is cleared before the callback is stored, so the callback is in place
			// before the key manager is created and can raise events.
			this.context.Document = null;
			this.context.Certificate = null;
			// A null callback is allowed; every event forwarder checks for null and drops the
			// event.
			this.context.Certificate = callback;
			try
			{
				// A ConnectionException here is swallowed, leaving Document null; every later call
				// except Dispose then throws NullReferenceException instead of
				// ResultCodeException.
				this.context.Document = new PgpKeyCommands(this, this);
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Disposing twice is harmless: Document is nulled after the first call and the null check
		/// skips the second.
		/// </summary>
		public void Dispose()
		{
			if (this.context.Document != null)
			{
				this.context.Document.Dispose();
				this.context.Document = null;
			}
		}

		/// <summary>
		/// Replaces any earlier callback; passing null stops event forwarding without disposing
		/// anything.
		/// </summary>
		public void RegisterCallback(IRecordWriter callback)
		{
			this.context.Certificate = callback;
		}

		/// <summary>
		/// Every mutating call below converts ConnectionException into ResultCodeException so
		/// callers see one error type.
		/// </summary>
		public void LoadKey(string key)
		{
			try
			{
				this.context.Document.S(new PgpKey(key));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void LoadKey(byte[] key)
		{
			try
			{
				// The array is cloned so later changes by the caller cannot alter the key that was
				// passed in; null is passed through unchanged.
				this.context.Document.S(new PgpKey(key != null
					? (byte[])key.Clone()
					: null));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void LoadKey(string keyring, string userId)
		{
			try
			{
				this.context.Document.S(new PgpKey(keyring, userId));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void LoadKey(string publicKeyring, string secretKeyring, string userId,
			string passphrase)
		{
			try
			{
				this.context.Document.S(new PgpKey(publicKeyring, secretKeyring, userId, passphrase));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void LoadKey(byte[] key, string userId)
		{
			try
			{
				this.context.Document.S(new PgpKey(key != null
					? (byte[])key.Clone()
					: null, userId));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		/// <summary>
		/// Read-only getters do not wrap ConnectionException, so it reaches the caller unconverted.
		/// </summary>
		public string GetPublicKeyText()
		{
			// The "as string" cast yields null when the result is not a string, while the
			// "(string)" casts elsewhere throw InvalidCastException instead.
			return this.context.Document.GetSyncObject().ExportPublicText() as string;
		}

		public byte[] GetSignatureBytes()
		{
			return (byte[])this.context.Document.GetSyncObject().GetSignatureBytes();
		}

		public void ImportKey(byte[] data)
		{
			try
			{
				this.context.Document.GetSyncObject().ImportAllBytes(data != null
					? (byte[])data.Clone()
					: null);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void ImportKey(byte[] data, int offset, int count)
		{
			try
			{
				// The slice is built before the call, so a bad offset or count fails inside
				// SliceBytes, outside the key manager.
				this.context.Document.GetSyncObject().ImportAllBytes(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void ImportKeyText(string text)
		{
			try
			{
				// The text is encoded with the helper's default encoding before import, so the
				// same text always yields the same bytes.
				this.context.Document.GetSyncObject().ImportAllBytes(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetSecretKeyText()
		{
			return this.context.Document.GetSyncObject().GetSecretKeyText() as string;
		}

		public string GetKeyIdText()
		{
			return this.context.Document.GetSyncObject().GetKeyIdText() as string;
		}

		public string GetHashText()
		{
			return (string)this.context.Document.GetSyncObject().GetHashText();
		}

		public string GetOwnerText()
		{
			return this.context.Document.GetSyncObject().GetOwnerText() as string;
		}

		public string GetKeyIdentity()
		{
			return (string)this.context.Document.GetSyncObject().GetKeyIdentity();
		}

		public void SetKeyIdentity(string identity)
		{
			try
			{
				this.context.Document.GetSyncObject().SetKeyIdentity(identity);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetUserIdListing()
		{
			return (string)this.context.Document.GetSyncObject().GetUserIdListing();
		}

		public string GetKeyName()
		{
			return (string)this.context.Document.GetSyncObject().GetName();
		}

		public int GetKeyLabel()
		{
			return this.context.Document.GetSyncObject().GetFrameworkLabel();
		}

		public bool HasValidSignature()
		{
			return this.context.Document.GetSyncObject().HasValidSignature();
		}

		public string GetSignatureListing()
		{
			return (string)this.context.Document.GetSyncObject().GetSignatureListing();
		}

		public bool HasSecretKey()
		{
			return this.context.Document.GetSyncObject().HasSecretKey();
		}

		public string GetTrustText()
		{
			return this.context.Document.GetSyncObject().GetTrustText() as string;
		}

		public int GetTrustLevel()
		{
			return this.context.Document.GetSyncObject().GetTrustLevel();
		}

		public string GetFingerprint()
		{
			return (string)this.context.Document.GetSyncObject().GetFingerprintHex();
		}

		public void ImportUserId(string userId)
		{
			try
			{
				this.context.Document.GetSyncObject().ImportUserId(userId);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetTimeoutValue()
		{
			return (string)this.context.Document.GetTimeoutValue();
		}

		public void Select(string value)
		{
			try
			{
				this.context.Document.n(value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetCulture(string culture)
		{
			try
			{
				this.context.Document.SetCulture(culture);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetLimit(int value)
		{
			try
			{
				this.context.Document.q(value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void ParseInt(string value)
		{
			try
			{
				this.context.Document.ParseInt(value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string Config(string setting)
		{
			object result;
			try
			{
				result = this.context.Document.GetConfigValue(setting);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			// A non-string result comes back as null rather than throwing.
			return result as string;
		}

		public void Assign(string name, string value)
		{
			try
			{
				this.context.Document.D(name, value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetTarget(string value)
		{
			try
			{
				this.context.Document.o(value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void Save(string path, bool flag)
		{
			try
			{
				this.context.Document.r(path, flag);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void Load(string path, bool flag)
		{
			try
			{
				this.context.Document.S(path, flag);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void Add(string name, string value)
		{
			try
			{
				this.context.Document.H(name, value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void Load(byte[] data, string name)
		{
			try
			{
				this.context.Document.q(data, name);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string Describe()
		{
			object result;
			try
			{
				result = this.context.Document.A();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			// A non-string result throws InvalidCastException here, after the try block, so it is
			// not converted to ResultCodeException.
			return (string)result;
		}

		public string GetStatus()
		{
			object result;
			try
			{
				result = this.context.Document.L();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			return (string)result;
		}

		public string GetListing()
		{
			object result;
			try
			{
				result = this.context.Document.y();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			return result as string;
		}

		public void Execute(string command)
		{
			try
			{
				this.context.Document.F(command);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void Refresh()
		{
			try
			{
				this.context.Document.w();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string Lookup(string name)
		{
			object result;
			try
			{
				result = this.context.Document.v(name);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			return (string)result;
		}

		public void Remove(string name)
		{
			try
			{
				this.context.Document.L(name);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void Update(string name, string value)
		{
			try
			{
				this.context.Document.v(name, value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public bool Check(string value)
		{
			try
			{
				return this.context.Document.A(value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		/// <summary>
		/// Event forwarders are virtual so a subclass can intercept events; each drops the event
		/// when no callback is registered.
		/// </summary>
		public virtual void NY(int code, string message)
		{
			if (this.context.Certificate != null)
			{
				this.context.Certificate.OnKeyEvent(code, message);
			}
		}

		/// <summary>
		/// Arguments are forwarded unchanged, in the same order, to OnKeyFound.
		/// </summary>
		public virtual void uu(string keyId, string fingerprint, string userId, bool hasSecretKey, string algorithm, int length)
		{
			if (this.context.Certificate != null)
			{
				this.context.Certificate.OnKeyFound(keyId, fingerprint, userId, hasSecretKey, algorithm, length);
			}
		}

		public virtual void Yp(string keyId, string userId, string[] values)
		{
			if (this.context.Certificate != null)
			{
				this.context.Certificate.OnKeyIds(keyId, userId, values);
			}
		}

		public virtual void C(string keyId, string fingerprint, string userId, string algorithm,
			string created, string expires, int length, int flags)
		{
			if (this.context.Certificate != null)
			{
				this.context.Certificate.OnKeyDetails(keyId, fingerprint, userId, algorithm, created, expires, length, flags);
			}
		}

		public virtual void Md(string message)
		{
			if (this.context.Certificate != null)
			{
				this.context.Certificate.OnKeyError(message);
			}
		}

		public virtual void s(string keyId, string name, string issuer, int type, int flags,
			string created, string expires, string info, bool valid)
		{
			if (this.context.Certificate != null)
			{
				this.context.Certificate.OnKeyDescribed(keyId, name, issuer, type, flags, created, expires, info, valid);
			}
		}

		internal static string i<T0, T1>(T1 format, T0 argument, int key1, int key2) where T1 : class
		{
			return string.Format((string)(object)format, argument);
		}
	}
}
