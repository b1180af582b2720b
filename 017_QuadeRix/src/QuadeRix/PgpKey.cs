/*
 * Wraps one OpenPGP-style key as a pair of PgpKey3 packets: a public one kept in state.sender and
 * a secret one kept in state.receiver. Keys are loaded from keyring files or bytes through a
 * Keyring that is made fresh for each load. The wanted user id is looked up, and the found key's
 * packets are adopted by reference. Accessors read from the packet chosen by GetCurrentKey.
 * Operations that change or use the key follow one order: RefreshKeys first, then a passphrase
 * from WriteProtectedSecret, then the work on the secret packet, then the same work on the public
 * packet. An optional RsaKeyExporter monitor gets status text and report callbacks, and the
 * abstract PgpKeyBase lets the passphrase be derived instead of used as stored.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    /// <summary>
    /// IsEmpty is true exactly when neither packet is set. Most accessors check it first, because
    /// GetCurrentKey throws error 508 when both packets are null.
    /// </summary>
    internal sealed class PgpKey : QuadeRix.EdiNodeBase
    {
        /// <summary>
        /// Replaced by CreateKeyring on every load or import, and set to null by Clear. LookupKey
        /// throws while it is null; FindKeyById returns null instead.
        /// </summary>
        private QuadeRix.Keyring keyring;
        /// <summary>
        /// Receives status text through Remove, report rows through Configure and SendRequest, and
        /// is asked first when an issuer key is looked up. CreateKeyring also hands it to each new
        /// keyring.
        /// </summary>
        private RsaKeyExporter monitor;

        /// <summary>
        /// Used only by FormatKey, which resets it at the start of each call.
        /// </summary>
        private QuadeRix.TextBuffer2 outputBuffer;
        /// <summary>
        /// sender holds the public packet, receiver the secret packet, label the stored passphrase,
        /// note the user id of the last lookup, and timeInfo the optional passphrase-derivation
        /// hook.
        /// </summary>
        private QuadeRix.DeliveryHeaderDocument.HeaderState state;

        /// <summary>
        /// Builds an empty key whose packets, keyring, monitor and hook are all null, so IsEmpty
        /// returns true. CreateKey starts from this state.
        /// </summary>
        public PgpKey()
        {
            this.state = new QuadeRix.DeliveryHeaderDocument.HeaderState();
            this.state.label = new QuadeRix.TextBuffer2();
            this.state.note = new QuadeRix.TextBuffer2();
            this.outputBuffer = new QuadeRix.TextBuffer2();
            this.state.sender = null;
            this.state.receiver = null;
            this.keyring = null;
            this.monitor = null;
            this.state.timeInfo = null;
        }

        /// <summary>
        /// The single string is used as the ring directory, not as a file. The call goes through
        /// the (string, string) constructor with the "*" user id, so the default pubring.gpg and
        /// secring.gpg names are loaded.
        /// </summary>
        public PgpKey(string pRingFileName) : this(pRingFileName, "*")
        {
        }

        /// <summary>
        /// Imports the whole array with the "*" user id.
        /// </summary>
        public PgpKey(byte[] pRingFile) : this(pRingFile, "*")
        {
        }

        /// <summary>
        /// The buffers must exist before LoadKeyringFiles runs, because it writes the user id into
        /// state.note first.
        /// </summary>
        public PgpKey(string pRingDirectory, string pUid)
        {
            this.state = new QuadeRix.DeliveryHeaderDocument.HeaderState();
            this.state.label = new QuadeRix.TextBuffer2();
            this.state.note = new QuadeRix.TextBuffer2();
            this.outputBuffer = new QuadeRix.TextBuffer2();
            this.LoadKeyringFiles(pRingDirectory, "pubring.gpg", "secring.gpg", pUid);
        }

        public PgpKey(string pRingDirectory, string pPublicRingFile, string pSecretRingFile, string pUid)
        {
            this.state = new QuadeRix.DeliveryHeaderDocument.HeaderState();
            this.state.label = new QuadeRix.TextBuffer2();
            this.state.note = new QuadeRix.TextBuffer2();
            this.outputBuffer = new QuadeRix.TextBuffer2();
            this.LoadKeyringFiles(pRingDirectory, pPublicRingFile, pSecretRingFile, pUid);
        }

        /// <summary>
        /// key must be non-null, since its Length is read here. The whole array is passed to
        /// ImportKeyData.
        /// </summary>
        public PgpKey(byte[] key, string pUid)
        {
            this.state = new QuadeRix.DeliveryHeaderDocument.HeaderState();
            this.state.label = new QuadeRix.TextBuffer2();
            this.state.note = new QuadeRix.TextBuffer2();
            this.outputBuffer = new QuadeRix.TextBuffer2();
            this.ImportKeyData(key, key.Length, pUid);
        }

        /// <summary>
        /// Each call replaces any earlier keyring, reads both ring files, and adopts the packets of
        /// the key that matches pUid. Any packets set before the call are overwritten.
        /// </summary>
        public void LoadKeyringFiles(string pRingDirectory, string pPublicRingFile, string pSecretRingFile, string pUid)
        {
            this.state.note.Set(pUid);
            this.CreateKeyring();
            this.ReadKeyring(pRingDirectory, pPublicRingFile, pSecretRingFile);
            QuadeRix.EdiNodeBase tmp = this.LookupKey(pUid);
            if (tmp == null)
            {
                // Error 114 is raised when the keyring holds no key for pUid. In that case the
                // packets stay as they were before the call.
                throw new QuadeRix.ConnectionException(114, QuadeRix.PgpUtil.PacketErrorText(114));
            }

            // Only references are assigned, so this object and the found key share the same
            // PgpKey3 instances, and later changes made through either one are seen by both.
            this.CopyKeysFrom(tmp as QuadeRix.PgpKey);
        }

        /// <summary>
        /// Follows the same steps as LoadKeyringFiles, but the keyring reads keyLength bytes from
        /// key instead of reading files.
        /// </summary>
        public void ImportKeyData(byte[] key, int keyLength, string pUid)
        {
            this.state.note.Set(pUid);
            this.CreateKeyring();
            this.ReadKeyringBytes(key, keyLength);
            QuadeRix.EdiNodeBase tmp = this.LookupKey(pUid);
            if ((tmp as QuadeRix.PgpKey) == null)
            {
                throw new QuadeRix.ConnectionException(114, QuadeRix.PgpUtil.PacketErrorText(114));
            }

            this.CopyKeysFrom((QuadeRix.PgpKey)tmp);
        }

        /// <summary>
        /// Returns the user id stored by the last load, import or ImportUserId. It is not any data
        /// taken from the key itself.
        /// </summary>
        public string GetRawText()
        {
            object res = this.state.note.GetText();
            return res as string;
        }

        /// <summary>
        /// Like the other Get*Text methods, this writes into a fresh buffer and returns its text.
        /// On an empty key the writer adds nothing, so the result is the text of an untouched
        /// buffer.
        /// </summary>
        public string ExportPublicText()
        {
            QuadeRix.TextBuffer2 uid = new QuadeRix.TextBuffer2();
            this.WritePublicKey(uid);
            object res = uid.GetText();
            if (res == null)
            {
                return null;
            }

            return res as string;
        }

        /// <summary>
        /// Writes nothing on an empty key. Otherwise it uses the packet chosen by
        /// GetCurrentKey(true), so a secret packet is used whenever one is present.
        /// </summary>
        public void WritePublicKey(QuadeRix.TextBuffer2 uid)
        {
            if (this.IsEmpty())
            {
                return;
            }

            this.GetCurrentKey(true).WriteCreationTime(uid);
        }

        public string GetSecretKeyText()
        {
            QuadeRix.TextBuffer2 res = new QuadeRix.TextBuffer2();
            this.WriteSecretKey(res);
            object text = res.GetText();
            return text as string;
        }

        /// <summary>
        /// Follows the same pattern as WritePublicKey and also prefers the secret packet. The text
        /// written is the one the packet's WriteFingerprint produces.
        /// </summary>
        public void WriteSecretKey(QuadeRix.TextBuffer2 name)
        {
            if (this.IsEmpty())
            {
                return;
            }

            this.GetCurrentKey(true).WriteFingerprint(name);
        }

        public string GetKeyIdText()
        {
            QuadeRix.TextBuffer2 email = new QuadeRix.TextBuffer2();
            this.WriteKeyId(email);
            object res = email.GetText();
            if (res == null)
            {
                return null;
            }

            return res as string;
        }

        /// <summary>
        /// Also prefers the secret packet and writes nothing on an empty key.
        /// </summary>
        public void WriteKeyId(QuadeRix.TextBuffer2 email)
        {
            if (this.IsEmpty())
            {
                return;
            }

            this.GetCurrentKey(true).WriteKeyId(email);
        }

        public string GetHashText()
        {
            QuadeRix.TextBuffer2 comment = new QuadeRix.TextBuffer2();
            this.WriteHash(comment);
            object res = comment.GetText();
            if (res == null)
            {
                return null;
            }

            return res as string;
        }

        /// <summary>
        /// The revoker-id text is built in a scratch buffer and trimmed by PgpUtil.Trim before it
        /// is added to comment. Text already in comment is never trimmed. FormatKey uses this for
        /// its header line, and WriteProtectedSecret uses it as an input to derivation.
        /// </summary>
        public void WriteHash(QuadeRix.TextBuffer2 comment)
        {
            if (this.IsEmpty())
            {
                return;
            }

            QuadeRix.TextBuffer2 buf = new QuadeRix.TextBuffer2();
            this.GetCurrentKey(true).WriteRevokerId(buf);
            QuadeRix.PgpUtil.Trim(buf);
            comment.b(buf.GetText(), buf.GetLength());
        }

        /// <summary>
        /// Returns the passphrase stored through SetKeyIdentity or CreateKey. WriteProtectedSecret
        /// reads it for every operation that needs the secret key.
        /// </summary>
        public string GetKeyIdentity()
        {
            object res = this.state.label.GetText();
            return (string)res;
        }

        /// <summary>
        /// Only the stored text changes; the secret packet is not touched until
        /// WriteProtectedSecret or TryUnlock runs.
        /// </summary>
        public void SetKeyIdentity(string passphrase)
        {
            this.state.label.Set(passphrase);
        }

        public string GetOwnerText()
        {
            QuadeRix.TextBuffer2 data = new QuadeRix.TextBuffer2();
            this.WriteOwner(data);
            object res = data.GetText();
            return (string)res;
        }

        public void WriteOwner(QuadeRix.TextBuffer2 data)
        {
            if (this.IsEmpty())
            {
                return;
            }

            this.GetCurrentKey(true).WriteUserIds(data);
        }

        /// <summary>
        /// Returns an empty string rather than throwing when both packets are missing.
        /// </summary>
        public string GetName()
        {
            string res;
            if (this.IsEmpty())
            {
                res = "";
            }
            else
            {
                res = this.GetCurrentKey(true).GetUserIdText();
            }
            return res;
        }

        /// <summary>
        /// Returns 0 for an empty key; otherwise it reads the secret-preferred packet.
        /// </summary>
        public int GetFrameworkLabel()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            int ID = this.GetCurrentKey(true).GetOsMajorVersion();
            return ID;
        }

        /// <summary>
        /// Like GetFrameworkLabel, returns 0 when empty and otherwise reads the secret-preferred
        /// packet.
        /// </summary>
        public int GetValidityDays()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            int ID = this.GetCurrentKey(true).GetKeyByteSize();
            return ID;
        }

        /// <summary>
        /// Checks only state.receiver. It may become true through CreateKey, a load or
        /// SetSecretPacket.
        /// </summary>
        public bool HasSecretKey()
        {
            bool res = this.state.receiver != null;
            return res;
        }

        /// <summary>
        /// Note that GetPublicPacket fills state.sender when only a secret packet exists, so this
        /// result can change from false to true after that call.
        /// </summary>
        public bool HasPublicKey()
        {
            bool res = this.state.sender != null;
            return res;
        }

        /// <summary>
        /// SetRevocationKey accepts an argument key only when this returns true and a public packet
        /// is present.
        /// </summary>
        public bool IsRevocationCert()
        {
            return this.state.sender != null && this.state.sender.IsPublicUnrevoked();
        }

        public string GetTrustText()
        {
            QuadeRix.TextBuffer2 alg = new QuadeRix.TextBuffer2();
            this.WriteTrust(alg);
            object res = alg.GetText();
            return res as string;
        }

        /// <summary>
        /// The flag text is built from GetTrustLevel, so it reflects the secret packet when one
        /// exists.
        /// </summary>
        public void WriteTrust(QuadeRix.TextBuffer2 alg)
        {
            if (this.IsEmpty())
            {
                return;
            }

            QuadeRix.PgpUtil.AddKeyFlags(this.GetTrustLevel(), alg);
        }

        public int GetTrustLevel()
        {
            if (this.IsEmpty())
            {
                return 0;
            }

            int alg = this.GetCurrentKey(true).GetSubkeyFlags();
            return alg;
        }

        /// <summary>
        /// GetCurrentKey(false) prefers the public packet and falls back to the secret one. For a
        /// key holding both packets, this method and GetTrustLevel therefore read different
        /// packets.
        /// </summary>
        public int GetSecretKeyFlags()
        {
            if (this.IsEmpty())
            {
                return 0;
            }

            int size = this.GetCurrentKey(false).GetUserIdFlags();
            return size;
        }

        public string GetFingerprintHex()
        {
            QuadeRix.TextBuffer2 cert = new QuadeRix.TextBuffer2();
            this.WriteFingerprint(cert);
            object res = cert.GetText();
            if (res == null)
            {
                return null;
            }

            return res as string;
        }

        /// <summary>
        /// This is the text that identifies the key elsewhere: ReportSignatures sends it, and
        /// WriteProtectedSecret passes it to the derivation hook.
        /// </summary>
        public void WriteFingerprint(QuadeRix.TextBuffer2 cert)
        {
            if (this.IsEmpty())
            {
                return;
            }

            this.GetCurrentKey(true).WriteUserIdList(cert);
        }

        /// <summary>
        /// With a monitor set, the user id is only passed to monitor.Unregister, and the packets
        /// stay unchanged. Without a monitor, it reselects packets from the current keyring. With
        /// neither a monitor nor a keyring, the call does nothing.
        /// </summary>
        public void ImportUserId(string uid)
        {
            if (this.monitor != null)
            {
                this.monitor.Unregister(uid);
            }
            else if (this.keyring != null)
            {
                QuadeRix.EdiNodeBase tmp;
                this.state.note.Set(uid);

                tmp = this.LookupKey(uid);
                if ((tmp as QuadeRix.PgpKey) == null)
                {
                    throw new QuadeRix.ConnectionException(114, QuadeRix.PgpUtil.PacketErrorText(114));
                }

                this.CopyKeysFrom((QuadeRix.PgpKey)tmp);
            }
        }

        public string GetUserIdListing()
        {
            QuadeRix.TextBuffer2 hash = new QuadeRix.TextBuffer2();
            this.WriteUserIdListing(hash);
            object res = hash.GetText();
            return res as string;
        }

        /// <summary>
        /// Runs when either packet exists. GetPublicPacket builds the public packet from the secret
        /// one if needed, so a secret-only key gets a public packet as a side effect. The ring
        /// bytes are then armored with the final argument 1.
        /// </summary>
        public void WriteUserIdListing(QuadeRix.TextBuffer2 hash)
        {
            if (!this.HasPublicKey() && !this.HasSecretKey())
            {
                return;
            }

            QuadeRix.TextBuffer2 temp = new QuadeRix.TextBuffer2();
            QuadeRix.PgpKey3.WriteKeyRing(this.GetPublicPacket(), temp);
            QuadeRix.PgpArmorCodec.ArmorBytes(hash, temp.ToArray(), temp.GetLength(), 1);
        }

        public string GetSignatureListing()
        {
            QuadeRix.TextBuffer2 res = new QuadeRix.TextBuffer2();
            this.WriteSignatureListing(res);
            object text = res.GetText();
            return text as string;
        }

        /// <summary>
        /// Requires the secret packet. It differs from WriteUserIdListing only in the packet it
        /// serializes and in passing 2 to ArmorBytes.
        /// </summary>
        public void WriteSignatureListing(QuadeRix.TextBuffer2 res)
        {
            if (!this.HasSecretKey())
            {
                return;
            }
            QuadeRix.TextBuffer2 tmpRes = new QuadeRix.TextBuffer2();
            QuadeRix.PgpKey3.WriteKeyRing(this.GetSecretPacket(), tmpRes);
            QuadeRix.PgpArmorCodec.ArmorBytes(res, tmpRes.ToArray(), tmpRes.GetLength(), 2);
        }

        public byte[] GetSignatureBytes()
        {
            QuadeRix.TextBuffer2 fpr = new QuadeRix.TextBuffer2();
            this.WriteSignatures(fpr);
            object res = fpr.ToArray();
            return (byte[])res;
        }

        /// <summary>
        /// Collects from the public packet and then from the secret packet, each with its own pair
        /// of constants. Nothing is written when neither packet adds anything to the list.
        /// </summary>
        public void WriteSignatures(QuadeRix.TextBuffer2 res)
        {
            QuadeRix.ElementList fprList = new QuadeRix.ElementList();
            if (this.HasPublicKey())
            {
                QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(fprList, this.GetPublicPacket(), 366, 267);
            }

            if (this.HasSecretKey())
            {
                QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(fprList, this.GetSecretPacket(), 271, 362);
            }

            if (fprList.GetCount() <= 0)
            {
                return;
            }

            QuadeRix.PgpKey3.WriteKeyRings(fprList, res);
        }

        /// <summary>
        /// data must be non-null, because its Length is read before ImportBytesRange makes its null
        /// check.
        /// </summary>
        public void ImportAllBytes(byte[] data)
        {
            this.ImportBytesRange(data, 0, data.Length);
        }

        /// <summary>
        /// A null array or a non-positive amt returns silently and keeps the current packets.
        /// Otherwise amt bytes starting at offset are sliced out and imported, and the first key
        /// matching "*" is adopted. For example, offset 10 and amt 50 import the 50 bytes that
        /// start at index 10.
        /// </summary>
        public void ImportBytesRange(byte[] data, int offset, int amt)
        {
            QuadeRix.EdiNodeBase tmp;
            if (data == null || amt <= 0)
            {
                return;
            }

            this.state.note.Set("*");

            this.CreateKeyring();
            this.ReadKeyringBytes(QuadeRix.EncodingHelper.SliceBytes(data, offset, amt), amt);
            tmp = this.LookupKey("*");
            if ((tmp as QuadeRix.PgpKey) == null)
            {
                throw new QuadeRix.ConnectionException(114, QuadeRix.PgpUtil.PacketErrorText(114));
            }

            this.CopyKeysFrom(tmp as QuadeRix.PgpKey);
        }

        /// <summary>
        /// Has no IsEmpty guard, so on an empty key it throws error 508 from GetCurrentKey. The
        /// same holds for WriteSubkeyList, WriteUserIdList and HasValidSignature.
        /// </summary>
        public void WritePrimaryKey(QuadeRix.TextBuffer2 keyid)
        {
            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(true);
            tmp.WriteUserIdComment(keyid);
        }

        public void WriteSubkeyList(QuadeRix.TextBuffer2 keyid)
        {
            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(true);
            tmp.WriteUserIdTrust(keyid);
        }

        public void WriteUserIdList(QuadeRix.TextBuffer2 keyid)
        {
            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(true);
            tmp.WriteUserIdAttributes(keyid);
        }

        /// <summary>
        /// Reads the public-preferred packet and throws error 508 when the key is empty.
        /// </summary>
        public bool HasValidSignature()
        {
            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(false);
            bool res = tmp.HasRevocationSignature();
            return res;
        }

        public string GetExpiryText()
        {
            QuadeRix.TextBuffer2 fpr = new QuadeRix.TextBuffer2();
            this.WriteExpiry(fpr);
            object res = fpr.GetText();
            return res as string;
        }

        /// <summary>
        /// Returns early on an empty key; otherwise it reads the public-preferred packet.
        /// </summary>
        public void WriteExpiry(QuadeRix.TextBuffer2 fpr)
        {
            if (this.IsEmpty())
            {
                return;
            }

            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(false);
            tmp.WriteUserIdsJoined(fpr);
        }

        /// <summary>
        /// Returns 0 for an empty key, and otherwise reads the public-preferred packet.
        /// </summary>
        public int GetKeyBits()
        {
            int res;
            if (this.IsEmpty())
            {
                return 0;
            }

            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(false);
            res = tmp.GetRevokerAlgorithm();
            return res;
        }

        public string GetRevocationText()
        {
            QuadeRix.TextBuffer2 keyid = new QuadeRix.TextBuffer2();
            this.WriteRevocation(keyid);
            object res = keyid.GetText();
            return res as string;
        }

        /// <summary>
        /// Reads the public-preferred packet and writes nothing when the key is empty.
        /// </summary>
        public void WriteRevocation(QuadeRix.TextBuffer2 keyid)
        {
            if (this.IsEmpty())
            {
                return;
            }

            QuadeRix.PgpKey3 tmp = this.GetCurrentKey(false);
            tmp.WriteRevokerInfo(keyid);
        }

        public bool IsEmpty()
        {
            bool res = this.state.receiver == null && this.state.sender == null;
            return res;
        }

        /// <summary>
        /// Drops the packets, keyring, monitor, hook, passphrase and format buffer. state.note
        /// keeps the last user id.
        /// </summary>
        public void Clear()
        {
            this.state.sender = null;
            this.state.receiver = null;
            this.keyring = null;
            this.monitor = null;
            this.state.timeInfo = null;
            this.state.label.Reset();
            this.outputBuffer.Reset();
        }

        /// <summary>
        /// Like the other operations, it refreshes the packets before checking that the secret
        /// packet exists.
        /// </summary>
        public void SetPreferredCipher(byte UseridIndex, QuadeRix.DataWriter revSig)
        {
            this.RefreshKeys();

            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            this.GetSecretPacket().WriteSecretKeyTo(UseridIndex, revSig);
        }

        /// <summary>
        /// A null hash algorithm returns silently, before the secret-key check. The passphrase
        /// given to the packet comes from WriteProtectedSecret, so it may be the derived one.
        /// </summary>
        public void SignData(HashAlgorithm md, byte UseridIndex, QuadeRix.PgpVerifierKey certvoid)
        {
            this.RefreshKeys();

            if (md == null)
            {
                return;
            }

            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            this.WriteProtectedSecret(passphrase);
            this.GetSecretPacket().SignSecretKeyPacket(md, UseridIndex, passphrase.GetText(), certvoid);
        }

        /// <summary>
        /// A null certvoid or md gives false without checking for keys. A key that holds only a
        /// secret packet can still verify, because GetPublicPacket builds the public packet from
        /// it.
        /// </summary>
        public bool VerifyData(QuadeRix.PgpVerifierKey certvoid, string uid, HashAlgorithm md)
        {
            this.RefreshKeys();

            bool result;
            if (certvoid == null || md == null)
            {
                result = false;
            }
            else
            {
                if (!this.HasPublicKey() && !this.HasSecretKey())
                {
                    throw new QuadeRix.ConnectionException(114, "The public key is not available in the current key.");
                }

                result = this.GetPublicPacket().VerifySignature(certvoid, uid, md);
            }

            return result;
        }

        /// <summary>
        /// Unlike LookupKey, this returns null when no keyring has been loaded, instead of
        /// throwing.
        /// </summary>
        internal QuadeRix.PgpKey FindKeyById(string fpr)
        {
            QuadeRix.EdiNodeBase tmp;
            if (this.keyring == null)
            {
                tmp = null;
            }
            else
            {
                tmp = this.LookupKey(fpr);
            }

            return (QuadeRix.PgpKey)tmp;
        }

        /// <summary>
        /// A null writer returns before the secret-key check. The work is done by the secret packet
        /// with the passphrase from WriteProtectedSecret.
        /// </summary>
        internal void ApplyKeyFilter(QuadeRix.CipherWriter list)
        {
            this.RefreshKeys();

            if (list == null)
            {
                return;
            }

            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            this.WriteProtectedSecret(passphrase);

            this.GetSecretPacket().DecryptSecretKey(list, passphrase.GetText());
        }

        /// <summary>
        /// Needs only a public packet, or a secret one that GetPublicPacket can turn into a public
        /// packet.
        /// </summary>
        internal void ApplyPublicKeyFilter(QuadeRix.CipherWriter list)
        {
            this.RefreshKeys();

            if (list == null)
            {
                return;
            }

            if (!this.HasPublicKey() && !this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The public key is not available in the current key.");
            }

            this.GetPublicPacket().EncryptSecretKey(list);
        }

        /// <summary>
        /// The signing passphrase comes from revKey, the issuing key, and not from this key. revKey
        /// must hold a secret packet.
        /// </summary>
        internal void CertifyUserId(string pUid, QuadeRix.PgpKey revKey, byte certVoid)
        {
            this.RefreshKeys();

            if (!revKey.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the issuer key.");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            revKey.WriteProtectedSecret(passphrase);

            // Each packet this key holds is certified, so the public and secret packets stay
            // alike.
            if (this.HasPublicKey())
            {
                this.GetPublicPacket().CertifyUserIds(revKey.GetSecretPacket(), passphrase.GetText(), certVoid, pUid);
            }

            if (this.HasSecretKey())
            {
                this.GetSecretPacket().CertifyUserIds(revKey.GetSecretPacket(), passphrase.GetText(), certVoid, pUid);

                // A key that held only a secret packet gets a fresh public packet, which is passed
                // to the secret packet's CopyFrom.
                if (!this.HasPublicKey())
                {
                    this.SetPublicPacket(new QuadeRix.PgpKey3());
                    this.GetSecretPacket().CopyFrom(this.GetPublicPacket());
                }
            }
        }

        /// <summary>
        /// Needs a monitor; without one it throws error 508. For each entry in the secret-preferred
        /// packet's list it sends one Configure call, with the key flags, the creation date and the
        /// expiration text formatted from that entry.
        /// </summary>
        internal void ReportUserIds()
        {
            this.RefreshKeys();

            if (this.monitor == null)
            {
                throw new QuadeRix.ConnectionException(508, "No UserIdSetMonitor, should not happen!");
            }

            QuadeRix.TextBuffer2 sign_time = new QuadeRix.TextBuffer2();
            QuadeRix.TextBuffer2 fpr = new QuadeRix.TextBuffer2();
            QuadeRix.TextBuffer2 user_id = new QuadeRix.TextBuffer2();
            // The list is read from the packet's GetFrameworkLabel and cast to ElementList, and
            // each item is read as a PgpSubkey.
            QuadeRix.ElementList sigList = this.GetCurrentKey(true).GetFrameworkLabel() as QuadeRix.ElementList;
            for (int i = 0; i < sigList.GetCount(); i++)
            {
                QuadeRix.PgpSubkey sig = sigList.GetItem(i) as QuadeRix.PgpSubkey;
                long sigCreatedTime = sig.GetDotNetLabelText();
                // The three scratch buffers are reset on each pass, so every Configure call
                // carries only the current entry's text.
                sign_time.Reset();
                fpr.Reset();
                user_id.Reset();

                QuadeRix.PgpUtil.AddKeyFlags(sig.GetLookupText(), user_id);
                QuadeRix.PgpUtil.AddFormattedDate(sigCreatedTime, "dd-MMM-yyyy HH:mm:ss", sign_time);
                QuadeRix.PgpUtil.AddExpiration(sig.GetLookupText(), sigCreatedTime, fpr);
                this.monitor.Configure(
                            sig.GetKeyId(),
                            sig.GetFingerprint(),
                            QuadeRix.PgpUtil.PublicKeyAlgorithmName(sig.GetKeyAlgorithm()),
                            sig.GetKeyVersion(), sig.GetLookupText(), user_id.GetText(), sign_time.GetText(), fpr.GetText(),
                            sig.IsRevoked()
                        );
            }
        }

        /// <summary>
        /// Sends one SendRequest per revocation in the public-preferred packet. It then sends one
        /// per user id that carries a signature, and one per certification on each user id. Along
        /// the way it records verification results in those entries.
        /// </summary>
        internal void ReportSignatures()
        {
            this.RefreshKeys();

            if (this.monitor == null)
            {
                throw new QuadeRix.ConnectionException(508, "No UserIdSetMonitor, should not happen!");
            }

            QuadeRix.TextBuffer2 sign_time = new QuadeRix.TextBuffer2();
            QuadeRix.TextBuffer2 fpr = new QuadeRix.TextBuffer2();
            QuadeRix.TextBuffer2 user_id = new QuadeRix.TextBuffer2();
            QuadeRix.PgpKey3 userIdRing = this.GetCurrentKey(false);
            QuadeRix.ElementList revocations = userIdRing.GetRevocations();

            for (int i = 0; i < revocations.GetCount(); i++)
            {
                fpr.Reset();
                user_id.Reset();

                QuadeRix.PgpRevocation userIdKey = revocations.GetItem(i) as QuadeRix.PgpRevocation;
                // The issuer is first asked of the monitor. Only when that gives no PgpKey and a
                // keyring is loaded is the keyring searched.
                object rg = this.monitor.Lookup(userIdKey.GetIssuerKeyId());
                if (!(rg is PgpKey) && this.keyring != null)
                {
                    rg = this.LookupKey(userIdKey.GetIssuerKeyId());
                }

                // When the issuer is not found, the issuer key id stands in for the user id text
                // and the revocation state is set to 3.
                if ((rg as PgpKey) == null)
                {
                    user_id.Set(userIdKey.GetIssuerKeyId());
                    userIdKey.SetRevocationState(3);
                }
                else
                {
                    (rg as PgpKey).WriteFingerprint(fpr);
                    (rg as PgpKey).WriteKeyId(user_id);
                    // States 2 and 4 skip verification, so a revocation already marked 2 is not
                    // checked again. Otherwise a successful VerifyCertificate sets state 2 and a
                    // failed one sets state 1.
                    if (userIdKey.GetRevocationState() != 2 && userIdKey.GetRevocationState() != 4)
                    {
                        object cert = userIdKey.GetSignature();
                        object pvtKey = userIdKey.GetRevocationKey();
                        if (this.GetPublicPacket().VerifyCertificate((rg as PgpKey).GetPublicPacket(), cert as QuadeRix.PgpVerifierKey, pvtKey as QuadeRix.PgpPacket))
                        {
                            userIdKey.SetRevocationState(2);
                        }
                        else
                        {
                            userIdKey.SetRevocationState(1);
                        }
                    }
                }

                // The date text is built with the pattern dd-MMM-yyyy HH:mm:ss, the same pattern
                // used for every date in the reports.
                sign_time.Reset();
                QuadeRix.PgpUtil.AddFormattedDate(userIdKey.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", sign_time);

                this.WriteFingerprint(fpr);
                this.monitor.SendRequest(
                            fpr.GetText(), user_id.GetText(), fpr.GetText(), QuadeRix.PgpUtil.PublicKeyAlgorithmName(userIdKey.GetPublicKeyAlgorithm()),
                            QuadeRix.PgpUtil.HashAlgorithmName(userIdKey.GetHashAlgorithm()), sign_time.GetText(), userIdKey.GetSignatureType(), userIdKey.GetRevocationState()
                        );
            }

            // Each user id of the same packet is handled next, after all revocations have been
            // reported.
            QuadeRix.ElementList userIds = userIdRing.GetUserIds();
            for (int i = 0; i < userIds.GetCount(); i++)
            {
                QuadeRix.PgpKey2 uidEntry = userIds.GetItem(i) as QuadeRix.PgpKey2;
                object uidValue = uidEntry.GetUserId();
                string uidText = uidValue as string;
                // A signed user id is reported with this key's own WriteHash and WriteFingerprint
                // text and the fixed values 19 and 2.
                if (uidEntry.HasSignature())
                {
                    user_id.Reset();
                    this.WriteHash(user_id);
                    fpr.Reset();
                    this.WriteFingerprint(fpr);
                    sign_time.Reset();
                    QuadeRix.PgpUtil.AddFormattedDate(uidEntry.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", sign_time);
                    this.monitor.SendRequest(uidText, user_id.GetText(), fpr.GetText(), QuadeRix.PgpUtil.PublicKeyAlgorithmName(uidEntry.GetOsMajorVersion()), QuadeRix.PgpUtil.HashAlgorithmName(uidEntry.GetHashAlgorithm()), sign_time.GetText(), 19, 2);
                }

                // GetLookupText of the user id entry gives the number of certifications to walk.
                for (int j = 0; j < uidEntry.GetLookupText(); j++)
                {
                    // Only certifications whose trust is still 0 are looked up and verified. The
                    // result is stored back as 3 (issuer not found), 2 (verified) or 1 (failed),
                    // so a later call skips them.
                    if (uidEntry.GetCertificationTrust(j) == 0)
                    {
                        object tmp = this.monitor.Lookup(uidEntry.GetCertificationKeyId(j));
                        if (!(tmp is PgpKey) && this.keyring != null)
                        {
                            tmp = this.LookupKey(uidEntry.GetCertificationKeyId(j));
                        }

                        if ((tmp as PgpKey) == null)
                        {
                            uidEntry.SetCertificationTrust(j, 3);
                        }
                        else
                        {
                            object cert = uidEntry.GetCertification(j);
                            object pvtKey = uidEntry.GetFrameworkLabel();
                            if (this.GetPublicPacket().VerifyCertificate((tmp as PgpKey).GetPublicPacket(), cert as QuadeRix.PgpVerifierKey, pvtKey as QuadeRix.PgpPacket))
                            {
                                uidEntry.SetCertificationTrust(j, 2);
                            }
                            else
                            {
                                uidEntry.SetCertificationTrust(j, 1);
                            }

                            fpr.Reset();
                            (tmp as PgpKey).WriteFingerprint(fpr);
                            // The issuer's fingerprint text is stored on the certification and
                            // sent in place of a new lookup on later calls.
                            uidEntry.SetCertificationText(j, fpr.GetText());
                        }
                    }

                    sign_time.Reset();
                    QuadeRix.PgpUtil.AddFormattedDate(uidEntry.GetCertificationTime(j), "dd-MMM-yyyy HH:mm:ss", sign_time);
                    this.monitor.SendRequest(
                                uidText, uidEntry.GetCertificationKeyId(j), uidEntry.GetCertificationText(j),
                                QuadeRix.PgpUtil.PublicKeyAlgorithmName(uidEntry.GetCertificationPublicKeyAlgorithm(j)), QuadeRix.PgpUtil.HashAlgorithmName(uidEntry.GetCertificationHashAlgorithm(j)),
                                sign_time.GetText(), uidEntry.GetCertificationType(j), uidEntry.GetCertificationTrust(j)
                            );
                }
            }
        }

        /// <summary>
        /// The status message is sent before the secret-key check, so it still goes out when the
        /// method then throws error 114.
        /// </summary>
        internal void SetExpirationTime(int expireTime)
        {
            QuadeRix.TextBuffer2 reason = new QuadeRix.TextBuffer2();
            this.RefreshKeys();
            reason.Set("Changing expiration time to \"");
            reason.v(expireTime);
            reason.Append(" sec\"");
            this.NotifyStatus(reason.GetText());

            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            this.WriteProtectedSecret(passphrase);

            // The secret packet is passed as both the target and the signer.
            this.GetSecretPacket().CertifyTarget(this.GetSecretPacket(), passphrase.GetText(), expireTime);

            if (!this.HasPublicKey())
            {
                this.GetPublicPacket().CertifyTarget(this.GetSecretPacket(), passphrase.GetText(), expireTime);
            }
            else
            {
                this.SetPublicPacket(new QuadeRix.PgpKey3());
                this.GetSecretPacket().CopyFrom(this.GetPublicPacket());
            }

            this.NotifyStatus("The expiration time is changed");
        }

        /// <summary>
        /// Needs the secret packet, and the name must pass PgpUtil.IsUserId or error 121 is raised.
        /// The new entry is made on the secret packet first and then on the public one, or a fresh
        /// public packet is made when there is none.
        /// </summary>
        internal void AddUserId(string name, byte dhBits)
        {
            this.RefreshKeys();

            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            if (!QuadeRix.PgpUtil.IsUserId(name))
            {
                throw new QuadeRix.ConnectionException(121, QuadeRix.PgpUtil.PacketErrorText(121));
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            this.WriteProtectedSecret(passphrase);

            this.GetSecretPacket().AddSigningSubkey(this.GetSecretPacket(), passphrase.GetText(), dhBits, name);

            if (this.HasPublicKey())
            {
                this.GetPublicPacket().AddSigningSubkey(this.GetSecretPacket(), passphrase.GetText(), dhBits, name);
            }
            else
            {
                this.SetPublicPacket(new QuadeRix.PgpKey3());
                this.GetSecretPacket().CopyFrom(this.GetPublicPacket());
            }
        }

        /// <summary>
        /// The revoker is identified by the key-id text of pRevocationKey. That key is refreshed
        /// before its id is read.
        /// </summary>
        internal void AddRevoker(QuadeRix.PgpKey pRevocationKey, bool sensitive, byte revFlag)
        {
            QuadeRix.TextBuffer2 rfp = new QuadeRix.TextBuffer2();
            this.RefreshKeys();
            pRevocationKey.RefreshKeys();
            pRevocationKey.WriteKeyId(rfp);

            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            // The same revoker key id is rejected a second time with error 114.
            if (this.GetSecretPacket().IsRevokerPresent(rfp.GetText()))
            {
                throw new QuadeRix.ConnectionException(114, "This key has already been designated as a revoker");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            this.WriteProtectedSecret(passphrase);

            this.GetSecretPacket().AddRevoker(this.GetSecretPacket(), passphrase.GetText(), revFlag, rfp.GetText(), sensitive);

            if (this.HasPublicKey())
            {
                this.GetPublicPacket().AddRevoker(this.GetSecretPacket(), passphrase.GetText(), revFlag, rfp.GetText(), sensitive);
            }
            else
            {
                this.SetPublicPacket(new QuadeRix.PgpKey3());
                this.GetSecretPacket().CopyFrom(this.GetPublicPacket());
            }
        }

        /// <summary>
        /// The argument must hold a public packet and pass IsRevocationCert, or error 508 is
        /// raised. Its public packet is imported into each packet this key holds.
        /// </summary>
        internal void SetRevocationKey(QuadeRix.PgpKey key)
        {
            if (!key.IsRevocationCert() || !key.HasPublicKey())
            {
                throw new QuadeRix.ConnectionException(508, "Not revocation cert key, should not happen!");
            }

            if (this.HasPublicKey())
            {
                this.state.sender.ImportRevocation(key.GetPublicPacket());
            }

            if (this.HasSecretKey())
            {
                this.state.receiver.ImportRevocation(key.GetPublicPacket());
            }
        }

        /// <summary>
        /// The signing key must hold a secret packet and supplies the passphrase. Every packet of
        /// this key is passed through RevokeKey with the same arguments.
        /// </summary>
        internal void CertifySubkey(PgpKey key, string uid, byte certVoid, int dateFmt, string date)
        {
            this.RefreshKeys();
            key.RefreshKeys();

            if (!key.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            key.WriteProtectedSecret(passphrase);

            if (this.HasPublicKey())
            {
                this.GetPublicPacket().RevokeKey(key.GetSecretPacket(), passphrase.GetText(), uid, certVoid, dateFmt, date);
            }

            if (this.HasSecretKey())
            {
                this.GetSecretPacket().RevokeKey(key.GetSecretPacket(), passphrase.GetText(), uid, certVoid, dateFmt, date);

                if (!this.HasPublicKey())
                {
                    this.SetPublicPacket(new QuadeRix.PgpKey3());
                    this.GetSecretPacket().CopyFrom(this.GetPublicPacket());
                }
            }
        }

        /// <summary>
        /// The user id must be found by HasRevocationFor in one of the packets, or error 508 is
        /// raised. The output is written by the public packet, which GetPublicPacket builds when
        /// only a secret packet exists.
        /// </summary>
        internal void GenerateRevocationCert(string uid, QuadeRix.TextBuffer2 reason)
        {
            if (!this.ContainsSignatureUser(uid))
            {
                throw new QuadeRix.ConnectionException(508, "Cannot generate revocation cert, should not happen!");
            }

            this.GetPublicPacket().WriteRevocationCertificate(uid, reason);
        }

        /// <summary>
        /// An empty status message is sent first. The current passphrase comes from
        /// WriteProtectedSecret and the new one from the argument. Only the secret packet changes;
        /// state.label keeps its earlier value.
        /// </summary>
        internal void ChangePassphrase(string newPass)
        {
            this.RefreshKeys();
            
            this.NotifyStatus("");
            if (!this.HasSecretKey())
            {
                throw new QuadeRix.ConnectionException(114, "The secret key is not available in the current key.");
            }

            QuadeRix.TextBuffer2 passphrase = new QuadeRix.TextBuffer2();
            this.WriteProtectedSecret(passphrase);

            this.GetSecretPacket().SetSecretKeyPassphrase(passphrase.GetText(), newPass);
            this.NotifyStatus("The passphrase is changed");
        }

        /// <summary>
        /// Every secret-key operation gets its passphrase here, and the call also sets it on the
        /// secret packet through SetSecretKeyName. Callers must first make sure a secret packet
        /// exists.
        /// </summary>
        internal void WriteProtectedSecret(QuadeRix.TextBuffer2 passphrase)
        {
            this.RefreshKeys();

            // With a hook set, the stored passphrase goes in a one-element array. The hook gets it
            // along with this key's fingerprint and hash text, and whatever it leaves in pass[0]
            // is the passphrase used afterwards.
            if (this.state.timeInfo != null)
            {
                passphrase.Set(this.GetKeyIdentity());
                string[] pass = new string[1];
                pass[0] = passphrase.GetText();

                QuadeRix.TextBuffer2 oldP = new QuadeRix.TextBuffer2();
                QuadeRix.TextBuffer2 desP = new QuadeRix.TextBuffer2();
                this.WriteFingerprint(oldP);
                this.WriteHash(desP);

                this.state.timeInfo.DerivePassphraseKey(oldP.GetText(), desP.GetText(), pass);

                this.GetSecretPacket().SetSecretKeyName(pass[0]);

                passphrase.Set(pass[0]);
            }
            else
            {
                // Without a hook, the stored passphrase is used as it is.
                this.GetSecretPacket().SetSecretKeyName(this.GetKeyIdentity());

                passphrase.Set(this.GetKeyIdentity());
            }
        }

        /// <summary>
        /// Returns false when there is no secret packet or when SetSecretKeyName throws any
        /// exception. On success the packet keeps the given passphrase.
        /// </summary>
        internal bool TryUnlock(string passphrase)
        {
            this.RefreshKeys();

            if (this.GetSecretPacket() == null)
            {
                return false;
            }

            try
            {
                this.GetSecretPacket().SetSecretKeyName(passphrase);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lazily builds the public packet from the secret one. After this call HasPublicKey is
        /// true for any key that held a secret packet, and every later call returns the same
        /// instance.
        /// </summary>
        internal QuadeRix.PgpKey3 GetPublicPacket()
        {
            if (this.state.sender == null && this.HasSecretKey())
            {
                this.state.sender = new QuadeRix.PgpKey3();
                this.GetSecretPacket().CopyFrom(this.state.sender);
            }

            QuadeRix.EdiNodeBase tmp = this.state.sender;
            return (QuadeRix.PgpKey3)tmp;
        }

        /// <summary>
        /// Only the reference is stored; passing null makes the key public-less again.
        /// </summary>
        internal void SetPublicPacket(QuadeRix.PgpKey3 key)
        {
            this.state.sender = key;
        }

        internal QuadeRix.PgpKey3 GetSecretPacket()
        {
            QuadeRix.EdiNodeBase tmp = this.state.receiver;
            return (QuadeRix.PgpKey3)tmp;
        }

        internal void SetSecretPacket(QuadeRix.PgpKey3 key)
        {
            this.state.receiver = key;
        }

        /// <summary>
        /// Only keyrings made by later CreateKeyring calls get this monitor, so it should be set
        /// before loading.
        /// </summary>
        internal void SetMonitor(RsaKeyExporter handler)
        {
            this.monitor = handler;
        }

        /// <summary>
        /// Setting a hook switches WriteProtectedSecret to the derived path; null switches it back.
        /// </summary>
        internal void SetKeyContext(QuadeRix.PgpKeyBase monitor)
        {
            this.state.timeInfo = monitor;
        }

        /// <summary>
        /// The secret packet is checked first. Either packet having the user id is enough.
        /// </summary>
        internal bool ContainsUserId(string uid)
        {
            if (this.state.receiver != null && this.state.receiver.HasUserId(uid))
            {
                return true;
            }

            if (this.state.sender != null && this.state.sender.HasUserId(uid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when either packet reports a revocation for uid. GenerateRevocationCert uses this
        /// as its precondition.
        /// </summary>
        internal bool ContainsSignatureUser(string uid)
        {
            if (this.state.receiver != null && this.state.receiver.HasRevocationFor(uid))
            {
                return true;
            }

            if (this.state.sender != null && this.state.sender.HasRevocationFor(uid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs both packets. The value 1 merges the secret ring into the public one and 2 does
        /// the reverse; any other value does nothing.
        /// </summary>
        internal void LinkKeys(int core)
        {
            if (this.HasPublicKey() && this.HasSecretKey())
            {
                if (core == 1)
                {
                    this.state.sender.MergeKeyRing(this.state.receiver);
                }
                else if (core == 2)
                {
                    this.state.receiver.MergeKeyRing(this.state.sender);
                }
            }
        }

        /// <summary>
        /// Selection order: with secret true, the secret packet wins if present. Otherwise the
        /// public packet is used, then the secret one. With both null it throws error 508. For
        /// example, a key holding both packets gives the secret packet for true and the public
        /// packet for false.
        /// </summary>
        private QuadeRix.PgpKey3 GetCurrentKey(bool secret)
        {
            object currentKey;
            if (secret && this.state.receiver != null)
            {
                currentKey = this.state.receiver;
            }
            else if (this.state.sender != null)
            {
                currentKey = this.state.sender;
            }
            else if (this.state.receiver != null)
            {
                currentKey = this.state.receiver;
            }
            else
            {
                throw new QuadeRix.ConnectionException(508, "No PGPKey, should not happen!");
            }

            return currentKey as QuadeRix.PgpKey3;
        }

        /// <summary>
        /// Assigns references, so the packets are shared with key rather than duplicated.
        /// </summary>
        private void CopyKeysFrom(QuadeRix.PgpKey key)
        {
            this.SetSecretPacket(key.state.receiver);
            this.SetPublicPacket(key.state.sender);
        }

        /// <summary>
        /// Each packet present is refreshed, public first. Every operation that uses the key
        /// material calls this before its checks.
        /// </summary>
        private void RefreshKeys()
        {
            if (this.state.sender != null)
            {
                this.state.sender.ApplyKeyToPackets();
            }

            if (this.state.receiver != null)
            {
                this.state.receiver.ApplyKeyToPackets();
            }
        }

        /// <summary>
        /// Status text is dropped when no monitor is set.
        /// </summary>
        private void NotifyStatus(string info)
        {
            if (this.monitor != null)
            {
                this.monitor.Remove(info);
            }
        }

        /// <summary>
        /// The monitor is attached to the new keyring at creation, so it must already be set on
        /// this key.
        /// </summary>
        internal void CreateKeyring()
        {
            this.keyring = new QuadeRix.Keyring();
            this.keyring.SetMonitor(this.monitor);
        }

        /// <summary>
        /// Needs a keyring from CreateKeyring, or error 508 is raised. The file names are recorded
        /// on the keyring before the rings are loaded.
        /// </summary>
        internal void ReadKeyring(string ringDirectory, string publicRingFile, string secretRingFile)
        {
            if (this.keyring == null)
            {
                throw new QuadeRix.ConnectionException(508, "keyring is null, should not happen!");
            }

            this.keyring.SetRingFiles(ringDirectory, publicRingFile, secretRingFile);
            this.keyring.LoadRings(ringDirectory, publicRingFile, secretRingFile);
        }

        internal void ReadKeyringBytes(byte[] data, int dataLength)
        {
            if (this.keyring == null)
            {
                throw new QuadeRix.ConnectionException(508, "keyring is null, should not happen!");
            }

            this.keyring.ImportKeys(data, dataLength);
        }

        /// <summary>
        /// Returns null when the keyring finds nothing or finds something that is not a PgpKey.
        /// Error 508 is raised when no keyring exists.
        /// </summary>
        internal PgpKey LookupKey(string fpr)
        {
            if (this.keyring == null)
            {
                throw new QuadeRix.ConnectionException(508, "keyring is null, should not happen!");
            }

            object key = this.keyring.FindKey(fpr);
            return key as QuadeRix.PgpKey;
        }

        /// <summary>
        /// Builds a text dump: first a KeyId header from WriteHash, then an optional secret
        /// section, then an optional public section. Each section lists the packets or a "No" line.
        /// For example, a secret-only key formatted with pub true and secret false gives the header
        /// followed by "&gt;No Public Key". The header line calls WriteHash, which writes nothing
        /// on an empty key.
        /// </summary>
        public string FormatKey(bool sub, bool pub, bool secret)
        {
            this.outputBuffer.Reset();

            this.outputBuffer.Append("[KeyId: ");
            this.WriteHash(this.outputBuffer);
            this.outputBuffer.Append("]\r\n");

            if (secret)
            {
                if (this.state.receiver != null)
                {
                    this.outputBuffer.Append(">Secret Key:\r\n");
                    QuadeRix.ElementList tmp = new QuadeRix.ElementList();
                    QuadeRix.PgpKey3.CollectPackets(this.state.receiver, false, tmp);
                    QuadeRix.PgpPacket.WriteSubpackets(this.outputBuffer, tmp, sub);
                }
                else
                {
                    this.outputBuffer.Append(">No Secret Key\r\n");
                }
            }

            if (pub)
            {
                if (this.state.sender != null && pub)
                {
                    this.outputBuffer.Append(">Public Key:\r\n");
                    QuadeRix.ElementList tmp = new QuadeRix.ElementList();
                    QuadeRix.PgpKey3.CollectPackets(this.state.sender, false, tmp);
                    QuadeRix.PgpPacket.WriteSubpackets(this.outputBuffer, tmp, sub);
                }
                else
                {
                    this.outputBuffer.Append(">No Public Key\r\n");
                }
            }

            // Each call rebuilds the text in the shared buffer, so only the latest dump is held
            // there.
            object res = this.outputBuffer.GetText();

            return (string)res;
        }

        /// <summary>
        /// Includes subpackets and both sections.
        /// </summary>
        public override string ToString()
        {
            object res = this.FormatKey(true, true, true);
            return (string)res;
        }

        /// <summary>
        /// The secret packet comes from PgpKey3.CreateKey with every parameter passed on. The
        /// public packet starts empty and is passed to the secret packet's CopyFrom. pw is also
        /// stored as the key's passphrase for later secret-key operations.
        /// </summary>
        public static PgpKey CreateKey(string uid, string pw, int int_0, byte byte_0, byte byte_1, byte byte_2, int int_1, int int_2, int int_3, bool bool_0)
        {
            PgpKey obj = new PgpKey();

            object obj2;
            obj.state.sender = new QuadeRix.PgpKey3();

            obj.state.receiver = QuadeRix.PgpKey3.CreateKey(uid, pw, int_0, byte_0, byte_1, byte_2, int_1, int_2, int_3, bool_0) as QuadeRix.PgpKey3;
            obj.state.label.Set(pw);
            obj.state.receiver.CopyFrom(obj.state.sender);
            obj2 = obj as PgpKey;
            return obj2 as PgpKey;
        }
    }

    /// <summary>
    /// Abstract hook for passphrase derivation. PgpKey.WriteProtectedSecret calls
    /// DerivePassphraseKey whenever an instance is set through SetKeyContext.
    /// </summary>
    internal abstract class PgpKeyBase : QuadeRix.SessionBase
    {
        internal QuadeRix.ElementList userIds;
        internal QuadeRix.ElementList signatures;
        internal QuadeRix.ElementList subkeys;
        internal bool isPrimary;
        internal QuadeRix.TextBuffer2 fingerprintBuffer;
        internal QuadeRix.TextBuffer2 nameBuffer;
        internal QuadeRix.TextBuffer2 emailBuffer;
        internal QuadeRix.TextBuffer2 commentBuffer;
        internal QuadeRix.TextBuffer2 keyIdBuffer;
        internal bool canEncrypt;
        internal bool canSign;
        internal bool canCertify;
        internal bool isDisabled;
        internal bool isRevoked;
        internal bool isExpired;
        internal int keyLength;
        internal int algorithmCode;
        internal QuadeRix.TextBuffer2 trustBuffer;
        internal long creationTime;
        internal long expirationTime;
        internal bool isSecret;
        internal QuadeRix.TextBuffer2 ownerBuffer;
        internal QuadeRix.PacketSink trustLevel;
        internal bool isVerified;
        internal bool isLocked;
        internal int preferenceIndex;
        internal bool hasPassphrase;
        internal QuadeRix.TextBuffer2 passphraseBuffer;

        /// <summary>
        /// In the calls shown, p0 is the key's WriteFingerprint text and p1 its WriteHash text. p2
        /// is a one-element array that holds the stored passphrase on entry, and its first element
        /// is used as the passphrase afterwards.
        /// </summary>
        public abstract void DerivePassphraseKey(string p0, string p1, string[] p2);
        public PgpKeyBase(object z) : base(z)
        {
        }
    }
}
