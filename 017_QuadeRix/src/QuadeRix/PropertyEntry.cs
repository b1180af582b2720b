using System;

namespace QuadeRix
{
    /// <summary>
    /// Attribute entry of a parsed node; the reader fills the fields as prefix, local name,
    /// namespace URI and text.
    /// </summary>
    internal sealed class PropertyEntry : EdiNodeBase
    {
        internal string Key;
        internal string Value;
        internal string Prefix2;
        internal string Content;

        public PropertyEntry(string key, string value, string prefix, string content)
        {
            this.Key = key;
            Value = value;
            Prefix2 = prefix;
            Content = content;
        }

        public PropertyEntry()
        {
            this.Key = "";
            Value = "";
            Prefix2 = "";
            Content = "";
        }

        public string GetKey()
        {
            return Key;
        }

        public string GetValue()
        {
            return Value;
        }

        public string GetPrefix()
        {
            return Prefix2;
        }

        public string GetContent()
        {
            return Content;
        }

        /// <summary>
        /// A name holding a colon after its first character is matched against Prefix2, a colon and
        /// Key joined; any other name is compared with Key alone.
        /// </summary>
        public bool MatchesKey(string name)
        {
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(name, ":", 654, 742) > 0)
            {
                return TextHelper2.Matches<string, string>(name, TransferPump.ReplaceText<string, string, string>(Prefix2, ":", this.Key, 'Ⱥ', 'ȱ'), 959, 904);
            }
            return name.Equals(this.Key);
        }

        /// <summary>
        /// A string argument is matched as a name, so an entry can equal a plain string.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return MatchesKey((string)obj);
            }
            PropertyEntry other = obj as PropertyEntry;
            if (other != null)
            {
                return TextHelper2.Matches<string, string>(Value, other.Value, 748, 731) && TextHelper2.Matches<string, string>(this.Key, other.Key, 429, 410);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Keeps the object hash, so two entries that compare equal can still land in different
        /// hash buckets.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            TextBuffer3 buffer = new TextBuffer3();
            if (EncodeStream.GetStringLength<string>(Prefix2, 434, 389) > 0)
            {
                buffer.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(Prefix2, ":", 62, 25));
            }
            // Picks single quotes when the content holds a double quote after its first character,
            // so the printed name="value" stays well formed.
            char quote = ConnectionHandlerBase2.FindTextIndex<string, string>(Content, "\"", 508, 404) > 0 ? '\'' : '"';
            buffer.AppendString(string.Concat(new object[] { this.Key, "=", quote, Content, quote }));
            return buffer.ToText();
        }

        /// <summary>
        /// Shallow copy: the clone shares the same string references, which is harmless since
        /// strings are immutable.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        internal static int ReceiveInto<T0>(T0 socket, byte[] buffer, int key1, int key2) where T0 : System.Net.Sockets.Socket { return socket.Receive(buffer); }
    }
}
