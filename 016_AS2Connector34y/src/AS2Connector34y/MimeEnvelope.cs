/*
 * Defines ASN.1 DER node types that build and read nested SEQUENCE, SET and context-tagged
 * structures. Each Encode writes its children in a fixed order into a private DerCodec, applies
 * its own tag with SetMarker and hands the result to the parent codec. Each Decode walks the byte
 * array from an offset, passing the returned offset from child to child, and stops early when a
 * required child reports ValidDecode false. Optional children are found by peeking the next tag
 * byte once and remembering that the check ran. Collection classes check item types and create
 * element nodes. GeneralName converts between tagged name values and readable text, and several
 * classes also carry small static helpers around string, stream, directory, thread and date calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace AS2Connector34y
{
	/// <summary>
	/// Represents one SignerInfo from a PKCS7 SignedData blob.
	/// </summary>
	internal class MimeEnvelope: Asn1Node
	{
        /// <summary>
        /// Children in encode and decode order; SignaturePart and EncryptionPart are the optional
        /// context-tagged [0] and [1] elements, and all the others are always written.
        /// </summary>
        internal TextLineEncoder Preamble;
        internal 
            CertificateSequenceEncoder Identifier;
        internal DigestAlgorithmIdentifier Boundary;
        internal SetOfEncoder SignaturePart;
        internal AlgorithmIdentifierSet DataPart;
        internal CertificateOptions Trailer;
        internal ExplicitElement EncryptionPart;


        /// <summary>
        /// Records that ApplySignatureFlag has already peeked at the byte after Boundary, so a
        /// later Decode on this instance reuses the stored presence of SignaturePart instead of
        /// peeking again.
        /// </summary>
        private bool bAuthenticatedAttributesPresent;

		/// <summary></summary>
		public MimeEnvelope() : base()
		{
            Preamble = new TextLineEncoder();
            Identifier = new CertificateSequenceEncoder();
            Boundary = new DigestAlgorithmIdentifier();
            SignaturePart = new SetOfEncoder();
            DataPart = new AlgorithmIdentifierSet();
            Trailer = new CertificateOptions();
            EncryptionPart = new ExplicitElement();
            bAuthenticatedAttributesPresent = false;
            // The matching one-time peek flag for EncryptionPart, set by ApplyEncryptionFlag.
            TrailingPresenceChecked = false;
            // 48 is 0x30, the DER tag of a constructed SEQUENCE.
            ASNTag = 48;

            // these are optional.
            SignaturePart.Present(false);
            EncryptionPart.Present(false);

            // set the expected tag, to make sure decoding works.
            SignaturePart.ASNTag = 160;
            // 160 and 161 are 0xA0 and 0xA1, the context-specific constructed tags [0] and [1];
            // the peek methods compare the next byte against these same values.
            EncryptionPart.ASNTag = 161;

		}


        /// <summary>
        /// Children go into a fresh DerCodec so the whole body can be wrapped once; after
        /// SetMarker(ASNTag), the bytes from EncodeResult are written to a. Optional parts are
        /// written only when flagged present.
        /// </summary>
        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            Preamble.Encode(v);
            Identifier.Encode(v);
            Boundary.Encode(v);
            if (SignaturePart.Present())
            {
                // The tag is forced to 0xA0 just before writing, whatever value the field holds at
                // that point.
                SignaturePart.SetASNTag(0xA0);
                SignaturePart.WriteSegment(v);
            }
            DataPart.Encode(v);
            Trailer.Encode(v);
            if (EncryptionPart.Present())
            {
                EncryptionPart.SetASNTag(0xA1);
                EncryptionPart.Encode(v);
            }

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());

        }

        /// <summary>
        /// Each child's Decode takes the buffer and current offset and returns the next offset.
        /// When a required child fails, the offset it returned goes straight back to the caller and
        /// the later children keep their constructor state.
        /// </summary>
        protected internal override int Decode(byte[] a, int v)
        {
            int postV = 0;
            int u = v;

            u = Preamble.Decode(a, u);
            if (Preamble.ValidDecode == false) return u;

            u = Identifier.Decode(a, u);
            if (Identifier.ValidDecode == false) return u;

            u = Boundary.Decode(a, u);
            if (Boundary.ValidDecode == false) return u;

            // we need to record whether the authenticatedAttributes is 
            // present.

            // we need to read a byte without conuming it.

            if (bAuthenticatedAttributesPresent == false)
            {
                // With no byte left to peek, decoding stops here and returns the current offset
                // without reading DataPart or Trailer.
                if (u >= a.Length) return u;
                // Peeks without advancing u, so the optional element and DataPart both start
                // reading from the same byte.
                ApplySignatureFlag(a, u);
            }

            // When the peeked byte was 0xA0 this element consumes its bytes; otherwise u is
            // unchanged and DataPart reads from that byte.
            if (SignaturePart.Present())
            {
                // we need to check if tht is the next element...
                u = SignaturePart.Decode(a, u);
            }

            u = DataPart.Decode(a, u);
            if (DataPart.ValidDecode == false) return u;

            u = Trailer.Decode(a, u);
            if (Trailer.ValidDecode == false) return u;


            // The [1] element can only be the last child, so it is looked for only when bytes
            // remain; at u == a.Length both the peek and its decode are skipped.
            if (u < a.Length)
            {
                if (TrailingPresenceChecked == false)
                {
                    ApplyEncryptionFlag(a, u);
                }

                if (EncryptionPart.Present())
                {
                    // we need to check if that is the next element...
                    u = EncryptionPart.Decode(a, u);
                }
            }

            // The offset after the last child is passed through ReadEndOfContents, and the caller
            // continues from the value it returns.
            u = ReadEndOfContents(a, u);

            postV = u;

            return postV;
        }


        /// <summary>
        /// Reads the byte at v, which Decode has checked to be inside the array. SignaturePart is
        /// marked present only for 0xA0. The flag is set whatever the result, so it records that
        /// the check ran, not that the element exists.
        /// </summary>
        protected internal void ApplySignatureFlag(byte[] a, int v)
        {
            if (ReadByte(a, v) == 0xA0) 
            {
                SignaturePart.Present(true);
            }
            else
            {
                SignaturePart.Present(false);
            }

            this.bAuthenticatedAttributesPresent = true;
        }


        /// <summary>
        /// Same one-time peek for the trailing element: only 0xA1 marks EncryptionPart present.
        /// Decode calls this only while u &lt; a.Length.
        /// </summary>
        protected internal void ApplyEncryptionFlag(byte[] a, int v)
        {
            if (ReadByte(a, v) == 0xA1)
            {
                EncryptionPart.Present(true);
            }
            else
            {
                EncryptionPart.Present(false);
            }

            this.TrailingPresenceChecked = true;
        }

        /// <summary>
        /// Plain data holder with no behaviour of its own.
        /// </summary>
        internal class HeaderEntry
        {
            internal LocalFileWriter Writer;
            internal string Name;
            internal string Value;

            internal HeaderEntry()
            {
            }
        }
	}

    /// <summary>
    /// SET (tag 49 = 0x31) whose elements are MimeEnvelope nodes. WriteSegment encodes them in list
    /// order into one body and wraps it, and CreateSegment supplies a new MimeEnvelope as this
    /// collection's element type.
    /// </summary>
    internal class SignerInfosSequence : ComposedSegment
    {
        /// <summary></summary>
        public SignerInfosSequence() : base()
        {
            ASNTag = 49;
        }

        public override void WriteSegment(DerCodec a)
        {
            DerCodec v = new DerCodec();

            for (int i = 0; i < items.Count(); i++)
            {
                // An item of any other type throws error 222 before anything reaches a, so items
                // already encoded into v are dropped along with it.
                if ((items.Get(i) is MimeEnvelope) == false)
                {
                    throw new ConnectorException2(222, "Type validation error in SignerInfos.");
                }
                ((MimeEnvelope)items.Get(i)).Encode(v);
            }
            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());
        }

        protected internal override Asn1Node CreateSegment()
        {
            return new MimeEnvelope();

        }

    }

    /// <summary>
    /// Bytes is static, so one array is shared by every ByteTable instance.
    /// </summary>
    internal class ByteTable: DataEncoderBase
    {
        internal static byte[] Bytes;

        public ByteTable() : base()
        {
        }
    }

    /// <summary>
    /// SEQUENCE read and written in this order: VersionField, ContentType, Payload, an optional [0]
    /// Signature, an optional [1] Encryption, then Trailer as a set of MimeEnvelope nodes.
    /// </summary>
    internal class PlainEnvelope: Asn1Node
    {
        internal TextLineEncoder 
            VersionField;
        internal 
            DigestAlgorithmSet 
                ContentType;
        internal 
            ContentInfo 
                Payload;
        internal 
            ExtendedCertificateSet 
                Signature;
        internal ExplicitElement 
            Encryption;
        internal 
            SignerInfosSequence 
                Trailer;
        

        /// <summary>
        /// Only settings.Checked is used here, as the one-time peek flag for Encryption, in the
        /// same way PresenceChecked serves Signature.
        /// </summary>
        private DateAdjuster.AdjustSettings settings;

        public PlainEnvelope() : base()
        {
            this.settings = new DateAdjuster.AdjustSettings();
            VersionField = new TextLineEncoder();
            ContentType = new DigestAlgorithmSet();
            this.Payload = new ContentInfo();
            Signature = new ExtendedCertificateSet();
            this.Encryption = new ExplicitElement();
            Trailer = new SignerInfosSequence();

            this.PresenceChecked = false;
            bool bTmpl = false;
            this.settings.Checked = bTmpl;
            ASNTag = 48;

            ((Asn1Node)Signature).ASNTag = 160;
            // Only Encryption is explicitly marked absent at construction; Signature keeps its own
            // default until Decode peeks.
            this.Encryption.Present(false);


        }

        /// <summary>
        /// Same setup as the default constructor, except that Payload is then replaced by a
        /// ContentInfo built from tmpl, so the first ContentInfo is discarded.
        /// </summary>
        public PlainEnvelope(DataSink tmpl) : base()
        {
            this.settings = new DateAdjuster.AdjustSettings();
            VersionField = new TextLineEncoder();
            ContentType = new DigestAlgorithmSet();
            this.Payload = new ContentInfo();
            Signature = new ExtendedCertificateSet();
            this.Encryption = new ExplicitElement();
            Trailer = new SignerInfosSequence();

            this.PresenceChecked = false;
            bool bTmpl = false;
            this.settings.Checked = bTmpl;
            this.Payload = new ContentInfo(tmpl);
            ASNTag = 48;

            ((Asn1Node)Signature).ASNTag = 160;
            this.Encryption.Present(false);
        }

        
        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            // Tag 2 is the universal INTEGER tag; it is forced here just before the version is
            // written.
            VersionField.ASNTag = 2;

            // The version is written as a universal INTEGER, then the fields follow in the order
            // Decode expects them.
            VersionField.Encode(v);
            this.ContentType.WriteSegment(v);
            Payload.Encode(v);
            if (Signature.Present())
            {
                Signature.SetASNTag(0xA0);
                Signature.WriteSegment(v);
            }
            if (Encryption.Present())
            {
                Encryption.SetASNTag(0xA1);
                Encryption.Encode(v);
            }
            // Trailer is written last and without a condition; with zero items,
            // SignerInfosSequence.WriteSegment still emits an empty, tagged SET.
            this.Trailer.WriteSegment(v);

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());

        }

        /// <summary>
        /// Same offset-passing pattern as MimeEnvelope.Decode, but here both optional elements come
        /// before Trailer, and each peek is preceded by an end-of-buffer check.
        /// </summary>
        protected internal override int Decode(byte[] a, int v)
        {
            int i = v;

            i = VersionField.Decode(a, i);
            if (VersionField.ValidDecode == false) return i;

            i = ContentType.Decode(a, i);
            if (ContentType.ValidDecode == false) return i;

            i = Payload.Decode(a, i);
            if (Payload.ValidDecode == false) return i;

            if (PresenceChecked == false)
            {
                // If Payload used up the last byte, decoding stops here and Trailer is never read.
                if (i >= a.Length) return i;
                SignaturePresent(a, i);
            }

            if (Signature.Present())
            {
                i = Signature.Decode(a, i);
            }

            if (settings.Checked == false)
            {
                // Without bytes left, Trailer is not read either; the method returns the current
                // offset.
                if (i >= a.Length) return i;
                EncryptionPresent(a, i);
            }

            if (Encryption.Present())
            {
                i = Encryption.Decode(a, i);
            }

            i = Trailer.Decode(a, i);
            if (Trailer.ValidDecode == false) return i;

            i = ReadEndOfContents(a, i);

            return i;
          
        }

        /// <summary>
        /// 160 is 0xA0; any other byte means the [0] element is absent and the next child starts at
        /// i.
        /// </summary>
        private void SignaturePresent(byte[] a, int i)
        {
            if (ReadByte(a, i) == 160)
            {
                Signature.Present(true);
            }
            else
            {
                Signature.Present(false);
            }
            this.PresenceChecked = true;
        }

        /// <summary>
        /// 161 is 0xA1. The check is recorded in settings.Checked rather than in PresenceChecked.
        /// </summary>
        private void EncryptionPresent(byte[] a, int i)
        {
            if (ReadByte(a, i) == 161)
            {
                Encryption.Present(true);
            }
            else
            {
                Encryption.Present(false);
            }
            settings.Checked = true;
        }

        /// <summary>
        /// Removes i elements starting at index x through ArrayList.RemoveRange, which throws when
        /// that range falls outside the list.
        /// </summary>
        internal static void TrimList<T0>(T0 v, int x, int i, short o, int u) where T0 : ArrayList
        {
            v.RemoveRange(x, i);
        }
    }


    /// <summary>
    /// Two-field SEQUENCE of Header then Table, both required, so no peek flags are needed.
    /// </summary>
    internal class RandomNameEnvelope: Asn1Node
    {

        internal DigestAlgorithmIdentifier
            Header;
        internal ByteTable
            Table;


        public RandomNameEnvelope() : base()
        {
            Header = new DigestAlgorithmIdentifier();
            Table = new ByteTable();

            ASNTag = 48;
        }

        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            Header.Encode(v);
            Table.Encode(v);

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());
        }

        protected internal override int Decode(byte[] a, int v)
        {
            int i = v;

            i = Header.Decode(a, i);
            if (Header.ValidDecode == false) return i;

            i = Table.Decode(a, i);
            if (Table.ValidDecode == false) return i;

            i = ReadEndOfContents(a, i);

            return i;

        }

        /// <summary>
        /// Returns Path.GetRandomFileName(), a new random name on each call.
        /// </summary>
        internal static string CreateTempName(char v, char x)
        {
            return Path.GetRandomFileName();
        }
    }

    internal class StreamHelpers: ConditionalEncoder
    {
        public StreamHelpers() : base()
        {
        }

        internal static string RemoveFrom<T0>(T0 v, int x, short i, char o) where T0 : class
        {
            // Casts v to string and returns its first x characters, since Remove(x) drops
            // everything from index x on. A non-string v throws InvalidCastException, and an x
            // beyond the length throws ArgumentOutOfRangeException.
            return ((string)(object)v).Remove(x);
        }

        internal static long SeekStream<T0>(T0 v, long x, SeekOrigin i, int o, short u) where T0 : Stream
        {
            // Returns the stream's new position, as reported by Stream.Seek.
            return v.Seek(x, i);
        }
    }

    /// <summary>
    /// Three required children: Header, Utilities and Payload. The tmpl constructor replaces the
    /// Payload built by the field initializer.
    /// </summary>
    internal class CleanupEnvelope: Asn1Node
    {
        internal TextLineEncoder Header = new TextLineEncoder();
        internal StreamHelpers Utilities = new StreamHelpers();
        internal ContentInfo Payload = new ContentInfo();


        public CleanupEnvelope() : base()
        {
            ASNTag = 48;
        }

        public CleanupEnvelope(DataSink tmpl): base()
        {
            ASNTag = 48;
            Payload = new ContentInfo(tmpl);
        }

        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            Header.Encode(v);
            Utilities.Encode(v);
            this.Payload.Encode(v);

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());
        }

        protected internal override int Decode(byte[] a, int v)
        {
            int i = v;

            i = Header.Decode(a, i);
            if (Header.ValidDecode == false) return i;

            i = Utilities.Decode(a, i);
            if (Utilities.ValidDecode == false) return i;

            i = Payload.Decode(a, i);
            if (Payload.ValidDecode == false) return i;

            i = ReadEndOfContents(a, i);

            return i;
        }

        internal static void DeleteDirectory<T0>(T0 v, char x, int i) where T0 : class
        {
            // Directory.Delete without the recursive flag throws IOException when the directory is
            // not empty.
            Directory.Delete((string)(object)v);
        }

    }

    /// <summary>
    /// Two required children: Header, then Content.
    /// </summary>
    internal class HeaderedEnvelope: Asn1Node
    {

        internal TextLineEncoder 
            Header;
        internal ValidityEncoder 
            Content;

        public HeaderedEnvelope() : base()
        {
            Header = new TextLineEncoder();
            Content = new ValidityEncoder();

            ASNTag = 48;
        }

        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            Header.Encode(v);
            this.Content.Encode(v);

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());
        }

        protected internal override int Decode(byte[] a, int v)
        {
            int i = v;


            i = Header.Decode(a, i);
            if (Header.ValidDecode == false) return i;

            i = Content.Decode(a, i);
            if (Content.ValidDecode == false) return i;

            i = ReadEndOfContents(a, i);

            return i;

        }

        internal static bool CompareText<T0, T1>(T1 x, T0 i, StringComparison o, int u, char h)
            where T0 : class
            where T1 : class
        {
            // Uses string.Equals with the given comparison, so OrdinalIgnoreCase makes "A" equal
            // "a". A null x throws NullReferenceException, while a null i only gives false.
            return ((string)(object)x).Equals((string)(object)i, o);
        }
    }


    internal class CertificateEntries: ConditionalEncoder
    {
        public CertificateEntries() : base()
        {
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order the fields, so this struct cannot be marshalled
        /// to unmanaged code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct CertificateEntry
        {
            internal SmimeMessage Certificate;
        }
    }

    /// <summary>
    /// SEQUENCE of Header, an optional Flag and Trailer. Flag is found by peeking for tag 1, the
    /// universal BOOLEAN tag, rather than a context tag.
    /// </summary>
    internal class FlaggedEnvelope: Asn1Node
    {

        internal PrimitiveEncoderBase 
            Header;
        internal Asn1Node 
            Flag;
        internal DataEncoderBase 
            Trailer;

        public FlaggedEnvelope() : base()
        {
            Header = new PrimitiveEncoderBase();
            Flag = new Asn1Node();
            Trailer = new DataEncoderBase();

            this.OptionalPresenceChecked = false;
            ASNTag = 48;
            // Decode compares the peeked byte with this same value, 1.
            Flag.SetASNTag(1);

        }

        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            Header.Encode(v);
            if (Flag.Present())
            {
                this.Flag.Encode(v);
            }

            this.Trailer.Encode(v);

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());

        }

        protected internal override int Decode(byte[] a, int v)
        {
            int i = v;

            i = Header.Decode(a, i);
            if (Header.ValidDecode == false) return i;

            // The peek runs once per instance. If the buffer ends after Header, decoding returns
            // before Trailer.
            if (OptionalPresenceChecked == false) 
            {
                if (i >= a.Length) return i;
                FlagPresent(a, i);
            }

            if (Flag.Present())
            {
                i = Flag.Decode(a, i);
            }

            i = Trailer.Decode(a, i);
            if (Trailer.ValidDecode == false) return i;

            i = ReadEndOfContents(a, i);

            return i;

        }

        private void FlagPresent(byte[] a, int i)
        {
            // A byte other than 1 means Trailer starts at i, and Flag is skipped.
            if (ReadByte(a, i) == 1)
            {
              
                Flag.Present(true);
            }
            else
            {
                Flag.Present(false);
            }

            
            this.OptionalPresenceChecked = true;
        }

        internal static bool StartsWithText<T0, T1>(T0 v, T1 x, short i, char o)
            where T0 : class
            where T1 : class
        {
            // string.StartsWith(string) compares using the current culture, not ordinally.
            return ((string)(object)v).StartsWith((string)(object)x);
        }

        internal static char[] ToCharBuffer<T0>(T0 v, short x, char i) where T0 : class
        {
            return ((string)(object)v).ToCharArray();
        }

        internal static Thread CurrentWorkerThread(short v, short i)
        {
            // Returns the thread that calls this method.
            return Thread.CurrentThread;
        }

        internal static DateTime ParseDate<T0, T1, T2>(T1 v, T2 x, T0 i, short o, int u)
            where T0 : IFormatProvider
            where T1 : class
            where T2 : class
        {
            // DateTime.ParseExact throws FormatException unless v matches the format x exactly
            // under the provider i.
            return DateTime.ParseExact((string)(object)v, (string)(object)x, (IFormatProvider)i);
        }
    }

    /// <summary>
    /// SEQUENCE whose elements are FlaggedEnvelope nodes. Any other item type throws error 222
    /// before anything is written to a.
    /// </summary>
    internal class ExtensionSequence: ComposedSegment
    {

        public ExtensionSequence() : base()
        {
            ASNTag = 48;
        }

        public override void WriteSegment(DerCodec a)
        {
            DerCodec v = new DerCodec();

            for (int i = 0; i < items.Count(); i++)
            {
                if ((items.Get(i) is FlaggedEnvelope) == false)
                {
                    throw new ConnectorException2(222, "Type validation error in Extensions.");
                }
                ((FlaggedEnvelope)items.Get(i)).Encode(v);
            }

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());
        }


        protected internal override Asn1Node CreateSegment()
        {
            return new FlaggedEnvelope();

        }
    }

    /// <summary>
    /// SEQUENCE whose elements are GeneralName nodes, with the same type check and error 222.
    /// </summary>
    internal class SubjectAltNameSequence: ComposedSegment
    {
        public SubjectAltNameSequence() : base()
        {
            ASNTag = 48;
        }

        public override void WriteSegment(DerCodec a)
        {
            DerCodec v = new DerCodec();

            for (int i = 0; i < items.Count(); i++)
            {
                if ((items.Get(i) is GeneralName) == false)
                {
                    throw new ConnectorException2(222, "Type validation error in Extensions.");
                }
                ((GeneralName)items.Get(i)).Encode(v);
            }

            v.SetMarker(ASNTag);
            a.WriteEncoded(v.EncodeResult());
        }


        protected internal override Asn1Node CreateSegment()
        {
            return new GeneralName();

        }
    }

    /// <summary>
    /// Text holds the name in readable form, and GeneralNameType is the low four bits of the tag.
    /// The starting tag 160 (0xA0) gives type 0.
    /// </summary>
    internal class GeneralName: Asn1Node
    {

        internal string Text = "";
        internal int GeneralNameType = 0;

        public GeneralName() : base()
        {
            ASNTag = 160;
        }

        /// <summary>
        /// The tag's low nibble picks the content form. Types 1, 2 and 6 write Text through
        /// CertificateCodec.EncodeDefault, type 7 writes four octets, and any other type throws,
        /// including type 0 from the constructor's tag.
        /// </summary>
        public override void Encode(DerCodec a)
        {
            DerCodec v = new DerCodec();

            v.SetMarker(ASNTag);
            GeneralNameType = ASNTag & 15;

            switch (ASNTag & 15)
            {
                case 1: //.rot822Name:
                case 2: // dNSName
                case 6: // .uRI:
                    v.WriteBytes(CertificateCodec.EncodeDefault(Text));
                    break;
                case 7: //.ipAddress:
                    // Text must split on dots into exactly four parts. Each part is parsed and
                    // masked with & 255, which keeps only the low 8 bits, so a part of 300 becomes
                    // 44.
                    string[] strIP = CertificateCodec.SplitValuesSimple(Text, ".");
                    if (strIP.Length != 4)
                    {
                        throw new ConnectorException2(ContextHelper.JoinStrings<string, string>(Text, " not supported", '\u01AD', '\u01E4'));
                    }
                    byte[] tmp = new byte[4];
                    tmp[0] = (byte)(SignedPartStream.ParseInteger<string>(strIP[0], 872, '\u030F') & 255);
                    tmp[1] = (byte)(SignedPartStream.ParseInteger<string>(strIP[1], 294, '\u0141') & 255);
                    tmp[2] = (byte)(SignedPartStream.ParseInteger<string>(strIP[2], 209, '\u00B6') & 255);
                    tmp[3] = (byte)(SignedPartStream.ParseInteger<string>(strIP[3], 459, '\u01AC') & 255);
                    v.WriteBytes(tmp);
                    break;
                default:
                    throw new ConnectorException2("SubjectAltName:" + ASNTag + " not supported.");
            }

            a.WriteEncoded(v.EncodeResult());
        }



        /// <summary>
        /// Reads the tag byte at v and keeps its low nibble as GeneralNameType. It then builds a
        /// child decoder for that type with the exact tag byte and turns the child's content into
        /// Text. At or past the end of a, v comes back with nothing changed.
        /// </summary>
        protected internal override int Decode(byte[] a, int v)
        {
            int x = v;

            if (v >= a.Length)
            {
                // end of stuff, ok.
                return x;
            }

            x = v;
            Asn1Node oble = null;
            GeneralNameType = (int)ReadByte(a, v) & 15;


            switch (GeneralNameType)
            {
                case 0: //.other:
                    oble = new ContentTypeAttribute();
                    break;
                case 1: //.rot822Name:
                    oble = new ObjectIdentifierElement();
                    break;
                case 2: // dNSName
                    oble = new ObjectIdentifierElement();
                    break;
                case 6: // .uRI:
                    oble = new ObjectIdentifierElement();
                    break;
                case 7: //.ipAddress:
                    oble = new DataEncoderBase();
                    break;
                default:
                    oble = new DataEncoderBase();
                    break;
            }

            // The tag is rebuilt as 0x80 | type, so a read byte of 0x82 gives type 2 and an ASNTag
            // of 130.
            ASNTag = GeneralNameType | 128;
            // The child gets the byte actually read, so its tag check matches whatever form
            // arrived.
            oble.SetASNTag(ReadByte(a, v));

            v = oble.Decode(a, v);

            // On child failure the starting offset x is returned, so the caller sees no bytes
            // consumed, while GeneralNameType and ASNTag already hold the new values.
            if (oble.ValidDecode == false)
            {
                return x;
            }

            // For type 0 with this object id, Text is the content bytes up to the first zero byte
            // or the end of the array. For example, bytes 'a', 'b', 0, 'c' stop the loop at index
            // 2 and give "ab".
            if (GeneralNameType == 0 && ConnectorBase.AreEqual<string, string>(((ContentTypeAttribute)oble).contentType.ObjectId, "1.3.6.1.4.1.311.20.2.3", 756, '\u02CD'))
            {
                // Microsoft UPN
                byte[] arrUpn = ((ContentTypeAttribute)oble).contentLength.Content.Value;
                int index = 0;
                for (index = 0; (index < arrUpn.Length) && (arrUpn[index] != 0); index++)
                {
                    ;
                }
                Text =
                    CertificateCodec.DecodeDefault(arrUpn, 0, index);

            }
            else if (GeneralNameType == 7)
            {
                // IP content of any length other than four bytes throws error 446. Otherwise the
                // four byte values, each masked to 0..255, are joined with dots.
                if (oble.Value.Length != 4)
                {
                    throw new ConnectorException2(446, "Error decoding.");
                }
                this.Text = BlobHolder.JoinStrings(new object[] { oble.Value[0] & 255, ".", oble.Value[1] & 255, ".", oble.Value[2] & 255, ".", oble.Value[3] & 255 }, 645, '\u0295');
            }
            else
            {
                // Names of types 1, 2 and 6, and of any other type except 0 and 7, become Text
                // through CertificateCodec.BytesToString on the raw content. A type 0 value with a
                // different object id also takes this branch.
                Text = CertificateCodec.BytesToString(oble.Value);
            }

            // Length and offset bookkeeping is copied from the child, which did the actual
            // parsing.
            DecodedLength = oble.DecodedLength;
            this.DecodedOffset = oble.DecodedOffset;

            v = ReadEndOfContents(a, v);
            return v;
        }
    }
}
