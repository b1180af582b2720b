namespace AS2Connector34y {
    using System;
    using System.Runtime.InteropServices;

    internal sealed class ContentInfo : Asn1Node {
        internal SerialNumberEncoder Payload = new SerialNumberEncoder();
        internal ExplicitTaggedEncoder Content = new ExplicitTaggedEncoder(160);
        public ContentInfo() {
            this.u = 0x30;
        }

        public ContentInfo(DataSink sink) {
            this.U = sink;
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.Payload.Encode(writer);
            if (this.Content.Q()) {
                this.Content.Encode(writer);
            }
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = this.Payload.Decode(data, offset);
            if (!this.Payload.ahk) {
                return offset;
            }
            if (this.d) {
                if ((offset + 1) >= data.Length) {
                    return offset;
                }
                if ((this.V(data, offset) == 0) && (this.V(data, offset + 1) == 0)) {
                    this.Content.F(false);
                }
            }
            else if ((this.Payload.H + this.Payload.r) >= this.r) {
                this.Content.F(false);
            }
            if (this.Content.Q()) {
                if (ConnectorBase.AreEqual<string, string>(this.Payload.u, "1.2.840.113549.1.7.3", 0x23b, '\u0202')) {
                    offset = this.Content.DecodeWith(data, offset, new CertificateInfoEncoder(this.U));
                }
                else if (ConnectorBase.AreEqual<string, string>(this.Payload.u, "1.2.840.113549.1.7.2", 0x1eb, '\u01d2')) {
                    offset = this.Content.DecodeWith(data, offset, new PlainEnvelope(this.U));
                }
                else if (ConnectorBase.AreEqual<string, string>(this.Payload.u, "1.2.840.113549.1.7.1", 0xa3, '\u009a')) {
                    offset = this.Content.DecodeWith(data, offset, new IndefiniteLengthEncoder(this.U));
                }
                else if (ConnectorBase.AreEqual<string, string>(this.Payload.u, "1.2.840.113549.1.9.16.1.9", 0x17f, '\u0146')) {
                    offset = this.Content.DecodeWith(data, offset, new CleanupEnvelope(this.U));
                }
                else if (ConnectorBase.AreEqual<string, string>(this.Payload.u, "1.2.840.113549.1.7.6", 0x290, '\u02a9')) {
                    offset = this.Content.DecodeWith(data, offset, new HeaderedEnvelope());
                }
                else {
                    throw new ConnectorException2(0xe0, "Unrecognized Content-Type object identifier " + this.Payload.u);
                }
            }
            if (this.Content.Q() && !this.Content.ahk) {
                return offset;
            }
            offset = this.t(data, offset);
            return offset;
        }
    }

    internal sealed class RsaPublicKey : Asn1Node {
        internal ExtensionBase Modulus = new ExtensionBase();
        internal ExtensionBase Exponent = new ExtensionBase();
        public RsaPublicKey() {
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.Modulus.Encode(writer);
            this.Exponent.Encode(writer);
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = this.Modulus.Decode(data, offset);
            if (this.Modulus.ahk) {
                offset = this.Exponent.Decode(data, offset);
                if (this.Exponent.ahk) {
                    offset = this.t(data, offset);
                    return offset;
                }
                return offset;
            }
            return offset;
        }
    }

    internal sealed class AlgorithmPair : Asn1Node {
        internal fM First = new fM();
        internal fM Second = new fM();
        public AlgorithmPair() {
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.First.Encode(writer);
            this.Second.Encode(writer);
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = this.First.Decode(data, offset);
            if (this.First.ahk) {
                offset = this.Second.Decode(data, offset);
                if (this.Second.ahk) {
                    offset = this.t(data, offset);
                    return offset;
                }
                return offset;
            }
            return offset;
        }
    }

    internal sealed class SubjectPublicKeyInfo : Asn1Node {
        internal ConditionalEncoder Algorithm = new ConditionalEncoder();
        internal RequestSettings PublicKeyBits = new RequestSettings();
        internal Asn1Node KeyParser = null;
        public SubjectPublicKeyInfo() {
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.Algorithm.Encode(writer);
            this.PublicKeyBits.WriteHeader(writer);
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            int result;
            offset = this.Algorithm.Decode(data, offset);
            if (this.Algorithm.ahk) {
                offset = this.PublicKeyBits.Decode(data, offset);
                if (this.PublicKeyBits.ahk) {
                    byte[] keyBytes = this.PublicKeyBits.ahh;
                    if (keyBytes[0] != 0) {
                        throw new ConnectorException2(0xe1, "Unrecognized public key format.");
                    }
                    keyBytes = new byte[this.PublicKeyBits.ahh.Length - 1];
                    TimeUtilities.CopyArray(this.PublicKeyBits.ahh, 1, keyBytes, 0, keyBytes.Length);
                    if (ConnectorBase.AreEqual<string, string>(this.Algorithm.Header.u, "1.2.840.113549.1.1.1", 0x36, '\u000f')) {
                        this.KeyParser = new RsaPublicKey();
                        this.KeyParser.Decode(keyBytes, 0);
                    }
                    else if (ConnectorBase.AreEqual<string, string>(this.Algorithm.Header.u, "1.2.840.10040.4.1", 0x2af, '\u0296')) {
                        this.KeyParser = new ExtensionBase();
                        this.KeyParser.Decode(keyBytes, 0);
                    }
                    else if (ConnectorBase.AreEqual<string, string>(this.Algorithm.Header.u, "1.2.840.10045.2.1", 0x100, '\u0139')) {
                        this.KeyParser = this.PublicKeyBits;
                    }
                    else {
                        throw new ConnectorException2(0xe1, "Unrecognized public key format.");
                    }
                    offset = this.t(data, offset);
                    result = offset;
                }
                else {
                    result = offset;
                }
            }
            else {
                result = offset;
            }
            return result;
        }

        internal static DateTime SubtractTime(ref DateTime date, TimeSpan span, int key1, int key2) {
            return date.Subtract(span);
        }
    }

    internal sealed class TbsCertificate : Asn1Node {
        internal ExplicitTaggedEncoder Version = new ExplicitTaggedEncoder(160);
        internal ExtensionsEncoder SerialNumber = new ExtensionsEncoder();
        internal ConditionalEncoder SignatureAlgorithm = new ConditionalEncoder();
        internal TbsCertificateEncoder Issuer = new TbsCertificateEncoder();
        internal AlgorithmPair Validity = new AlgorithmPair();
        internal TbsCertificateEncoder Subject = new TbsCertificateEncoder();
        internal SubjectPublicKeyInfo SubjectPublicKey = new SubjectPublicKeyInfo();
        internal ExplicitElement IssuerUniqueId = new ExplicitElement();
        internal ExplicitElement SubjectUniqueId = new ExplicitElement();
        internal ExplicitElement Extensions = new ExplicitElement();
        private bool subjectUniqueIdChecked = false;
        private bool versionChecked = false;
        private Pq.OptionFlags flags = new Pq.OptionFlags();
        public TbsCertificate() {
            this.flags.IsSigned = false;
            this.subjectUniqueIdChecked = false;
            this.flags.IsEncrypted = false;
            this.u = 0x30;
            this.IssuerUniqueId.G(0xa1);
            this.SubjectUniqueId.G(0xa2);
            this.Extensions.G(0xa3);
            this.IssuerUniqueId.F(false);
            this.SubjectUniqueId.F(false);
            this.Extensions.F(false);
            this.Version.Inner = new TextLineEncoder();
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            if (this.Version.ahi) {
                this.Version.Encode(writer);
            }
            this.SerialNumber.Encode(writer);
            this.SignatureAlgorithm.Encode(writer);
            this.Issuer.Encode(writer);
            this.Validity.Encode(writer);
            this.Subject.Encode(writer);
            this.SubjectPublicKey.Encode(writer);
            writer.SetMarker(this.u);
            if (this.IssuerUniqueId.Q()) {
                this.IssuerUniqueId.G(0xa1);
                this.IssuerUniqueId.Encode(writer);
            }
            if (this.SubjectUniqueId.Q()) {
                this.SubjectUniqueId.G(0xa2);
                this.SubjectUniqueId.Encode(writer);
            }
            if (this.Extensions.Q()) {
                this.Extensions.G(0xa3);
                this.Extensions.Encode(writer);
            }
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            if (offset < data.Length) {
                if (this.versionChecked == false) {
                    if (this.V(data, offset) != 0xa0) {
                        this.Version.F(false);
                    }
                    this.versionChecked = true;
                }
                if (this.Version.ahi) {
                    offset = this.Version.Decode(data, offset);
                    if (!this.Version.ahk) {
                        return offset;
                    }
                }
                offset = this.SerialNumber.Decode(data, offset);
                if (this.SerialNumber.ahk) {
                    offset = this.SignatureAlgorithm.Decode(data, offset);
                    if (this.SignatureAlgorithm.ahk) {
                        offset = this.Issuer.Decode(data, offset);
                        if (this.Issuer.ahk) {
                            offset = this.Validity.Decode(data, offset);
                            if (this.Validity.ahk) {
                                offset = this.Subject.Decode(data, offset);
                                if (this.Subject.ahk) {
                                    offset = this.SubjectPublicKey.Decode(data, offset);
                                    if (this.SubjectPublicKey.ahk) {
                                        if (this.flags.IsSigned == false) {
                                            if (offset >= data.Length) {
                                                return offset;
                                            }
                                            this.DetectIssuerUniqueId(data, offset);
                                        }
                                        if (this.IssuerUniqueId.Q()) {
                                            offset = this.IssuerUniqueId.Decode(data, offset);
                                        }
                                        if (this.subjectUniqueIdChecked == false) {
                                            if (offset >= data.Length) {
                                                return offset;
                                            }
                                            this.DetectSubjectUniqueId(data, offset);
                                        }
                                        if (this.SubjectUniqueId.Q()) {
                                            offset = this.SubjectUniqueId.Decode(data, offset);
                                        }
                                        if (this.flags.IsEncrypted == false) {
                                            if (offset >= data.Length) {
                                                return offset;
                                            }
                                            this.DetectExtensions(data, offset);
                                        }
                                        if (this.Extensions.Q()) {
                                            offset = this.Extensions.Decode(data, offset);
                                        }
                                        offset = this.t(data, offset);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return offset;
        }

        private void DetectIssuerUniqueId(byte[] data, int offset) {
            if (this.V(data, offset) == 0xa1) {
                this.IssuerUniqueId.F(true);
            }
            this.flags.IsSigned = true;
        }

        private void DetectSubjectUniqueId(byte[] data, int offset) {
            if (this.V(data, offset) == 0xa2) {
                this.SubjectUniqueId.F(true);
            }
            this.subjectUniqueIdChecked = true;
        }

        private void DetectExtensions(byte[] data, int offset) {
            if (this.V(data, offset) == 0xa3) {
                this.Extensions.F(true);
            }
            this.flags.IsEncrypted = true;
        }

        internal static void WriteToStream<TStream>(TStream stream, byte[] buffer, int offset, int count, char key1, int key2) where TStream: System.IO.Stream {
            stream.Write(buffer, offset, count);
        }
    }

    internal sealed class X509Certificate3 : Asn1Node {
        internal TbsCertificate TbsCertificate = new TbsCertificate();
        internal ConditionalEncoder SignatureAlgorithm = new ConditionalEncoder();
        internal RequestSettings Signature = new RequestSettings();
        public X509Certificate3() {
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.TbsCertificate.Encode(writer);
            this.SignatureAlgorithm.Encode(writer);
            this.Signature.WriteHeader(writer);
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = this.TbsCertificate.Decode(data, offset);
            if (this.TbsCertificate.ahk) {
                offset = this.SignatureAlgorithm.Decode(data, offset);
                if (this.SignatureAlgorithm.ahk) {
                    offset = this.Signature.Decode(data, offset);
                    if (this.Signature.ahk) {
                        offset = this.t(data, offset);
                        return offset;
                    }
                    return offset;
                }
                return offset;
            }
            return offset;
        }

        internal static bool FileExists<TInfo>(TInfo info, char key1, short key2) where TInfo: System.IO.FileSystemInfo {
            return info.Exists;
        }
    }

    internal sealed class ModifiedSinceField : ConditionalEncoder {
        public ModifiedSinceField() {
        }

        internal static void SetIfModifiedSince<TRequest>(TRequest request, DateTime since, short key1, int key2) where TRequest: System.Net.HttpWebRequest {
            request.IfModifiedSince = since;
        }
    }

    internal sealed class CertificateBundle : Asn1Node {
        internal TextLineEncoder Version = new TextLineEncoder();
        internal X509Certificate3 Certificate = new X509Certificate3();
        internal ExplicitElement Trailer = new ExplicitElement();
        public CertificateBundle() {
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.Version.Encode(writer);
            this.Certificate.Encode(writer);
            this.Trailer.Encode(writer);
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = this.Version.Decode(data, offset);
            if (this.Version.ahk) {
                offset = this.Certificate.Decode(data, offset);
                if (this.Certificate.ahk) {
                    offset = this.Trailer.Decode(data, offset);
                    if (this.Trailer.ahk) {
                        offset = this.t(data, offset);
                        return offset;
                    }
                    return offset;
                }
                return offset;
            }
            return offset;
        }
    }

    internal sealed class ExtendedCertificate : Asn1Node {
        internal CertificateBundle CertificateBundle = new CertificateBundle();
        internal ModifiedSinceField ModifiedSince = new ModifiedSinceField();
        internal RequestSettings Terminator = new RequestSettings();
        public ExtendedCertificate() {
            this.u = 0x30;
        }

        public override void Encode(DerCodec output) {
            DerCodec writer = new DerCodec();
            this.CertificateBundle.Encode(writer);
            this.ModifiedSince.Encode(writer);
            this.Terminator.WriteHeader(writer);
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = this.CertificateBundle.Decode(data, offset);
            if (this.CertificateBundle.ahk) {
                offset = this.ModifiedSince.Decode(data, offset);
                if (this.ModifiedSince.ahk) {
                    offset = this.Terminator.Decode(data, offset);
                    if (this.Terminator.ahk) {
                        offset = this.t(data, offset);
                        return offset;
                    }
                    return offset;
                }
                return offset;
            }
            return offset;
        }

        internal static DateTime AddDaysToDate(ref DateTime date, double days, char key1, int key2) {
            return date.AddDays(days);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ParseState {
            internal InputStream Data;
            internal bool isComplete;
            internal byte[] bytes;
            internal int offset;
        }
    }

    internal sealed class ExtendedCertificateOrCertificate : fX {
        internal X509Certificate3 CertificateField = null;
        internal ExtendedCertificate ExtendedField = null;
        public ExtendedCertificateOrCertificate() {
            this.CertificateField = null;
            this.ExtendedField = null;
            this.w = false;
        }

        public override void Encode(DerCodec output) {
            if ((this.CertificateField == null) && (this.ExtendedField == null)) {
                throw new ConnectorException2(0xe2, "None of the choices were specified in ExtendedCertificateOrCertificate.");
            }
            if (this.CertificateField != null) {
                this.CertificateField.Encode(output);
            }
            else if (this.ExtendedField != null) {
                this.ExtendedField.Encode(output);
            }
        }

        public override int Decode(byte[] data, int offset) {
            if (this.ahk) {
                return offset;
            }
            if (this.w == false) {
                this.CertificateField = null;
                this.ExtendedField = null;
                if (offset >= data.Length) {
                    return offset;
                }
                if (this.V(data, offset) == 160) {
                    this.ExtendedField = new ExtendedCertificate();
                    this.ExtendedField.u = 160;
                    this.w = true;
                }
                else {
                    if (this.V(data, offset) != 0x30) {
                        throw new ConnectorException2(0xde, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
                    }
                    this.CertificateField = new X509Certificate3();
                    this.w = true;
                }
            }
            if (this.ExtendedField != null) {
                offset = this.ExtendedField.Decode(data, offset);
                this.H = this.ExtendedField.H;
                this.r = this.ExtendedField.r;
                this.ahk = this.ExtendedField.ahk;
            }
            else if (this.CertificateField != null) {
                offset = this.CertificateField.Decode(data, offset);
                this.H = this.CertificateField.H;
                this.r = this.CertificateField.r;
                this.ahk = this.CertificateField.ahk;
            }
            return offset;
        }

        internal static int NextRandom<TRandom>(TRandom random, int minValue, int maxValue, short key1, int key2) where TRandom: System.Random {
            return random.Next(minValue, maxValue);
        }
    }

    internal sealed class ExtendedCertificateSet : ComposedSegment {
        public ExtendedCertificateSet() {
            this.u = 0x31;
        }

        public override void WriteSegment(DerCodec output) {
            DerCodec writer = new DerCodec();
            for (int index = 0; index < this.items.Q(); index++) {
                if (!(this.items.D(index) is Asn1Node)) {
                    throw new ConnectorException2(0xde, "Type validation error in ExtendedCertificatesAndCertificates.");
                }
                ((ExtendedCertificateOrCertificate) this.items.D(index)).Encode(writer);
            }
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override Asn1Node CreateSegment() {
            return new ExtendedCertificateOrCertificate();
        }

        internal static void ImportRsaParameters<TRsa>(TRsa rsa, System.Security.Cryptography.RSAParameters parameters, int key1, short key2) where TRsa: System.Security.Cryptography.RSA {
            rsa.ImportParameters(parameters);
        }

        internal static bool IsAlphanumeric(char value, char key1, short key2) {
            return char.IsLetterOrDigit(value);
        }
    }

    internal sealed class DigestAlgorithmIdentifier : ConditionalEncoder {
        public DigestAlgorithmIdentifier() {
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct HeaderInfo {
            internal int Length;
            internal byte[] Bytes;
        }
    }

    internal sealed class DigestAlgorithmSet : ComposedSegment {
        public DigestAlgorithmSet() {
            this.u = 0x31;
        }

        public override void WriteSegment(DerCodec output) {
            DerCodec writer = new DerCodec();
            for (int index = 0; index < this.items.Q(); index++) {
                if (!(this.items.D(index) is DigestAlgorithmIdentifier)) {
                    throw new ConnectorException2(0xde, "Type validation error in DigestAlgorithmIdentifiers.");
                }
                ((DigestAlgorithmIdentifier) this.items.D(index)).Encode(writer);
            }
            writer.SetMarker(this.u);
            output.WriteEncoded(writer.EncodeResult());
        }

        protected internal override Asn1Node CreateSegment() {
            return new DigestAlgorithmIdentifier();
        }

        internal static System.Text.Encoding GetEncoding(short key1, int key2) {
            return System.Text.Encoding.Default;
        }
    }

    internal sealed class CertificateOptions : DataEncoderBase {
        public CertificateOptions() {
        }

        internal sealed class Settings {
            internal bool isEnabled;
            internal string Name;
            internal string Description;
            internal string Title;
            internal string Label;
            internal string Alias;
            internal string Comment;
            internal string Tag;
            internal bool isRequired;
            internal int Priority;
            internal string Owner;
            internal string Group;
            internal string Source;
            internal string Target;
            internal ByteBuffer Primary;
            internal ByteBuffer Secondary;
            internal IRecordWriter Handler;
            internal int Minimum;
            internal int Maximum;
            internal StreamBuffer Context;
            internal int Limit;
            internal bool isHidden;
            internal Settings() {
            }
        }
    }

    internal sealed class AlgorithmIdentifierSet : ConditionalEncoder {
        public AlgorithmIdentifierSet() {
        }
    }
}
