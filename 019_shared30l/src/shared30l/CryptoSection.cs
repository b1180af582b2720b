using System;
using System.Security.Cryptography;

namespace shared30l
{
    /// <summary>
    /// Tag-48 section with four fields, encoded in a fixed order that DecodeFrom repeats.
    /// </summary>
    internal sealed class CryptoSection : Asn1Object
    {
        internal ApplicationStateAccessor Accessor = new ApplicationStateAccessor();

        internal MetadataSection Metadata = new MetadataSection();

        internal ConfigurationSectionDefaults Defaults = new ConfigurationSectionDefaults();

        internal SocketResponseWriter Responder = new SocketResponseWriter();
        public CryptoSection()
        {
            base.Tag = 48;
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            // Changing the field order breaks decoding of earlier output.
            Accessor.Encode(asn1Encoder);
            Metadata.Encode(asn1Encoder);
            Defaults.Encode(asn1Encoder);
            Responder.Encode(asn1Encoder);
            asn1Encoder.SetTag(base.Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            Accessor.DecodeFrom(asn1Decoder);
            Metadata.DecodeFrom(asn1Decoder);
            Defaults.DecodeFrom(asn1Decoder);
            Responder.DecodeFrom(asn1Decoder);
            // Trailing bytes after Responder cause a failure.
            asn1Decoder.ReadEndOfContents();
        }

        /// <summary>
        /// Throws CryptographicException if the provider has no private key.
        /// </summary>
        internal static byte[] SignHash(RSACryptoServiceProvider provider, byte[] hash, string algorithm, int guard1, int guard2)
        {
            return provider.SignHash(hash, algorithm);
        }

        /// <summary>
        /// The int arguments are unused.
        /// </summary>
        internal static long MinValue(long first, long second, int guard1, int guard2)
        {
            return Math.Min(first, second);
        }

        internal static void AddCertificateToStore(IntPtr store, IntPtr certificate, int flags, int guard1, int guard2)
        {
            nsoftware.Sys.Internal.Public.CertLib.AddCertificateToStore(store, certificate, flags);
        }
    }
}
