/*
 * Encodes and decodes a DER SEQUENCE of nine mandatory members in fixed order, followed by an
 * optional trailer marked with context tag [0]. Encode writes every member into a scratch buffer,
 * adds the trailer only when it is flagged present, then wraps the buffer with Tag. Decode parses
 * the members in the same order and stops at the first one that does not decode. It probes once
 * for the trailer through CheckTrailer and keeps the result in OptionalChecked.
 */
namespace AS2Connector34y
{
    internal sealed class CertificateSet : Asn1Node
    {
        /// <summary>
        /// The members below are encoded and decoded in declaration order; reordering either Encode
        /// or Decode alone breaks round trips.
        /// </summary>
        internal TextLineEncoder version;

        internal ExtensionBase issuerName;

        internal ExtensionBase subjectName;

        internal ExtensionBase extensions;

        internal ExtensionBase notBefore;

        internal ExtensionBase notAfter;

        internal ExtensionBase publicKey;

        internal ExtensionBase signature;

        internal ExtensionBase signer;

        /// <summary>
        /// Optional member, written and parsed only while IsPresent reports true.
        /// </summary>
        internal AttributeList trailer;

        public CertificateSet()
        {
            this.version = new TextLineEncoder();
            this.issuerName = new ExtensionBase();
            this.subjectName = new ExtensionBase();
            this.extensions = new ExtensionBase();
            this.notBefore = new ExtensionBase();
            this.notAfter = new ExtensionBase();
            this.publicKey = new ExtensionBase();
            this.signature = new ExtensionBase();
            this.signer = new ExtensionBase();
            this.trailer = new AttributeList();
            // Cleared so that the first Decode probes for the trailer; CheckTrailer sets it once
            // the probe has run.
            this.OptionalChecked = false;
            // 48 is the DER tag byte 0x30, a constructed SEQUENCE.
            this.Tag = 48;
        }

        public override void Encode(DerCodec codec)
        {
            // Members are collected in a separate buffer so that SetMarker can wrap their combined
            // bytes in a single tagged element before it is written to codec.
            DerCodec buffer = new DerCodec();
            this.version.Encode(buffer);
            this.issuerName.Encode(buffer);
            this.subjectName.Encode(buffer);
            this.extensions.Encode(buffer);
            this.notBefore.Encode(buffer);
            this.notAfter.Encode(buffer);
            this.publicKey.Encode(buffer);
            this.signature.Encode(buffer);
            this.signer.Encode(buffer);
            // The trailer is retagged with 160 before writing. It therefore always goes out under
            // context tag [0], the tag CheckTrailer looks for when decoding.
            if (this.trailer.IsPresent())
            {
                this.trailer.SetContextTag(160);
                this.trailer.WriteSegment(buffer);
            }
            buffer.SetMarker(this.Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        /// <summary>
        /// Returns the offset after the last byte consumed. If a member fails to decode, the offset
        /// reached by that member is returned at once without calling FinishDecode.
        /// </summary>
        protected internal override int Decode(byte[] data, int offset)
        {
            offset = this.version.Parse(data, offset);
            int result;
            if (!this.version.Decoded)
            {
                result = offset;
            }
            else
            {
                offset = this.issuerName.Parse(data, offset);
                if (!this.issuerName.Decoded)
                {
                    result = offset;
                }
                else
                {
                    offset = this.subjectName.Parse(data, offset);
                    if (!this.subjectName.Decoded)
                    {
                        result = offset;
                    }
                    else
                    {
                        offset = this.extensions.Parse(data, offset);
                        if (!this.extensions.Decoded)
                        {
                            result = offset;
                        }
                        else
                        {
                            offset = this.notBefore.Parse(data, offset);
                            if (!this.notBefore.Decoded)
                            {
                                result = offset;
                            }
                            else
                            {
                                offset = this.notAfter.Parse(data, offset);
                                if (!this.notAfter.Decoded)
                                {
                                    result = offset;
                                }
                                else
                                {
                                    offset = this.publicKey.Parse(data, offset);
                                    if (!this.publicKey.Decoded)
                                    {
                                        result = offset;
                                    }
                                    else
                                    {
                                        offset = this.signature.Parse(data, offset);
                                        if (!this.signature.Decoded)
                                        {
                                            result = offset;
                                        }
                                        else
                                        {
                                            offset = this.signer.Parse(data, offset);
                                            if (!this.signer.Decoded)
                                            {
                                                result = offset;
                                            }
                                            else
                                            {
                                                // The trailer probe runs only once per instance; on
                                                // later calls the earlier presence result is reused.
                                                if (!this.OptionalChecked)
                                                {
                                                    // With no bytes left after signer there can be no
                                                    // trailer, so decoding finishes here without peeking
                                                    // past the end of data.
                                                    if (offset >= data.Length)
                                                    {
                                                        return this.FinishDecode(data, offset);
                                                    }
                                                    this.CheckTrailer(data, offset);
                                                }
                                                // Reached both after a fresh probe and when
                                                // OptionalChecked was already true; in the latter
                                                // case presence stays whatever it was before this
                                                // call.
                                                if (this.trailer.IsPresent())
                                                {
                                                    offset = this.trailer.Parse(data, offset);
                                                }
                                                offset = this.FinishDecode(data, offset);
                                                result = offset;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the trailer present only when the next tag is 160 (context tag [0]); in every case the
        /// probe is recorded as done.
        /// </summary>
        private void CheckTrailer(byte[] data, int offset)
        {
            if (this.PeekTag(data, offset) == 160)
            {
                this.trailer.SetPresent(true);
            }
            this.OptionalChecked = true;
        }
    }
}
