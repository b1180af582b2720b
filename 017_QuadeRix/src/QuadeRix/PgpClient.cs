/*
 * Signs, encrypts, decrypts and verifies a message that is held as header text (state.Label) and
 * body bytes (state.Buffer). It does this either by reflection into a provider assembly loaded at
 * run time or through the built-in PgpProcessor. Each operation reads Label and Buffer and passes
 * the combined bytes to the backend chosen by mode. It then writes the result back into the same
 * two fields, wrapped as multipart/encrypted or multipart/signed MIME when asked. In the default
 * provider mode, LoadProvider must run before any operation or parameter call, or InitPGPProvider
 * throws. Events from the processor reach the optional sink given to the constructor.
 */
using System;
using System.Reflection;

namespace QuadeRix {
	#region PgpClient Class

	internal sealed class PgpClient : SessionBase, ProcessEventSink {
		/// <summary>
		/// Every dispatch tests mode == ProviderMode, so any value other than 0 selects the
		/// built-in processor, not just BuiltInMode.
		/// </summary>
		public const int ProviderMode = 0;
		public const int BuiltInMode = 1;

		private int mode;
		private string providerPath;
		private string providerTypeName;
		/// <summary>
		/// Written into the micalg parameter of the multipart/signed header; only
		/// SetSigningAlgorithm changes it.
		/// </summary>
		private string micAlg;
		private string homeDir;
		/// <summary>
		/// When this is empty, AddRecipient copies the user id reported by the processor into the
		/// first key list entry of state.Owner.
		/// </summary>
		private string recipientUserId;
		private string encryptingAlgorithm;
		private string compressionMethod;
		// used to delegate events
		private ProcessEventSink eventSink;
		private int logLevel;
		/// <summary>Whether the client is enabled (i), signs the message headers (ayc), and the signing key's passphrase (ayd).</summary>
		private bool i;
		private bool ayc;
		private string ayd;
		/// <summary>
		/// Carries the working message and most flags: Label is header text, Buffer is body bytes,
		/// TargetType and Value are the loaded provider, and Owner is the long-lived processor that
		/// decrypt and verify reuse.
		/// </summary>
		private EncryptorTransform.ParameterHolder state;

		public PgpClient(object o, object iPWPInstance) : base(iPWPInstance) {
			state = new EncryptorTransform.ParameterHolder();

			mode = 0;

			providerPath = "";

			// The type looked up in the assembly given to LoadProvider; SetProviderTypeName must
			// be called before LoadProvider for a different name to take effect.
			providerTypeName = "BribeNexGISBPGPProvider";

			this.i = true;

			state.TargetType = null;

			state.Value = null;

			state.Buffer = new byte[0];

			state.Label = "";

			micAlg = "pgp-sha1";

			state.Enabled = false;

			state.Required = false;

			// Defaults to true, so unless changed, headers are encrypted along with the body and
			// split back out after a MIME decrypt.
			state.Cached = true;

			ayc = false;

			state.Mandatory = false;

			homeDir = "";

			ayd = "";

			state.Hint = "";

			recipientUserId = "";

			state.Reason = "";

			encryptingAlgorithm = "";

			compressionMethod = "";

			state.Prefix = "";

			eventSink = null;

			logLevel = 1;

			providerPath = "";

			// This processor outlives single calls; BuiltInDecrypt and BuiltInVerify reconfigure
			// it each time, while encrypt and sign build fresh ones.
			state.Owner = new PgpProcessor(this, iPWPInstance);

			// Any object that does not implement ProcessEventSink, including null, leaves
			// eventSink null, and every forwarded notification is then dropped.
			if (o is ProcessEventSink)
				eventSink = (ProcessEventSink)o;
		}

		public int GetLogLevel() {
			return logLevel;
		}

		public void SetLogLevel(int value) {
			logLevel = value;
			state.Owner.ww(logLevel);
		}

		/// <summary>
		/// Returns the current message body bytes, which each operation replaces with its own
		/// output.
		/// </summary>
		public byte[] GetSigningCertificate() {
			return state.Buffer;
		}

		public void SetPayload(byte[] value) {
			state.Buffer = value;
		}

		public string GetMimeHeader() {
			return state.Label;
		}

		public void SetMimeHeader(string value) {
			state.Label = value;
		}

		public void SetProviderTypeName(string value) {
			providerTypeName = value;
		}

		/// <summary>
		/// Stored flag is passed to SetDontQuoteBoundary, and when true the boundary in the
		/// generated Content-Type header is written without quotes.
		/// </summary>
		public void SetQuoteBoundary(bool value) {
			state.Enabled = value;
		}

		/// <summary>
		/// Stores the flag passed to MimeMessage.SetIgnoreEmptyPart on every MIME path.
		/// </summary>
		public void BoolToString(bool value) {
			state.Required = value;
		}

		/// <summary>
		/// The flag decides whether header text is prefixed to data before encryption and whether a
		/// decrypted MIME result is split back into header and body.
		/// </summary>
		public bool GetArmor() {
			return state.Cached;
		}

		public void SetArmor(bool value) {
			state.Cached = value;
		}

		public int GetMode() {
			return mode;
		}

		public void SetMode(int value) {
			mode = value;
		}

		/// <summary>
		/// Returns the enabled flag; while it is true, SetProviderParameter rejects names outside
		/// its known list.
		/// </summary>
		public bool ThrowPendingErrors() {
			return i;
		}

		public void SetEnabled(bool value) {
			i = value;
		}

		public bool GetSignHeaders() {
			return ayc;
		}

		public void SetSignHeaders(bool value) {
			ayc = value;
		}

		/// <summary>
		/// Read only by Verify, where true puts the signed part's headers in front of its body as
		/// the data to check.
		/// </summary>
		public bool GetTextMode() {
			return state.Mandatory;
		}

		public void SetTextMode(bool value) {
			state.Mandatory = value;
		}

		/// <summary>
		/// providerPath is recorded before loading, so it holds the path even when loading fails; a
		/// missing type makes GetType return null, and the later InvokeMember failure is wrapped as
		/// error 665.
		/// </summary>
		public void LoadProvider(string path) {
			try {
				providerPath = path;
				Assembly assembly = Assembly.LoadFrom(path);
				state.TargetType = assembly.GetType(providerTypeName);
				// An empty member name with CreateInstance runs the public parameterless
				// constructor, and the instance becomes the target of every later provider call.
				state.Value =
					state.TargetType.InvokeMember(
						"",
						(BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance), null,
						null, null);
			}
			catch (Exception ex) {
				// Unwraps reflection wrappers so the reported cause is the provider's own
				// exception.
				while (ex is TargetInvocationException)
					ex = ex.InnerException;
				throw new
					ConnectionException(ex, 665, "Unable to load the PGP Provider");
			}
		}

		public string GetProviderPath() {
			return providerPath;
		}

		public void SetProviderParameter(string paramName, string paramValue) {
			if (paramName == null || paramName.Trim().Length == 0)

				throw new
					ConnectionException(
						665, "The PGP parameter name must not be empty.");

			// Normalizing first means "  HomeDir " is treated as "homedir" both in the check and
			// in the matching below.
			paramName = (paramName.Trim().ToLower());

			if (this.i) {

				// The check uses Contains, so any name holding one of these substrings passes,
				// e.g. "my-timeout". Names such as timeout, gpg-path or asciiarmor are not stored
				// locally and only reach the provider.
				if (!(paramName.Contains("asciiarmor") ||
					paramName.Contains("homedir") ||
					paramName.Contains("userid") ||
					paramName.Contains("recipient-userid") ||
					paramName.Contains("passphrase") ||
					paramName.Contains("compressionmethod") ||
					paramName.Contains("encryptingalgorithm") ||
					paramName.Contains("signingalgorithm") ||
					paramName.Contains("signature") ||
					paramName.Contains("autoselectdsasignaturehashalgorithm") ||
					paramName.Contains("timeout") ||
					paramName.Contains("usetempfile") ||
					paramName.Contains("gpg-path")))

					throw new
						ConnectionException(
							665,
							"The PGP parameter name is invalid (" +
							paramName + ").");

			}

			// Only exact names are stored; a name that passed the substring check without an exact
			// match falls through here unchanged.
			if (CompareOrdinal(paramName, "homedir") == 0)
				homeDir = paramValue;

			else if (CompareOrdinal(paramName, "passphrase") == 0)
				ayd = paramValue;

			else if (CompareOrdinal(paramName, "userid") == 0)
				state.Hint = paramValue;

			else if (CompareOrdinal(paramName, "recipient-userid") == 0)
				recipientUserId = paramValue;

			else if (CompareOrdinal(paramName, "compressionmethod") == 0)
				compressionMethod = paramValue;

			else if (CompareOrdinal(paramName, "encryptingalgorithm") == 0)
				encryptingAlgorithm = paramValue;

			else if (CompareOrdinal(paramName, "signingalgorithm") == 0)
				state.Reason = paramValue;

			else if (CompareOrdinal(paramName, "autoselectdsasignaturehashalgorithm") == 0)
				state.Prefix = paramValue;

			// In provider mode every accepted name is forwarded, including the ones stored above,
			// which throws if no provider has been loaded yet.
			if (mode == ProviderMode)

				ProviderSetParam(paramName, paramValue);
		}

		public void SetSigningAlgorithm(string sigParams) {
			// Order matters: "pgp-sha1" and bare "sha1" both give pgp-sha1, while "pgp-md5" keeps
			// its prefix and bare "md5" gives "md5"; e.g. "SHA1" lowers to "sha1" and yields
			// pgp-sha1.
			sigParams = sigParams.ToLower();
			if (sigParams.Contains("pgp-sha1"))
				micAlg = "pgp-sha1";
			else if (sigParams.Contains("sha1"))
				micAlg = "pgp-sha1";
			else if (sigParams.Contains("pgp-md5"))
				micAlg = "pgp-md5";
			else if (sigParams.Contains("md5"))
				micAlg = "md5";
			else
				throw new ConnectionException(202, ("Signing algorithm " + sigParams + " not recognized."));
		}

		// internal methods
		protected internal void SplitHeaderAndBody() {
			ByteBuffer5 packetData = new ByteBuffer5();
			packetData.SetBytes(state.Buffer);

			// If the marker is found at index n, the body starts at n+4 and the header is the
			// first n+2 bytes; e.g. n=10 gives a 12-byte header and a body starting at byte 14.
			int headerIndex = packetData.FindInContent(SessionBase.crLfBytesFull);
			if (headerIndex == -1)
				headerIndex = 0;
			else
				headerIndex = headerIndex + 4;

			// headerIndex is below 2 only in the not-found case, which leaves an empty Label and
			// the whole buffer as the body.
			state.Label = ((headerIndex >= 2 ? EncodingHelper.DecodePlatformText(packetData.GetRange(0, headerIndex - 2)) : ""));
			state.Buffer = packetData.GetFrom(headerIndex);
		}

		public void Reset() {
			state.Buffer = new byte[0];
			state.Label = "";
		}

		public void EncryptMessage(bool useMime, bool sign) {
			ByteBuffer5 buffer = new ByteBuffer5();
			// With armor on and MIME output, the headers travel inside the ciphertext so that
			// Decrypt can restore them.
			if (state.Cached && useMime) {
				buffer.Append(EncodingHelper.EncodePlatformText(state.Label));
				buffer.Append(SessionBase.crLfBytes);
			}
			buffer.Append(state.Buffer);
			byte[] data = buffer.ToArray();
			byte[] encrypted = mode == ProviderMode ? ProviderEncrypt(data, sign) : BuiltInEncrypt(data, sign);

			if (useMime) {
				MimeMessage mime = new MimeMessage(null, this);
				mime.SetEncodeFlag(false);
				mime.SetDontQuoteBoundary(state.Enabled);
				mime.SetIgnoreEmptyPart(state.Required);
				// Control part first, ciphertext second; Decrypt relies on this order by reading
				// part index 1.
				mime.GetParts().y(new MimeEntity("Content-Type: application/pgp-encrypted", 0, EncodingHelper.EncodeDefault("Version: 1\r\n")));
				mime.GetParts().y(new MimeEntity("Content-Type: application/octet-stream", 0, encrypted));
				mime.WriteToStream();
				state.Buffer = mime.GetBody();
				// Quotes surround the boundary unless state.Enabled is set, matching the quoting
				// flag given to MimeMessage.
				state.Label =
					"Content-Type: multipart/encrypted; protocol=\"application/pgp-encrypted\"; boundary=" +
					(!state.Enabled ? "\"" : "") +
					mime.GetContentType() +
					(!state.Enabled ? "\"" : "");
			}
			else {
				// Without MIME, Label keeps its previous value and Buffer becomes a copy of the
				// raw output.
				state.Buffer = EncodingHelper.CopyBytes(encrypted);
			}
		}

		public void SignMessage(bool useMime) {
			ByteBuffer5 buffer = new ByteBuffer5();
			// The signature covers the header text only when the sign-headers flag is set and MIME
			// output is requested.
			if (ayc && useMime) {
				buffer.Append(EncodingHelper.EncodePlatformText(state.Label));
				buffer.Append(SessionBase.crLfBytes);
			}
			buffer.Append(state.Buffer);
			byte[] data = buffer.ToArray();
			byte[] signature = mode == ProviderMode ? ProviderSign(data) : BuiltInSign(data);

			if (useMime) {
				MimeMessage mime = new MimeMessage(null, this);
				mime.SetEncodeFlag(false);
				mime.SetDontQuoteBoundary(state.Enabled);
				mime.SetIgnoreEmptyPart(state.Required);
				// Part 0 carries the original headers and body unchanged; Verify reads them back
				// from this index.
				mime.GetParts().y(new MimeEntity(state.Label, 0, state.Buffer));
				mime.GetParts().y(new MimeEntity("Content-Type: application/pgp-signature", 0, signature));
				mime.WriteToStream();
				state.Buffer = mime.GetBody();
				// Unlike the encrypted header, this one ends with NewLine.
				state.Label = string.Concat(new string[] {
					"Content-Type: multipart/signed; protocol=\"application/pgp-signature\"; micalg=",
					micAlg,
					"; boundary=",
					!state.Enabled ? "\"" : "",
					mime.GetContentType(),
					!state.Enabled ? "\"" : "",
					SessionBase.NewLine
				});
			}
			else {
				state.Buffer = EncodingHelper.CopyBytes(signature);
			}
		}

		public void Decrypt() {
			byte[] encrypted = null;
			bool isMime = false;
			// Label is treated as MIME if it mentions either pgp-encrypted or a boundary; an empty
			// Label means Buffer is raw ciphertext.
			if (state.Label.ToLower().IndexOf("application/pgp-encrypted") == -1 &&
			    state.Label.ToLower().IndexOf("boundary") == -1) {
				encrypted = state.Buffer;
			}
			else {
				MimeMessage mime = new MimeMessage(null, this);
				mime.SetDontQuoteBoundary(state.Enabled);
				mime.SetIgnoreEmptyPart(state.Required);
				mime.SetBoundaryText(state.Label);
				mime.SetBody(state.Buffer);
				mime.GetHashAlgorithm();
				encrypted = mime.GetPart(1).GetBody();
				isMime = true;
			}
			byte[] decrypted = mode == ProviderMode ? ProviderDecrypt(encrypted) : BuiltInDecrypt(encrypted);
			state.Buffer = decrypted;
			// Headers are split out only for a MIME input with armor on; otherwise Label is
			// cleared so the envelope header is not kept.
			if (state.Cached && isMime)
				SplitHeaderAndBody();
			else
				state.Label = "";
		}

		public bool Verify() {
			byte[] signature = null;
			byte[] data = null;
			try {
				MimeMessage mime = new MimeMessage(null, this);
				mime.SetDontQuoteBoundary(state.Enabled);
				mime.SetIgnoreEmptyPart(state.Required);
				// Label and Buffer are overwritten with part 0 below, so they are changed even
				// when verification later fails.
				if (state.Label.ToLower().IndexOf("application/pgp-signature") == -1)
					throw new ConnectionException(0, "Data is not PGP signed data.");

				mime.SetBoundaryText(state.Label);
				mime.SetBody(state.Buffer);
				mime.GetHashAlgorithm();
				state.Buffer = mime.GetPart(0).GetBody();
				state.Label = mime.GetPart(0).GetHeadersText();
				signature = mime.GetPart(1).GetBody();
				string signatureType = mime.GetPart(1).GetContentType();
				if (signatureType.ToLower().IndexOf("application/pgp-signature") == -1)
					throw new ConnectionException(0, "Unable to find PGP signature.");

				ByteBuffer5 buffer = new ByteBuffer5();
				if (state.Mandatory) {
					buffer.Append(EncodingHelper.EncodePlatformText(state.Label));
					buffer.Append(SessionBase.crLfBytes);
				}
				buffer.Append(state.Buffer);
				data = buffer.ToArray();
			}
			catch (Exception ex) {
				// Every failure in this block, including the two checks above, reaches the caller
				// as code 665 with the inner text appended.
				while (ex is TargetInvocationException)
					ex = ex.InnerException;

				throw new
						ConnectionException(
							ex,
							665,
							"Unable to verify signature: " +
							ConnectionException.GetExceptionText(ex));
			}
			// The backend call is outside the try block, so its exceptions reach the caller
			// without this method's wrapping.
			return mode == ProviderMode ? ProviderVerify(signature, data) : BuiltInVerify(signature, data);
		}

		private byte[] ProviderEncrypt(byte[] data, bool sign) {
			// The same prefix is used for the missing-provider message and for every failure
			// reported below.
			string prefix = "Failure to " + (sign ? "sign and encrypt " : "encrypt ") + "message: ";
			InitPGPProvider(prefix + "No PGP provider has been specified");
			try {
				Object[] args = { data };
				byte[] output =
					(byte[]) state.TargetType.InvokeMember(
						(sign ? "SignAndEncrypt" : "Encrypt"),
						(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod), null,
						state.Value, args);

				// This exception is caught by the handler below and wrapped once more, so the
				// prefix appears twice in its message.
				if ((output == null) ||
					(output.Length == 0))

					throw new
						ConnectionException(
							665,
							prefix +
							"data returned from the provider was empty.");

				return output;
			}
			catch (Exception ex) {
				while (ex is TargetInvocationException)
					ex = ex.InnerException;
				throw new
						ConnectionException(
							ex,
							665,
							prefix +
							ConnectionException.GetExceptionText(ex));
			}
		}

		private byte[] ProviderSign(byte[] data) {
			InitPGPProvider(
				"Unable to compute signature: " +
				"No PGP provider has been specified");
			try {
				object[] args = {data};
				byte[] output =
					(byte[]) state.TargetType.InvokeMember(
						"Sign",
						(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod), null,
						state.Value, args);
				if ((output == null) || (output.Length == 0))

					throw new
						ConnectionException(
							665,
							"Failure to sign message: " +
							"data returned from the provider was empty.");

				return output;
			}
			catch (Exception ex) {
				while (ex is TargetInvocationException)
					ex = ex.InnerException;

				throw new
						ConnectionException(
							ex,
							665,
							"Unable to compute signature: " +
							ConnectionException.GetExceptionText(ex));
			}
		}

		private byte[] ProviderDecrypt(byte[] data) {
			InitPGPProvider(
				"Unable to decrypt: " +
				"No PGP provider has been specified");

			// Unlike encrypt and sign, a null or empty provider result is returned as is.
			byte[] returnData = null;
			try {
				Object[] args = {data};
				returnData =
					(byte[]) state.TargetType.InvokeMember(
						"Decrypt",
						(BindingFlags.Public |
						 BindingFlags.Instance |
						 BindingFlags.InvokeMethod), null, state.Value, args);
			}
			catch (Exception ex) {
				while (ex is TargetInvocationException)
					ex = ex.InnerException;

				throw new
						ConnectionException(
							ex,
							665,
							"Unable to decrypt: " +
							ConnectionException.GetExceptionText(ex));
			}

			return returnData;
		}

		private bool ProviderVerify(byte[] signature, byte[] data) {
			InitPGPProvider(
				"Unable to verify signature: " +
				"No PGP provider has been specified");

			bool returnData = false;
			try {
				Object[] args = {signature, data};
				// The provider's VerifySignature must return a bool; any other result makes the
				// cast throw, which is reported as a verify failure.
				returnData =
					(bool) state.TargetType.InvokeMember(
						"VerifySignature",
						(BindingFlags.Public |
						 BindingFlags.Instance |
						 BindingFlags.InvokeMethod), null, state.Value, args);

				return returnData;
			}
			catch (Exception ex) {
				while (ex is TargetInvocationException)
					ex = ex.InnerException;

				throw new
						ConnectionException(
							ex,
							665,
							"Unable to verify signature: " +
							ConnectionException.GetExceptionText(ex));
			}
		}

		private void ProviderSetParam(string paramName, string paramValue) {
			InitPGPProvider(
				"Could not invoke the method SetParam of the PGP provider: " +
				"No PGP provider has been specified");

			// Invoke the method
			try {
				Object[] args = {paramName, paramValue};
				state.TargetType.InvokeMember("SetParam",
				                  (BindingFlags.Public |
				                   BindingFlags.Instance |
				                   BindingFlags.InvokeMethod), null, state.Value, args);
			}
			catch (Exception ex) {
				while (ex is TargetInvocationException)
					ex = ex.InnerException;
				throw new
						ConnectionException(
							ex,
							665,
							"Could not invoke the method " +
							"SetParam of the PGP provider:" +
							ConnectionException.GetExceptionText(ex));
			}
		}

		/// <summary>
		/// In built-in mode this does nothing; in provider mode, the given text becomes the
		/// exception message when no type is loaded.
		/// </summary>
		private void InitPGPProvider(string action) {
			if (mode != ProviderMode)
				return;

			if (state.TargetType == null)
				throw new
					ConnectionException(665, action);
		}

		/// <summary>
		/// The signature, recipient and key lists are cleared first, so reusing state.Owner does
		/// not pile up keys from earlier calls; one recipient key object is added to both the
		/// recipient list and the key list.
		/// </summary>
		private void ConfigureProcessor(PgpProcessor gpg) {
			gpg.SetModeEncodeOnly();
			// The default set here is overridden at the end whenever the
			// autoselectdsasignaturehashalgorithm parameter was given.
			gpg.GetConfigValue(
				"AutoSelectDSASignatureHashAlgorithm=true");
			gpg.ww(logLevel);

			gpg.GetSignatureAlgorithm().Clear();
			gpg.GetRecipientList().Clear();
			gpg.GetKeyList().Clear();

			PgpKey signer = new PgpKey(homeDir);
			signer.SetKeyIdentity(ayd);
			signer.ImportUserId(state.Hint);
			gpg.GetSignatureAlgorithm().Add(signer);

			PgpKey recipient = new PgpKey(homeDir);
			recipient.ImportUserId(recipientUserId);
			gpg.GetRecipientList().Add(recipient);
			gpg.GetKeyList().Add(recipient);

			gpg.j(true);

			// Each optional setting is applied only when non-empty, so empty parameters leave the
			// processor's own defaults.
			if (!EncodingHelper.IsNullOrEmpty(compressionMethod))
				gpg.v(compressionMethod);
			if (!EncodingHelper.IsNullOrEmpty(encryptingAlgorithm))
				gpg.StringToString(encryptingAlgorithm);
			if (!EncodingHelper.IsNullOrEmpty(state.Reason))
				gpg.c(state.Reason);
			if (!EncodingHelper.IsNullOrEmpty(state.Prefix))
				gpg.GetConfigValue(
					"AutoSelectDSASignatureHashAlgorithm=" +
					state.Prefix);
		}

		private byte[] BuiltInEncrypt(byte[] data, bool sign) {

			try {
				// Encrypt and sign use a fresh processor, so event-driven updates in AddUserId and
				// AddRecipient, which touch only state.Owner, do not affect them.
				PgpProcessor gpg = new PgpProcessor(this, syncObject);
				ConfigureProcessor(gpg);
				gpg.F(data);

				if (sign)
					gpg.SetModeCompress();
				else
					gpg.SetModeSignStart();

				return gpg.GetInputMessageBytes();
			}
			catch (Exception ex) {
				throw new
						ConnectionException(
							ex,
							665,
							"Failure to " +
							(sign ? "sign and encrypt" : "encrypt") +
							" message: " +
							ConnectionException.GetExceptionText(ex));
			}
		}

		private byte[] BuiltInSign(byte[] data) {

			try {
				PgpProcessor gpg = new PgpProcessor(this, syncObject);
				ConfigureProcessor(gpg);
				gpg.F(data);
				gpg.D(true);
				gpg.SetModeEncrypt();

				return gpg.GetInputMessageBytes();
			}
			catch (Exception ex) {
				throw new
						ConnectionException(
							ex,
							665,
							"Unable to compute signature: " +
							ConnectionException.GetExceptionText(ex));
			}
		}

		private byte[] BuiltInDecrypt(byte[] data) {

			try {
				ConfigureProcessor(state.Owner);
				state.Owner.F(data);
				state.Owner.SetModeEncodeStart();
				return state.Owner.GetInputMessageBytes();
			}
			catch (Exception ex) {
				throw new
						ConnectionException(
							ex,
							665,
							"Unable to decrypt: " +
							ConnectionException.GetExceptionText(ex));
			}
		}

		private bool BuiltInVerify(byte[] signature, byte[] data) {

			try {
				ConfigureProcessor(state.Owner);
				// The detached signature is passed as text inside a name=value string before the
				// data is supplied.
				state.Owner.GetConfigValue(
					("DetachedSignatureData=" +
					 (EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, signature)))));
				state.Owner.D(true);
				state.Owner.F(data);
				state.Owner.SetModeVerify();
				// The result is true whenever no exception escapes; failures reach the caller as
				// ConnectionException 665.
				return true;
			}
			catch (Exception ex) {
				throw new
						ConnectionException(
							ex,
							665,
							"Unable to decrypt: " +
							ConnectionException.GetExceptionText(ex));
			}
		}

		// The engine's events, under the names PgpProcessor raises them by.
		void ProcessEventSink.O(int code, string message) { OnResult(code, message); }
		void ProcessEventSink.ui(string userId, string keyId, string[] passphrase) { Configure(userId, keyId, passphrase); }
		/// <summary>
		/// The cancel array is handed on as the same reference, so a value the sink writes into it
		/// is seen by the processor.
		/// </summary>
		void ProcessEventSink.K(long total, int percent, int direction, bool[] cancel) { ProcessBuffer(total, percent, direction, cancel); }
		void ProcessEventSink.QN(string keyId, string algorithm) { AddUserId(keyId, algorithm); }
		void ProcessEventSink.uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm) { AddRecipient(keyId, hashAlgorithm, publicKeyAlgorithm); }
		void ProcessEventSink.Yg(string message) { SetCommand(message); }
		void ProcessEventSink.Ql(string keyId, int status) { SetOption(keyId, status); }

		// the following methods forward notifications to the event sink
		public void Configure(string name, string messageType, string[] parts) {
			if (eventSink != null)
				eventSink.ui(name, messageType, parts);
		}

		public void AddUserId(string userId, string type) {
			// When no signer user id was configured, the first signer entry of state.Owner takes
			// the id reported by the event before the sink is told.
			if (EncodingHelper.IsNullOrEmpty(state.Hint) &&
			    state.Owner.GetSignatureAlgorithm().Count > 0)
				((PgpKey)state.Owner.GetSignatureAlgorithm()[0]).ImportUserId(userId);
			if (eventSink != null)
				eventSink.QN(userId, type);
		}

		public void AddRecipient(string userId, string messageType, string keyId) {
			if (EncodingHelper.IsNullOrEmpty(recipientUserId) &&
			    state.Owner.GetKeyList().Count > 0)
				((PgpKey)state.Owner.GetKeyList()[0]).ImportUserId(userId);
			if (eventSink != null)
				eventSink.uu(userId, messageType, keyId);
		}

		public void SetOption(string name, int value) {
			if (eventSink != null)
				eventSink.Ql(name, value);
		}

		public void SetCommand(string command) {
			if (eventSink != null)
				eventSink.Yg(command);
		}

		public void ProcessBuffer(long position, int offset, int length, bool[] flags) {
			if (eventSink != null)
				eventSink.K(position, offset, length, flags);
		}

		internal sealed class PgpState {
			internal bool IsEnabled;
			internal int Retries;
			internal byte[] Buffer;

			internal PgpState() {
			}
		}
		internal static void WriteIntAtPointer(System.IntPtr buffer, int offset, int value, int key, int seed) { System.Runtime.InteropServices.Marshal.WriteInt32(buffer, offset, value); }
	}

	#endregion  // PgpClient class
}
