/*
 * Holds a name, a string value and a flag, keeping the name and flag in a
 * NumberFormatter.ParseState. StreamLoader uses it as a prefix-to-namespace pair with the URI as
 * value, which PathNode.LookupAttributeValue reads back. Equals accepts plain strings, and
 * ToString renders a name="value" form. Two static helpers run their call only when their integer
 * arguments pass a check.
 */
using System;
using System.Diagnostics;

namespace FenreNix
{
    internal sealed class XmlAttribute : NodeBase
    {
        private string value;
        private NumberFormatter.ParseState state = new NumberFormatter.ParseState();

        public XmlAttribute() : this("", "")
        {
        }

        /// <summary>
        /// The value comes first and the name second, matching new XmlAttribute(namespaceUri,
        /// prefix) in StreamLoader.
        /// </summary>
        public XmlAttribute(string value, string name)
        {
            this.value = value;
            state.D = name;
        }

        public string GetValue()
        {
            return value;
        }

        public string GetFrameworkName()
        {
            return state.D;
        }

        public bool IsFlagged()
        {
            return state.U;
        }

        public void SetValue(string text)
        {
            value = text;
        }

        public void SetName(string name)
        {
            state.D = name;
        }

        public void SetFlag(bool flag)
        {
            state.U = flag;
        }

        public override bool Equals(object other)
        {
            bool result;
            if (other is string)
            {
                string text = (string)other;
                // A string with no colon after its first character is compared directly with
                // value; otherwise both sides get this name and a colon in front before they are
                // compared.
                if (CertificateStore4.FindCharIndex<string>(text, ':', 'Ċ', 'Ă') <= 0)
                {
                    result = text.Equals(value);
                }
                else
                {
                    result = StringMatcher.StringEquals<string, string>(RsaRawKey.ConcatStrings<string, string, string>(state.D, ":", text, 'ư', 427), RsaRawKey.ConcatStrings<string, string, string>(state.D, ":", value, '̀', 795), 'Ƙ', 'ƌ');
                }
            }
            else
            {
                result = base.Equals(other);
            }

            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            TextBuilder builder = new TextBuilder();
            builder.Append("");
            // The name xmlns is left out, any other name is written after a colon, and ="value"
            // follows.
            if (!StringMatcher.StringEquals<string, string>(state.D, "xmlns", 'ü', 'è'))
            {
                builder.Append(MessageFormat.x<string, string>(":", state.D, 'Ή', 'Ν'));
            }

            builder.Append(RsaRawKey.ConcatStrings<string, string, string>("=\"", value, "\"", 'ɷ', 620));
            return builder.ToString();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public bool MatchesValue(string text)
        {
            return PemConverter.EqualsIgnoreCase(value, text);
        }

        internal static bool CheckTraceError<T0>(T0 traceSwitch, int key1, short key2) where T0 : TraceSwitch
        {
            // Returns the switch's TraceError only when key1 XOR key2 is 70, else false.
            if ((key1 ^ key2) - 70 == 0)
                return traceSwitch.TraceError;

            return false;
        }

        internal static nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO GetPublicKeyInfo(IntPtr handle, int key1, int key2)
        {
            // Calls GetSubjectPublicKeyInfo only when key1 XOR key2 is 14; otherwise returns the
            // default structure.
            if ((key2 ^ key1) - 14 == 0)
                return nsoftware.Sys.Internal.Public.CertLib.GetSubjectPublicKeyInfo(handle);

            return default(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO);
        }
    }
}
