namespace QuadeRix
{
    /// <summary>
    /// The body of a PKCS#10 certificate request (CertificationRequestInfo): the version (0),
    /// the subject name, the subject's public key and the [0] attributes. The second names are
    /// the ones CertificateStore builds a request through.
    /// </summary>
    internal sealed class RecordCodec : BerElement
    {
        internal IntegerDecoder Version = new IntegerDecoder();
        internal OctetString Subject = new OctetString();
        internal SubjectPublicKeyInfo PublicKeyInfo = new SubjectPublicKeyInfo();
        internal ConstructedValue Attributes = new PrivateKeyAttributes();

        internal OctetString b { get { return Subject; } set { Subject = value; } }
        internal SubjectPublicKeyInfo fiw { get { return PublicKeyInfo; } set { PublicKeyInfo = value; } }
        internal ConstructedValue fix { get { return Attributes; } set { Attributes = value; } }

        public RecordCodec()
        {
            this.tag = 48;
            this.Version.IntegerValue = 0;
            this.Attributes.SetTag(160);
        }

        public override void WriteTo(BerCodec writer)
        {
            BerCodec encoder = new BerCodec();
            this.Version.WriteTo(encoder);
            this.Subject.WriteTo(encoder);
            this.PublicKeyInfo.WriteTo(encoder);
            this.Attributes.SetTag(160);
            this.Attributes.WriteTo(encoder);
            encoder.SetDepth(this.tag);
            writer.WriteEncodedValue(encoder.BuildEncodedValue());
        }

        /// <summary>
        /// Each part must finish before the next is read; the attributes are read only when the
        /// next byte is their context tag.
        /// </summary>
        protected internal override int DecodeContent(byte[] buffer, int position)
        {
            position = this.Version.Decode(buffer, position);
            if (!this.Version.finished)
            {
                return position;
            }
            position = this.Subject.Decode(buffer, position);
            if (!this.Subject.finished)
            {
                return position;
            }
            position = this.PublicKeyInfo.Decode(buffer, position);
            if (!this.PublicKeyInfo.finished)
            {
                return position;
            }
            if (position < buffer.Length && ReadByte(buffer, position) == 160)
            {
                this.Attributes.SetTag(160);
                position = this.Attributes.Decode(buffer, position);
                if (!this.Attributes.finished)
                {
                    return position;
                }
            }
            return this.SkipEndOfContents(buffer, position);
        }
    }
}
