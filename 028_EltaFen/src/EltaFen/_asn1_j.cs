/*
 * Provides the BER codecs for a signed-data structure and the sets it contains. Every Encode
 * writes its children into a fresh BerStream, stamps this element's tag on it and appends the
 * finished encoding to the parent stream. Every Decode opens a sub-reader, checks the tag, reads
 * the children in the same order and then closes the sub-sequence. The three set classes keep
 * their items in an ObjectList and repeat one loop pattern. Optional context-tagged members use
 * their definite-length flag as a presence marker. Field order in Encode and Decode must therefore
 * stay aligned.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace EltaFen
{
    internal sealed class ExtendedCertificatesAndCertificates : AsnElement
    {
        /// <summary>
        /// Encode casts each item to ExtendedCertificateOrCertificate, so only that type should be
        /// added here.
        /// </summary>
        internal ObjectList certificates = new ObjectList();

        public ExtendedCertificatesAndCertificates()
        {
            // 49 (0x31) is the universal SET tag; SignedData replaces it with 160 when this set is
            // used as its [0] field.
            this.tag = 49;
        }

        public void AddChoice(ExtendedCertificateOrCertificate d)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.certificates, d, 270, 264);
        }

        public int Count()
        {
            int d = this.certificates.t();
            return d;
        }

        public override void Encode(BerStream d)
        {
            // Children are encoded into a separate stream first, so the finished contents can be
            // wrapped with this element's tag before anything reaches the parent.
            object e = new BerStream();
            int j = 0;
            while (j < this.certificates.t())
            {
                bool l = this.certificates.G(j) is AsnElement;
                if (!l)
                {
                    throw new ArchiveException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
                }
                ((ExtendedCertificateOrCertificate)this.certificates.G(j)).Encode((BerStream)e);
                j++;
            }
            (e as BerStream).SetTagNumber(this.tag);
            // C# evaluates arguments left to right, so the final flag, written count and padding
            // flag are read from the child stream after FinalizeEncoding has run.
            d.AppendEncoded((e as BerStream).FinalizeEncoding(), (e as BerStream).GetIsFinal(), (e as BerStream).GetWrittenCount(), (e as BerStream).GetNeedsPadding());
        }

        public override void Decode(BerStream d)
        {
            // The tag is checked on the sub-reader before any item is read, and CloseSubSequence
            // runs only after the loop has consumed the last item.
            object e = d.CreateSubReader();
            this.ValidateTag(e as BerStream);
            // Replacing the list discards any items added before decoding; an empty set leaves the
            // list empty.
            this.certificates = new ObjectList();
            while (true)
            {
                bool flag = ((BerStream)e).IsAtEnd();
                if (flag)
                {
                    break;
                }
                // A fresh choice object is made for each item; its Decode picks the alternative or
                // throws error 222 on an unknown tag byte.
                object j = new ExtendedCertificateOrCertificate();
                (j as ExtendedCertificateOrCertificate).Decode((BerStream)e);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.certificates, j as ExtendedCertificateOrCertificate, 189, 187);
            }
            (e as BerStream).CloseSubSequence();
        }

        internal sealed class Holder
        {
            internal int Value;

            internal Holder()
            {
            }
        }
    }
    /// <summary>
    /// This class adds no members of its own; all encoding and decoding comes from ContentEnvelope.
    /// </summary>
    internal sealed class DigestAlgorithmIdentifier : ContentEnvelope
    {
        public DigestAlgorithmIdentifier()
        {
        }
    }
    internal sealed class DigestAlgorithmIdentifiers : AsnElement
    {
        internal ObjectList digestAlgorithms = new ObjectList();

        public DigestAlgorithmIdentifiers()
        {
            // This is the same SET tag as the certificate set, but SignedData does not override it
            // here.
            this.tag = 49;
        }

        public void AddDigest(DigestAlgorithmIdentifier e)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.digestAlgorithms, e, 22, 16);
        }

        public int Count()
        {
            int e = this.digestAlgorithms.t();
            return e;
        }

        public DigestAlgorithmIdentifier GetDigest(int e)
        {
            // The cast throws InvalidCastException if the value stored at that index is not a
            // DigestAlgorithmIdentifier.
            iD j = (DigestAlgorithmIdentifier)this.digestAlgorithms.G(e);
            return (DigestAlgorithmIdentifier)j;
        }

        public override void Encode(BerStream e)
        {
            object j = new BerStream();
            int l = 0;
            while (l < this.digestAlgorithms.t())
            {
                // This check tests the exact type that is cast below, so a foreign item fails with
                // error 222 before the parent stream receives anything.
                bool t = this.digestAlgorithms.G(l) is DigestAlgorithmIdentifier;
                if (!t)
                {
                    throw new ArchiveException(222, "Type validation error in DigestAlgorithmIdentifiers.");
                }
                ((DigestAlgorithmIdentifier)this.digestAlgorithms.G(l)).Encode(j as BerStream);
                l++;
            }
            (j as BerStream).SetTagNumber(this.tag);
            e.AppendEncoded((j as BerStream).FinalizeEncoding(), (j as BerStream).GetIsFinal(), (j as BerStream).GetWrittenCount(), (j as BerStream).GetNeedsPadding());
        }

        public override void Decode(BerStream e)
        {
            object j = e.CreateSubReader();
            this.ValidateTag(j as BerStream);
            // Earlier entries are dropped, so after decoding the list holds exactly the
            // identifiers found in the set.
            this.digestAlgorithms = new ObjectList();
            while (true)
            {
                bool t = (j as BerStream).IsAtEnd();
                if (t)
                {
                    break;
                }
                object l = new DigestAlgorithmIdentifier();
                (l as DigestAlgorithmIdentifier).Decode((BerStream)j);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.digestAlgorithms, l as DigestAlgorithmIdentifier, 891, 893);
            }
            (j as BerStream).CloseSubSequence();
        }
    }
    internal sealed class SignerInfos : AsnElement
    {
        /// <summary>
        /// Encode and Decode both work only with SignerInformation entries; any other type in this
        /// list makes Encode throw error 222.
        /// </summary>
        internal ObjectList signers = new ObjectList();

        public SignerInfos()
        {
            this.tag = 49;
        }

        public void AddSigner(SignerInformation e)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.signers, e, 155, 157);
        }

        public int Count()
        {
            int e = this.signers.t();
            return e;
        }

        public SignerInformation GetSigner(int e)
        {
            AsnElement j = (SignerInformation)this.signers.G(e);
            return (SignerInformation)j;
        }

        public override void Encode(BerStream e)
        {
            object j = new BerStream();
            int l = 0;
            while (l < this.signers.t())
            {
                bool m = this.signers.G(l) is SignerInformation;
                if (!m)
                {
                    throw new ArchiveException(222, "Type validation error in SignerInfos.");
                }
                ((SignerInformation)this.signers.G(l)).Encode((BerStream)j);
                l++;
            }
            (j as BerStream).SetTagNumber(this.tag);
            e.AppendEncoded((j as BerStream).FinalizeEncoding(), (j as BerStream).GetIsFinal(), (j as BerStream).GetWrittenCount(), (j as BerStream).GetNeedsPadding());
        }

        public override void Decode(BerStream e)
        {
            object j = e.CreateSubReader();
            this.ValidateTag(j as BerStream);
            // The list is rebuilt from scratch, so a decoded SignerInfos never mixes old and newly
            // read signers.
            this.signers = new ObjectList();
            while (true)
            {
                bool m = (j as BerStream).IsAtEnd();
                if (m)
                {
                    break;
                }
                AsnElement l = new SignerInformation();
                (l as SignerInformation).Decode((BerStream)j);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.signers, l as SignerInformation, 546, 548);
            }
            (j as BerStream).CloseSubSequence();
        }
    }
    /// <summary>
    /// Holds one signer's record. Its fields are written and read in declaration order, and the [0]
    /// and [1] members are optional.
    /// </summary>
    internal sealed class SignerInformation : AsnElement
    {
        internal CertificateKeyHelper version = new CertificateKeyHelper();
        internal EnvelopeContentWriter digests = new EnvelopeContentWriter();
        internal DigestAlgorithmIdentifier digestAlgorithms = new DigestAlgorithmIdentifier();
        internal AttributeValueRowSet signatureAlgorithms = new AttributeValueRowSet();
        internal ConnectionInfo contentInfo = new ConnectionInfo();
        internal SocketEndReceiver signedAttributes = new SocketEndReceiver();
        internal AsnPrimitive crls = new AsnPrimitive();

        public SignerInformation()
        {
            this.tag = 48;
            // False on these two members means they are omitted, so a newly built signer writes
            // neither until a flag is set to true.
            this.signatureAlgorithms.SetDefiniteLength(false);
            this.crls.SetDefiniteLength(false);
            this.signatureAlgorithms.tag = 160;
            this.crls.tag = 161;
        }

        public override void Encode(BerStream d)
        {
            object e = new BerStream();
            this.version.Encode((BerStream)e);
            this.digests.Encode(e as BerStream);
            this.digestAlgorithms.Encode(e as BerStream);
            // Only a present [0] member is written, and its tag is reapplied as 160 right before
            // it is encoded.
            bool j = this.signatureAlgorithms.IsDefiniteLength();
            if (j)
            {
                this.signatureAlgorithms.SetTag(160);
                this.signatureAlgorithms.Encode((BerStream)e);
            }
            this.contentInfo.Encode(e as BerStream);
            this.signedAttributes.Encode((BerStream)e);
            j = this.crls.IsDefiniteLength();
            if (j)
            {
                this.crls.SetTag(161);
                this.crls.Encode(e as BerStream);
            }
            (e as BerStream).SetTagNumber(this.tag);
            d.AppendEncoded((e as BerStream).FinalizeEncoding(), (e as BerStream).GetIsFinal(), (e as BerStream).GetWrittenCount(), (e as BerStream).GetNeedsPadding());
        }

        public override void Decode(BerStream d)
        {
            object e = d.CreateSubReader();
            this.ValidateTag(e as BerStream);
            this.version.Decode((BerStream)e);
            this.digests.Decode(e as BerStream);
            this.digestAlgorithms.Decode((BerStream)e);
            // Presence is judged from the next tag byte: 160 marks the optional [0] member, and
            // anything else leaves it absent so decoding moves on to contentInfo.
            bool j = (e as BerStream).TryReadByte() == 160;
            if (j)
            {
                this.signatureAlgorithms.SetDefiniteLength(true);
                this.signatureAlgorithms.Decode(e as BerStream);
            }
            else
            {
                this.signatureAlgorithms.SetDefiniteLength(false);
            }
            this.contentInfo.Decode(e as BerStream);
            this.signedAttributes.Decode((BerStream)e);
            // Likewise, 161 (0xA1, context-specific [1]) marks the optional CRL member; clearing
            // the flag when it is absent makes a later Encode skip it.
            j = (e as BerStream).TryReadByte() == 161;
            if (j)
            {
                this.crls.SetDefiniteLength(true);
                this.crls.Decode((BerStream)e);
            }
            else
            {
                this.crls.SetDefiniteLength(false);
            }
            (e as BerStream).CloseSubSequence();
        }
    }
    /// <summary>
    /// This is the top-level SEQUENCE (tag 48). Its fields are version, digest algorithms, content
    /// info, optional certificates [0], optional CRLs [1] and signer infos.
    /// </summary>
    internal sealed class SignedData : AsnElement
    {
        internal CertificateKeyHelper version = new CertificateKeyHelper();
        internal DigestAlgorithmIdentifiers digestAlgorithms = new DigestAlgorithmIdentifiers();
        internal ContentInfoCodec contentInfo = new ContentInfoCodec(true);
        internal ExtendedCertificatesAndCertificates certificates = new ExtendedCertificatesAndCertificates();
        internal AsnPrimitive crls = new AsnPrimitive();
        internal SignerInfos signerInfos = new SignerInfos();

        public SignedData()
        {
            this.tag = 48;
            // Retagging the certificate SET as context-specific [0] lets Decode tell it apart from
            // the [1] CRLs and the signer-info SET that follow.
            this.certificates.tag = 160;
            // Only the CRL member is marked absent here; whether the certificate set is written
            // depends on its own IsDefiniteLength default until Decode or a caller sets it.
            this.crls.SetDefiniteLength(false);
        }

        public override void Encode(BerStream d)
        {
            object e = new BerStream();
            this.version.Encode(e as BerStream);
            this.digestAlgorithms.Encode((BerStream)e);
            this.contentInfo.Encode((BerStream)e);
            // Optional members are written only when flagged present, keeping the [0]-before-[1]
            // order that Decode expects.
            bool j = this.certificates.IsDefiniteLength();
            if (j)
            {
                this.certificates.SetTag(160);
                this.certificates.Encode(e as BerStream);
            }
            j = this.crls.IsDefiniteLength();
            if (j)
            {
                this.crls.SetTag(161);
                this.crls.Encode(e as BerStream);
            }
            this.signerInfos.Encode((BerStream)e);
            (e as BerStream).SetTagNumber(this.tag);
            d.AppendEncoded((e as BerStream).FinalizeEncoding(), (e as BerStream).GetIsFinal(), (e as BerStream).GetWrittenCount(), (e as BerStream).GetNeedsPadding());
        }

        public override void Decode(BerStream d)
        {
            object e = d.CreateSubReader();
            this.ValidateTag(e as BerStream);
            this.version.Decode(e as BerStream);
            this.digestAlgorithms.Decode((BerStream)e);
            this.contentInfo.Decode((BerStream)e);
            // If both optional tag bytes are missing, the next element read is the signer-info
            // SET, whose tag is then checked by its own Decode.
            bool j = (e as BerStream).TryReadByte() == 160;
            if (j)
            {
                this.certificates.SetDefiniteLength(true);
                this.certificates.Decode((BerStream)e);
            }
            else
            {
                this.certificates.SetDefiniteLength(false);
            }
            j = (e as BerStream).TryReadByte() == 161;
            if (j)
            {
                this.crls.SetDefiniteLength(true);
                this.crls.Decode((BerStream)e);
            }
            else
            {
                this.crls.SetDefiniteLength(false);
            }
            this.signerInfos.Decode(e as BerStream);
            (e as BerStream).CloseSubSequence();
        }
    }
    internal sealed class ConnectionInfo : ContentEnvelope
    {
        public ConnectionInfo()
        {
        }

        /// <summary>
        /// Auto layout lets the runtime order these fields freely, which also means this struct
        /// cannot be marshaled to native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ConnectionFields
        {
            internal Formatter Subject;
            internal Formatter Issuer;
            internal Formatter SerialNumber;
            internal FeedData PublicKey;
            internal bool IsValid;
            internal Handler Date;
        }
    }
    /// <summary>
    /// All encoding comes from OctetStringValue; SignerInformation uses this class for its
    /// signed-attributes field.
    /// </summary>
    internal sealed class SocketEndReceiver : OctetStringValue
    {
        public SocketEndReceiver()
        {
        }
    }
}
