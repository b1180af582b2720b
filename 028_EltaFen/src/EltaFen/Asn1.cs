using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace EltaFen
{
    internal sealed class RandomValues : OctetStringValue
    {
        public RandomValues()
        {
        }

        /// <summary>
        /// maxValue is exclusive, so the result lies in minValue to maxValue minus one; the
        /// trailing parameters are not used.
        /// </summary>
        internal static int NextRandom<T>(T random, int minValue, int maxValue, short check1, char check2) where T : Random
        {
            return random.Next(minValue, maxValue);
        }

        internal static byte[] ToBytes(long value, int check1, short check2)
        {
            // The byte order follows the machine, little-endian on usual hardware, so 1 becomes 01
            // 00 00 00 00 00 00 00.
            return BitConverter.GetBytes(value);
        }

        internal sealed class ValueRecord
        {
            internal string Label;
            internal long FirstValue;
            internal long SecondValue;

            internal ValueRecord()
            {
            }
        }
    }

    internal sealed class PacketHandler : AsnElement
    {
        internal DigestAlgorithmIdentifier Header = new DigestAlgorithmIdentifier();
        internal RandomValues Body = new RandomValues();

        public PacketHandler()
        {
            // 48 is the universal constructed SEQUENCE tag, shared by every sequence wrapper here.
            this.tag = 48;
        }

        public override void Encode(BerStream stream)
        {
            // Children are encoded into a separate stream first so the total content length is
            // known before the outer tag and length are written.
            BerStream inner = new BerStream();
            this.Header.Encode(inner);
            this.Body.Encode(inner);
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            // The sub-reader is bounded to this element's content; closing it after the children
            // ensures the parent resumes right after the sequence.
            BerStream inner = stream.CreateSubReader();
            this.ValidateTag(inner);
            // Fields must be read in the same order they are written by Encode, as the encoding
            // carries no field names.
            this.Header.Decode(inner);
            this.Body.Decode(inner);
            inner.CloseSubSequence();
        }

        internal static int ParseInt<T>(T text, int check1, short check2) where T : class
        {
            // The argument must actually be a string; any other reference type fails the cast, and
            // non-numeric text throws a format error.
            return int.Parse((string)(object)text);
        }

        internal static int ReadChunk<T>(T stream, byte[] buffer, int offset, int count, short check1, char check2) where T : Stream
        {
            // The count returned may be less than requested, and zero means end of stream, so
            // callers must loop for a full buffer.
            return stream.Read(buffer, offset, count);
        }

        internal static int GetErrorCode<T>(T exception, short check1, char check2) where T : ExternalException
        {
            return exception.ErrorCode;
        }

        internal static int QueryContext<T>(T handle, ref nint attributes, short check1, short check2) where T : SecHandle
        {
            return SSLSockFilter.QueryContextAttributes(handle, ref attributes);
        }

        internal static byte[] GetPublicKeyBytes<T>(T certificate, char check1, int check2) where T : X509Certificate
        {
            return certificate.GetPublicKey();
        }

        internal static int GetLineNumber<T>(T frame, char check1, int check2) where T : StackFrame
        {
            return frame.GetFileLineNumber();
        }
    }

    internal sealed class NullHandler : ContentEnvelope
    {
        public NullHandler()
        {
        }
    }

    internal sealed class CompositeHandler : AsnElement
    {
        internal CertificateKeyHelper Primary = new CertificateKeyHelper();
        internal NullHandler Empty = new NullHandler();
        internal ContentInfoCodec Metadata = new ContentInfoCodec();

        public CompositeHandler()
        {
            this.tag = 48;
        }

        public override void Encode(BerStream stream)
        {
            BerStream inner = new BerStream();
            // The three parts are encoded in a fixed order that Decode mirrors; reordering either
            // side breaks round-tripping.
            this.Primary.Encode(inner);
            this.Empty.Encode(inner);
            this.Metadata.Encode(inner);
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            BerStream inner = stream.CreateSubReader();
            this.ValidateTag(inner);
            this.Primary.Decode(inner);
            this.Empty.Decode(inner);
            this.Metadata.Decode(inner);
            inner.CloseSubSequence();
        }

        internal static void DisposeItem<T>(T component, char check1, char check2) where T : MarshalByValueComponent
        {
            component.Dispose();
        }
    }

    internal sealed class CertificateExpiryHandler : AsnElement
    {
        internal CertificateKeyHelper Certificate = new CertificateKeyHelper();
        internal TlvWrapper Extras = new TlvWrapper();

        public CertificateExpiryHandler()
        {
            this.tag = 48;
        }

        public override void Encode(BerStream stream)
        {
            BerStream inner = new BerStream();
            this.Certificate.Encode(inner);
            this.Extras.Encode(inner);
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            BerStream inner = stream.CreateSubReader();
            this.ValidateTag(inner);
            this.Certificate.Decode(inner);
            this.Extras.Decode(inner);
            inner.CloseSubSequence();
        }

        internal static DateTime GetExpiryDate<T>(T certificate, int check1, int check2) where T : X509Certificate2
        {
            // NotAfter is reported in local time, not UTC.
            return certificate.NotAfter;
        }
    }

    internal sealed class MiscHelpers : ContentEnvelope
    {
        public MiscHelpers()
        {
        }

        internal static void AllocateBlob<T>(T blob, int size, int check1, short check2) where T : CAPIBlob
        {
            blob.Allocate(size);
        }

        internal static long GetTicks(ref TimeSpan span, short check1, short check2)
        {
            // One tick is 100 nanoseconds, so one second gives 10,000,000.
            return span.Ticks;
        }

        internal static ManagementObjectCollection SearchManagement<T>(T searcher, char check1, char check2) where T : ManagementObjectSearcher
        {
            return searcher.Get();
        }
    }

    internal sealed class ConditionalHandler : AsnElement
    {
        internal static byte[] SharedKey;
        internal AsnObjectId Preamble = new AsnObjectId();
        internal AsnElement Conditional = new AsnElement();
        internal OctetStringValue Trailer = new OctetStringValue();

        public ConditionalHandler()
        {
            this.tag = 48;
            // Tag 1 is what Decode compares the next byte against to tell whether this element was
            // written.
            this.Conditional.SetTag(1);
        }

        public override void Encode(BerStream stream)
        {
            BerStream inner = new BerStream();
            this.Preamble.Encode(inner);
            // The optional element is written only when marked present, which keeps a decode
            // followed by an encode symmetric with the presence check in Decode.
            if (this.Conditional.IsDefiniteLength())
            {
                this.Conditional.Encode(inner);
            }
            this.Trailer.Encode(inner);
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            BerStream inner = stream.CreateSubReader();
            this.ValidateTag(inner);
            this.Preamble.Decode(inner);
            // The optional element is present only when the next byte is 1; otherwise it is marked
            // absent and decoding moves straight on to the trailer, so the three fields must stay
            // in this order.
            if (inner.TryReadByte() == 1)
            {
                this.Conditional.SetDefiniteLength(true);
                this.Conditional.Decode(inner);
            }
            else
            {
                this.Conditional.SetDefiniteLength(false);
            }
            this.Trailer.Decode(inner);
            inner.CloseSubSequence();
        }
    }

    internal sealed class ExtensionCollection : AsnElement
    {
        internal ObjectList Entries = new ObjectList();

        public ExtensionCollection()
        {
            this.tag = 48;
        }

        public void AddEntry(ConditionalHandler entry)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Entries, entry, 598, 592);
        }

        public override void Encode(BerStream stream)
        {
            BerStream inner = new BerStream();
            int index = 0;
            while (index < this.Entries.t())
            {
                // Every entry must be an extension entry; a foreign object stops encoding with
                // code 222 rather than writing a partial sequence.
                if (!(this.Entries.G(index) is ConditionalHandler))
                {
                    throw new ArchiveException(222, "Type validation error in Extensions.");
                }
                ((ConditionalHandler)this.Entries.G(index)).Encode(inner);
                index++;
            }
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            BerStream inner = stream.CreateSubReader();
            this.ValidateTag(inner);
            // The list is replaced, not appended to, so decoding twice does not duplicate entries;
            // an empty sequence yields an empty list.
            this.Entries = new ObjectList();
            while (!inner.IsAtEnd())
            {
                ConditionalHandler entry = new ConditionalHandler();
                entry.Decode(inner);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Entries, entry, 674, 676);
            }
            inner.CloseSubSequence();
        }

        internal static int GetVersion<T>(T certificate, int check1, char check2) where T : X509Certificate2
        {
            return certificate.Version;
        }
    }

    internal sealed class ExtensionListHandler : AsnElement
    {
        internal ObjectList Items = new ObjectList();

        public ExtensionListHandler()
        {
            this.tag = 48;
        }

        public void Append(ConditionalHandler entry)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Items, entry, 394, 396);
        }

        public override void Encode(BerStream stream)
        {
            BerStream inner = new BerStream();
            int index = 0;
            while (index < this.Items.t())
            {
                // Items must all be alternative-name entries even though Append takes an extension
                // entry; any other type makes encoding throw with code 222.
                if (!(this.Items.G(index) is AltNameHandler))
                {
                    throw new ArchiveException(222, "Type validation error in Extensions.");
                }
                ((AltNameHandler)this.Items.G(index)).Encode(inner);
                index++;
            }
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            BerStream inner = stream.CreateSubReader();
            this.ValidateTag(inner);
            // The list is rebuilt on each decode, and reading continues until the sub-reader is
            // exhausted, so an empty sequence yields no items.
            this.Items = new ObjectList();
            while (!inner.IsAtEnd())
            {
                AltNameHandler item = new AltNameHandler();
                item.Decode(inner);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Items, item, 161, 167);
            }
            inner.CloseSubSequence();
        }

        internal sealed class ExtensionState
        {
            internal bool IsEnabled;
            internal bool IsRequired;
            internal bool IsHidden;
            internal TextBuffer Payload;

            internal ExtensionState()
            {
            }
        }
    }

    internal sealed class AltNameHandler : AsnElement
    {
        internal string Value = "";

        public AltNameHandler()
        {
            // 160 is the context-specific constructed tag 0 used for the other-name form.
            this.tag = 160;
        }

        public override void Encode(BerStream stream)
        {
            BerStream inner = new BerStream();
            // Encoding writes only the tag with empty content; Value is not serialised, so encode
            // and decode do not round-trip.
            inner.SetTagNumber(this.tag);
            stream.AppendEncoded(inner.FinalizeEncoding(), inner.GetIsFinal(), inner.GetWrittenCount(), inner.GetNeedsPadding());
        }

        public override void Decode(BerStream stream)
        {
            // The low four bits of the leading tag byte pick the name form: 0 other name, 1 and 2
            // text names, 6 URI, 7 IP address. Any other value is skipped and leaves Value
            // unchanged.
            int first = stream.TryReadByte();
            int kind = first & 15;
            switch (kind)
            {
                case 0:
                    BerStream inner = stream.CreateSubReader();
                    this.ValidateTag(inner);
                    string oid = inner.ReadOidString();
                    // Only the Windows principal-name OID has its value read; any other other-name
                    // OID is left undecoded and Value keeps its previous content.
                    if (S3FileService.S3Location.StringEquals<string, string>(oid, "1.3.6.1.4.1.311.20.2.3", 987, 929))
                    {
                        inner.CreateSubReader();
                        byte[] bytes = inner.ReadValueBytes();
                        // The value is cut at the first zero byte, so trailing padding or an
                        // embedded terminator is dropped; with no zero byte the whole array is
                        // used.
                        int length = 0;
                        while (length < bytes.Length && bytes[length] != 0)
                        {
                            length++;
                        }
                        this.Value = CertificateCodec.DecodeDefaultRange(bytes, 0, length);
                    }
                    inner.CloseSubSequence();
                    break;
                case 1:
                    this.Value = CertificateCodec.DecodeDefaultText(stream.ReadValueBytes());
                    break;
                case 2:
                    this.Value = CertificateCodec.DecodeDefaultText(stream.ReadValueBytes());
                    break;
                case 6:
                    this.Value = CertificateCodec.DecodeDefaultText(stream.ReadValueBytes());
                    break;
                case 7:
                    this.Value = stream.ReadIPv4Address();
                    break;
                default:
                    stream.ReadValueBytes();
                    break;
            }
        }

        internal static void SetInitVector<T>(T algorithm, byte[] iv, short check1, short check2) where T : SymmetricAlgorithm
        {
            algorithm.IV = iv;
        }
    }
}
