using System;
using System.IO;

namespace QuadeRix
{
    #region CertificateExtensionSet
internal sealed class CertificateExtensionSet : Asn1Element
    {
        internal FieldInfoEncoder Version = new FieldInfoEncoder();
        
        internal RegistrySubKeyOpener Subject = new RegistrySubKeyOpener();
        
        internal ContentInfo3 Issuer = new ContentInfo3(true);
        
        internal ExtendedCertificatesAndCertificates Critical = new ExtendedCertificatesAndCertificates();
        
        internal Asn1ConstructedElement Usage = new Asn1ConstructedElement();
        
        internal ParserState Policy = new ParserState();
        
        public CertificateExtensionSet()
        {
            // 48 is the constructed SEQUENCE tag; every Write here rebuilds the contents in a
            // child codec and then hands them to the outer writer with this tag.
            this.Tag = 48;
            Critical.Tag = 160;
            // Usage starts out absent, so a newly built set writes no Usage field until the flag
            // is set to true.
            Usage.SetDefiniteLength(false);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            Version.Write(inner);
            this.Subject.Write(inner);
            Issuer.Write(inner);
            // Critical and Usage are emitted only when marked present, and their tags are forced
            // to 160 and 161 just before writing, so the peek in Read finds them again in the same
            // order.
            if (Critical.IsDefinite())
            {
                Critical.SetTag(160);
                Critical.Write(inner);
            }
            if (Usage.IsDefinite())
            {
                Usage.SetTag(161);
                Usage.Write(inner);
            }
            this.Policy.Write(inner);
            inner.SetTagValue(this.Tag);
            // The inner codec gathers the contents first, because the encoded length can only be
            // known once all children are written.
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            Version.Read(inner);
            this.Subject.Read(inner);
            Issuer.Read(inner);
            // The optional fields are recognised only by peeking at the next tag byte: 160 for
            // Critical and 161 for Usage. A field present under any other tag is not consumed here
            // and falls through to Policy.Read.
            if (inner.TryReadUnsignedByte() == 160)
            {
                // The definite-length flag doubles as the "present" marker; Write checks
                // IsDefinite to decide whether to emit the field, so reading and writing agree on
                // presence.
                Critical.SetDefiniteLength(true);
                Critical.Read(inner);
            }
            else
            {
                Critical.SetDefiniteLength(false);
            }
            if (inner.TryReadUnsignedByte() == 161)
            {
                Usage.SetDefiniteLength(true);
                Usage.Read(inner);
            }
            else
            {
                Usage.SetDefiniteLength(false);
            }
            this.Policy.Read(inner);
            // Skipping to the end of contents lets Read return cleanly even when trailing fields
            // were left unread.
            inner.SkipEndOfContents();
        }

        internal static void SetPath<T0, T1>(T1 builder, T0 path, int code, char mark) where T0 : class where T1 : System.UriBuilder
        {
            // The path object is cast to string before assignment; a non-string argument throws at
            // run time.
            builder.Path = (string)(object)path;
        }
    }
    #endregion
    
    #region PolicyInformation
internal sealed class PolicyInformation : Asn1Element
    {
        internal OptionalEncoder Qualifier = new OptionalEncoder();
        internal EmptyNode Notice = new EmptyNode();
        // The digest algorithm and the digest, as the PKCS#12 MAC writer (CertificateCodec) names them.
        internal OptionalEncoder DigestAlgorithm { get { return Qualifier; } set { Qualifier = value; } }
        internal EmptyNode Digest { get { return Notice; } set { Notice = value; } }
        public PolicyInformation()
        {
            this.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            Qualifier.Write(inner);
            this.Notice.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            Qualifier.Read(inner);
            this.Notice.Read(inner);
            inner.SkipEndOfContents();
        }
        
internal sealed class ValueHolder
        {
            internal IRemoteReader Value;
            
            internal ValueHolder()
            {
            }
        }
        
internal sealed class ItemHolder
        {
            internal FileRequestSender Item;
            
            internal ItemHolder()
            {
            }
        }
        
internal sealed class PairHolder
        {
            internal ForwardingAdapter First;
            
            internal IConnectionSink Second;
            
            internal PairHolder()
            {
            }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ParseState
        {
            internal int Tag;
            internal CellRange Reader;
            internal int Depth;
            internal string Name;
            internal int Offset;
            internal int Length;
            internal bool IsConstructed;
            internal bool HasValue;
            internal ArchiveWriter Owner;
            internal SheetRelationships Context;
            internal StyleSheetSerializer Scope;
            internal bool IsOptional;
            internal bool IsDefault;
        }
    }
    #endregion
    
    #region EmptyNode
internal sealed class EmptyNode : Asn1OctetString
    {
        public EmptyNode()
        {
        }
    }
    #endregion

    #region ByteTables
internal sealed class ByteTables : OptionalEncoder
    {
        internal static byte[] Lookup;

        public ByteTables()
        {
        }
    }
    #endregion
    
    #region PasswordExtension
internal sealed class PasswordExtension : Asn1Element
    {
        internal FieldInfoEncoder Header = new FieldInfoEncoder();
        internal ByteTables Body = new ByteTables();
        internal ContentInfo3 Trailer = new ContentInfo3();
        public PasswordExtension()
        {
            this.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            this.Header.Write(inner);
            this.Body.Write(inner);
            Trailer.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Header.Read(inner);
            this.Body.Read(inner);
            Trailer.Read(inner);
            inner.SkipEndOfContents();
        }

        internal static void ApplyPasswordChar<T0>(T0 textBox, bool useSystemPasswordChar, short code, char mark) where T0 : System.Windows.Forms.TextBox
        {
            textBox.UseSystemPasswordChar = useSystemPasswordChar;
        }
    }
    #endregion
    
    #region NamedExtension
internal sealed class NamedExtension : Asn1Element
    {
        internal FieldInfoEncoder Identifier = new FieldInfoEncoder();
        internal ExtendedEncoder Data = new ExtendedEncoder();
        public NamedExtension()
        {
            base.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            this.Identifier.Write(inner);
            this.Data.Write(inner);
            inner.SetTagValue(base.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Identifier.Read(inner);
            this.Data.Read(inner);
            inner.SkipEndOfContents();
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct NameEntry
        {
            internal string Type;
            internal string Text;
            internal IKeywordResolver Kind;
        }
    }
    #endregion
    
    #region EmptyExtension
internal sealed class EmptyExtension : OptionalEncoder
    {
        public EmptyExtension()
        {
        }
    }
    #endregion

    #region KeyUsageExtension
internal sealed class KeyUsageExtension : Asn1Element
    {
        internal Asn1ObjectIdentifier Usages = new Asn1ObjectIdentifier();
        internal Asn1Element Critical = new Asn1Element();
        internal Asn1OctetString Extra = new Asn1OctetString();
        public KeyUsageExtension()
        {
            this.Tag = 48;
            // Tag 1 is the form that Read expects for the optional field, so the tag set here and
            // the peek value must stay equal.
            Critical.SetTag(1);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            Usages.Write(inner);
            // An absent Critical is left out altogether rather than written with a default value.
            if (Critical.IsDefinite())
            {
                Critical.Write(inner);
            }
            Extra.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            Usages.Read(inner);
            // Critical is taken only when the next byte is 1; otherwise it is marked absent and
            // nothing is consumed before Extra is read.
            if (inner.TryReadUnsignedByte() == 1)
            {
                Critical.SetDefiniteLength(true);
                Critical.Read(inner);
            }
            else
            {
                Critical.SetDefiniteLength(false);
            }
            Extra.Read(inner);
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region CertificateList
internal sealed class CertificateList : Asn1Element
    {
        internal UntypedList Items = new UntypedList();
        public CertificateList()
        {
            this.Tag = 48;
        }
        
        public void AddEntry(KeyUsageExtension entry)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(Items, entry, 748, 649);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            // Every item must be a KeyUsageExtension, because the untyped list accepts any object;
            // a wrong type throws before anything more is written, and the partial inner codec is
            // dropped.
            for (int index = 0; index < Items.CountItems(); index++)
            {
                if (!(Items.PeekAt(index) is KeyUsageExtension))
                {
                    throw new ProtocolException(222, "Type validation error in Extensions.");
                }
                ((KeyUsageExtension)Items.PeekAt(index)).Write(inner);
            }
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            // Read replaces the list instead of appending, so reading twice does not duplicate
            // entries. An empty sequence gives an empty list.
            Items = new UntypedList();
            while (!inner.IsEndOfData())
            {
                KeyUsageExtension entry = new KeyUsageExtension();
                entry.Read(inner);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(Items, entry, 431, 458);
            }
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region SecretList
internal sealed class SecretList : Asn1Element
    {
        internal UntypedList Entries = new UntypedList();
        public SecretList()
        {
            this.Tag = 48;
        }
        
        /// <summary>
        /// Entries added here are KeyUsageExtension objects, yet Write accepts only TextValue4
        /// entries, so any entry added by this method makes Write throw.
        /// </summary>
        public void AddEntry(KeyUsageExtension entry)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, entry, 634, 543);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            for (int index = 0; index < Entries.CountItems(); index++)
            {
                // Entries must be TextValue4, which is what Read stores.
                if (!(Entries.PeekAt(index) is TextValue4))
                {
                    throw new ProtocolException(222, "Type validation error in Extensions.");
                }
                ((TextValue4)Entries.PeekAt(index)).Write(inner);
            }
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            // The list is rebuilt on every Read; each element is parsed as a TextValue4 until the
            // child data runs out.
            Entries = new UntypedList();
            while (!inner.IsEndOfData())
            {
                TextValue4 entry = new TextValue4();
                entry.Read(inner);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, entry, 715, 686);
            }
            inner.SkipEndOfContents();
        }

        internal static int ReadMask<T0>(T0 credentials, char mark, int code) where T0 : nsoftware.Sys.Internal.Public.RASCREDENTIALS
        {
            return credentials.dwMask;
        }

internal sealed class SecretHolder
        {
            internal IResettable Owner;

            internal SecretHolder()
            {
            }
        }
    }
    #endregion
    
    #region TextValue4
internal sealed class TextValue4 : Asn1Element
    {
        internal string Value = "";
        public TextValue4()
        {
            this.Tag = 160;
        }
        
        /// <summary>
        /// Only the tag is set on the inner codec; Value is never written, so the output holds an
        /// empty element with this tag whatever Value holds.
        /// </summary>
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            // The tag byte is peeked here on the outer reader before any child reader exists, so
            // each case reads from the same position.
            int tag = reader.TryReadUnsignedByte();
            // Only the low four bits of the tag byte choose the branch, so tag classes and the
            // constructed bit are ignored; a tag of 160 and one of 128 both land on case 0.
            // Numbers not listed leave Value as it was and are skipped.
            switch (tag & 15)
            {
                case 0:
                    BerCodec2 inner = reader.CreateChildReader();
                    CheckClass(inner);
                    string oid = inner.ReadObjectIdentifierText();
                    // Only an identifier equal to this text is decoded; any other identifier
                    // leaves Value unchanged and the rest of the child is skipped by
                    // SkipEndOfContents.
                    if (TextHelper2.Matches<string, string>(oid, "1.3.6.1.4.1.311.20.2.3", 763, 716))
                    {
                        inner.CreateChildReader();
                        byte[] raw = inner.ReadRawValue();
                        int length = 0;
                        // Stops at the first zero byte or at the end of the raw value, whichever
                        // comes first; a value with no zero byte is decoded whole, and one that
                        // starts with zero gives an empty string.
                        while (length < raw.Length && raw[length] != 0)
                        {
                            length++;
                        }
                        this.Value = DataCodec.DecodeDefaultRange(raw, 0, length);
                    }
                    inner.SkipEndOfContents();
                    break;
                case 1:
                    this.Value = DataCodec.DecodeDefault(reader.ReadRawValue());
                    break;
                case 2:
                    this.Value = DataCodec.DecodeDefault(reader.ReadRawValue());
                    break;
                case 6:
                    this.Value = DataCodec.DecodeDefault(reader.ReadRawValue());
                    break;
                case 7:
                    this.Value = reader.ReadIPAddress();
                    break;
                default:
                    reader.ReadRawValue();
                    break;
            }
        }
    }
    #endregion
    
    #region ProviderInfo
internal sealed class ProviderInfo : Asn1OctetString
    {
        public ProviderInfo()
        {
        }
internal sealed class ProviderFields
        {
            internal ErrorResponseParser Provider;
            internal ElementList Container;
            internal TextBuffer2 Flags;
            internal int Type;
            internal IFieldWriter2 Handle;

            internal ProviderFields()
            {
            }
        }
    }
    #endregion
    
    #region ExtKeyUsage
internal sealed class ExtKeyUsage : Asn1Element
    {
        internal UntypedList Usages = new UntypedList();
        public ExtKeyUsage()
        {
            this.Tag = 48;
        }
        
        public void AddUsage(Asn1ObjectIdentifier usage)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Usages, usage, 67, 38);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            // Each usage must be an object identifier; an empty list writes an empty SEQUENCE.
            for (int index = 0; index < this.Usages.CountItems(); index++)
            {
                if (!(this.Usages.PeekAt(index) is Asn1ObjectIdentifier))
                {
                    throw new ProtocolException(222, "Type validation error in ExtKeyUsage.");
                }
                ((Asn1ObjectIdentifier)this.Usages.PeekAt(index)).Write(inner);
            }
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            // A fresh list on each Read keeps earlier contents from being mixed in with newly
            // parsed identifiers.
            this.Usages = new UntypedList();
            while (!inner.IsEndOfData())
            {
                Asn1ObjectIdentifier usage = new Asn1ObjectIdentifier();
                usage.Read(inner);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Usages, usage, 520, 621);
            }
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region FileOpener2
internal sealed class FileOpener2 : OptionalEncoder
    {
        public FileOpener2()
        {
        }
        /// <summary>
        /// The path is cast to string, so any other reference type passed as path throws
        /// InvalidCastException.
        /// </summary>
        internal static FileStream OpenFile<T0>(T0 path, FileMode mode, FileAccess access, int code, int mark) where T0 : class
        {
            return File.Open((string)(object)path, mode, access);
        }
    }
    #endregion
    
    #region PrivateKeyAttributes2
internal sealed class PrivateKeyAttributes2 : Asn1Element
    {
        internal UntypedList Attributes = new UntypedList();
        public PrivateKeyAttributes2()
        {
            this.Tag = 48;
        }
        
        public void AddKey(FileHandleAttribute key)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Attributes, key, 271, 362);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            for (int index = 0; index < this.Attributes.CountItems(); index++)
            {
                // Items must derive from AttributeBase; AddKey stores FileHandleAttribute values,
                // which pass only if that type derives from AttributeBase.
                if (!(this.Attributes.PeekAt(index) is AttributeBase))
                {
                    throw new ProtocolException(222, "Type validation error in PrivateKeyAttributes.");
                }
                ((AttributeBase)this.Attributes.PeekAt(index)).Write(inner);
            }
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Attributes = new UntypedList();
            while (!inner.IsEndOfData())
            {
                AttributeBase attribute = new AttributeBase();
                // As with the prime list, each attribute is read without checking its tag, so
                // attributes with varying tags can share one set.
                attribute.SetCheckTag(false);
                attribute.Read(inner);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Attributes, attribute, 65, 36);
            }
            inner.SkipEndOfContents();
        }
        /// <summary>
        /// Both handles are passed by reference, so the callee can reset them after freeing.
        /// </summary>
        internal static void ReleaseHandles(ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context, int code, char mark)
        {
            nsoftware.Sys.Internal.Public.SystemNTLM.FreeHandles(ref credentials, ref context);
        }
        internal static nint FindCertContext(nint handle, char mark, short code)
        {
            // The branch is chosen by (mark XOR code) minus 114: 0 fetches the context and 1
            // fetches the next chain. Any other result returns the handle unchanged; for example
            // mark 'r' (114) with code 0 gives 0.
            switch ((mark ^ code) - 114)
            {
                case 0:
                    return nsoftware.Sys.Internal.Public.CertMgrLib.GetCertContext(handle);
                case 1:
                    return nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChain(handle);
                default:
                    return handle;
            }
        }
internal sealed class CertChainState
        {
            internal nint Context;
            internal UntypedList Chain;
            internal Certificate Status;

            internal CertChainState()
            {
            }
        }
    }
    #endregion
    
    #region RsaPrivateKey3
internal sealed class RsaPrivateKey3 : Asn1Element
    {
        internal FieldInfoEncoder Version = new FieldInfoEncoder();
        internal Asn1BigInteger Modulus = new Asn1BigInteger();
        internal Asn1BigInteger PublicExponent = new Asn1BigInteger();
        internal Asn1BigInteger PrivateExponent = new Asn1BigInteger();
        internal Asn1BigInteger Prime1 = new Asn1BigInteger();
        internal Asn1BigInteger Prime2 = new Asn1BigInteger();
        internal Asn1BigInteger Exponent1 = new Asn1BigInteger();
        internal Asn1BigInteger Exponent2 = new Asn1BigInteger();
        internal Asn1BigInteger Coefficient = new Asn1BigInteger();
        internal OtherPrimeInfos2 OtherPrimes = new OtherPrimeInfos2();
        public RsaPrivateKey3()
        {
            base.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            // The fields go out in fixed order (version, modulus, exponents, primes, CRT values,
            // coefficient), and Read takes them back in the same order; changing one order without
            // the other breaks the round trip.
            this.Version.Write(inner);
            this.Modulus.Write(inner);
            this.PublicExponent.Write(inner);
            PrivateExponent.Write(inner);
            this.Prime1.Write(inner);
            Prime2.Write(inner);
            Exponent1.Write(inner);
            Exponent2.Write(inner);
            Coefficient.Write(inner);
            // Write gives the extra primes the SEQUENCE tag 48, which Read looks for.
            if (OtherPrimes.IsDefinite())
            {
                OtherPrimes.SetTag(48);
                OtherPrimes.Write(inner);
            }
            inner.SetTagValue(base.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Version.Read(inner);
            this.Modulus.Read(inner);
            this.PublicExponent.Read(inner);
            PrivateExponent.Read(inner);
            this.Prime1.Read(inner);
            Prime2.Read(inner);
            Exponent1.Read(inner);
            Exponent2.Read(inner);
            Coefficient.Read(inner);
            // The extra primes are present only when the next byte is a SEQUENCE tag (48); if it
            // is absent, the flag is cleared so Write will leave it out.
            if (inner.TryReadUnsignedByte() == 48)
            {
                OtherPrimes.SetDefiniteLength(true);
                OtherPrimes.Read(inner);
            }
            else
            {
                OtherPrimes.SetDefiniteLength(false);
            }
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region OtherPrimeInfos2
internal sealed class OtherPrimeInfos2 : Asn1Element
    {
        internal UntypedList Primes = new UntypedList();
        public OtherPrimeInfos2()
        {
            this.Tag = 48;
        }
        
        public void AddPrime(PrimeInfo prime)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Primes, prime, 353, 260);
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            for (int index = 0; index < this.Primes.CountItems(); index++)
            {
                if (!(this.Primes.PeekAt(index) is PrimeInfo))
                {
                    throw new ProtocolException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((PrimeInfo)this.Primes.PeekAt(index)).Write(inner);
            }
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Primes = new UntypedList();
            while (!inner.IsEndOfData())
            {
                PrimeInfo prime = new PrimeInfo();
                // The tag check is turned off for each element, so an element is accepted whatever
                // its leading tag byte.
                prime.SetCheckTag(false);
                prime.Read(inner);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Primes, prime, 1013, 912);
            }
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region PrimeInfo
internal sealed class PrimeInfo : Asn1Element
    {
        internal Asn1Integer Prime = new Asn1Integer();
        internal Asn1Integer Exponent = new Asn1Integer();
        internal Asn1Integer Coefficient = new Asn1Integer();
        public PrimeInfo()
        {
            this.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            this.Prime.Write(inner);
            this.Exponent.Write(inner);
            Coefficient.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Prime.Read(inner);
            this.Exponent.Read(inner);
            Coefficient.Read(inner);
            inner.SkipEndOfContents();
        }
        internal static void WriteText<T0>(T0 writer, char value, short code, short mark) where T0 : System.IO.TextWriter
        {
            writer.Write(value);
        }
    }
    #endregion
    
    #region Utf8Counter
internal sealed class Utf8Counter : Asn1BigInteger
    {
        public Utf8Counter()
        {
        }
        /// <summary>
        /// The text argument must actually be a string, since it is cast to one before counting.
        /// </summary>
        internal static int CountBytes<T0, T1>(T1 encoding, T0 text, short code, char mark) where T0 : class where T1 : System.Text.Encoding
        {
            return encoding.GetByteCount((string)(object)text);
        }
    }
    #endregion
    
    #region ModulusExponent
internal sealed class ModulusExponent : Asn1Element
    {
        internal Asn1BigInteger Modulus = new Asn1BigInteger();
        internal Asn1BigInteger Exponent = new Asn1BigInteger();
        public ModulusExponent()
        {
            base.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            this.Modulus.Write(inner);
            this.Exponent.Write(inner);
            inner.SetTagValue(base.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Modulus.Read(inner);
            this.Exponent.Read(inner);
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region PublicKeyInfo
internal sealed class PublicKeyInfo : Asn1Element
    {
        internal Asn1BigInteger Algorithm = new Asn1BigInteger();
        internal Asn1BigInteger Parameters = new Asn1BigInteger();
        internal Asn1BigInteger PublicKey = new Asn1BigInteger();
        public PublicKeyInfo()
        {
            this.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            this.Algorithm.Write(inner);
            this.Parameters.Write(inner);
            PublicKey.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Algorithm.Read(inner);
            this.Parameters.Read(inner);
            PublicKey.Read(inner);
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region SignatureInfo
internal sealed class SignatureInfo : Asn1Element
    {
        internal AlgorithmIdentifier Algorithm = new AlgorithmIdentifier();
        internal OptionalEncoder Signature = new OptionalEncoder();
        internal Asn1BitString Extra = new Asn1BitString();
        public SignatureInfo()
        {
            this.Tag = 48;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            this.Algorithm.Write(inner);
            Signature.Write(inner);
            Extra.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            this.Algorithm.Read(inner);
            Signature.Read(inner);
            Extra.Read(inner);
            inner.SkipEndOfContents();
        }
    }
    #endregion
    
    #region AlgorithmIdentifier
internal sealed class AlgorithmIdentifier : Asn1Element
    {
        internal FieldInfoEncoder Version = new FieldInfoEncoder();
        internal IdentityEncoder Identifier = new IdentityEncoder();
        internal PublicKeyBody Parameters = new PublicKeyBody();
        internal ExtensionSetEncoder Extra = new ExtensionSetEncoder();
        // The request's subject and public key under the names CertificateStore5 calls.
        internal IdentityEncoder Subject { get { return Identifier; } set { Identifier = value; } }
        internal PublicKeyBody PublicKey { get { return Parameters; } set { Parameters = value; } }
        internal IdentityEncoder j { get { return Identifier; } set { Identifier = value; } }
        internal PublicKeyBody l { get { return Parameters; } set { Parameters = value; } }
        public AlgorithmIdentifier()
        {
            this.Tag = 48;
            // Extra uses context tag 160 and is written without a presence check, so it always
            // goes out after Parameters.
            Extra.Tag = 160;
        }
        
        public override void Write(BerCodec2 writer)
        {
            BerCodec2 inner = new BerCodec2();
            Version.Write(inner);
            Identifier.Write(inner);
            this.Parameters.Write(inner);
            Extra.Write(inner);
            inner.SetTagValue(this.Tag);
            writer.WriteRawBytes(inner.BuildEncodedValue(), inner.GetUseDefiniteLength(), inner.GetWrittenCount(), inner.GetUseIndefinite());
        }
        
        public override void Read(BerCodec2 reader)
        {
            BerCodec2 inner = reader.CreateChildReader();
            CheckClass(inner);
            Version.Read(inner);
            Identifier.Read(inner);
            this.Parameters.Read(inner);
            Extra.Read(inner);
            inner.SkipEndOfContents();
        }
    }
    #endregion
}
