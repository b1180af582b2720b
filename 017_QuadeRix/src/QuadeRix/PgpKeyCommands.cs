/*
 * Manages an OpenPGP keyring, held in Transport, and one current key, held in Current. It runs key
 * operations on them: listing, import, export, creation, signing, expiry, passphrase, revocation
 * and reset. Every public command packs its arguments into an object array and passes an operation
 * code to Execute, which dispatches to a matching private Core method and reports any
 * ConnectionException before rethrowing it. Settings are read and written by name through
 * ApplyConfigProperty and used later by the Core methods. Overrides called back by keys and the
 * keyring turn findings into log text gated by RetryCount, into tab-separated records in output,
 * and into calls on the optional Handler.
 */
namespace QuadeRix {
    internal sealed class PgpKeyCommands : RsaKeyExporter {
        /// <summary>
        /// Operation codes that Execute switches on. Each public command passes exactly one of
        /// them, and the values must stay distinct because they are case labels in the same switch.
        /// </summary>
        private const int OpListKeys = 0;

        private const int OpSaveKeyring = 1;

        private const int OpImportKey = 2;

        private const int OpDeleteKey = 3;

        private const int OpCreateKey = 4;

        private const int OpAddUserId = 5;

        private const int OpExportSecretKey = 6;

        private const int OpSignUserId = 7;

        private const int OpSetExpirationDate = 8;

        private const int OpChangePassphrase = 9;

        private const int OpExportPublicKey = 10;

        private const int OpListSignatures = 11;

        private const int OpListSubkeys = 12;

        private const int OpReset = 13;

        private const int OpLoadKeyring = 14;

        private const int OpVerifyPassphrase = 15;

        private const int OpImportKeyData = 16;

        private const int OpRevokeKey = 17;

        private const int OpAddRevoker = 18;

        /// <summary>
        /// Collects one tab-separated line per record added by AppendRecord. The listing Core
        /// methods clear it before they start and return its text at the end.
        /// </summary>
        private TextBuffer2 output;

        /// <summary>
        /// Subkey length set through the DSAPublicSubKeyLength option. InitDefaults sets it to 0,
        /// and CreateKeyCore then uses keySettings.CurrentHop in its place.
        /// </summary>
        private int subkeyLength;

        /// <summary>
        /// Reason text set through the RevocationReason option and handed to CertifySubkey when a
        /// key is revoked.
        /// </summary>
        private TextBuffer2 revocationReason;

        /// <summary>
        /// Holds several settings under its own member names. CurrentHop is the public key length,
        /// LastHop the key usage, Attempts the validity in days, Completed the hash auto-select
        /// flag and Result the revocation code. TargetRef is the signature hash name, ProxyRef the
        /// public keyring file name and SourceRef the last armored revocation certificate.
        /// </summary>
        private TraceRouteOperation.TraceRouteState keySettings;

        public PgpKeyCommands(object handler, object owner) : 
                base(owner)
        {
            // Every buffer must exist before InitDefaults runs below, because it calls Set or
            // Reset on them.
            this.keySettings = new TraceRouteOperation.TraceRouteState();
            this.Primary = new TextBuffer2();
            this.Transport = new Keyring();
            this.output = new TextBuffer2();
            this.keySettings.SourceRef = new TextBuffer2();
            this.keySettings.TargetRef = new TextBuffer2();
            this.Secondary = new TextBuffer2();
            this.Backup = new TextBuffer2();
            this.keySettings.ProxyRef = new TextBuffer2();
            this.Pending = new TextBuffer2();
            this.revocationReason = new TextBuffer2();
            this.Handler = null;
            // Handler stays null unless the caller passes an IRemoteCommands. Each Fire method and
            // OnResult then does nothing.
            if ((handler is IRemoteCommands))
            {
                this.Handler = ((IRemoteCommands)(handler));
            }
            this.InitDefaults();
            // Registers this object as the keyring's monitor, so keyring callbacks reach the
            // overrides further down.
            this.Transport.SetMonitor(((RsaKeyExporter)(this)));
            // A fresh key is created instead of calling SetCurrentKey(null). The effect is the
            // same: Current is a real PgpKey with its monitor and context wired to this object.
            this.Current = new PgpKey();
            this.Current.SetMonitor(this);
            this.Current.SetKeyContext(this);
        }

        /// <summary>
        /// Returns Current. The option reads that describe the current key go through this method.
        /// </summary>
        public PgpKey GetSyncObject()
        {
            return this.Current;
        }

        /// <summary>
        /// A null key is swapped for a new empty PgpKey, so this method never leaves Current null.
        /// The new key's monitor and context are pointed at this object so that its reports and
        /// passphrase requests come back here.
        /// </summary>
        public void SetCurrentKey(PgpKey key)
        {
            this.Current = !(key == null) ? key : (new PgpKey());
            this.Current.SetMonitor(this);
            this.Current.SetKeyContext(this);
        }

        /// <summary>
        /// Returns Primary, which holds the path last passed to OpenKeyring. ResetCore clears it.
        /// </summary>
        public string GetTimeoutValue()
        {
            return this.Primary.GetText() as string;
        }

        /// <summary>
        /// Clears the keyring, then either starts with an empty current key or loads both ring
        /// files found under path. In both branches path is stored in Primary afterwards.
        /// </summary>
        public void OpenKeyring(string path)
        {
            this.Transport.ClearKeys();
            // Loading is skipped only when path is empty and the dn checks on both ring file names
            // against their default names hold. Otherwise LoadRings runs even with an empty path.
            if (((PgpUtil.IsEmpty(path) == true) 
                        && ((this.keySettings.ProxyRef.dn("pubring.gpg") == true) 
                        && (this.Pending.dn("secring.gpg") == true))))
            {
                this.SetCurrentKey(null);
            }
            else
            {
                // The ring file names come from the PublicKeyringFile and SecretKeyringFile
                // options, and FindKey("*") picks the key that becomes current.
                this.Transport.LoadRings(path, this.keySettings.ProxyRef.GetText(), this.Pending.GetText());
                this.SetCurrentKey(this.Transport.FindKey("*"));
            }
            this.Primary.Set(path);
        }

        /// <summary>
        /// Returns the tab-separated key records built by ListKeysCore.
        /// </summary>
        public string ListKeys()
        {
            return this.Execute(OpListKeys, null);
        }

        public void SaveKeyring(string path)
        {
            this.Execute(OpSaveKeyring, new object[] { path });
        }

        public void ImportKey(string fileName, string userId)
        {
            this.Execute(OpImportKey, new object[] { fileName, userId });
        }

        /// <summary>
        /// The length is taken here from the array. A null array therefore throws
        /// NullReferenceException before Execute runs, and Execute's error reporting never sees it.
        /// </summary>
        public void ImportKeyData(byte[] data, string userId)
        {
            int length = data.Length;
            this.Execute(OpImportKeyData, new object[] { data, length, userId });
        }

        public void DeleteKey(string userId)
        {
            this.Execute(OpDeleteKey, new object[] { userId });
        }

        public void CreateKey(string userId, string passphrase)
        {
            this.Execute(OpCreateKey, new object[] { userId, passphrase });
        }

        public void LoadKeyring(string path)
        {
            this.Execute(OpLoadKeyring, new object[] { path });
        }

        /// <summary>
        /// Despite its name, this runs the add-user-id operation on the current key.
        /// </summary>
        public void SetCulture(string userId)
        {
            this.Execute(OpAddUserId, new object[] { userId });
        }

        public void ExportSecretKey(string fileName, bool useArmor)
        {
            this.Execute(OpExportSecretKey, new object[] { fileName, useArmor });
        }

        public void SignUserId(string userId, string issuerUserId)
        {
            this.Execute(OpSignUserId, new object[] { userId, issuerUserId });
        }

        public void SetExpirationDate(int days)
        {
            this.Execute(OpSetExpirationDate, new object[] { days });
        }

        /// <summary>
        /// Despite its name, this runs the change-passphrase operation with the given text.
        /// </summary>
        public void ParseInt(string passphrase)
        {
            this.Execute(OpChangePassphrase, new object[] { passphrase });
        }

        public void ExportPublicKey(string fileName, bool useArmor)
        {
            this.Execute(OpExportPublicKey, new object[] { fileName, useArmor });
        }

        public string ListSignatures()
        {
            return this.Execute(OpListSignatures, null);
        }

        public string ListSubkeys()
        {
            return this.Execute(OpListSubkeys, null);
        }

        /// <summary>
        /// VerifyPassphraseCore returns "TRUE" after a successful unlock and "" otherwise. This
        /// method turns that result into a bool through EncodeStream.GetStringLength and a
        /// greater-than-zero test.
        /// </summary>
        public bool VerifyPassphrase(string passphrase)
        {
            return (EncodeStream.GetStringLength<string>(this.Execute(OpVerifyPassphrase, new object[] { passphrase }), 921, 942) > 0);
        }

        /// <summary>
        /// Returns the ASCII-armored revocation certificate text that RevokeKeyCore leaves in
        /// keySettings.SourceRef.
        /// </summary>
        public string RevokeKey(string keyId)
        {
            return this.Execute(OpRevokeKey, new object[] { keyId });
        }

        public void AddRevoker(string userId)
        {
            this.Execute(OpAddRevoker, new object[] { userId });
        }

        // The operations under the names DictionaryLookup calls.
        public void S(PgpKey key) { SetCurrentKey(key); }
        public bool A(string passphrase) { return VerifyPassphrase(passphrase); }
        public void q(byte[] data, string userId) { ImportKeyData(data, userId); }
        /// <summary>
        /// The two q overloads are told apart only by their parameter types: a byte array with a
        /// string imports key data, and an int sets the expiration.
        /// </summary>
        public void q(int days) { SetExpirationDate(days); }
        /// <summary>
        /// Passes its argument to RevokeKey as the key id to revoke.
        /// </summary>
        public string v(string reason) { return RevokeKey(reason); }
        /// <summary>
        /// Runs Reset, which clears the keyring and current key but keeps the settings.
        /// </summary>
        public void w() { Reset(); }
        public void n(string userId) { AddRevoker(userId); }
        public void D(string userId, string passphrase) { CreateKey(userId, passphrase); }
        public void o(string userId) { DeleteKey(userId); }
        public void r(string fileName, bool useArmor) { ExportPublicKey(fileName, useArmor); }
        public void S(string fileName, bool useArmor) { ExportSecretKey(fileName, useArmor); }
        public void H(string fileName, string userId) { ImportKey(fileName, userId); }
        public string A() { return ListKeys(); }
        public string L() { return ListSignatures(); }
        public string y() { return ListSubkeys(); }
        public void F(string path) { LoadKeyring(path); }
        public void L(string path) { SaveKeyring(path); }
        public void v(string userId, string issuerUserId) { SignUserId(userId, issuerUserId); }

        /// <summary>
        /// Runs ResetCore through Execute, so a ConnectionException during reset is reported like
        /// any other.
        /// </summary>
        public void Reset()
        {
            this.Execute(OpReset, null);
        }

        /// <summary>
        /// Handles one named option. A value request returns the current value as a string.
        /// Otherwise the value is stored and the method returns "". Names not matched here are
        /// passed to the base class, and so are set requests for the read-only names, whose
        /// conditions require IsValueRequest.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("PublicKeyLength"))
            {
                // Each branch follows the same pattern: a value request returns at once, while a
                // set stores the value and falls through to the final return "".
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.keySettings.CurrentHop, 676, 681);
                }
                // CurrentHop is the primary key length passed to CreateKeyPair. It also picks the
                // auto-selected hash size in CreateKeyCore.
                this.keySettings.CurrentHop = option.AsInt();
            }
            else if (option.Is("DSAPublicSubKeyLength"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.subkeyLength, 692, 697);
                }
                this.subkeyLength = option.AsInt();
            }
            else if (option.Is("KeyUsage"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.keySettings.LastHop, 774, 779);
                }
                // LastHop is the key usage value passed to CreateKeyPair.
                this.keySettings.LastHop = option.AsInt();
            }
            else if (option.Is("PublicKeySignatureHashAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return this.keySettings.TargetRef.GetText();
                }
                // TargetRef is the starting signature hash name used by the create, add-user-id,
                // sign, revoke and add-revoker operations.
                this.keySettings.TargetRef.Set(option.AsString());
            }
            else if (option.Is("KeyEncryptionAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return this.Secondary.GetText();
                }
                // Secondary is passed to CreateKeyPair. The FIPS branch below may also overwrite
                // it.
                this.Secondary.Set(option.AsString());
            }
            else if (option.Is("PublicKeyAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return this.Backup.GetText();
                }
                // Backup is the public key algorithm name. It is passed to CreateKeyPair and used
                // when CreateKeyCore auto-selects a hash.
                this.Backup.Set(option.AsString());
            }
            else if (option.Is("KeyValidityTime"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.keySettings.Attempts, 1016, 1013);
                }
                // Attempts is a number of days. CreateKeyCore converts it with PgpUtil.ToSeconds
                // before passing it to CreateKeyPair.
                this.keySettings.Attempts = option.AsInt();
            }
            else if (option.Is("RawKeyData") && option.IsValueRequest())
            {
                // The returned text is the DumpState output of the keyring and, when present, the
                // current key.
                TextBuffer2 dump = new TextBuffer2();
                this.DumpState(dump);
                return dump.GetText();
            }
            else if (option.Is("ImportAllKeys"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.IsReady, 652, 641);
                }
                // IsReady is passed as the last argument to both import calls on the keyring.
                this.IsReady = option.AsBool();
            }
            else if (option.Is("PublicKeyringFile"))
            {
                if (option.IsValueRequest())
                {
                    return this.keySettings.ProxyRef.GetText();
                }
                // Used as the public ring file name by OpenKeyring, SaveKeyringCore and
                // ImportKeyCore.
                this.keySettings.ProxyRef.Set(option.AsString());
            }
            else if (option.Is("SecretKeyringFile"))
            {
                if (option.IsValueRequest())
                {
                    return this.Pending.GetText();
                }
                // Used as the secret ring file name by the same three methods.
                this.Pending.Set(option.AsString());
            }
            else if (option.Is("VersionHeader"))
            {
                if (option.IsValueRequest())
                {
                    return PgpUtil.GetVersionText();
                }
                PgpUtil.WriteLog(option.AsString());
            }
            else if (option.Is("KeyIdLength"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", PgpUtil.SizeFactor, 250, 247);
                }
                // Any value other than 8 is stored as 4. For example, setting 16 or 0 leaves
                // SizeFactor at 4.
                PgpUtil.SizeFactor = ((option.AsInt() == 8) ? 8 : 4);
            }
            else if (option.Is("KeyPreferredSymmetricAlgorithms") && option.IsValueRequest())
            {
                TextBuffer2 preferences = new TextBuffer2();
                this.GetSyncObject().WritePrimaryKey(preferences);
                return PgpUtil.AlgorithmListText(11, preferences.ToArray());
            }
            else if (option.Is("KeyPreferredHashAlgorithms") && option.IsValueRequest())
            {
                TextBuffer2 preferences = new TextBuffer2();
                this.GetSyncObject().WriteSubkeyList(preferences);
                return PgpUtil.AlgorithmListText(21, preferences.ToArray());
            }
            else if (option.Is("KeyPreferredCompressionAlgorithms") && option.IsValueRequest())
            {
                TextBuffer2 preferences = new TextBuffer2();
                this.GetSyncObject().WriteUserIdList(preferences);
                return PgpUtil.AlgorithmListText(22, preferences.ToArray());
            }
            else if (option.Is("LogLevel"))
            {
                // RetryCount acts as the log threshold. At 1 only Remove messages go out, at 2
                // Activate, Dispatch and Apply output are added, and at 3 Deactivate messages and
                // the detailed packet and key formats are added too.
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.RetryCount, 880, 893);
                }
                this.RetryCount = option.AsInt();
            }
            else if (option.Is("PreferredSymmetricAlgorithms"))
            {
                if (option.IsValueRequest())
                {
                    // Reading undoes the stored form with ProcessWithMode(8, ...) and decodes the
                    // result to text. Setting encodes the text and applies TransformWithKey(8,
                    // ...) before storing the bytes. The two other Preferred options below repeat
                    // this with their own byte stores.
                    return EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, PgpUtil.ReadKeyBytes()));
                }
                byte[] algorithms = EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(option.AsString()));
                // The byte count stored is the length of the transformed array, not the length of
                // the option text.
                PgpUtil.WriteKeyBytes(algorithms, algorithms.Length);
            }
            else if (option.Is("PreferredHashAlgorithms"))
            {
                if (option.IsValueRequest())
                {
                    return EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, PgpUtil.ReadIvBytes()));
                }
                byte[] algorithms = EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(option.AsString()));
                PgpUtil.WriteIvBytes(algorithms, algorithms.Length);
            }
            else if (option.Is("PreferredCompressionAlgorithms"))
            {
                if (option.IsValueRequest())
                {
                    return EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, PgpUtil.ReadDataBytes()));
                }
                byte[] algorithms = EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(option.AsString()));
                PgpUtil.WriteDataBytes(algorithms, algorithms.Length);
            }
            else if (option.Is("AutoSelectDSASignatureHashAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.keySettings.Completed, 17, 28);
                }
                // Completed turns on the hash auto-selection used by CreateKeyCore and by the four
                // signing operations on the current key.
                this.keySettings.Completed = option.AsBool();
            }
            else if (option.Is("Revoker") && option.IsValueRequest())
            {
                return this.GetSyncObject().GetExpiryText();
            }
            else if (option.Is("RevocationCode"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetSyncObject().GetKeyBits(), 320, 333);
                }
                // Sets keySettings.Result, which RevokeKeyCore passes to CertifySubkey.
                this.keySettings.Result = option.AsInt();
            }
            else if (option.Is("RevocationReason"))
            {
                if (option.IsValueRequest())
                {
                    return this.GetSyncObject().GetRevocationText();
                }
                // The stored reason is used by the next RevokeKeyCore call. Reading the option
                // instead returns text taken from the current key.
                this.revocationReason.Set(option.AsString());
            }
            else if (option.Is("UseFipsCompliantAlgorithms"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", PgpUtil.IsFipsMode(), 363, 358);
                }
                // After FIPS mode is switched on, the key encryption algorithm is set to "AES128"
                // when the dv check on Secondary against "CAST5" holds. Turning FIPS off leaves
                // Secondary unchanged.
                PgpUtil.UseFipsMode(option.AsBool());
                if (((PgpUtil.IsFipsMode() == true) 
                            && (this.Secondary.dv("CAST5") == true)))
                {
                    this.Secondary.Set("AES128");
                }
            }
            else if (option.Is("ContinueOnInvalidKey"))
            {
                if (option.IsValueRequest())
                {
                    // Concatenating a bool with "" gives "True" or "False".
                    return ("" + this.Transport.GetContinueOnInvalidKey());
                }
                this.Transport.SetContinueOnInvalidKey(option.AsBool());
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        /// <summary>
        /// Runs one operation code and returns its text result, or "" for operations that produce
        /// none and for codes with no case. Each case casts args by position, so the array must
        /// match what the public wrapper built. A mismatch throws InvalidCastException, which is
        /// not caught here.
        /// </summary>
        private string Execute(int operation, object[] args)
        {
            string result = "";
            try
            {
                switch (operation)
                {
                    case OpListKeys:
                        result = this.ListKeysCore();
                        break;
                    case OpSaveKeyring:
                        this.SaveKeyringCore(((string)(args[0])));
                        break;
                    // LoadKeyring runs OpenKeyring, so loading clears the keyring before the new
                    // rings are read.
                    case OpLoadKeyring:
                        this.OpenKeyring(((string)(args[0])));
                        break;
                    case OpImportKey:
                        this.ImportKeyCore(((string)(args[0])), ((string)(args[1])));
                        break;
                    case OpImportKeyData:
                        this.ImportKeyDataCore(((byte[])(args[0])), ((int)(args[1])), ((string)(args[2])));
                        break;
                    case OpDeleteKey:
                        this.DeleteKeyCore(((string)(args[0])));
                        break;
                    case OpCreateKey:
                        this.CreateKeyCore(((string)(args[0])), ((string)(args[1])));
                        break;
                    case OpAddUserId:
                        this.AddUserIdCore(((string)(args[0])));
                        break;
                    case OpExportSecretKey:
                        this.ExportSecretKeyCore(((string)(args[0])), ((bool)(args[1])));
                        break;
                    case OpSignUserId:
                        this.SignUserIdCore(((string)(args[0])), ((string)(args[1])));
                        break;
                    case OpSetExpirationDate:
                        this.SetExpirationDateCore(((int)(args[0])));
                        break;
                    case OpChangePassphrase:
                        this.ChangePassphraseCore(((string)(args[0])));
                        break;
                    case OpExportPublicKey:
                        this.ExportPublicKeyCore(((string)(args[0])), ((bool)(args[1])));
                        break;
                    case OpListSignatures:
                        result = this.ListSignaturesCore();
                        break;
                    case OpListSubkeys:
                        result = this.ListSubkeysCore();
                        break;
                    case OpReset:
                        this.ResetCore();
                        break;
                    case OpVerifyPassphrase:
                        result = this.VerifyPassphraseCore(((string)(args[0])));
                        break;
                    case OpRevokeKey:
                        result = this.RevokeKeyCore(((string)(args[0])));
                        break;
                    case OpAddRevoker:
                        this.AddRevokerCore(((string)(args[0])));
                        break;
                }
            }
            catch (ConnectionException ex)
            {
                this.ReportError(ex.ReadErrorCode(), ex.Describe());
                throw;
            }
            return result;
        }

        /// <summary>
        /// Clears output, then for each key in the keyring reports one key record and, at log level
        /// 2 and above, the key's formatted text. It returns the collected records.
        /// </summary>
        private string ListKeysCore()
        {
            this.output.Reset();
            this.Remove("Listing keys from current keyring");
            // The three buffers are reused for every key and reset at the top of each pass, so no
            // text carries over from one key to the next.
            TextBuffer2 userId = new TextBuffer2();
            TextBuffer2 keyId = new TextBuffer2();
            TextBuffer2 fingerprint = new TextBuffer2();
            ElementList keys = (ElementList)this.Transport.GetKeys();
            for (int index = 0; index < keys.GetCount(); index++)
            {
                PgpKey key = ((PgpKey)(keys.GetItem(index)));
                userId.Reset();
                keyId.Reset();
                fingerprint.Reset();
                key.WriteFingerprint(userId);
                key.WriteHash(keyId);
                key.WriteKeyId(fingerprint);
                // ReportKey both appends the record to output and calls the Handler. The user id
                // argument is filled by WriteFingerprint, the key id by WriteHash and the
                // fingerprint by WriteKeyId, in that order.
                this.ReportKey(userId.GetText(), keyId.GetText(), fingerprint.GetText(), key.HasSecretKey(), key.GetName(), key.GetFrameworkLabel());
                this.Apply(key, true, true);
            }
            this.Remove("Finished key listing");
            return this.output.GetText();
        }

        private void SaveKeyringCore(string path)
        {
            // Writes both rings using the file names set through the keyring options.
            this.Transport.SaveRings(path, this.keySettings.ProxyRef.GetText(), this.Pending.GetText());
        }

        private void ImportKeyCore(string fileName, string userId)
        {
            // The user id filter goes in as a buffer. FindKey reads the buffer's text after the
            // import, so whatever the import left in it decides which key becomes current.
            TextBuffer2 filter = new TextBuffer2();
            filter.Set(userId);
            this.Transport.ImportKeyFile(fileName, this.keySettings.ProxyRef.GetText(), this.Pending.GetText(), filter, this.IsReady);
            this.SetCurrentKey(this.Transport.FindKey(filter.GetText()));
            // SetCurrentKey has already replaced a null result with an empty key, so the current
            // key is logged whenever FindKey returned nothing.
            if ((this.Current == null))
            {
                return;
            }
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
        }

        /// <summary>
        /// Same flow as ImportKeyCore, except the keys are read from the given bytes instead of
        /// from a file and the ring file names are not passed.
        /// </summary>
        private void ImportKeyDataCore(byte[] data, int length, string userId)
        {
            TextBuffer2 filter = new TextBuffer2();
            filter.Set(userId);
            this.Transport.ImportMatchingKeys(data, length, filter, this.IsReady);
            this.SetCurrentKey(this.Transport.FindKey(filter.GetText()));
            if ((this.Current == null))
            {
                return;
            }
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
        }

        /// <summary>
        /// Removes every key that RemoveKeys matches by user id. When the current key matched,
        /// another key found with "*" becomes current.
        /// </summary>
        private void DeleteKeyCore(string userId)
        {
            bool isCurrent = false;
            // The check must run before RemoveKeys. Afterwards the current key may already be gone
            // from the keyring.
            if ((this.Current != null))
            {
                isCurrent = ((this.Current.ContainsUserId(userId) == true) 
                            || (this.Current.ContainsSignatureUser(userId) == true));
            }
            this.Transport.RemoveKeys(userId);
            if ((isCurrent == false))
            {
                return;
            }
            this.SetCurrentKey(this.Transport.FindKey("*"));
        }

        /// <summary>
        /// Builds a key pair from the stored settings and makes it the current key. When
        /// auto-select is on, the signature hash is chosen from the key length and algorithm, and
        /// the change is logged.
        /// </summary>
        private void CreateKeyCore(string userId, string passphrase)
        {
            TextBuffer2 hashAlgorithm = new TextBuffer2();
            this.Remove("Starting to create key");
            hashAlgorithm.bo(this.keySettings.TargetRef);
            if ((this.keySettings.Completed == true))
            {
                // The hash size follows CurrentHop: 3072 and above gives 256, 2048 to 3071 gives
                // 224, and anything lower gives 160. With the default length of 1024,
                // ChooseHashAlgorithm is asked for 160.
                int hashBits = 160;
                if ((this.keySettings.CurrentHop >= 3072))
                {
                    hashBits = 256;
                }
                else
                {
                    if ((this.keySettings.CurrentHop >= 2048))
                    {
                        hashBits = 224;
                    }
                }
                // ChooseHashAlgorithm takes the public key algorithm name, the hash size and the
                // id of the configured hash. The id it returns is turned back into a name.
                hashAlgorithm.Set(PgpUtil.HashAlgorithmName(PgpUtil.ChooseHashAlgorithm(this.Backup.GetText(), hashBits, PgpUtil.HashAlgorithmId(hashAlgorithm.GetText()))));
                // The auto-change message is logged only when the dv check between the chosen name
                // and the configured one fails.
                if ((hashAlgorithm.dv(this.keySettings.TargetRef.GetText()) == false))
                {
                    TextBuffer2 message = new TextBuffer2();
                    message.Set("Auto change signature hash algorithm to \"");
                    message.Append(hashAlgorithm.GetText());
                    message.Append("\"");
                    this.Remove(message.GetText());
                }
            }
            // A subkey length of 0 or less falls back to the primary length, so 0 with the default
            // 1024 gives a 1024-bit subkey. The validity in days is converted to seconds.
            object key = this.Transport.CreateKeyPair(userId, passphrase, this.keySettings.CurrentHop, ((this.subkeyLength > 0) ? this.subkeyLength : this.keySettings.CurrentHop), this.keySettings.LastHop, hashAlgorithm.GetText(), this.Secondary.GetText(), this.Backup.GetText(), PgpUtil.ToSeconds(this.keySettings.Attempts));
            // The as-cast yields null when CreateKeyPair returns something other than a PgpKey,
            // and SetCurrentKey then puts an empty key in place.
            this.SetCurrentKey(key as PgpKey);
        }

        /// <summary>
        /// Adds a user id to the current key, which must hold its secret key. The signature hash is
        /// the configured one, or the auto-selected one when Completed is set. Both the user id
        /// format and the hash are checked before anything changes.
        /// </summary>
        private void AddUserIdCore(string userId)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Adding user id \"");
            message.Append(userId);
            message.Append("\" to current key");
            this.Remove(message.GetText());
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            if ((this.Current.HasSecretKey() == false))
            {
                throw new ConnectionException(114, "The secret key is not available in the current key.");
            }
            byte hashAlgorithm = PgpUtil.HashAlgorithmId(this.keySettings.TargetRef.GetText());
            if ((this.keySettings.Completed == true))
            {
                // Auto-selection here is based on the current key's algorithm name and its
                // validity days, not on the key length setting. Any change is logged at level 1.
                byte selected = PgpUtil.ChooseHashAlgorithm(this.Current.GetName(), this.Current.GetValidityDays(), hashAlgorithm);
                if ((selected != hashAlgorithm))
                {
                    hashAlgorithm = selected;
                    message.Set("Auto change signature hash algorithm to \"");
                    message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                    message.Append("\"");
                    this.Remove(message.GetText());
                }
            }
            // The user id is checked after hash selection but before the hash support check, so a
            // bad user id fails with code 121 even when the hash is also unsupported.
            if ((PgpUtil.IsUserId(userId) == false))
            {
                throw new ConnectionException(121, PgpUtil.PacketErrorText(121));
            }
            // The hash id must pass the HasByte check against
            // PgpConstants2.PreferredHashAlgorithms. Otherwise the operation stops with code 126
            // and names the hash in the message.
            if ((PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashAlgorithm) == false))
            {
                message.Set("Unsupported hash: ");
                message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                message.Append(".");
                throw new ConnectionException(126, message.GetText());
            }
            this.Current.AddUserId(userId, hashAlgorithm);
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            this.Remove("The user id is added to current key");
        }

        /// <summary>
        /// Writes the current key's secret packet, armored when useArmor is true, to fileName. It
        /// fails with code 114 when there is no key or no secret part.
        /// </summary>
        private void ExportSecretKeyCore(string fileName, bool useArmor)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Exporting current secret key to \"");
            message.Append(fileName);
            message.Append("\" ");
            message.Append(((useArmor == true) ? "with" : "without"));
            message.Append(" ASCII armor");
            this.Remove(message.GetText());
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            if ((this.Current.HasSecretKey() == false))
            {
                throw new ConnectionException(114, "The secret key is not available in the current key.");
            }
            TextBuffer2 data = new TextBuffer2();
            this.Activate("Exporting current key");
            PgpKey3.WriteKeyRing(this.Current.GetSecretPacket(), data);
            this.Apply(this.Current, true, true);
            if ((useArmor == true))
            {
                TextBuffer2 armored = new TextBuffer2();
                this.Activate("Starting ASCII armor encoding");
                // Armor kind 2 is passed here, while public key export and revocation certificates
                // pass kind 1.
                PgpArmorCodec.ArmorBytes(armored, data.ToArray(), data.GetLength(), 2);
                // The armored bytes are moved back into data with bo, so the single WriteFile call
                // below handles both forms.
                data.bo(armored);
                this.Activate("Finished ASCII armor encoding");
            }
            this.WriteFile(fileName, data);
            this.Remove("Finished exporting secret key");
        }

        /// <summary>
        /// Certifies userId on the current key with the secret key of the key found by
        /// issuerUserId. The current key itself needs no secret part, but the issuer must have one.
        /// </summary>
        private void SignUserIdCore(string userId, string issuerUserId)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Signing user id \"");
            message.Append(userId);
            message.Append("\" of current key by key \"");
            message.Append(issuerUserId);
            message.Append("\"");
            this.Remove(message.GetText());
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            byte hashAlgorithm = PgpUtil.HashAlgorithmId(this.keySettings.TargetRef.GetText());
            if ((this.keySettings.Completed == true))
            {
                byte selected = PgpUtil.ChooseHashAlgorithm(this.Current.GetName(), this.Current.GetValidityDays(), hashAlgorithm);
                if ((selected != hashAlgorithm))
                {
                    hashAlgorithm = selected;
                    message.Set("Auto change signature hash algorithm to \"");
                    message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                    message.Append("\"");
                    this.Remove(message.GetText());
                }
            }
            if ((PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashAlgorithm) == false))
            {
                message.Set("Unsupported hash: ");
                message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                message.Append(".");
                throw new ConnectionException(126, message.GetText());
            }
            TextBuffer2 target = new TextBuffer2();
            target.Set(userId);
            // The user id must be present on the current key unless the dn check against "*" holds
            // for it.
            if (((target.dn("*") == false) 
                        && (this.Current.ContainsUserId(userId) == false)))
            {
                throw new ConnectionException(114, "The UserId does not exist in the current key.");
            }
            PgpKey issuer = this.Transport.FindKey(issuerUserId) as PgpKey;
            if (((issuer == null) 
                        || (issuer.HasSecretKey() == false)))
            {
                throw new ConnectionException(114, "The secret key is not available in the issuer key.");
            }
            this.Activate("Issuer key:");
            this.Apply(issuer, true, true);
            // The issuer did not come through SetCurrentKey, so its monitor and context are wired
            // here to route its callbacks to this object.
            issuer.SetMonitor(this);
            issuer.SetKeyContext(this);
            this.Current.CertifyUserId(userId, issuer, hashAlgorithm);
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            this.Remove("Finished signing user id");
        }

        /// <summary>
        /// Sets the current key's expiration from a count of days, converted to seconds with
        /// PgpUtil.ToSeconds. The key must hold its secret part.
        /// </summary>
        private void SetExpirationDateCore(int days)
        {
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            if ((this.Current.HasSecretKey() == false))
            {
                throw new ConnectionException(114, "The secret key is not available in the current key.");
            }
            this.Current.SetExpirationTime(PgpUtil.ToSeconds(days));
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
        }

        private void ChangePassphraseCore(string passphrase)
        {
            // An empty new passphrase is rejected with code 122 before the key is checked at all.
            if ((PgpUtil.IsEmpty(passphrase) == true))
            {
                throw new ConnectionException(122, PgpUtil.PacketErrorText(122));
            }
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            if ((this.Current.HasSecretKey() == false))
            {
                throw new ConnectionException(114, "The secret key is not available in the current key.");
            }
            this.Current.ChangePassphrase(passphrase);
        }

        /// <summary>
        /// Same flow as ExportSecretKeyCore, but it accepts a key holding either a public or a
        /// secret part and writes the public packet with armor kind 1.
        /// </summary>
        private void ExportPublicKeyCore(string fileName, bool useArmor)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Exporting current public key to \"");
            message.Append(fileName);
            message.Append("\" ");
            message.Append(((useArmor == true) ? "with" : "without"));
            message.Append(" ASCII armor");
            this.Remove(message.GetText());
            if (((this.Current == null) 
                        || ((this.Current.HasPublicKey() || this.Current.HasSecretKey()) == false)))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            TextBuffer2 data = new TextBuffer2();
            this.Activate("Exporting current key");
            PgpKey3.WriteKeyRing(this.Current.GetPublicPacket(), data);
            this.Apply(this.Current, true, true);
            if ((useArmor == true))
            {
                TextBuffer2 armored = new TextBuffer2();
                this.Activate("Starting ASCII armor encoding");
                PgpArmorCodec.ArmorBytes(armored, data.ToArray(), data.GetLength(), 1);
                data.bo(armored);
                this.Activate("Finished ASCII armor encoding");
            }
            this.WriteFile(fileName, data);
            this.Remove("Finished exporting public key");
        }

        /// <summary>
        /// Clears output after the empty-key check, so a failed call leaves the previous output in
        /// place. It returns the records that Report calls add during ReportSignatures.
        /// </summary>
        private string ListSignaturesCore()
        {
            this.Remove("Listing signatures of current key");
            if (((this.Current == null) 
                        || ((this.Current.HasPublicKey() || this.Current.HasSecretKey()) == false)))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            this.output.Reset();
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            this.Current.ReportSignatures();
            this.Remove("Finished signature listing");
            return this.output.GetText();
        }

        /// <summary>
        /// Same structure as ListSignaturesCore, but the key's reporting step is ReportUserIds.
        /// </summary>
        private string ListSubkeysCore()
        {
            this.Remove("Listing subkeys of current key");
            if (((this.Current == null) 
                        || ((this.Current.HasPublicKey() || this.Current.HasSecretKey()) == false)))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            this.output.Reset();
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            this.Current.ReportUserIds();
            this.Remove("Finished subkey listing");
            return this.output.GetText();
        }

        /// <summary>
        /// Logs the current key and tries to unlock it with passphrase. The return is "TRUE" on
        /// success and "" otherwise, and VerifyPassphrase reads that result.
        /// </summary>
        private string VerifyPassphraseCore(string passphrase)
        {
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            string result = "";
            this.Remove("Starting verify passphrase of current key");
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            if ((this.Current.TryUnlock(passphrase) == true))
            {
                result = "TRUE";
            }
            this.Remove("Finished verify passphrase");
            return result;
        }

        /// <summary>
        /// Revokes a key with the current key's secret key and returns the revocation certificate
        /// as ASCII-armored text. The text is also kept in keySettings.SourceRef.
        /// </summary>
        private string RevokeKeyCore(string keyId)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Revoking key \"");
            message.Append(keyId);
            message.Append("\" by current key");
            this.Remove(message.GetText());
            // The previous certificate is cleared first, so a failure in any later step leaves
            // SourceRef empty instead of holding an older certificate.
            this.keySettings.SourceRef.Reset();
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            if ((this.Current.HasSecretKey() == false))
            {
                throw new ConnectionException(114, "The secret key is not available in the current key.");
            }
            byte hashAlgorithm = PgpUtil.HashAlgorithmId(this.keySettings.TargetRef.GetText());
            if ((this.keySettings.Completed == true))
            {
                byte selected = PgpUtil.ChooseHashAlgorithm(this.Current.GetName(), this.Current.GetValidityDays(), hashAlgorithm);
                if ((selected != hashAlgorithm))
                {
                    hashAlgorithm = selected;
                    message.Set("Auto change signature hash algorithm to \"");
                    message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                    message.Append("\"");
                    this.Remove(message.GetText());
                }
            }
            if ((PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashAlgorithm) == false))
            {
                message.Set("Unsupported hash: ");
                message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                message.Append(".");
                throw new ConnectionException(126, message.GetText());
            }
            TextBuffer2 targetId = new TextBuffer2();
            targetId.Set(keyId);
            // An empty keyId, or one for which the dn check against "*" holds, is replaced by the
            // current key's own WriteHash output. Without a specific target, the current key
            // revokes itself.
            if ((((targetId.GetLength() > 0) 
                        && (targetId.dn("*") == false)) == false))
            {
                this.Current.WriteHash(targetId);
                message.Set("Use key id \"");
                message.Append(targetId.GetText());
                message.Append("\"");
                this.Activate(message.GetText());
            }
            PgpKey target = null;
            // Targets named in the current key are revoked on it directly. Any other target is
            // looked up in the keyring, and a null result stops with code 114.
            if ((this.Current.ContainsSignatureUser(targetId.GetText()) == true))
            {
                target = this.Current;
            }
            else
            {
                target = this.Lookup(targetId.GetText());
            }
            if ((target == null))
            {
                throw new ConnectionException(114, "Target key is not found.");
            }
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            // The revocation code comes from the RevocationCode option and the reason from the
            // RevocationReason option.
            target.CertifySubkey(this.Current, targetId.GetText(), hashAlgorithm, this.keySettings.Result, this.revocationReason.GetText());
            this.Activate("Revoked key:");
            this.Apply(target, true, true);
            this.Remove("The key is revoked");
            TextBuffer2 certificate = new TextBuffer2();
            target.GenerateRevocationCert(targetId.GetText(), certificate);
            // Armor kind 1 is used, the same kind as public key export.
            PgpArmorCodec.ArmorBytes(this.keySettings.SourceRef, certificate.ToArray(), certificate.GetLength(), 1);
            return this.keySettings.SourceRef.GetText();
        }

        /// <summary>
        /// Appoints the key found by userId as a designated revoker of the current key. The current
        /// key must hold its secret part and must not itself contain userId.
        /// </summary>
        private void AddRevokerCore(string userId)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Adding revoker \"");
            message.Append(userId);
            message.Append("\" to current key");
            this.Remove(message.GetText());
            if ((this.Current == null))
            {
                throw new ConnectionException(114, "The key is empty.");
            }
            if ((this.Current.HasSecretKey() == false))
            {
                throw new ConnectionException(114, "The secret key is not available in the current key.");
            }
            // Any key that contains userId is refused with code 138, which stops a key from being
            // named its own revoker.
            if ((this.Current.ContainsUserId(userId) == true))
            {
                throw new ConnectionException(138, "You cannot appoint a key as its own designated revoker.");
            }
            byte hashAlgorithm = PgpUtil.HashAlgorithmId(this.keySettings.TargetRef.GetText());
            if ((this.keySettings.Completed == true))
            {
                byte selected = PgpUtil.ChooseHashAlgorithm(this.Current.GetName(), this.Current.GetValidityDays(), hashAlgorithm);
                if ((selected != hashAlgorithm))
                {
                    hashAlgorithm = selected;
                    message.Set("Auto change signature hash algorithm to \"");
                    message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                    message.Append("\"");
                    this.Remove(message.GetText());
                }
            }
            if ((PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashAlgorithm) == false))
            {
                message.Set("Unsupported hash: ");
                message.Append(PgpUtil.HashAlgorithmName(hashAlgorithm));
                message.Append(".");
                throw new ConnectionException(126, message.GetText());
            }
            // Only a keyring lookup is needed, because the revoker does not have to hold a secret
            // key.
            PgpKey revoker = this.Lookup(userId);
            if ((revoker == null))
            {
                throw new ConnectionException(114, "Revoker public key is not found.");
            }
            this.Activate("Revoker key:");
            this.Apply(revoker, true, true);
            // The false argument is passed unchanged to AddRevoker.
            this.Current.AddRevoker(revoker, false, hashAlgorithm);
            this.Activate("Current key:");
            this.Apply(this.Current, true, true);
            this.Remove("The revoker is added to current key");
        }

        /// <summary>
        /// Empties the keyring, current key, stored path, output and last certificate. The option
        /// settings are not reset, because InitDefaults is not called here.
        /// </summary>
        private void ResetCore()
        {
            this.Remove("Resetting");
            this.SetCurrentKey(null);
            this.Primary.Reset();
            this.Transport.ClearKeys();
            this.output.Reset();
            this.keySettings.SourceRef.Reset();
            this.Remove("Finished reset");
        }

        /// <summary>
        /// Default settings applied once in the constructor: SHA1 signature hash, CAST5 key
        /// encryption, RSA with 1024-bit keys, key usage 15, 365 days of validity, log level 1,
        /// import-all and hash auto-select on, and the two default ring file names.
        /// </summary>
        private void InitDefaults()
        {
            this.keySettings.TargetRef.Set("SHA1");
            this.Secondary.Set("CAST5");
            this.Backup.Set("RSA");
            this.Primary.Reset();
            this.output.Reset();
            this.keySettings.SourceRef.Reset();
            this.keySettings.ProxyRef.Set("pubring.gpg");
            this.Pending.Set("secring.gpg");
            this.keySettings.CurrentHop = 1024;
            this.subkeyLength = 0;
            this.keySettings.LastHop = 15;
            this.keySettings.Attempts = 365;
            // Level 1 means only Remove messages and errors are logged until the LogLevel option
            // is raised.
            this.RetryCount = 1;
            this.IsReady = true;
            this.keySettings.Completed = true;
            this.keySettings.Result = 0;
            this.revocationReason.Reset();
        }

        /// <summary>
        /// Writes a header and the formatted keyring into target, then a second header and the
        /// formatted current key when Current is not null.
        /// </summary>
        private void DumpState(TextBuffer2 target)
        {
            target.Append("=Keyring====================\r\n");
            target.Append(EdiHelpers.FormatAsString<object>(this.Transport, 'ǧ', 417));
            if ((this.Current == null))
            {
                return;
            }
            target.Append("=Key====================\r\n");
            target.Append(EdiHelpers.FormatAsString<object>(this.Current, '\u0095', 211));
        }

        /// <summary>
        /// Adds one line to output, with the fields joined by a tab and ended with
        /// SessionBase.NewLine. An empty list adds nothing, not even a blank line. For a
        /// three-field list, two tabs are written.
        /// </summary>
        private void AppendRecord(StringList fields)
        {
            if ((fields.S() <= 0))
            {
                return;
            }
            for (int index = 0; index < fields.S(); index++)
            {
                this.output.b(fields.G(index), fields.T(index));
                if ((index < (fields.S() - 1)))
                {
                    this.output.Append('\t');
                }
            }
            this.output.Append(SessionBase.NewLine);
        }

        /// <summary>
        /// Writes the buffer's bytes to fileName. An IOException while opening or writing is
        /// wrapped in a ConnectionException so that Execute reports it. An IOException while
        /// closing is ignored, and the stream is closed in both outcomes.
        /// </summary>
        private void WriteFile(string fileName, TextBuffer2 data)
        {
            FileWriteStream stream = null;
            try
            {
                try
                {
                    stream = new FileWriteStream(fileName);
                    stream.WriteBlock(data.ToArray(), 0, data.GetLength());
                }
                catch (System.IO.IOException ex)
                {
                    throw new ConnectionException(ex);
                }
            }
            finally
            {
                if ((stream != null))
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The result is cast with a hard cast, so a keyring entry that is not a PgpKey throws
        /// InvalidCastException instead of giving null.
        /// </summary>
        public override PgpKey Lookup(string userId)
        {
            return ((PgpKey)(this.Transport.FindKey(userId)));
        }

        /// <summary>
        /// Makes the key found by userId current. When no key matches, it reports code 114 itself
        /// and then throws, and Current stays unchanged.
        /// </summary>
        public override void Unregister(string userId)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Changing current key to \"");
            message.Append(userId);
            message.Append("\"");
            this.Remove(message.GetText());
            PgpKey key = this.Transport.FindKey(userId) as PgpKey;
            if ((key == null))
            {
                this.ReportError(114, PgpUtil.PacketErrorText(114));
                throw new ConnectionException(114, PgpUtil.PacketErrorText(114));
            }
            this.Remove("Finished changing key");
            this.SetCurrentKey(key);
        }

        /// <summary>
        /// Forwards a key's passphrase request to the log and the Handler without adding a record
        /// to output.
        /// </summary>
        public override void DerivePassphraseKey(string userId, string keyId, string[] passphrases)
        {
            this.ReportPassphraseRequest(userId, keyId, passphrases);
        }

        /// <summary>
        /// Passes a subkey found while a key reports itself to ReportSubkey, which logs it, calls
        /// the Handler and adds a record.
        /// </summary>
        public override void Configure(string keyId, string fingerprint, string algorithm, int keyLength, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
        {
            this.ReportSubkey(keyId, fingerprint, algorithm, keyLength, keyFlags, usage, creationTime, expirationTime, revoked);
        }

        /// <summary>
        /// Passes a signature found while a key reports itself to ReportSignature.
        /// </summary>
        public override void SendRequest(string userId, string issuerKeyId, string issuerUserId, string algorithm, string hashAlgorithm, string creationTime, int signatureClass, int validity)
        {
            this.ReportSignature(userId, issuerKeyId, issuerUserId, algorithm, hashAlgorithm, creationTime, signatureClass, validity);
        }

        /// <summary>
        /// Sends a message to FireLog only at log level 1 or above. Setting RetryCount to 0
        /// silences these messages and the error lines from ReportError.
        /// </summary>
        public override void Remove(string message)
        {
            if ((this.RetryCount < 1))
            {
                return;
            }
            this.FireLog(message);
        }

        /// <summary>
        /// Sends a message only at log level 2 or above.
        /// </summary>
        public override void Activate(string message)
        {
            if ((this.RetryCount < 2))
            {
                return;
            }
            this.FireLog(message);
        }

        /// <summary>
        /// Sends a message only at log level 3 or above.
        /// </summary>
        public override void Deactivate(string message)
        {
            if ((this.RetryCount < 3))
            {
                return;
            }
            this.FireLog(message);
        }

        /// <summary>
        /// At level 2 or above, writes the packets' subpackets as text and logs it. Detailed output
        /// is asked for only at level 3.
        /// </summary>
        public override void Dispatch(ElementList packets)
        {
            if ((this.RetryCount < 2))
            {
                return;
            }
            TextBuffer2 text = new TextBuffer2();
            PgpPacket.WriteSubpackets(text, packets, (this.RetryCount >= 3));
            this.FireLog(text.GetText());
        }

        public override void Dispatch(PgpPacket packet)
        {
            if ((this.RetryCount < 2))
            {
                return;
            }
            // Level 3 logs the packet through EdiHelpers.FormatAsString, while level 2 logs the
            // shorter packet.Describe text.
            this.FireLog((this.RetryCount >= 3) ? EdiHelpers.FormatAsString<object>(packet, 'ʠ', 742) : packet.Describe());
        }

        /// <summary>
        /// Logs the key's formatted text at level 2 or above, passing true for the detailed format
        /// at level 3. ListKeysCore and the other operations call this after their changes.
        /// </summary>
        public override void Apply(PgpKey key, bool showUserIds, bool showSubkeys)
        {
            if ((this.RetryCount < 2))
            {
                return;
            }
            this.FireLog(key.FormatKey((this.RetryCount >= 3), showUserIds, showSubkeys));
        }

        /// <summary>
        /// Logs a signature description at level 2, calls the Handler with the trimmed issuer key
        /// id, and adds an eight-field record to output.
        /// </summary>
        protected internal void ReportSignature(string userId, string issuerKeyId, string issuerUserId, string algorithm, string hashAlgorithm, string creationTime, int signatureClass, int validity)
        {
            TextBuffer2 keyId = new TextBuffer2();
            StringList fields = new StringList();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Found signature info. User id is \"");
            message.Append(userId);
            message.Append("\", issuer key id is \"");
            message.Append(issuerKeyId);
            message.Append("\", issuer user id is \"");
            message.Append(issuerUserId);
            message.Append("\", public key algorithm is \"");
            message.Append(algorithm);
            message.Append("\", hash algorithm is \"");
            message.Append(hashAlgorithm);
            message.Append("\", creation time is \"");
            message.Append(creationTime);
            message.Append("\", signature class is \"");
            // Only signature classes 16 to 19 get a name. Any other value leaves the quoted class
            // text empty, while the raw number still goes into the record.
            switch (signatureClass)
            {
                case 16:
                    message.Append("Generic Signature");
                    break;
                case 17:
                    message.Append("Personal Signature");
                    break;
                case 18:
                    message.Append("Casual Signature");
                    break;
                case 19:
                    message.Append("Positive Signature (self-signed)");
                    break;
            }
            message.Append("\", validity status is \"");
            // Validity 1, 2 and 3 are named. Any other value gives empty quotes in the log but
            // stays in the record.
            switch (validity)
            {
                case 1:
                    message.Append("Invalid");
                    break;
                case 2:
                    message.Append("Valid");
                    break;
                case 3:
                    message.Append("Unknown (the issuer\'s public key could not be found)");
                    break;
            }
            message.Append("\"");
            this.Activate(message.GetText());
            // The log line shows the key id as received, while the Handler and the record get the
            // trimmed copy.
            keyId.Set(issuerKeyId);
            PgpUtil.Trim(keyId);
            this.FireSignature(userId, keyId.GetText(), issuerUserId, algorithm, hashAlgorithm, creationTime, signatureClass, validity);
            // Record field order: user id, issuer key id, issuer user id, algorithm, hash
            // algorithm, creation time, signature class and validity.
            fields.q(userId);
            fields.q(keyId.GetText());
            fields.q(issuerUserId);
            fields.q(algorithm);
            fields.q(hashAlgorithm);
            fields.q(creationTime);
            fields.y(signatureClass);
            fields.y(validity);
            this.AppendRecord(fields);
        }

        /// <summary>
        /// Logs a found key at level 2, calls the Handler, and adds a six-field record: user id,
        /// trimmed key id, fingerprint, "True" or "False" for the secret part, algorithm and key
        /// length.
        /// </summary>
        public void ReportKey(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength)
        {
            TextBuffer2 formattedKeyId = new TextBuffer2();
            StringList fields = new StringList();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Found a key.  User id is \"");
            message.Append(userId);
            message.Append("\", key id is \"");
            message.Append(keyId);
            message.Append("\", fingerprint is \"");
            message.Append(fingerprint);
            message.Append("\", ");
            message.Append(((hasSecretKey == true) ? "has" : "no"));
            message.Append(" secret key, public key algorithm is \"");
            message.Append(algorithm);
            message.Append("\", key length is \"");
            message.v(keyLength);
            message.Append("\"");
            this.Activate(message.GetText());
            formattedKeyId.Set(keyId);
            PgpUtil.Trim(formattedKeyId);
            this.FireKey(userId, formattedKeyId.GetText(), fingerprint, hasSecretKey, algorithm, keyLength);
            fields.q(userId);
            fields.q(formattedKeyId.GetText());
            fields.q(fingerprint);
            fields.q(((hasSecretKey == true) ? "True" : "False"));
            fields.q(algorithm);
            fields.y(keyLength);
            this.AppendRecord(fields);
        }

        /// <summary>
        /// Logs the key named in a passphrase request at level 2 and passes the passphrase array to
        /// the Handler with the trimmed key id. Unlike the other Report methods, it adds no record.
        /// </summary>
        public void ReportPassphraseRequest(string userId, string keyId, string[] passphrases)
        {
            TextBuffer2 formattedKeyId = new TextBuffer2();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Trying passphrase for key(");
            message.Append(userId);
            message.Append(", id=");
            message.Append(keyId);
            message.Append(")");
            this.Activate(message.GetText());
            formattedKeyId.Set(keyId);
            PgpUtil.Trim(formattedKeyId);
            this.FirePassphrase(userId, formattedKeyId.GetText(), passphrases);
        }

        /// <summary>
        /// Logs a subkey at level 2, calls the Handler, and adds an eight-field record. The record
        /// leaves out usage, which still appears in the log line and in the Handler call.
        /// </summary>
        public void ReportSubkey(string keyId, string fingerprint, string algorithm, int keyLength, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
        {
            TextBuffer2 formattedKeyId = new TextBuffer2();
            StringList fields = new StringList();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Found a subkey. Key id is \"");
            message.Append(keyId);
            message.Append("\", fingerprint is \"");
            message.Append(fingerprint);
            message.Append("\", public key algorithm is \"");
            message.Append(algorithm);
            message.Append("\", key length is \"");
            message.v(keyLength);
            message.Append("\", key flags is \"");
            message.v(keyFlags);
            message.Append("\", key usage is \"");
            message.Append(usage);
            message.Append("\", creation time is \"");
            message.Append(creationTime);
            message.Append("\", expiration time is \"");
            message.Append(expirationTime);
            message.Append("\", revoked is \"");
            message.Append(((revoked == true) ? "True" : "False"));
            message.Append("\"");
            this.Activate(message.GetText());
            formattedKeyId.Set(keyId);
            PgpUtil.Trim(formattedKeyId);
            this.FireSubkey(formattedKeyId.GetText(), fingerprint, algorithm, keyLength, keyFlags, usage, creationTime, expirationTime, revoked);
            fields.q(formattedKeyId.GetText());
            fields.q(fingerprint);
            fields.q(algorithm);
            fields.y(keyLength);
            fields.y(keyFlags);
            fields.q(creationTime);
            fields.q(expirationTime);
            fields.q(((revoked == true) ? "True" : "False"));
            this.AppendRecord(fields);
        }

        /// <summary>
        /// Logs the error as "Error[code]: description" at level 1, then forwards code and
        /// description through OnResult. Execute and Unregister both use it before throwing.
        /// </summary>
        public void ReportError(int code, string description)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Error[");
            message.v(code);
            message.Append("]: ");
            message.Append(description);
            this.Remove(message.GetText());
            this.OnResult(code, description);
        }

        /// <summary>
        /// Does nothing when no IRemoteCommands was given to the constructor.
        /// </summary>
        public override void OnResult(int code, string description)
        {
            if ((this.Handler == null))
            {
                return;
            }
            this.Handler.NY(code, description);
        }

        /// <summary>
        /// This method and the Fire methods below each pass their arguments unchanged to one
        /// Handler member, and each returns quietly when Handler is null.
        /// </summary>
        public void FireSignature(string userId, string issuerKeyId, string issuerUserId, string algorithm, string hashAlgorithm, string creationTime, int signatureClass, int validity)
        {
            if ((this.Handler == null))
            {
                return;
            }
            this.Handler.C(userId, issuerKeyId, issuerUserId, algorithm, hashAlgorithm, creationTime, signatureClass, validity);
        }

        public void FireKey(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength)
        {
            if ((this.Handler == null))
            {
                return;
            }
            this.Handler.uu(userId, keyId, fingerprint, hasSecretKey, algorithm, keyLength);
        }

        public void FirePassphrase(string userId, string keyId, string[] passphrases)
        {
            if ((this.Handler == null))
            {
                return;
            }
            this.Handler.Yp(userId, keyId, passphrases);
        }

        public void FireSubkey(string keyId, string fingerprint, string algorithm, int keyLength, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
        {
            if ((this.Handler == null))
            {
                return;
            }
            this.Handler.s(keyId, fingerprint, algorithm, keyLength, keyFlags, usage, creationTime, expirationTime, revoked);
        }

        /// <summary>
        /// The log level filter is applied by the callers, so every message that reaches this
        /// method goes to the Handler when one is set.
        /// </summary>
        public void FireLog(string message)
        {
            if ((this.Handler == null))
            {
                return;
            }
            this.Handler.Md(message);
        }
    }
}
