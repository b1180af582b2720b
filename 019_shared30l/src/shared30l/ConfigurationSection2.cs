using System;
using System.Collections.Specialized;

namespace shared30l
{
    /// <summary>
    /// Tag-48 section with an object identifier followed by an optional Body.
    /// </summary>
    internal class ConfigurationSection2 : Asn1Object
    {
        internal Asn1ObjectIdentifier Header = new Asn1ObjectIdentifier();
        public Asn1Object Body = new Asn1Object();
        public ConfigurationSection2()
        {
            base.Tag = 48;
            // Body skips tag validation, so it accepts whatever element follows Header.
            Body.SetValidateTag(false);
            Body.SetEnabled(true);
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            Header.Encode(asn1Encoder);
            bool flag = Body.IsEnabled();
            // A disabled Body is omitted, leaving only Header in the sequence.
            if (flag)
            {
                Body.Encode(asn1Encoder);
            }
            asn1Encoder.SetTag(base.Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            Header.DecodeFrom(asn1Decoder);
            // Body is present exactly when bytes remain after Header.
            Body.SetEnabled(!asn1Decoder.IsAtEnd());
            bool flag = Body.IsEnabled();
            if (!flag)
            {
                asn1Decoder.ReadEndOfContents();
            }
            else
            {
                Body.DecodeFrom(asn1Decoder);
                // Reads Body's tag after decoding it.
                Body.ReadTag(asn1Decoder);
                // This runs in both branches, so any extra trailing element is rejected.
                asn1Decoder.ReadEndOfContents();
            }
        }

        /// <summary>
        /// The int arguments are unused.
        /// </summary>
        internal static char ToUpperChar(char value, int guard1, int guard2)
        {
            return char.ToUpper(value);
        }

        internal static void SetValue(NameValueCollection collection, string name, string value, int guard1, int guard2)
        {
            collection[name] = value;
        }

        internal static string GetPath(UriBuilder builder, int guard1, int guard2)
        {
            return builder.Path;
        }
    }
}
