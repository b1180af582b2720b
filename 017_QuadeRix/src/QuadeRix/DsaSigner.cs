/*
 * Signs data and checks DSA signatures, and holds the DSA key material they use. DsaSigner gets a
 * hash in one of two ways: it takes a given HashValue, or it hashes input read from a caller
 * stream, a file path or an in-memory byte buffer. It loads a key from DsaKeyData or from a
 * certificate into a DsaProvider, trims the hash to the subprime length, and signs or verifies.
 * DsaProvider sends each key operation either to a DSACryptoServiceProvider or to a DsaAlgorithm.
 * DsaKeyData keeps P, Q, G, Y and X as separate buffers and converts them to and from
 * DSAParameters, PEM and XML text. Two small CipherProcessor subclasses add static helpers that
 * act only when their last two integer arguments pass an XOR check.
 */
namespace QuadeRix {
   using System;
   using System.IO;
   using System.Security.Cryptography;

   /// <summary>
   /// CipherProcessor subclass that passes mode 0 to its base, with a static credential helper and
   /// a nested read-state record.
   /// </summary>
   internal sealed class CredentialOperation : CipherProcessor {
      /// <summary>
      /// Calls AcquireCredentials only when check XOR key minus 107 is zero; otherwise it does
      /// nothing, and the caller gets no signal. The user argument is cast to string, so it must be
      /// a string instance at run time.
      /// </summary>
      internal static void ApplyCredentials<T0, T1>(T1 kerberos, T0 user, bool flag, int key, char check) where T0 : class where T1 : nsoftware.Sys.Internal.Public.Kerberos {
         if ((check ^ key) - 107 == 0) {
            kerberos.AcquireCredentials((string)(object)user, flag);
         }
      }
      /// <summary>
      /// Passes sink and owner through to CipherProcessor with mode 0.
      /// </summary>
      public CredentialOperation(object sink, object owner) : base(sink, owner, 0) {
      }

      /// <summary>
      /// Plain holder for chunked-read progress: completion and final flags, the current data block
      /// and its offset.
      /// </summary>
      internal sealed class ReadState {
         internal bool IsComplete;
         internal byte[] Data;
         internal long Offset;
         internal bool IsFinal;
      }
   }

   /// <summary>
   /// CipherProcessor subclass that passes mode 3 to its base and offers a gated string-join
   /// helper.
   /// </summary>
   internal sealed class StringJoinOperation : CipherProcessor {
      /// <summary>
      /// Returns null unless check XOR key minus 15 is zero. In that case it joins values with
      /// separator, which is cast to string.
      /// </summary>
      internal static string JoinStrings<T0>(T0 separator, string[] values, short key, int check) where T0 : class {
         string result = null;
         if ((check ^ key) - 15 == 0) {
            result = string.Join((string)(object)separator, values);
         }
         return result;
      }
      /// <summary>
      /// Passes sink and owner through to CipherProcessor with mode 3.
      /// </summary>
      public StringJoinOperation(object sink, object owner) : base(sink, owner, 3) {
      }
   }

   /// <summary>
   /// Two key slots are kept apart. keyData and certificate feed Sign, while state.key and
   /// state.certificate feed Verify. The input setters clear the values the other setters rely on,
   /// so the most recent way of giving input is the one PrepareHash uses.
   /// </summary>
   internal sealed class DsaSigner : SessionBase {
      /// <summary>
      /// With no sink, no progress or result notifications are sent.
      /// </summary>
      public DsaSigner() : this(null, new object()) {
      }

      /// <summary>
      /// Each buffer must exist before ResetState runs, because ResetState resets every one of them
      /// and calls EnsureProvider on the provider created just above.
      /// </summary>
      public DsaSigner(object sink, object owner) : base(owner) {
         this.keyData = new DsaKeyData();
         this.state.key = new DsaKeyData();
         this.state.signature = new TextBuffer2();
         this.state.inputHash = new TextBuffer2();
         this.certificate = null;
         this.state.certificate = null;
         this.progressSink = null;
         this.dataSource = null;
         this.hashBuffer = new TextBuffer2();
         this.inputBuffer = new ByteBuffer();
         this.closeStream = false;
         this.closeInputAfterProcessing = true;
         // Sinks that are not ILongReader are ignored silently, and progress is then never
         // reported.
         if (sink is ILongReader) {
            this.progressSink = (ILongReader)sink;
         }
         // The default of 1024 is given to the first provider. Later KeySize settings only reach
         // the provider through GenerateKeyParameters or a provider rebuild.
         keySize = 1024;
         signatureFormat = 0;
         this.state.provider = new DsaProvider(CryptoHelpers.LoadAsymmetricKey("dsa"), keySize);
         this.ResetState();
      }
      /// <summary>
      /// Holds the computed or supplied hash. In hash-only mode it holds the WriteDigestValue form
      /// rather than raw digest bytes.
      /// </summary>
      public byte[] GetHashValue() {
         return this.state.inputHash.ToArray() as byte[];
      }
      /// <summary>
      /// Clears the stream, byte input and path input, so PrepareHash finds no input and uses this
      /// value as the hash.
      /// </summary>
      public void SetHashValue(byte[] value) {
         this.dataSource = null;
         this.inputBuffer.y();
         this.hashBuffer.Reset();
         this.state.inputHash.P(value);
      }
      public byte[] GetSignature() {
         return (byte[])(Array)this.state.signature.ToArray();
      }
      /// <summary>
      /// In hash-only mode the signature is expected in the same text form that CreateSignature
      /// produces, because VerifySignature passes its text through WriteAsciiHash.
      /// </summary>
      public void SetSignature(byte[] value) {
         this.state.signature.P(value);
      }
      /// <summary>
      /// Returns the hash algorithm selector, despite the name. CryptoHelpers.GetHashAlgorithmName
      /// maps it to a name for hashing, signing and verifying.
      /// </summary>
      public int GetSigningCertificate() {
         return this.hashAlgorithm;
      }
      /// <summary>
      /// Stores the hash algorithm selector; ResetState sets it back to 0.
      /// </summary>
      public void IntToString(int value) {
         this.hashAlgorithm = value;
      }
      public byte[] GetInputData() {
         return (Array)this.inputBuffer.o() as byte[];
      }
      /// <summary>
      /// Clears the stored hash so the next Sign or Verify hashes these bytes. OpenInput reads them
      /// only when neither a stream nor a path is set.
      /// </summary>
      public void SetInputData(byte[] value) {
         this.state.inputHash.Reset();
         this.inputBuffer.j(value);
      }
      /// <summary>
      /// Returns the text in hashBuffer, which OpenInput treats as a file path to read.
      /// </summary>
      public string GetSyncObject() {
         return this.hashBuffer.GetText() as string;
      }
      /// <summary>
      /// Sets the input file path and clears the stored hash. A stream given through SetInputSource
      /// still takes precedence over this path.
      /// </summary>
      public void SetHashString(string value) {
         this.state.inputHash.Reset();
         this.hashBuffer.Set(value);
      }
      public bool GetHashOnly() {
         return this.state.hashOnly;
      }
      /// <summary>
      /// In hash-only mode, hashes and signatures are kept in the WriteDigestValue form and
      /// converted with WriteAsciiHash before use.
      /// </summary>
      public void SetHashOnly(bool value) {
         this.state.hashOnly = value;
      }
      public DsaKeyData GetKeyParameters() {
         return this.keyData;
      }
      public void SetKeyParameters(DsaKeyData value) {
         this.keyData = value;
      }
      public DsaKeyData GetSignerKeyParameters() {
         return this.state.key as DsaKeyData;
      }
      public void SetSignerKeyParameters(DsaKeyData value) {
         this.state.key = value;
      }
      /// <summary>
      /// A certificate here is used by Sign only while keyData is empty.
      /// </summary>
      public void SetCertificate(CertificateRecord value) {
         this.certificate = value;
      }
      /// <summary>
      /// Returns the signing certificate, despite the name.
      /// </summary>
      public CertificateRecord ThrowPendingErrors() {
         return this.certificate;
      }
      public void SetSignerCertificate(CertificateRecord value) {
         this.state.certificate = value;
      }
      /// <summary>
      /// Returns the certificate used for verification, despite the name.
      /// </summary>
      public CertificateRecord GetSignatureAlgorithm() {
         return this.state.certificate as CertificateRecord;
      }
      /// <summary>
      /// Answers a query when IsValueRequest is true and applies a setting otherwise; setters
      /// return an empty string. Unknown names are passed to the base class.
      /// </summary>
      protected internal override string ApplyConfigProperty(OptionSet option) {
         object value = "";
         if (option.Is("ExchangeAlgorithm")) {
            value = "";
         } else {
            if (option.Is("KeySize")) {
               if (option.IsValueRequest()) {
                  // Reports the key size of the live provider, not the keySize field, so a value
                  // that was set but not yet applied is not visible here.
                  value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.GetProviderKeySize(), 912, 925);
               } else {
                  // Only the field changes here; the provider is resized on the next
                  // GenerateKeyParameters call.
                  this.keySize = option.AsInt();
               }
            } else {
               if (option.Is("SignatureAlgorithm")) {
                  if (option.IsValueRequest()) {
                     // The signature algorithm is read-only; setting it is accepted and ignored.
                     value = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
                  } else {
                     value = "";
                  }
               } else {
                  if (option.Is("CloseInputStreamAfterProcessing")) {
                     if (option.IsValueRequest()) {
                        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.closeInputAfterProcessing, 966, 971);
                     } else {
                        this.closeInputAfterProcessing = option.AsBool();
                     }
                  } else {
                     if (option.Is("KeyFormat")) {
                        if (option.IsValueRequest()) {
                           value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.keyData.GetFormat(), 652, 641);
                        } else {
                           // Both the signing key and the verification key get the same format.
                           // The format selects PEM (0) or XML output in GetKeyString.
                           this.keyData.SetFormat(option.AsInt());
                           this.state.key.SetFormat(option.AsInt());
                        }
                     } else {
                        if (option.Is("UseFIPSCompliantAPI")) {
                           if (option.IsValueRequest()) {
                              value = base.ApplyConfigProperty(option);
                           } else {
                              // The provider is rebuilt only when the value actually changes. Any
                              // key already imported into the old provider is lost, but LoadKey
                              // and LoadSignerKey import the key again on every operation.
                              if (SessionBase.useFipsCompliant != option.AsBool()) {
                                 base.ApplyConfigProperty(option);
                                 this.state.provider = new DsaProvider(CryptoHelpers.LoadAsymmetricKey("dsa"), this.keySize);
                              }
                           }
                        } else {
                           if (option.Is("HashSignatureFormat")) {
                              if (option.IsValueRequest()) {
                                 value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.signatureFormat, 5, 8);
                              } else {
                                 this.signatureFormat = option.AsInt();
                              }
                           } else {
                              value = base.ApplyConfigProperty(option);
                           }
                        }
                     }
                  }
               }
            }
         }
         return (string)value;
      }
      /// <summary>
      /// Applies the configured size, then resets or replaces the underlying algorithm through
      /// EnsureProvider. It exports the new key pair with its private part into keyData, the
      /// signing slot. The verification slot is left unchanged.
      /// </summary>
      public void GenerateKeyParameters() {
         try {
            this.SetProviderKeySize(this.keySize);
            this.state.provider.EnsureProvider();
            DSAParameters parameters = this.state.provider.ExportKey(true, false);
            this.keyData.ImportParameters(parameters);
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      public void Reset() {
         this.ResetState();
      }
      /// <summary>
      /// The hash is prepared first, because CreateSignature reads state.inputHash and expects it
      /// to be filled.
      /// </summary>
      public void Sign() {
         this.PrepareHash();
         this.CreateSignature();
      }
      /// <summary>
      /// Verify uses the verification key slot and needs a signature set through SetSignature
      /// beforehand.
      /// </summary>
      public bool Verify() {
         this.PrepareHash();
         bool valid = this.VerifySignature();
         return valid;
      }
      /// <summary>
      /// Clears the stored hash. The stream is closed after hashing only if
      /// CloseInputStreamAfterProcessing is true.
      /// </summary>
      public void SetInputSource(StreamWrapper source) {
         this.state.inputHash.Reset();
         this.dataSource = source;
      }
      /// <summary>
      /// Clears both key slots, the hash, signature, inputs, counters and the hash-only flag. The
      /// certificates and the configured options stay as they are. Any input stream this object
      /// owns is closed.
      /// </summary>
      protected internal void ResetState() {
         this.state.provider.EnsureProvider();
         this.keyData.GetFrameworkLabel();
         this.state.key.GetFrameworkLabel();
         this.state.inputHash.Reset();
         this.state.signature.Reset();
         this.inputBuffer.y();
         this.hashBuffer.Reset();
         this.CloseInput();
         this.hashAlgorithm = 0;
         this.state.bytesLeft = 0;
         this.processedBytes = 0;
         this.state.hashOnly = false;
      }
      /// <summary>
      /// Prefers the explicit keyData when both a key and a certificate are set; it throws 102 when
      /// neither is set. The result is imported into the shared provider, replacing whatever key it
      /// held.
      /// </summary>
      private void LoadKey() {
         bool hasCertificate = this.certificate != null;
         DSAParameters parameters;
         if (this.keyData.IsEmpty() && !hasCertificate) {
            throw new ConnectionException(102, "No Key specified.");
         }
         parameters = default(DSAParameters);
         if (hasCertificate && this.keyData.IsEmpty()) {
            parameters = this.GetCertificateParameters(this.certificate);
         } else {
            this.keyData.ExportParameters(ref parameters);
         }
         try {
            this.state.provider.ImportParameters(parameters);
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      /// <summary>
      /// The same as LoadKey, but it reads the verification slot (state.key and state.certificate).
      /// It reports a missing SignerKey instead.
      /// </summary>
      private void LoadSignerKey() {
         bool hasCertificate = this.state.certificate != null;
         DSAParameters parameters;
         if (this.state.key.IsEmpty() && !hasCertificate) {
            throw new ConnectionException(102, "No SignerKey specified.");
         }
         parameters = default(DSAParameters);
         if (hasCertificate && this.state.key.IsEmpty()) {
            parameters = this.GetCertificateParameters(this.state.certificate);
         } else {
            this.state.key.ExportParameters(ref parameters);
         }
         try {
            this.state.provider.ImportParameters(parameters);
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      /// <summary>
      /// Input, if any is present, always wins over a preset HashValue and overwrites it. Without
      /// input, an existing HashValue is used, and if none exists the method throws 113.
      /// </summary>
      private void PrepareHash() {
         if (this.hashBuffer.GetLength() > 0 || this.inputBuffer.r() > 0 || this.dataSource != null) {
            this.ComputeInputHash(this.state.inputHash);
            // In hash-only mode the freshly computed binary digest is replaced by its
            // WriteDigestValue form, so inputHash has the same form as a user-supplied hash-only
            // value.
            if (this.state.hashOnly) {
               TextBuffer2 digest = new TextBuffer2();
               CryptoHelpers.WriteDigestValue(this.state.inputHash.ToArray(), this.state.inputHash.GetLength(), digest);
               this.state.inputHash.S(digest.ToArray(), digest.GetLength());
            }
         } else {
            if (this.state.inputHash.GetLength() <= 0) {
               throw new ConnectionException(113, "Input data or HashValue must be specified.");
            }
         }
      }
      /// <summary>
      /// Compares the hash with the length of the provider's public subprime Q, ignoring leading
      /// zeros. For example, a 20-byte Q with a 32-byte SHA-256 hash passes, and the hash is handed
      /// to H(0, 20). A 32-byte Q with a 20-byte SHA-1 hash throws 106, asking for a 256-bit or
      /// larger hash.
      /// </summary>
      private void CheckHashSize(TextBuffer2 hash, int hashLength) {
         DsaKeyData publicKey = new DsaKeyData();
         try {
            // The key must already be imported into the provider, because Q is read back from it
            // rather than from keyData.
            DSAParameters parameters = this.state.provider.ExportParameters(false);
            publicKey.ImportParameters(parameters);
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
         int length = 0;
         byte[] subprime = publicKey.GetSubprime();
         length = subprime.Length;
         // Counts leading zero bytes off the length, so a 21-byte Q stored with a sign byte of 0
         // counts as 20 bytes.
         for (int index = 0; length > 0 && subprime[index] == 0; index++) {
            length--;
         }
         if (length > hashLength) {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Incorrect hash size for DSA.  Requires a ");
            message.v(length * 8);
            message.Append(" bit or larger hash.");
            throw new ConnectionException(106, message.GetText());
         }
         if (length < hashLength) {
            hash.H(0, length);
         }
      }
      private void SetProviderKeySize(int size) {
         this.state.provider.SetKeySize(size);
      }
      private int GetProviderKeySize() {
         int size = this.state.provider.GetKeySize();
         return size;
      }
      /// <summary>
      /// Any failure while extracting or normalizing the certificate's DSA parameters becomes error
      /// 121, and the original exception is discarded.
      /// </summary>
      private DSAParameters GetCertificateParameters(CertificateRecord cert) {
         try {
            DSAParameters parameters = (DSAParameters)CryptoKeyCodec.ExportDsaPrivateKey(cert);
            CryptoKeyCodec.NormalizeDsaParameters(ref parameters);
            return parameters;
         } catch (Exception) {
            throw new ConnectionException(121, "The specified certificate is not suitable for this operation.");
         }
      }
      /// <summary>
      /// Picks the input in a fixed order: a caller stream, then the file path in hashBuffer, then
      /// the bytes in inputBuffer. Streams this method opens are always marked for closing. A
      /// caller stream is marked for closing only when closeInputAfterProcessing is set.
      /// </summary>
      private void OpenInput() {
         this.processedBytes = 0;
         this.state.bytesLeft = 0;
         this.closeStream = false;
         if (this.dataSource != null) {
            this.closeStream = this.closeInputAfterProcessing;
         } else {
            this.closeStream = true;
            if (this.hashBuffer.GetLength() > 0) {
               try {
                  this.dataSource = new FileReadStream(this.hashBuffer.GetText());
               } catch (FileNotFoundException ex) {
                  throw new ConnectionException(SessionBase.CodeReadError, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 7, 32));
               }
            } else {
               this.dataSource = new ByteArrayStream(this.inputBuffer.o());
            }
         }
         try {
            // If the size is unknown, bytesLeft is set to -1, and UpdateProgress then reports -1
            // as the percentage.
            this.state.bytesLeft = this.dataSource.GetAvailable();
         } catch (IOException) {
            this.state.bytesLeft = -1;
         }
      }
      /// <summary>
      /// Nulls dataSource only when it actually closes it. A caller stream that is kept open stays
      /// set and is read again on the next hash.
      /// </summary>
      private void CloseInput() {
         try {
            if (this.closeStream && this.dataSource != null) {
               this.dataSource.Flush();
               this.dataSource.Close();
               this.dataSource = null;
            }
         } catch (IOException) {
            // Any IOException from flushing or closing is reported as error 304.
            throw new ConnectionException(304, "Error writing data.");
         }
      }
      /// <summary>
      /// Reads the input in 256 KiB chunks and feeds each chunk into the hash without finishing it.
      /// It ends with one empty final block that completes the digest into the given buffer. Input
      /// is closed in finally, even when hashing fails.
      /// </summary>
      private void ComputeInputHash(TextBuffer2 hash) {
         string hashName = CryptoHelpers.GetHashAlgorithmName(this.hashAlgorithm);
         byte[] buffer = new byte[262144];
         int read = 0;
         this.OpenInput();
         try {
            IDisposable algorithm;
            try {
               algorithm = CryptoHelper.CreateHashTransform(hashName);
               bool done;
               do {
                  read = this.dataSource.Read(buffer);
                  done = read <= 0;
                  if (!done) {
                     CryptoHelpers.ComputeHash((HashAlgorithm)algorithm, buffer, read, false, hash);
                  }
                  // Called on every read, but UpdateProgress ignores counts of zero or less, so
                  // the last empty read reports nothing.
                  this.UpdateProgress(read);
               } while (read > 0);
               CryptoHelpers.ComputeHash(algorithm as HashAlgorithm, SessionBase.emptyBytes, 0, true, hash);
            } catch (IOException ex) {
               throw new ConnectionException(104, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 841, 878));
            } catch (CryptographicException ex) {
               throw new ConnectionException(106, ConnectionException.GetExceptionText(ex));
            }
         } finally {
            this.CloseInput();
         }
      }
      /// <summary>
      /// Signs with keyData, or with the certificate when keyData is empty. The old signature is
      /// cleared only after the key loads, so a load failure leaves the previous signature in
      /// place. In hash-only mode the signature is stored in WriteDigestValue form.
      /// </summary>
      private void CreateSignature() {
         string hashName = CryptoHelpers.GetHashAlgorithmName(this.hashAlgorithm);
         TextBuffer2 hash = new TextBuffer2();
         this.LoadKey();
         if (this.state.hashOnly) {
            CryptoHelpers.WriteAsciiHash(this.state.inputHash.GetText(), hash);
         } else {
            hash.S(this.state.inputHash.ToArray(), this.state.inputHash.GetLength());
         }
         this.state.signature.Reset();
         // Runs after LoadKey, because the subprime it checks against comes from the key just
         // imported.
         this.CheckHashSize(hash, hash.GetLength());
         try {
            if (this.state.hashOnly) {
               TextBuffer2 signature = new TextBuffer2();
               // signatureFormat only affects the DsaAlgorithm path of DsaProvider.SignData.
               signature.P(this.state.provider.SignData(hash.ToArray(), hashName, this.signatureFormat));
               CryptoHelpers.WriteDigestValue(signature.ToArray(), signature.GetLength(), this.state.signature);
            } else {
               this.state.signature.P(this.state.provider.SignData(hash.ToArray(), hashName, this.signatureFormat));
            }
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      /// <summary>
      /// Loads the verification key before checking that a signature exists, so a missing key is
      /// reported ahead of a missing signature. A mismatch returns false; only crypto errors throw.
      /// </summary>
      private bool VerifySignature() {
         string hashName = CryptoHelpers.GetHashAlgorithmName(this.hashAlgorithm);
         TextBuffer2 hash = new TextBuffer2();
         TextBuffer2 signature = new TextBuffer2();
         this.LoadSignerKey();
         if (this.state.signature.GetLength() <= 0) {
            throw new ConnectionException(124, "HashSignature must be specified.");
         }
         if (this.state.hashOnly) {
            CryptoHelpers.WriteAsciiHash(this.state.inputHash.GetText(), hash);
            CryptoHelpers.WriteAsciiHash(this.state.signature.GetText(), signature);
         } else {
            hash.S(this.state.inputHash.ToArray(), this.state.inputHash.GetLength());
            signature.S(this.state.signature.ToArray(), this.state.signature.GetLength());
         }
         this.CheckHashSize(hash, hash.GetLength());
         try {
            bool valid = this.state.provider.VerifyData(hash.ToArray(), hashName, signature.ToArray());
            return valid;
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      /// <summary>
      /// For example, with 1000 bytes expected, a 250-byte read reports 25. If the source turns out
      /// to be longer than expected, the value is capped at 100. When the size is unknown or zero,
      /// -1 is reported.
      /// </summary>
      public void UpdateProgress(long bytes) {
         if (bytes <= 0) {
            return;
         }
         this.processedBytes += bytes;
         int percent = -1;
         if (this.state.bytesLeft > 0) {
            percent = (int)(this.processedBytes * 100 / this.state.bytesLeft);
            if (percent > 100) {
               percent = 100;
            }
         }
         this.NotifyProgress(this.processedBytes, percent);
      }
      /// <summary>
      /// Forwards result codes to the sink only when one was given at construction.
      /// </summary>
      public override void OnResult(int code, string message) {
         if (this.progressSink != null) {
            this.progressSink.SetSource(code, message);
         }
      }
      public void NotifyProgress(long bytes, int percent) {
         if (this.progressSink != null) {
            this.progressSink.ReadRange(bytes, percent);
         }
      }
      /// <summary>
      /// Signing key; it is filled by GenerateKeyParameters and read by LoadKey.
      /// </summary>
      private DsaKeyData keyData;
      /// <summary>
      /// Hash algorithm selector; GetHashAlgorithmName converts it to a name.
      /// </summary>
      private int hashAlgorithm;
      /// <summary>
      /// Certificate used for signing when keyData is empty.
      /// </summary>
      private CertificateRecord certificate;
      /// <summary>
      /// Optional receiver of progress and result notifications, taken from the constructor's sink.
      /// </summary>
      private ILongReader progressSink;
      /// <summary>
      /// Current input stream, either supplied by the caller or opened by OpenInput; it has
      /// priority over the other inputs.
      /// </summary>
      protected internal StreamWrapper dataSource;
      /// <summary>
      /// Input file path used by OpenInput when no stream is set.
      /// </summary>
      protected internal TextBuffer2 hashBuffer;
      /// <summary>
      /// In-memory input bytes, used only when neither a stream nor a path is set.
      /// </summary>
      protected internal ByteBuffer inputBuffer;
      /// <summary>
      /// Bytes hashed in the current pass; it is reset by OpenInput and used for progress
      /// percentages.
      /// </summary>
      private long processedBytes;
      /// <summary>
      /// Requested key size; it reaches the provider only through GenerateKeyParameters or a
      /// provider rebuild.
      /// </summary>
      private int keySize;
      private int signatureFormat;
      /// <summary>
      /// Set by OpenInput; it decides whether CloseInput actually closes dataSource.
      /// </summary>
      private bool closeStream;
      private bool closeInputAfterProcessing;
      /// <summary>
      /// Shared signer state: the verification key and certificate, the hash, the signature, the
      /// hash-only flag, the byte count and the provider.
      /// </summary>
      private StateHolder.SignerState state;
   }

   /// <summary>
   /// Sends each key operation either to a DSACryptoServiceProvider or, otherwise, to a
   /// DsaAlgorithm. It keeps the requested key size so a DSACryptoServiceProvider can be recreated
   /// at that size.
   /// </summary>
   internal sealed class DsaProvider {
      private ConnectionHandler.KeyInfo2 keyInfo;
      internal DsaProvider(AsymmetricAlgorithm algorithm) {
         this.keyInfo = new ConnectionHandler.KeyInfo2();
         this.keyInfo.Algorithm = null;
         this.keyInfo.Algorithm = algorithm;
      }
      internal DsaProvider(AsymmetricAlgorithm algorithm, int keySize) {
         this.keyInfo = new ConnectionHandler.KeyInfo2();
         this.keyInfo.Algorithm = null;
         this.keyInfo.Algorithm = algorithm;
         this.keyInfo.KeySize = keySize;
      }
      public int GetKeySize() {
         try {
            int size = CryptoHelper.GetAsymmetricKeySize(this.keyInfo.Algorithm);
            return size;
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      /// <summary>
      /// KeySize is recorded only after the algorithm accepts the size, so a rejected size leaves
      /// the stored value unchanged.
      /// </summary>
      public void SetKeySize(int size) {
         try {
            CryptoHelper.SetAsymmetricKeySize(this.keyInfo.Algorithm, size);
            this.keyInfo.KeySize = size;
         } catch (CryptographicException ex) {
            throw new ConnectionException((Exception)ex);
         }
      }
      /// <summary>
      /// A DsaAlgorithm keeps its instance and is reset. A DSACryptoServiceProvider is replaced by
      /// a new one at the stored KeySize.
      /// </summary>
      public void EnsureProvider() {
         if (!(this.keyInfo.Algorithm is DSACryptoServiceProvider)) {
            (this.keyInfo.Algorithm as DsaAlgorithm).ResetKey();
         } else {
            this.keyInfo.Algorithm = new DSACryptoServiceProvider(this.keyInfo.KeySize);
         }
      }
      public void ImportParameters(DSAParameters parameters) {
         if (!(this.keyInfo.Algorithm is DSACryptoServiceProvider)) {
            (this.keyInfo.Algorithm as DsaAlgorithm).ImportKey(parameters);
         } else {
            MelmeTro.includes.as4ProfileSettingsForm_rst.ImportDsaParameters<DSA>((DSACryptoServiceProvider)this.keyInfo.Algorithm, parameters, 403, 408);
         }
      }
      /// <summary>
      /// Always passes true as the second ExportKey argument; GenerateKeyParameters calls ExportKey
      /// with false.
      /// </summary>
      public DSAParameters ExportParameters(bool includePrivate) {
         DSAParameters parameters = this.ExportKey(includePrivate, true);
         return parameters;
      }
      public DSAParameters ExportKey(bool includePrivate, bool option) {
         DSAParameters parameters;
         if (!(this.keyInfo.Algorithm is DSACryptoServiceProvider)) {
            parameters = (this.keyInfo.Algorithm as DsaAlgorithm).ExportKey(includePrivate, option);
         } else {
            parameters = PathAndCryptoSupport.ExportDsaParameters<DSA>((DSACryptoServiceProvider)this.keyInfo.Algorithm, includePrivate, 762, 758);
         }
         return parameters;
      }
      /// <summary>
      /// Only the DsaAlgorithm path applies the format, which is set just before signing. The
      /// DSACryptoServiceProvider path ignores it.
      /// </summary>
      public byte[] SignData(byte[] hash, string hashName, int format) {
         object signature;
         if (!(this.keyInfo.Algorithm is DSACryptoServiceProvider)) {
            (this.keyInfo.Algorithm as DsaAlgorithm).SetSignatureFormat(format);
            byte[] result = (this.keyInfo.Algorithm as DsaAlgorithm).SignHash(hash, hashName);
            signature = result;
         } else {
            signature = YearFunction.h<DSACryptoServiceProvider, string>((DSACryptoServiceProvider)this.keyInfo.Algorithm, hash, hashName, 'ƙ', 398);
         }
         return signature as byte[];
      }
      public bool VerifyData(byte[] hash, string hashName, byte[] signature) {
         bool valid;
         if (!(this.keyInfo.Algorithm is DSACryptoServiceProvider)) {
            valid = (this.keyInfo.Algorithm as DsaAlgorithm).VerifyHash(hash, hashName, signature);
         } else {
            valid = MelmeTro.help.mft.pg_op_excelupdate_rst.a<DSACryptoServiceProvider, string>((DSACryptoServiceProvider)this.keyInfo.Algorithm, hash, hashName, signature, 456, 447);
         }
         return valid;
      }
   }

   /// <summary>
   /// Stores each DSA component in its own buffer: P in prime, Q in buffers.Primary, G in
   /// generator, Y in buffers.Secondary and X in privateKey. buffers.Tertiary and privateKeyText
   /// hold the most recent output of GetKeyString and GetPublicKeyString.
   /// </summary>
   internal sealed class DsaKeyData : EdiNodeBase {
      public DsaKeyData() {
         this.buffers = new StreamAdapter.StreamBuffers();
         this.prime = new TextBuffer2();
         this.buffers.Primary = new TextBuffer2();
         this.generator = new TextBuffer2();
         this.buffers.Secondary = new TextBuffer2();
         this.privateKey = new TextBuffer2();
         this.buffers.Tertiary = new TextBuffer2();
         this.privateKeyText = new TextBuffer2();
         this.GetFrameworkLabel();
         this.format = 0;
      }
      /// <summary>
      /// Public-only key: the private key buffer stays empty.
      /// </summary>
      public DsaKeyData(byte[] p, byte[] q, byte[] g, byte[] y) : this() {
         this.prime.P(p);
         this.buffers.Primary.P(q);
         this.generator.P(g);
         this.buffers.Secondary.P(y);
      }
      public DsaKeyData(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x) : this() {
         this.prime.P(p);
         this.buffers.Primary.P(q);
         this.generator.P(g);
         this.buffers.Secondary.P(y);
         this.privateKey.P(x);
      }
      public byte[] GetGenerator() {
         return this.ToBytes(this.generator);
      }
      public void SetGenerator(byte[] value) {
         this.SetPart(this.generator, value, 0, value == null ? 0 : value.Length);
      }
      public void SetGeneratorPart(byte[] value, int offset, int length) {
         this.SetPart(this.generator, value, offset, length);
      }
      public byte[] GetPrime() {
         return this.ToBytes(this.prime);
      }
      public void SetPrime(byte[] value) {
         this.SetPart(this.prime, value, 0, value == null ? 0 : value.Length);
      }
      public void SetPrimePart(byte[] value, int offset, int length) {
         this.SetPart(this.prime, value, offset, length);
      }
      public byte[] GetSubprime() {
         return this.ToBytes(this.buffers.Primary);
      }
      public void SetSubprime(byte[] value) {
         this.SetPart(this.buffers.Primary, value, 0, value == null ? 0 : value.Length);
      }
      public void SetSubprimePart(byte[] value, int offset, int length) {
         this.SetPart(this.buffers.Primary, value, offset, length);
      }
      public byte[] GetPrivateKey() {
         return this.ToBytes(this.privateKey);
      }
      public void SetPrivateKey(byte[] value) {
         this.SetPart(this.privateKey, value, 0, value == null ? 0 : value.Length);
      }
      public void SetPrivateKeyPart(byte[] value, int offset, int length) {
         this.SetPart(this.privateKey, value, offset, length);
      }
      public byte[] GetPublicKey() {
         return this.ToBytes(this.buffers.Secondary);
      }
      public void SetPublicKey(byte[] value) {
         this.SetPart(this.buffers.Secondary, value, 0, value == null ? 0 : value.Length);
      }
      public void SetPublicKeyPart(byte[] value, int offset, int length) {
         this.SetPart(this.buffers.Secondary, value, offset, length);
      }
      public int GetFormat() {
         return this.format;
      }
      public void SetFormat(int value) {
         this.format = value;
      }
      /// <summary>
      /// Returns an empty string for an empty key. Otherwise it writes the key without its private
      /// part, as PEM when the format is 0 and as XML otherwise.
      /// </summary>
      public string GetKeyString() {
         string text;
         if (this.IsEmpty()) {
            text = "";
         } else {
            this.buffers.Tertiary.Reset();
            if (this.format == 0) {
               this.WritePem(false, this.buffers.Tertiary);
            } else {
               this.ExportEncoded(false, this.buffers.Tertiary);
            }
            text = this.buffers.Tertiary.GetText();
         }
         return text;
      }
      /// <summary>
      /// Null or empty text is ignored, and the current key stays as it is. Other text must pass
      /// ValidateKeyText's public-key check or error 122 is thrown. It is then parsed as PEM or
      /// through ParseParameters.
      /// </summary>
      public void SetKeyString(string value) {
         if (value == null || EncodeStream.GetStringLength<string>(value, 906, 957) <= 0) {
            return;
         }
         this.ValidateKeyText(value, false);
         if (CryptoHelpers.IsPemEncoded(value)) {
            this.LoadFromPem(value, false);
         } else {
            this.LoadFromText(value, false);
         }
      }
      /// <summary>
      /// Returns an empty string unless a private key is present. When one is, the output includes
      /// the private part.
      /// </summary>
      public string GetPublicKeyString() {
         string text;
         if (this.IsPublicOnly()) {
            text = "";
         } else {
            this.privateKeyText.Reset();
            if (this.format == 0) {
               this.WritePem(true, this.privateKeyText);
            } else {
               this.ExportEncoded(true, this.privateKeyText);
            }
            text = this.privateKeyText.GetText();
         }
         return text;
      }
      /// <summary>
      /// Validates with the private-key rules and loads the private part as well; null or empty
      /// text is ignored.
      /// </summary>
      public void SetPublicKeyString(string value) {
         if (value == null || EncodeStream.GetStringLength<string>(value, 108, 91) <= 0) {
            return;
         }
         this.ValidateKeyText(value, true);
         if (CryptoHelpers.IsPemEncoded(value)) {
            this.LoadFromPem(value, true);
         } else {
            this.LoadFromText(value, true);
         }
      }
      public void ImportParameters(DSAParameters parameters) {
         this.LoadParameters(parameters, true);
      }
      /// <summary>
      /// Components missing from the parameters clear their buffers, because SetPart resets on
      /// null. When includePrivate is false, X keeps its earlier value. Leading zero bytes are then
      /// stripped from all five buffers.
      /// </summary>
      public void LoadParameters(DSAParameters parameters, bool includePrivate) {
         this.SetPrime(parameters.P);
         this.SetSubprime(parameters.Q);
         this.SetGenerator(parameters.G);
         this.SetPublicKey(parameters.Y);
         if (includePrivate) {
            this.SetPrivateKey(parameters.X);
         }
         CryptoHelpers.SkipLeadingZeros(this.prime);
         CryptoHelpers.SkipLeadingZeros(this.buffers.Primary);
         CryptoHelpers.SkipLeadingZeros(this.generator);
         CryptoHelpers.SkipLeadingZeros(this.buffers.Secondary);
         CryptoHelpers.SkipLeadingZeros(this.privateKey);
      }
      public void ExportParameters(ref DSAParameters parameters) {
         this.FillParameters(ref parameters, true);
      }
      /// <summary>
      /// Fills only the components that are present, leaving the caller's existing fields untouched
      /// for any empty buffer. The result is then normalized as a whole.
      /// </summary>
      public void FillParameters(ref DSAParameters parameters, bool includePrivate) {
         if (this.prime.GetLength() > 0) {
            parameters.P = this.GetPrime();
         }
         if (this.buffers.Primary.GetLength() > 0) {
            parameters.Q = this.GetSubprime();
         }
         if (this.generator.GetLength() > 0) {
            parameters.G = this.GetGenerator();
         }
         if (this.buffers.Secondary.GetLength() > 0) {
            parameters.Y = this.GetPublicKey();
         }
         if (includePrivate && this.privateKey.GetLength() > 0) {
            parameters.X = this.GetPrivateKey();
         }
         CryptoKeyCodec.NormalizeDsaParameters(ref parameters);
      }
      /// <summary>
      /// Clears every component and both cached output strings; the format setting is kept.
      /// </summary>
      public void GetFrameworkLabel() {
         this.prime.Reset();
         this.buffers.Primary.Reset();
         this.generator.Reset();
         this.buffers.Secondary.Reset();
         this.privateKey.Reset();
         this.buffers.Tertiary.Reset();
         this.privateKeyText.Reset();
      }
      /// <summary>
      /// A key counts as empty only when all five components are empty. A key with only a private
      /// part is not empty.
      /// </summary>
      public bool IsEmpty() {
         bool empty;
         if (this.prime.GetLength() <= 0 && this.buffers.Primary.GetLength() <= 0 && this.generator.GetLength() <= 0 && this.buffers.Secondary.GetLength() <= 0 && this.privateKey.GetLength() <= 0) {
            empty = true;
         } else {
            empty = false;
         }
         return empty;
      }
      public bool IsPublicOnly() {
         bool publicOnly;
         if (this.IsEmpty() || this.privateKey.GetLength() <= 0) {
            publicOnly = true;
         } else {
            publicOnly = false;
         }
         return publicOnly;
      }
      /// <summary>
      /// Copies P, G, Q and Y only; the private key and format of this instance are not changed.
      /// </summary>
      public void CopyFrom(DsaKeyData other) {
         this.prime.S(other.prime.ToArray(), other.prime.GetLength());
         this.generator.S(other.generator.ToArray(), other.generator.GetLength());
         this.buffers.Primary.S(other.buffers.Primary.ToArray(), other.buffers.Primary.GetLength());
         this.buffers.Secondary.S(other.buffers.Secondary.ToArray(), other.buffers.Secondary.GetLength());
      }
      /// <summary>
      /// MemberwiseClone is shallow: the copy shares the same buffer objects, so changing
      /// components through one shows up in the other.
      /// </summary>
      public override object Clone() {
         object copy = this.MemberwiseClone();
         return copy;
      }
      private byte[] ToBytes(TextBuffer2 buffer) {
         return buffer.ToArray() as byte[];
      }
      /// <summary>
      /// A null value or a length of zero or less clears the buffer. Otherwise the slice must fit:
      /// for example, offset 4 with length 20 in a 20-byte array gives 24 &gt; 20 and throws 105.
      /// </summary>
      private void SetPart(TextBuffer2 buffer, byte[] value, int offset, int length) {
         if (value == null || length <= 0) {
            buffer.Reset();
         } else {
            if (offset + length > value.Length) {
               throw new ConnectionException(105, "DSA key parameters incorrect.");
            }
            buffer.P(EncodingHelper.SliceBytes(value, offset, length));
         }
      }
      /// <summary>
      /// Builds PEM from the filled parameters and appends it to output. GetKeyString resets output
      /// beforehand.
      /// </summary>
      private void WritePem(bool includePrivate, TextBuffer2 output) {
         DSAParameters parameters;
         parameters = default(DSAParameters);
         this.FillParameters(ref parameters, includePrivate);
         WriteParameters(parameters, output);
      }
      /// <summary>
      /// Empty text leaves the key unchanged; otherwise the text goes through ParseParameters.
      /// </summary>
      private void LoadFromText(string text, bool includePrivate) {
         TextBuffer2 buffer = new TextBuffer2();
         buffer.Set(text);
         DSAParameters parameters;
         if (buffer.GetLength() > 0) {
            parameters = ParseParameters(text);
            this.LoadParameters(parameters, includePrivate);
         }
      }
      /// <summary>
      /// Throws 102 for an empty key, and otherwise replaces output with the XML form.
      /// </summary>
      public void ExportEncoded(bool includePrivate, TextBuffer2 output) {
         DSAParameters parameters;
         if (this.IsEmpty()) {
            throw new ConnectionException(102, "No Key specified.");
         }
         parameters = default(DSAParameters);
         this.FillParameters(ref parameters, includePrivate);
         output.Set(CryptoKeyCodec.DsaParametersToXml(parameters, includePrivate));
      }
      public void LoadFromPem(string text, bool includePrivate) {
         IListReader record = new CertificateRecord(17, text, "", "*");
         DSAParameters parameters;
         parameters = (DSAParameters)CryptoKeyCodec.ExportDsaPrivateKey(record as CertificateRecord);
         this.LoadParameters(parameters, includePrivate);
      }
      /// <summary>
      /// The check passes when dE matches one of the listed markers. Because &amp;&amp; binds
      /// tighter than ||, the X element is required only for the XML form of a private key. IndexOf
      /// must be greater than 0, so an X element at position 0 does not count.
      /// </summary>
      private void ValidateKeyText(string text, bool isPrivate) {
         bool valid = false;
         TextBuffer2 buffer = new TextBuffer2();
         buffer.Set(text);
         buffer.X();
         if (isPrivate) {
            valid = buffer.dE("-----BEGIN DSA PRIVATE") || buffer.dE("-----BEGIN PRIVATE") || buffer.dE("<DSAKeyValue>") && (buffer.IndexOf("<X>") > 0 || buffer.IndexOf("<x>") > 0);
         } else {
            valid = buffer.dE("-----BEGIN DSA") || buffer.dE("-----BEGIN PUBLIC") || buffer.dE("<DSAKeyValue>");
         }
         if (!valid) {
            throw new ConnectionException(122, "The specified key is invalid.");
         }
      }
      public static void WriteParameters(DSAParameters parameters, TextBuffer2 output) {
         output.Append(CryptoKeyCodec.ExportDsaPem(parameters));
      }
      public static DSAParameters ParseParameters(string text) {
         CertificateRecord record = new CertificateRecord(7, text, "", "*");
         DSAParameters parameters = (DSAParameters)CryptoKeyCodec.ExportDsaPrivateKey(record);
         return parameters;
      }
      /// <summary>
      /// P, the DSA prime.
      /// </summary>
      private TextBuffer2 prime;
      private TextBuffer2 generator;
      /// <summary>
      /// X, the private component; it is empty for public-only keys.
      /// </summary>
      private TextBuffer2 privateKey;
      /// <summary>
      /// Primary holds Q, Secondary holds Y, and Tertiary caches GetKeyString output.
      /// </summary>
      private StreamAdapter.StreamBuffers buffers;
      /// <summary>
      /// Caches GetPublicKeyString output.
      /// </summary>
      private TextBuffer2 privateKeyText;
      /// <summary>
      /// 0 selects PEM output; any other value selects XML output.
      /// </summary>
      private int format;
   }
}
