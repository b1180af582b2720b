/*
 * Represents a CHOICE between a CertificateSet, recognized by tag 48, and an
 * ExtendedCertificateSet carried under context tag [0] (byte 160). ReadFrom picks the alternative
 * from the first byte, records the choice in IsNegative, then delegates reading to the child. It
 * copies the child's header length, content length and completion, so a read that ends before the
 * element is complete can continue with more data. Encode writes whichever alternative is set.
 */
using System;
using System.Collections;

namespace SmtpOpsu
{
    internal sealed class ExtendedCertificateOrCertificate : BagEntry
    {
        internal CertificateSet Certificate;
        internal ExtendedCertificateSet ExtendedCertificate;
        public ExtendedCertificateOrCertificate()
        {
            Certificate = null;
            ExtendedCertificate = null;
            this.IsNegative = false;
        }

        public override void Encode(Asn1Codec output)
        {
            // At least one alternative must be set, or error 226 is thrown. If both are set, only
            // Certificate is written.
            bool chosen = Certificate != null || ExtendedCertificate != null;
            if (!chosen)
            {
                throw new SmtpException(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");
            }
            bool missing = Certificate == null;
            if (!missing)
            {
                Certificate.Encode(output);
            }
            else
            {
                missing = ExtendedCertificate == null;
                if (!missing)
                {
                    ExtendedCertificate.Encode(output);
                }
            }
        }

        public override int ReadFrom(byte[] data, int offset)
        {
            // An element that is already complete consumes nothing and returns the offset
            // unchanged.
            bool pending = !IsComplete;
            if (!pending)
            {
                return offset;
            }
            // The flag IsNegative records that a choice was made, so a resumed read keeps the same
            // alternative instead of checking the tag again.
            bool skip = this.IsNegative;
            if (!skip)
            {
                Certificate = null;
                ExtendedCertificate = null;
                // With no byte left at the offset, the choice cannot be made yet. The offset is
                // returned and IsNegative stays false, so a later call repeats the tag check.
                skip = offset < data.Length;
                if (!skip)
                {
                    return offset;
                }

                skip = !(this.ReadByte(data, offset) == 160);
                if (!skip)
                {
                    ExtendedCertificate = new ExtendedCertificateSet();
                    // The [0] tag replaces the child's own SEQUENCE tag 48 (implicit tagging), so
                    // the child expects 160 when it reads.
                    ExtendedCertificate.ExpectedTag = 160;
                    this.IsNegative = true;
                }
                else
                {
                    skip = !(this.ReadByte(data, offset) == 48);
                    if (!skip)
                    {
                        Certificate = new CertificateSet();
                        this.IsNegative = true;
                    }
                    else
                    {
                        // Any first byte other than 160 or 48 is rejected with error 222.
                        throw new SmtpException(222,
                            "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
                    }
                }
            }

            skip = ExtendedCertificate == null;
            if (!skip)
            {
                offset = ExtendedCertificate.ReadFrom(data, offset);
                // Copying the child's lengths and completion makes this wrapper report the same
                // extent as the element it holds.
                HeaderLength = ExtendedCertificate.HeaderLength;
                ContentLength = ExtendedCertificate.ContentLength;
                IsComplete = ExtendedCertificate.IsComplete;
            }
            else
            {
                skip = Certificate == null;
                if (!skip)
                {
                    offset = Certificate.ReadFrom(data, offset);
                    HeaderLength = Certificate.HeaderLength;
                    ContentLength = Certificate.ContentLength;
                    IsComplete = Certificate.IsComplete;
                }
            }

            return offset;
        }

        internal static Guid CreateGuid(char keyA, short keyB)
        {
            return Guid.NewGuid();
        }

        internal static void PopulateHashtable<T0, T1, T2>(T2 table, T1 key, T0 value, char keyA, char keyB) where T2 : Hashtable
        {
            table[key] = value;
        }
    }
}
