using System;

namespace QuadeRix
{
    /// <summary>
    /// Dotted object identifier strings used by the encoders. Values must match the published
    /// registrations exactly, because they are compared and encoded as text.
    /// </summary>
    internal sealed class ObjectIdentifiers2
    {
        public const string IdDsa = "1.2.840.10040.4.1";
        public const string IdDsaWithSha1 = "1.2.840.10040.4.3";
        public const string IdRsaEncryption = "1.2.840.113549.1.1.1";
        public const string IdMd2WithRsa = "1.2.840.113549.1.1.2";
        public const string IdMd5WithRsa = "1.2.840.113549.1.1.4";
        public const string IdSha1WithRsa = "1.2.840.113549.1.1.5";
        public const string IdSha256WithRsa = "1.2.840.113549.1.1.11";
        public const string IdSha384WithRsa = "1.2.840.113549.1.1.12";
        public const string IdSha512WithRsa = "1.2.840.113549.1.1.13";
        public const string IdSha224WithRsa = "1.2.840.113549.1.1.14";
        public const string IdData = "1.2.840.113549.1.7.1";
        public const string IdEnvelopedData = "1.2.840.113549.1.7.3";
        public const string IdSignedData = "1.2.840.113549.1.7.2";
        public const string IdEncryptedData = "1.2.840.113549.1.7.6";
        public const string IdUnstructuredName = "1.2.840.113549.1.9.2";
        public const string IdContentType = "1.2.840.113549.1.9.3";
        public const string IdMessageDigest = "1.2.840.113549.1.9.4";
        public const string IdSigningTime = "1.2.840.113549.1.9.5";
        public const string IdSmimeCapabilityList = "1.2.840.113549.1.9.8";
        public const string IdSmimeSigningTime = "1.2.840.113549.1.9.16.1.9";
        public const string IdSmimeCmsAlgorithm = "1.2.840.113549.1.9.16.3.8";
        public const string IdFriendlyName = "1.2.840.113549.1.9.20";
        public const string IdLocalKeyId = "1.2.840.113549.1.9.21";
        public const string IdCertTypes = "1.2.840.113549.1.9.22.1";
        public const string IdPbeWithSha1And128BitRc4 = "1.2.840.113549.1.12.1.1";
        public const string IdPbeWithSha1And40BitRc4 = "1.2.840.113549.1.12.1.2";
        public const string IdPbeWithSha1And3KeyTripleDes = "1.2.840.113549.1.12.1.3";
        public const string IdPbeWithSha1And2KeyTripleDes = "1.2.840.113549.1.12.1.4";
        public const string IdPbeWithSha1AndRc2128 = "1.2.840.113549.1.12.1.5";
        public const string IdPbeWithSha1AndRc240 = "1.2.840.113549.1.12.1.6";
        public const string IdKeyBagPkcs12 = "1.2.840.113549.1.12.10.1.1";
        public const string IdShroudedKeyBag = "1.2.840.113549.1.12.10.1.2";
        public const string IdCertBagPkcs12 = "1.2.840.113549.1.12.10.1.3";
        public const string IdMd5 = "1.2.840.113549.2.5";
        public const string IdRc2Cbc = "1.2.840.113549.3.2";
        public const string IdRc4 = "1.2.840.113549.3.4";
        public const string IdDes3Cbc = "1.2.840.113549.3.7";
        public const string IdMicrosoftCsp = "1.3.6.1.4.1.311.17.1";
        public const string IdDesCbc = "1.3.14.3.2.7";
        public const string IdSha1 = "1.3.14.3.2.26";
        public const string IdSha1WithRsaOiw = "1.3.14.3.2.29";
        public const string IdAes128Ecb = "2.16.840.1.101.3.4.1";
        public const string IdAes128Cbc = "2.16.840.1.101.3.4.1.2";
        public const string IdAes192Cbc = "2.16.840.1.101.3.4.1.22";
        public const string IdAes256Cbc = "2.16.840.1.101.3.4.1.42";
        public const string IdCommonName = "2.5.4.3";
        public const string IdSerialNumber = "2.5.4.5";
        public const string IdCountry = "2.5.4.6";
        public const string IdLocality = "2.5.4.7";
        public const string IdState = "2.5.4.8";
        public const string IdStreetAddress = "2.5.4.9";
        public const string IdOrganization = "2.5.4.10";
        public const string IdOrganizationalUnit = "2.5.4.11";
        public const string IdTitle = "2.5.4.12";
        public const string IdPostalCode = "2.5.4.17";
        public const string IdUid = "0.9.2342.19200300.100.1.1";
        public const string IdMail = "0.9.2342.19200300.100.1.3";
        public const string IdEmailAddress = "1.2.840.113549.1.9.1";
        public const string IdDomainComponent = "0.9.2342.19200300.100.1.25";
        public const string IdKeyUsage = "2.5.29.15";
        public const string IdSubjectAltName = "2.5.29.17";
        public const string IdBasicConstraints = "2.5.29.19";
        public const string IdAuthorityKeyIdentifier = "2.5.29.35";
        public const string IdExtendedKeyUsage = "2.5.29.37";
        public ObjectIdentifiers2()
        {
        }
    }

    internal sealed class SequenceEncoder : Asn1ObjectIdentifier
    {
        public SequenceEncoder()
        {
        }
    }

    internal sealed class SubjectNameEncoder : Asn1Element
    {
        internal sealed class NameState {
            internal CriteriaOperator Value;
        }
        internal SequenceEncoder Header = new SequenceEncoder();
        internal Asn1Element Footer = new Asn1Element();
        /// <summary>
        /// Tag 48 is the universal SEQUENCE tag. Footer skips tag checking because its type varies
        /// from one entry to the next.
        /// </summary>
        public SubjectNameEncoder()
        {
            this.Tag = 48;
            Footer.SetCheckTag(false);
        }

        /// <summary>
        /// Header and Footer are encoded into a private buffer first, so the enclosing writer
        /// receives one finished element. The buffer's length mode and byte count travel with the
        /// raw bytes.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            Header.Write(buffer);
            Footer.Write(buffer);
            buffer.BeginSequence();
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// Reading mirrors the write order. The Footer is read untyped and its tag is captured
        /// afterwards, so any value type is accepted.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            Header.Read(child);
            Footer.Read(child);
            Footer.ReadTag(child);
            child.SkipEndOfContents();
        }
    }

    internal sealed class AttributeSetEncoder : Asn1Element
    {
        internal UntypedList Attributes = new UntypedList();

        /// <summary>
        /// Tag 49 is the universal SET tag.
        /// </summary>
        public AttributeSetEncoder()
        {
            this.Tag = 49;
        }

        public void AddAttribute(Asn1Element attribute)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(Attributes, attribute, 579, 550);
        }

        /// <summary>
        /// Every stored entry must be an Asn1Element. Entries are checked one at a time during
        /// writing, so a bad entry throws 222 after the earlier entries are already in the buffer.
        /// An empty list encodes an empty SET.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();

            for (int index = 0; index < this.Attributes.CountItems(); index++)
            {
                bool isValid = this.Attributes.PeekAt(index) is Asn1Element;

                if (!isValid)
                {
                    throw new ProtocolException(222, "Type validation error in SetOfAttributeValues.");
                }

                ((Asn1Element)this.Attributes.PeekAt(index)).Write(buffer);
            }

            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// The list is replaced rather than appended to, so reading twice does not duplicate
        /// entries. Each element keeps the tag it was read with, so it can be re-encoded unchanged.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Attributes = new UntypedList();

            while (!child.IsEndOfData())
            {
                Asn1Element attribute = new Asn1Element();
                attribute.SetCheckTag(false);
                attribute.Read(child);
                attribute.SetTag(child.GetTag());
                SessionHandler.CollectState<System.Collections.ArrayList, object>(Attributes, attribute, 751, 650);
            }

            child.SkipEndOfContents();
        }
    }

    internal sealed class ExtensionSetEncoder : Asn1Element
    {
        internal UntypedList Entries = new UntypedList();

        public ExtensionSetEncoder()
        {
            this.Tag = 49;
        }

        public void AddEntry(AttributeBase entry)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, entry, 748, 649);
        }

        /// <summary>
        /// Only AttributeBase entries are accepted; any other type throws 222 during writing.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();

            for (int index = 0; index < this.Entries.CountItems(); index++)
            {
                bool isValid = this.Entries.PeekAt(index) is AttributeBase;

                if (!isValid)
                {
                    throw new ProtocolException(222, "Type validation error in SetOfAttributeValues.");
                }

                ((AttributeBase)this.Entries.PeekAt(index)).Write(buffer);
            }

            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// Clears previous entries, then reads entries until the child reader is exhausted.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Entries = new UntypedList();

            while (!child.IsEndOfData())
            {
                AttributeBase entry = new AttributeBase();
                entry.SetCheckTag(false);
                entry.Read(child);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, entry, 569, 604);
            }

            child.SkipEndOfContents();
        }

        internal static void AppendAll<T0, T1>(T0 list, T1 items, int key1, int key2) where T0 : System.Collections.ArrayList where T1 : System.Collections.ICollection
        {
            list.AddRange(items);
        }
    }

    internal sealed class RdnSequenceEncoder : Asn1Element
    {
		/// <summary>The culture of a name; the last two arguments are not used.</summary>
		internal static System.Globalization.CultureInfo GetCulture<T0>(T0 name, int key1, int key2) where T0 : class
		{
			return new System.Globalization.CultureInfo((string)(object)name);
		}

        internal UntypedList Entries = new UntypedList();

        public RdnSequenceEncoder()
        {
            this.Tag = 49;
        }

        public void AddName(SubjectNameEncoder name)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, name, 17, 116);
        }

        /// <summary>
        /// Only SubjectNameEncoder entries are accepted; any other type throws 222.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();

            for (int index = 0; index < this.Entries.CountItems(); index++)
            {
                bool isValid = this.Entries.PeekAt(index) is SubjectNameEncoder;

                if (!isValid)
                {
                    throw new ProtocolException(222, "Type validation error in RDNSequence.");
                }

                ((SubjectNameEncoder)this.Entries.PeekAt(index)).Write(buffer);
            }

            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// Each element is decoded as a SubjectNameEncoder until no data remains.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Entries = new UntypedList();

            while (!child.IsEndOfData())
            {
                SubjectNameEncoder name = new SubjectNameEncoder();
                name.Read(child);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, name, 663, 754);
            }

            child.SkipEndOfContents();
        }
    }

    internal sealed class RdnSetEncoder : Asn1Element
    {
        internal UntypedList Entries = new UntypedList();

        /// <summary>
        /// Tag 48 is SEQUENCE. The entries inside it use SET tags.
        /// </summary>
        public RdnSetEncoder()
        {
            this.Tag = 48;
        }

        public void AddSequence(RdnSequenceEncoder sequence)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, sequence, 948, 977);
        }

        /// <summary>
        /// Only RdnSequenceEncoder entries are accepted; any other type throws 222.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();

            for (int index = 0; index < this.Entries.CountItems(); index++)
            {
                bool isValid = this.Entries.PeekAt(index) is RdnSequenceEncoder;

                if (!isValid)
                {
                    throw new ProtocolException(222, "Type validation error in RDNSequence.");
                }

                ((RdnSequenceEncoder)this.Entries.PeekAt(index)).Write(buffer);
            }

            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Entries = new UntypedList();

            while (!child.IsEndOfData())
            {
                RdnSequenceEncoder sequence = new RdnSequenceEncoder();
                sequence.Read(child);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, sequence, 527, 618);
            }

            child.SkipEndOfContents();
        }
    }

    /// <summary>
    /// Adds no tag of its own. Reading and writing pass straight through to Sets.
    /// </summary>
    internal sealed class IdentityEncoder : Asn1Element
    {
        internal RdnSetEncoder Sets = new RdnSetEncoder();
        /// <summary>The name's relative distinguished names, as the certificate builders call them.</summary>
        internal RdnSetEncoder Value { get { return Sets; } set { Sets = value; } }

        public IdentityEncoder()
        {
        }

        public override void Write(BerCodec2 writer)
        {
            this.Sets.Write(writer);
        }

        public override void Read(BerCodec2 reader)
        {
            this.Sets.Read(reader);
        }

        internal static string i<T0>(T0 request, int key1, int key2) where T0 : class
        {
            return (request as System.Web.HttpRequest).FilePath;
        }
    }

    internal sealed class FormatEncoder : Asn1BigInteger
    {
        internal sealed class FormatState {
            internal IEventDispatchSink Result;
        }
        public FormatEncoder()
        {
        }

        internal static string FormatString<T0>(T0 format, object[] args, int key1, int key2) where T0 : class
        {
            return string.Format((string)(object)format, args);
        }
    }

    internal sealed class IdentityFormatEncoder : Asn1Element
    {
        internal IdentityEncoder Identity = new IdentityEncoder();
        internal FormatEncoder Formatter = new FormatEncoder();

        public IdentityFormatEncoder()
        {
            this.Tag = 48;
        }

        /// <summary>
        /// Field order is fixed: the identity first, then the integer. Read must follow the same
        /// order.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.Identity.Write(buffer);
            this.Formatter.Write(buffer);
            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Identity.Read(child);
            this.Formatter.Read(child);
            child.SkipEndOfContents();
        }
    }

    internal sealed class Rc2ParametersEncoder : Asn1Element
    {
        public const int ErrorCode = 223;
        internal Asn1Integer KeySizes;
        internal Asn1OctetString Parameters = new Asn1OctetString();

        public Rc2ParametersEncoder()
        {
            this.Tag = 48;
            this.KeySizes = new Asn1Integer();
        }

        /// <summary>
        /// Maps an RC2 effective key size in bits to the version number stored in the parameters.
        /// Only 40, 64 and 128 are accepted; any other size throws ProtocolException 223 and leaves
        /// KeySizes unchanged.
        /// </summary>
        public void SetKeySize(int keySize)
        {
            switch (keySize)
            {
                case 40:
                this.KeySizes.Value = 160;
                break;
                case 64:
                this.KeySizes.Value = 120;
                break;
                case 128:
                this.KeySizes.Value = 58;
                break;
                default:
                throw new ProtocolException(223, "Unsupported key size for RC2.");
            }
        }
        /// <summary>
        /// The exact inverse of SetKeySize. Both switches must keep the same three pairs, or a
        /// value written here will not read back. For example, 64 is stored as 120 and 120 reads
        /// back as 64. A decoded value outside the three known pairs throws 223 instead of guessing
        /// a size.
        /// </summary>
        public int GetKeySize()
        {
            int keySize;
            switch (this.KeySizes.Value)
            {
                case 160:
                keySize = 40;
                break;
                case 120:
                keySize = 64;
                break;
                case 58:
                keySize = 128;
                break;
                default:
                throw new ProtocolException(223, "Unsupported key size for RC2.");
            }
            return keySize;
        }

        /// <summary>
        /// KeySizes is written before Parameters; Read expects exactly this order.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.KeySizes.Write(buffer);
            this.Parameters.Write(buffer);
            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.KeySizes.Read(child);
            this.Parameters.Read(child);
            child.SkipEndOfContents();
        }
    }

    internal class OptionalEncoder : Asn1Element
    {
        internal Asn1ObjectIdentifier Primary = new Asn1ObjectIdentifier();
        public Asn1Element Optional = new Asn1Element();
        // The algorithm's identifier and parameters under the names the certificate builders call.
        internal Asn1ObjectIdentifier Algorithm { get { return Primary; } set { Primary = value; } }
        internal Asn1ObjectIdentifier ObjectId { get { return Primary; } set { Primary = value; } }
        internal Asn1Element Parameters { get { return Optional; } set { Optional = value; } }

        /// <summary>
        /// Optional is read with tag checking off, so any element type is accepted after the
        /// identifier. It starts out marked present, so a freshly built encoder writes it.
        /// </summary>
        public OptionalEncoder()
        {
            this.Tag = 48;
            this.Optional.SetCheckTag(false);
            this.Optional.SetDefiniteLength(true);
        }

        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.Primary.Write(buffer);
            // IsDefinite doubles as the presence flag for Optional. When it is false, only Primary
            // goes into the sequence.
            bool absent = !this.Optional.IsDefinite();

            if (!absent)
            {
                this.Optional.Write(buffer);
            }

            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Primary.Read(child);
            // The optional field counts as present only if data remains after Primary. For
            // example, a sequence holding only the identifier leaves Optional marked absent.
            this.Optional.SetDefiniteLength(!child.IsEndOfData());
            bool present = this.Optional.IsDefinite();

            if (!present)
            {
                child.SkipEndOfContents();
            }
            else
            {
                this.Optional.Read(child);
                this.Optional.ReadTag(child);
                child.SkipEndOfContents();
            }
        }
    }

    internal sealed class ExplicitOptionalEncoder : OptionalEncoder
    {
        public ExplicitOptionalEncoder()
        {
        }
    }

    internal sealed class ImplicitOptionalEncoder : OptionalEncoder
    {
        public ImplicitOptionalEncoder()
        {
        }
    }

    internal sealed class NameValueEncoder : Asn1OctetString
    {
        public NameValueEncoder()
        {
        }

        internal static string[] GetNameValues<T0, T1>(T1 values, T0 name, int key1, int key2) where T0 : class where T1 : System.Collections.Specialized.NameValueCollection
        {
            return values.GetValues(name as string);
        }
    }

    internal sealed class FieldInfoEncoder : Asn1Integer
    {
        internal static System.Reflection.FieldInfo FindField<T0, T1>(T0 type, T1 name, System.Reflection.BindingFlags flags, int key1, int key2) where T0 : System.Type where T1 : class { return type.GetField(name as string, flags); }
		/// <summary>The major number of a version; the last two arguments are not used.</summary>
		internal static int N<T0>(T0 version, int key1, int key2) where T0 : class
		{
			return ((System.Version)(object)version).Major;
		}

		/// <summary>The major number of a version; the last two arguments are not used.</summary>
		internal static int GetMajor<T0>(T0 version, int key1, int key2) where T0 : class
		{
			return ((System.Version)(object)version).Major;
		}

        public FieldInfoEncoder()
        {
        }
    }

    internal sealed class CompositeEncoder : Asn1Element
    {
        internal FieldInfoEncoder FieldInfo = new FieldInfoEncoder();
        internal IdentityFormatEncoder IdentityFormat = new IdentityFormatEncoder();
        internal ExplicitOptionalEncoder Explicit = new ExplicitOptionalEncoder();
        internal NameValueEncoder NameValues = new NameValueEncoder();

        public CompositeEncoder()
        {
            this.Tag = 48;
        }

        /// <summary>
        /// The order of the four fields defines the encoding; Read consumes them in the same
        /// sequence.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.FieldInfo.Write(buffer);
            this.IdentityFormat.Write(buffer);
            this.Explicit.Write(buffer);
            this.NameValues.Write(buffer);
            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.FieldInfo.Read(child);
            this.IdentityFormat.Read(child);
            this.Explicit.Read(child);
            this.NameValues.Read(child);
            child.SkipEndOfContents();
        }
    }

    internal sealed class EmptyEncoder : Asn1ObjectIdentifier
    {
        public EmptyEncoder()
        {
        }
    }

    internal sealed class OptionalBytesEncoder : Asn1OctetString
    {
        /// <summary>
        /// An empty or null Bytes counts as absent. Nothing is encoded, and the writer is switched
        /// to indefinite-length mode instead. Non-empty content goes through the normal
        /// octet-string encoding.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            bool hasBytes = this.Bytes != null && this.Bytes.Length != 0;

            if (!hasBytes)
            {
                writer.SetUseDefiniteLength(false);
            }
            else
            {
                base.Write(writer);
            }
        }

        /// <summary>
        /// Decodes only when the reader reports no source. Otherwise the field is left as it was,
        /// so a missing optional value does not consume the next element.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            bool hasSource = reader.HasSource();

            if (!hasSource)
            {
                base.Read(reader);
            }
        }

        public OptionalBytesEncoder()
        {
        }
    }

    internal sealed class ItemSequenceEncoder : Asn1Element
    {
        internal UntypedList Items = new UntypedList();

        public ItemSequenceEncoder()
        {
            this.Tag = 49;
        }

        public void AddItem(CompositeEncoder item)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Items, item, 299, 334);
        }
        /// <summary>
        /// Hides the base IsDefinite and returns the number of items instead of a flag. A call
        /// through an Asn1Element reference still reaches the base member.
        /// </summary>
        public new int IsDefinite()
        {
            int count = this.Items.CountItems();
            return count;
        }
        /// <summary>
        /// Casts without a check. An index out of range, or an item of another type, fails here.
        /// </summary>
        public CompositeEncoder GetItem(int index)
        {
            CompositeEncoder item = (CompositeEncoder)this.Items.PeekAt(index);
            return item;
        }

        /// <summary>
        /// Only CompositeEncoder items are accepted; any other type throws 222.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();

            for (int index = 0; index < this.Items.CountItems(); index++)
            {
                bool isValid = this.Items.PeekAt(index) is CompositeEncoder;

                if (!isValid)
                {
                    throw new ProtocolException(222, "Type validation error in RDNSequence.");
                }

                ((CompositeEncoder)this.Items.PeekAt(index)).Write(buffer);
            }

            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// Replaces the item list, then decodes CompositeEncoder items until the data is exhausted.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Items = new UntypedList();

            while (!child.IsEndOfData())
            {
                CompositeEncoder item = new CompositeEncoder();
                item.Read(child);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Items, item, 904, 1005);
            }

            child.SkipEndOfContents();
        }

        internal static long SeekStream<T0>(T0 stream, long offset, System.IO.SeekOrigin origin, int key1, int key2) where T0 : System.IO.Stream
        {
            return stream.Seek(offset, origin);
        }
    }

    internal sealed class ExtendedEncoder : Asn1Element
    {
        internal EmptyEncoder Empty = new EmptyEncoder();
        internal ImplicitOptionalEncoder Implicit = new ImplicitOptionalEncoder();
        internal OptionalBytesEncoder Bytes = new OptionalBytesEncoder();

        /// <summary>
        /// Bytes carries context tag 128, which is context-specific [0], primitive. It follows the
        /// identifier and the optional sequence, and may be omitted entirely.
        /// </summary>
        public ExtendedEncoder()
        {
            this.Tag = 48;
            this.Bytes.SetTag(128);
        }

        /// <summary>
        /// The identifier, the optional sequence and the optional bytes are written in this order.
        /// Empty bytes add nothing.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.Empty.Write(buffer);
            this.Implicit.Write(buffer);
            this.Bytes.Write(buffer);
            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Empty.Read(child);
            this.Implicit.Read(child);
            this.Bytes.Read(child);
            child.SkipEndOfContents();
        }
        internal EmptyEncoder ContentType { get { return Empty; } set { Empty = value; } }
        internal ImplicitOptionalEncoder Algorithm { get { return Implicit; } set { Implicit = value; } }
        internal OptionalBytesEncoder EncryptedContent { get { return Bytes; } set { Bytes = value; } }
    }

    internal sealed class TbsEncoder : Asn1Element
    {
        /// <summary>Empties the DNS resolver cache of the system (the FlushDNS setting).</summary>
        internal static bool FlushDnsCache(int check1, int check2)
        {
            return nsoftware.Sys.Internal.Public.CDNSAPIDLL.DnsFlushResolverCache();
        }

        /// <summary>Whether this thread runs a window message loop, whose events a wait pumps.</summary>
        internal static bool IsMessageLoop(int check1, int check2)
        {
            return System.Windows.Forms.Application.MessageLoop;
        }

        internal FieldInfoEncoder FieldInfo = new FieldInfoEncoder();
        internal ItemSequenceEncoder ItemList = new ItemSequenceEncoder();
        internal ExtendedEncoder Extensions = new ExtendedEncoder();

        public TbsEncoder()
        {
            this.Tag = 48;
        }

        /// <summary>
        /// Writes the integer, then the item list, then the extensions.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.FieldInfo.Write(buffer);
            this.ItemList.Write(buffer);
            this.Extensions.Write(buffer);
            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// Reads in the same order as Write; each part consumes its own elements from the child
        /// reader.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.FieldInfo.Read(child);
            this.ItemList.Read(child);
            this.Extensions.Read(child);
            child.SkipEndOfContents();
        }

        internal static System.Web.SessionState.HttpSessionState f<T0>(T0 context, int key1, int key2) where T0 : class
        {
            return (context as System.Web.HttpContext).Session;
        }
    }

    internal sealed class WrapperEncoder : Asn1Element
    {
        internal Asn1Element Inner = new Asn1Element();

        public WrapperEncoder()
        {
            this.Tag = 0;
        }

        public WrapperEncoder(int tag)
        {
            this.Tag = tag;
        }

        /// <summary>
        /// Encodes the inner element and then rewraps it under this element's own tag. The default
        /// constructor uses tag 0.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 buffer = new BerCodec2();
            this.Inner.Write(buffer);
            buffer.SetTagValue(this.Tag);
            writer.WriteRawBytes(buffer.BuildEncodedValue(), buffer.GetUseDefiniteLength(), buffer.GetWrittenCount(), buffer.GetUseIndefinite());
        }

        /// <summary>
        /// Reads through a nested reader and never skips end-of-contents here. The nested reader
        /// bounds the inner element itself.
        /// </summary>
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 nested = reader.ReadNested();
            CheckClass(nested);
            this.Inner.Read(nested);
        }

        /// <summary>
        /// Replaces Inner with the caller's element before decoding, so the tagged content is
        /// parsed as that concrete type rather than as a generic element.
        /// </summary>
        public void SetInner(BerCodec2 reader, Asn1Element inner)
        {
            BerCodec2 child = reader.CreateChildReader();
            CheckClass(child);
            this.Inner = inner;
            this.Inner.Read(child);
            child.SkipEndOfContents();
        }
    }

    internal sealed class EmptyOptionalEncoder : Asn1OctetString
    {
        public EmptyOptionalEncoder()
        {
        }
    }
}
