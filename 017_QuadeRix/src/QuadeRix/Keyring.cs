namespace QuadeRix {
    using System.IO;

    /// <summary>
    /// The keys of a keyring: loaded from a public and a secret keyring file (pubring.gpg and
    /// secring.gpg by default) or from key data, binary or ASCII armored, and written back the
    /// same way. A public key and the secret key with the same key id are one PgpKey.
    /// </summary>
    internal sealed class Keyring {
        private ElementList keys;
        private RsaKeyExporter monitor;
        private bool continueOnInvalidKey;
        private string directory;
        private string publicRingFile;
        private string secretRingFile;

        public Keyring() {
            keys = new ElementList();
            continueOnInvalidKey = false;
            directory = "";
            publicRingFile = "pubring.gpg";
            secretRingFile = "secring.gpg";
        }

        /// <summary>The key manager that is told about the keys.</summary>
        public void SetMonitor(RsaKeyExporter value) {
            monitor = value;
        }

        public ElementList GetKeys() {
            return keys;
        }

        public void ClearKeys() {
            keys.Clear();
        }

        public bool GetContinueOnInvalidKey() {
            return continueOnInvalidKey;
        }

        public void SetContinueOnInvalidKey(bool value) {
            continueOnInvalidKey = value;
        }

        /// <summary>Names the keyring: its directory and its public and secret ring files.</summary>
        public void SetRingFiles(string path, string publicRing, string secretRing) {
            directory = path != null ? path : "";
            publicRingFile = string.IsNullOrEmpty(publicRing) ? "pubring.gpg" : publicRing;
            secretRingFile = string.IsNullOrEmpty(secretRing) ? "secring.gpg" : secretRing;
        }

        /// <summary>Loads the public and then the secret ring file of the keyring.</summary>
        public void LoadRings(string path, string publicRing, string secretRing) {
            SetRingFiles(path, publicRing, secretRing);
            LoadFile(RingPath(publicRingFile), null, continueOnInvalidKey);
            LoadFile(RingPath(secretRingFile), null, continueOnInvalidKey);
        }

        public void ImportKeys(byte[] data, int length) {
            AddKeys(data, length, null, continueOnInvalidKey);
        }

        /// <summary>Imports the keys in data whose user id or key id matches filter ("*" or empty for all).</summary>
        public void ImportMatchingKeys(byte[] data, int length, TextBuffer2 filter, bool ignoreErrors) {
            AddKeys(data, length, filter.GetText(), ignoreErrors);
        }

        /// <summary>Imports the matching keys of a key file and, when a keyring directory is open, saves it.</summary>
        public void ImportKeyFile(string fileName, string publicRing, string secretRing, TextBuffer2 filter, bool ignoreErrors) {
            LoadFile(fileName, filter.GetText(), ignoreErrors);
            if (directory.Length > 0) {
                SaveRings(directory, publicRing, secretRing);
            }
        }

        /// <summary>Writes the public keys to the public ring file and the secret keys to the secret ring file.</summary>
        public void SaveRings(string path, string publicRing, string secretRing) {
            SetRingFiles(path, publicRing, secretRing);
            ElementList publicKeys = new ElementList();
            ElementList secretKeys = new ElementList();
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey)keys[index];
                if (key.GetPublicPacket() != null) {
                    publicKeys.Add(key.GetPublicPacket());
                }
                if (key.GetSecretPacket() != null) {
                    secretKeys.Add(key.GetSecretPacket());
                }
            }
            TextBuffer2 data = new TextBuffer2();
            PgpKey3.WriteKeyRings(publicKeys, data);
            File.WriteAllBytes(RingPath(publicRingFile), EncodingHelper.SliceBytes(data.ToArray(), 0, data.GetLength()));
            data.Clear();
            PgpKey3.WriteKeyRings(secretKeys, data);
            File.WriteAllBytes(RingPath(secretRingFile), EncodingHelper.SliceBytes(data.ToArray(), 0, data.GetLength()));
        }

        /// <summary>Removes the keys whose user id or key id matches.</summary>
        public void RemoveKeys(string filter) {
            for (int index = keys.Count - 1; index >= 0; index--) {
                if (Matches((PgpKey)keys[index], filter)) {
                    keys.RemoveAt(index);
                }
            }
        }

        /// <summary>The first key whose user id or key id matches ("*" is any key), or null.</summary>
        public PgpKey FindKey(string filter) {
            for (int index = 0; index < keys.Count; index++) {
                if (Matches((PgpKey)keys[index], filter)) {
                    return (PgpKey)keys[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Makes a new key pair and adds it: the user id and its passphrase, the key and DSA subkey
        /// lengths in bits, the key usage flags, the hash, key encryption and public-key algorithm
        /// names, and the validity in seconds (0 never expires).
        /// </summary>
        public object CreateKeyPair(string userId, string passphrase, int keyLength, int subkeyLength, int usage, string hashAlgorithm, string symmetricAlgorithm, string publicKeyAlgorithm, int validity) {
            PgpKey3 secret = PgpKey3.CreateKey(userId, passphrase, usage, PgpUtil.ParseHashAlgorithm(hashAlgorithm), PgpUtil.ParseSymmetricAlgorithm(symmetricAlgorithm), PgpUtil.ParsePublicKeyAlgorithm(publicKeyAlgorithm), keyLength, subkeyLength, validity, false);
            PgpKey key = new PgpKey();
            key.SetSecretPacket(secret);
            key.SetMonitor(monitor);
            keys.Add(key);
            return key;
        }

        private string RingPath(string fileName) {
            return directory.Length > 0 && !Path.IsPathRooted(fileName) ? Path.Combine(directory, fileName) : fileName;
        }

        private void LoadFile(string fileName, string filter, bool ignoreErrors) {
            if (!File.Exists(fileName)) {
                return;
            }
            byte[] data = File.ReadAllBytes(fileName);
            AddKeys(data, data.Length, filter, ignoreErrors);
        }

        /// <summary>Reads the keys in data (binary, or one or more armored blocks) and joins them to the keyring.</summary>
        private void AddKeys(byte[] data, int length, string filter, bool ignoreErrors) {
            ElementList parsed = new ElementList();
            StringList errors = new StringList();
            TextBuffer2 text = new TextBuffer2();
            text.Assign(data, length);
            if (text.GetText().Contains("-----BEGIN PGP")) {
                int left = -1;
                while (text.GetLength() != left && text.GetText().Contains("-----BEGIN PGP")) {
                    left = text.GetLength();
                    PgpArmorCodec armor = new PgpArmorCodec();
                    armor.DecodeFrom(text, true);
                    PgpKey3.ParseKeyRing(armor.GetOsMajorVersion(), armor.GetBinaryLength(), parsed, ignoreErrors, errors);
                }
            } else {
                PgpKey3.ParseKeyRing(data, length, parsed, ignoreErrors, errors);
            }
            for (int index = 0; index < parsed.Count; index++) {
                PgpKey3 packet = (PgpKey3)parsed[index];
                PgpKey key = new PgpKey();
                if (packet.HasSecretKey()) {
                    key.SetSecretPacket(packet);
                } else {
                    key.SetPublicPacket(packet);
                }
                if (filter != null && !Matches(key, filter)) {
                    continue;
                }
                key.SetMonitor(monitor);
                PgpKey same = FindSameKey(key);
                if (same == null) {
                    keys.Add(key);
                } else if (packet.HasSecretKey()) {
                    same.SetSecretPacket(packet);
                } else {
                    same.SetPublicPacket(packet);
                }
            }
        }

        private PgpKey FindSameKey(PgpKey key) {
            string keyId = key.GetKeyIdText();
            for (int index = 0; index < keys.Count; index++) {
                if (((PgpKey)keys[index]).GetKeyIdText() == keyId) {
                    return (PgpKey)keys[index];
                }
            }
            return null;
        }

        /// <summary>"*" or empty matches any key; otherwise a key id, fingerprint or user id (part).</summary>
        private static bool Matches(PgpKey key, string filter) {
            if (string.IsNullOrEmpty(filter) || filter == "*") {
                return true;
            }
            string upper = filter.ToUpperInvariant();
            if (upper.StartsWith("0X")) {
                upper = upper.Substring(2);
            }
            string keyId = key.GetKeyIdText().ToUpperInvariant();
            string fingerprint = key.GetFingerprintHex().ToUpperInvariant();
            if (upper.Length >= 8 && (keyId.EndsWith(upper) || fingerprint.EndsWith(upper))) {
                return true;
            }
            return key.ContainsUserId(filter);
        }
    }
}
