/*
 * Converts numbers to and from byte buffers, holds firewall settings, stores name/value pairs, and
 * parses parameter strings such as `a=1; b="x"` into KeyValueEntry lists. ByteTransport subclasses
 * pick the byte order through CertificateEncoder. FirewallSettings locks every setter once
 * SetConnected(true) is called, and rebuilds its authorization string from the user and password.
 * The parser runs in three passes: it splits the text, joins continuation segments keyed with
 * "*0", and percent-decodes values whose keys contain "*". Several static helpers make a single
 * library call only when key1 XOR key2 equals a fixed constant, and otherwise return a default
 * value.
 */
using System;

namespace XmlOpsu {
    /// <summary>
    /// Base for number-to-bytes codecs; callers hold one instance and call Write and Read
    /// symmetrically, so a value written by one subclass should be read back by the same subclass.
    /// </summary>
    internal abstract class ByteTransport {
        public abstract void Write(long value, byte[] buffer, int offset, int length);

        public abstract long Read(byte[] buffer, int offset, int length);

        protected ByteTransport() {
        }

        /// <summary>
        /// Sets SendChunked only when key1 XOR key2 is 26; any other pair leaves the request
        /// untouched, with no error.
        /// </summary>
        internal static void ApplyChunkedMode(System.Net.HttpWebRequest request, bool chunked, int key1, int key2) {
            switch (key2 ^ key1) {
                case 26:
                    request.SendChunked = chunked;
                    break;
            }
        }

        /// <summary>
        /// Returns null unless key1 XOR key2 is 75, so a null result does not mean the last error
        /// had no text.
        /// </summary>
        internal static string GetLastErrorText(int key1, int key2) {
            switch (key2 ^ key1) {
                case 75:
                    return nsoftware.Sys.Internal.Public.RtlLib.FormatLastError();
            }
            return (string)null;
        }
    }

    /// <summary>
    /// Uses CertificateEncoder's forward number layout, while CertTransport uses the reversed one,
    /// so buffers written by one do not read back correctly through the other.
    /// </summary>
    internal sealed class FileTransport : ByteTransport {
        public override void Write(long value, byte[] buffer, int offset, int length) {
            CertificateEncoder.WriteNumber(value, buffer, offset, length);
        }

        public override long Read(byte[] buffer, int offset, int length) {
            return CertificateEncoder.ReadNumber(buffer, offset, length);
        }

        public FileTransport() {
        }

        /// <summary>
        /// Returns null both when the key pair does not XOR to 11 and when GetValue itself yields
        /// null.
        /// </summary>
        internal static object ReadRegistryValue(Microsoft.Win32.RegistryKey registryKey, string name, int key1, int key2) {
            switch (key2 ^ key1) {
                case 11:
                    return registryKey.GetValue(name);
            }
            return (object)null;
        }

        /// <summary>
        /// Opens the file only when key1 XOR key2 is 11; otherwise returns null, so callers must
        /// check before reading.
        /// </summary>
        internal static System.IO.FileStream OpenReadStream(string path, int key1, int key2) {
            switch (key2 ^ key1) {
                case 11:
                    return System.IO.File.OpenRead(path);
            }
            return (System.IO.FileStream)null;
        }
    }

    /// <summary>
    /// Mirror of FileTransport that goes through the reversed encoder routines.
    /// </summary>
    internal sealed class CertTransport : ByteTransport {
        public override void Write(long value, byte[] buffer, int offset, int length) {
            CertificateEncoder.WriteNumberReversed(value, buffer, offset, length);
        }

        public override long Read(byte[] buffer, int offset, int length) {
            return CertificateEncoder.ReadNumberReversed(buffer, offset, length);
        }

        public CertTransport() {
        }

        /// <summary>
        /// Returns a default-initialized CERT_REQUEST_INFO unless key1 XOR key2 is 77.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO GetCertRequest(byte[] data, int key1, int key2) {
            switch (key2 ^ key1) {
                case 77:
                    return nsoftware.Sys.Internal.Public.CertMgrLib.SetCSR(data);
            }

            return default(nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO);
        }
    }

    /// <summary>
    /// Every setter throws Command with code 211 while connected, so configure the object before
    /// SetConnected(true). SetConnected is the only way to lift the lock.
    /// </summary>
    internal sealed class FirewallSettings : SecurityHelperBase {
        private bool connected = false;
        private string authorization = "";
        private string host = "";
        private string password = "";
        private int port = 0;
        private int firewallType = 0;
        private string user = "";
        private bool autoDetect = false;

        public FirewallSettings() {
        }

        public string GetAuthorization() {
            return this.authorization;
        }

        public string GetHost() {
            return this.host;
        }

        public string GetPassword() {
            return this.password;
        }

        public int GetPort() {
            return this.port;
        }

        public int GetFirewallType() {
            return this.firewallType;
        }

        public string GetUser() {
            return this.user;
        }

        public bool IsConnected() {
            return this.connected;
        }

        public bool GetAutoDetect() {
            return this.autoDetect;
        }

        public void SetAuthorization(string value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall Authorization while connected.");
            // A null argument is replaced with ProviderInfo.EmptyString, so GetAuthorization does
            // not return null after this call.
            this.authorization = value != null ? value : ProviderInfo.EmptyString;
        }

        public void SetHost(string value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall Host while connected.");
            this.host = value != null ? value : ProviderInfo.EmptyString;
        }

        public void SetPassword(string value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall Password while connected.");
            // Unlike the other string setters, null is stored as given. The recompute below
            // overwrites any value set earlier through SetAuthorization.
            this.password = value;
            this.UpdateAuthorization();
        }

        public void SetPort(int value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall Port while connected.");
            this.port = value;
        }

        public void SetFirewallType(int value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall Type while connected.");
            this.firewallType = value;
            // A port set explicitly is kept. Only a zero port gets a default: type 1 gives 80 and
            // any other type gives 1080. Example: with port 0, SetFirewallType(1) sets 80, and a
            // later SetFirewallType(2) keeps 80 because the port is no longer 0.
            if (this.port != 0)
                return;
            this.port = value == 1 ? 80 : 1080;
        }

        public void SetUser(string value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall User while connected.");
            this.user = value != null ? value : ProviderInfo.EmptyString;
            // Recomputes authorization after each user change, just as SetPassword does.
            this.UpdateAuthorization();
        }

        public void SetAutoDetect(bool value) {
            if (this.connected)
                throw new Command(211, "Cannot change Firewall AutoDetect while connected.");
            this.autoDetect = value;
        }

        /// <summary>
        /// Clears authorization when user and password are both empty. Otherwise it feeds the bytes
        /// of "user:password" through CodecEngine in mode 1. A Command thrown by Run is swallowed,
        /// so authorization becomes whatever output the engine holds at that point.
        /// </summary>
        private void UpdateAuthorization() {
            if (CryptoProvider.GetStringLength(this.user, 373, 278) == 0 && CryptoProvider.GetStringLength(this.password, 923, 1016) == 0) {
                this.authorization = ProviderInfo.EmptyString;
            } else {
                CodecEngine encoder = new CodecEngine(null, new object());
                encoder.Mode = 1;
                encoder.SetInput(CertificateEncoder.GetBytes(NoMoreElementsException.ConcatStrings(this.user, ":", this.password, 989, 997)));
                try {
                    encoder.Run(2);
                } catch (Command) {
                }
                this.authorization = CertificateEncoder.GetString(encoder.GetOutput());
            }
        }

        /// <summary>
        /// No connected check here, since this is the switch that enables and disables the setter
        /// lock.
        /// </summary>
        public void SetConnected(bool value) {
            this.connected = value;
        }
    }

    /// <summary>
    /// Mutable pair whose value can grow through AppendValue. Keys are compared through
    /// CertificateEncoder.SameText.
    /// </summary>
    internal sealed class NameValuePair : SecurityHelperBase {
        public NameValuePair() : this("", "") {
        }

        private string key = "";
        private string value = "";

        public NameValuePair(string key, string value) {
            this.key = key;
            this.value = value;
        }

        public string GetKey() {
            return this.key;
        }

        public string GetValue() {
            return this.value;
        }

        public void AppendValue(string text) {
            // Adds a separating space only when a value already exists. For example, "a" followed
            // by AppendValue("b") gives "a b", while an empty value followed by AppendValue("b")
            // gives "b".
            if (CryptoProvider.GetStringLength(this.value, 373, 278) > 0)
                this.value = MessageFormatter.Concat(this.value, " ", 923, 946);
            this.value += text;
        }

        public bool MatchesKey(string name) {
            return CertificateEncoder.SameText(name, this.key);
        }

        /// <summary>
        /// Returns false when the key pair does not XOR to 100, which looks the same as a poll that
        /// found the socket not ready.
        /// </summary>
        internal static bool PollSocket(System.Net.Sockets.Socket socket, int microSeconds, System.Net.Sockets.SelectMode mode, int key1, int key2) {
            switch (key2 ^ key1) {
                case 100:
                    return socket.Poll(microSeconds, mode);
            }

            return false;
        }

        /// <summary>
        /// Returns null unless key1 XOR key2 is 96.
        /// </summary>
        internal static string GetCertEffectiveDate(nint handle, int key1, int key2) {
            switch (key2 ^ key1) {
                case 96:
                    return nsoftware.Sys.Internal.Public.CertLib.GetEffectiveDate(handle);
            }

            return (string)null;
        }

        /// <summary>
        /// Returns 0 unless key1 XOR key2 is 65, which cannot be told apart from a certificate with
        /// no extensions.
        /// </summary>
        internal static int GetCertExtensionCount(nint handle, int key1, int key2) {
            switch (key2 ^ key1) {
                case 65:
                    return nsoftware.Sys.Internal.Public.CertLib.GetExtensionCount(handle);
            }

            return 0;
        }
    }

    /// <summary>
    /// Entry produced by ParseKeyValues. The charset and language fields are filled only for "*"
    /// keys whose value carries two single quotes. isEncoded marks values that still need
    /// percent-decoding.
    /// </summary>
    internal sealed class KeyValueEntry {
        private string key = "";
        private string value = "";
        private string charset;
        private string language;
        private bool isEncoded = false;

        /// <summary>
        /// Works on the half-open range [start, end). Blanks are trimmed from both ends first, then
        /// at most one leading and one trailing double quote are removed. For example, ` "a b" `
        /// becomes `a b`.
        /// </summary>
        private static string TrimSegment(char[] chars, int start, int end, bool trimBlanks, bool stripQuotes) {
            if (trimBlanks) {
                while (start < chars.Length && SetOfAttributeValues.IsBlankChar(chars[start], 373, 321))
                    ++start;
                while (end > start && SetOfAttributeValues.IsBlankChar(chars[end - 1], 923, 943))
                    --end;
            }
            if (stripQuotes) {
                if (start < end && chars[start] == '"')
                    ++start;
                if (start < end && chars[end - 1] == '"')
                    --end;
            }
            return new string(chars, start, end - start);
        }

        public static ObjectList ParseSegments(string text) {
            return KeyValueEntry.ParseKeyValues(text, ';');
        }

        /// <summary>
        /// Works on raw bytes. Each '%' consumes the next two bytes as a hex pair, and all other
        /// bytes are copied unchanged. The collected bytes are then turned into text using the
        /// given charset.
        /// </summary>
        private static string PercentDecode(string text, string charset, string language) {
            byte[] bytes = CertificateEncoder.GetRawBytes(text);
            ByteBuffer buffer = new ByteBuffer();
            buffer.SetCharset(charset);
            int index = 0;
            while (index < bytes.Length) {
                byte current = bytes[index++];
                if (current == (byte)'%') {
                    current = CodecEngine.ParseHexByte(bytes, index);
                    index += 2;
                }
                buffer.Append(current);
            }
            return buffer.ToText();
        }

        /// <summary>
        /// A two-state scanner. In state 0 it reads a key up to '='; a ';' there always restarts
        /// the key, whatever the separator is. In state 1 it reads the value, and a separator
        /// inside double quotes does not end it. Text with no '=' yields an empty list. Example
        /// with ';': `a=1; b="x;y"` gives a=1 and b=x;y.
        /// </summary>
        public static ObjectList ParseKeyValues(string text, char separator) {
            ObjectList result = new ObjectList();
            int state = 0;
            int start = 0;
            string key = "";
            string value = "";
            bool inQuotes = false;
            char[] chars = new char[0];
            if (text != null && CryptoProvider.GetStringLength(text, 989, 958) > 0)
                chars = nsoftware.BribeNexSSL.BribeNexSSLException.ToCharArray(text, 988, 977);
            for (int index = 0; index < chars.Length; ++index) {
                char ch = chars[index];
                switch (state) {
                    case 0:
                        if (ch == ';') {
                            start = index + 1;
                        } else if (ch == '=') {
                            key = KeyValueEntry.TrimSegment(chars, start, index, true, false);
                            start = index + 1;
                            state = 1;
                        }
                        break;
                    case 1:
                        if (ch == '"') {
                            inQuotes = !inQuotes;
                        } else if (ch == separator && !inQuotes) {
                            value = KeyValueEntry.TrimSegment(chars, start, index, true, true);
                            result.AddItem(new KeyValueEntry(key, value));
                            start = index + 1;
                            state = 0;
                        }
                        break;
                }
            }
            // Flushes the last value, which has no trailing separator.
            if (state == 1) {
                value = KeyValueEntry.TrimSegment(chars, start, chars.Length, true, true);
                result.AddItem(new KeyValueEntry(key, value));
            }
            string prefix = "";
            string charset = "";
            string language = "";
            KeyValueEntry head = null;
            int position = 0;
            // Joins continuation segments. A key containing "*0" becomes the head: its key is cut
            // before "*0", and prefix keeps the key up to and including '*'. Each following entry
            // whose original key starts with that prefix has its value appended to the head and is
            // removed. For example, title*0=ab and title*1=cd become one title entry holding abcd.
            while (position < result.ItemCount()) {
                KeyValueEntry entry = (KeyValueEntry)result.GetAt(position);
                key = entry.GetKey();
                value = entry.GetValue();
                int num = StringFinder.IndexOf(key, "*0", 1005, 916);
                if (num > 0) {
                    prefix = CertificateEncoder.Substring(key, 0, num + 1);
                    head = entry;
                    entry.SetKey(CertificateEncoder.Substring(key, 0, num));
                }
                if (StringMatchHelper.MatchSuffixOrContains(key, "*", 524, 633)) {
                    if (num < 0)
                        entry.SetKey(CertificateEncoder.Substring(key, 0, CryptoProvider.GetStringLength(key, 881, 786) - 1));
                    // The charset and language are split off only when the value has a first quote
                    // after position 0 and a second quote after it. For example, utf-8'en'a%20b
                    // gives charset utf-8, language en, and value a%20b.
                    int firstQuote = StringHelper.FindCharIndex(value, '\'', 0, 675, 723);
                    int secondQuote = StringHelper.FindCharIndex(value, '\'', firstQuote + 1, 477, 429);
                    if (firstQuote > 0 && secondQuote > firstQuote) {
                        charset = CertificateEncoder.Substring(value, 0, firstQuote);
                        language = CertificateEncoder.Substring(value, firstQuote + 1, secondQuote);
                        value = CertificateEncoder.SubstringFrom(value, secondQuote + 1);
                        entry.charset = charset;
                        entry.language = language;
                    }
                    entry.isEncoded = true;
                    entry.SetValue(value);
                }
                if (head != null && num < 0) {
                    if (StreamWrapper.StartsWithText(key, prefix, 692, 737)) {
                        head.SetValue(MessageFormatter.Concat(head.GetValue(), value, 86, 127));
                        // Removing the item shifts the next entry into this index. Together with
                        // the decrement below, this makes the loop revisit the same position
                        // instead of skipping an entry.
                        result.RemoveItemAt(position);
                    } else {
                        // A key outside the prefix ends the chain. The same position is then
                        // visited again with no head set.
                        head = null;
                        prefix = "";
                    }
                    --position;
                }
                ++position;
            }
            // Decoding runs only after joining, so percent sequences spread across continuation
            // segments are decoded as one string.
            int index9 = 0;
            while (index9 < result.ItemCount()) {
                KeyValueEntry entry = (KeyValueEntry)result.GetAt(index9);
                if (entry.isEncoded)
                    entry.DecodeIfEncoded();
                ++index9;
            }
            return result;
        }

        public static bool ContainsKey(ObjectList list, string name) {
            for (int index = 0; index < list.ItemCount(); ++index) {
                if (((KeyValueEntry)list.GetAt(index)).MatchesKey(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching entry's value, or "" when nothing matches. Use ContainsKey to
        /// tell a missing key from an empty value.
        /// </summary>
        public static string GetValueByKey(ObjectList list, string name) {
            for (int index = 0; index < list.ItemCount(); ++index) {
                KeyValueEntry entry = (KeyValueEntry)list.GetAt(index);
                if (entry.MatchesKey(name))
                    return entry.GetValue();
            }
            return "";
        }

        public KeyValueEntry(string key, string value) {
            this.key = key;
            this.value = value;
        }

        public void SetKey(string key) {
            this.key = key;
        }

        public string GetKey() {
            return this.key;
        }

        public void SetValue(string value) {
            this.value = value;
        }

        public string GetValue() {
            return this.value;
        }

        public bool MatchesKey(string name) {
            return CertificateEncoder.SameText(name, this.key);
        }

        /// <summary>
        /// Inserts the value between double quotes as is, without escaping.
        /// </summary>
        public override string ToString() {
            return SocketConnection.ConcatFour(this.key, "=\"", this.value, "\"", 245, 248);
        }

        private void DecodeIfEncoded() {
            if (!this.isEncoded)
                return;
            this.value = KeyValueEntry.PercentDecode(this.value, this.charset, this.language);
        }

        /// <summary>
        /// Writes the line only when key1 XOR key2 is 116; any other pair writes nothing.
        /// </summary>
        internal static void WriteLineTo(System.IO.TextWriter writer, string text, int key1, int key2) {
            switch (key2 ^ key1) {
                case 116:
                    writer.WriteLine(text);
                    break;
            }

        }
    }
}
