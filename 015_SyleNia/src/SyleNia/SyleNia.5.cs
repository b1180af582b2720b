/*
 * Encodes and decodes several BER/ASN.1 structures: lists of text elements, attributes and
 * other-prime entries, a nine-field sequence with an optional tenth block, and a three-field
 * entry. To encode, each writes its children into a fresh BerStream and hands that stream's result
 * to the parent. To decode, each reads its children from a child reader opened on the parent. List
 * types keep items in an ObjectList and check each item's type before encoding. Alongside these
 * are static wrappers around framework and native certificate calls that run only when two
 * selector arguments XOR to a fixed number, and otherwise return a fixed fallback.
 */
using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace SyleNia
{
    /// <summary>
    /// A SEQUENCE-tagged (48) list of AsnTextElement items; Encode writes them in list order and
    /// Decode appends them in the order read.
    /// </summary>
    internal sealed class ExtKeyUsage : AsnElementBase
    {
        /// <summary>
        /// Replaced by a new list at the start of each Decode, so entries added before decoding are
        /// dropped.
        /// </summary>
        internal ObjectList Entries = new ObjectList();

        public ExtKeyUsage()
        {
            Tag = 48;
        }

        public void AddEntry(AsnTextElement entry)
        {
            // The selector pair 122, 95 XORs to 37, the same value every AppendToList call in this
            // file produces (189^152, 37^0, 173^136, 906^943 and 743^706 are all 37).
            Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Entries, entry, 122, 95);
        }

        /// <summary>
        /// Children go into a separate stream first, so the finished encoding, its length-form
        /// flag, byte count and padding flag can be passed to WriteRaw on the parent in one call.
        /// </summary>
        public override void Encode(BerStream stream)
        {
            object inner = new BerStream();

            int i = 0;
            while (i < Entries.GetCount())
            {
                // Entries is internal and holds plain objects, so items of other types can still
                // reach it; such an item throws error 222 before WriteRaw runs, so nothing reaches
                // the parent stream.
                if (!(Entries.GetValue(i) is AsnTextElement))
                {
                    throw new SslChainException(222, "Type validation error in ExtKeyUsage.");
                }
                ((AsnTextElement)Entries.GetValue(i)).Encode(inner as BerStream);
                i++;
            }

            (inner as BerStream).SetTagValue(Tag);
            stream.WriteRaw(((BerStream)inner).FinishEncoding(), ((BerStream)inner).IsDefiniteLength(), (inner as BerStream).GetBytesWritten(), (inner as BerStream).IsNoPadding());
        }

        /// <summary>
        /// Opens a child reader over this element, checks its tag, then decodes text elements until
        /// the reader reports its end; an empty SEQUENCE yields an empty list.
        /// </summary>
        public override void Decode(BerStream stream)
        {
            object container = stream.CreateChildReader();

            this.CheckTagStrict(container as BerStream);

            Entries = new ObjectList();
            while (!((BerStream)container).AtEnd())
            {
                object entry = new AsnTextElement();
                (entry as AsnTextElement).Decode((BerStream)container);

                Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Entries, entry as AsnTextElement, 189, 152);
            }

            (container as BerStream).SkipEndOfContents();
        }
        /// <summary>
        /// The CLR runs this once before the type is first used, so resolver registration precedes
        /// any instance or static helper call.
        /// </summary>
        static ExtKeyUsage()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Concatenates parts only when first XOR second equals 18, e.g. 'A' (65) and 'S' (83) give
        /// 65^83 = 18; any other pair returns null.
        /// </summary>
        internal static string JoinStrings(string[] parts, char first, char second)
        {
            string str = null;

            if (((second ^ first) - 18) == 0)
            {
                str = string.Concat(parts);
            }

            return str;
        }

        /// <summary>
        /// Returns table.ContainsKey(key) only when the selectors XOR to 50; otherwise it returns
        /// false, the same result as a missing key.
        /// </summary>
        internal static bool TableHasKey<T0, T1>(T1 table, T0 key, int first, short second) where T1 : System.Collections.Hashtable
        {
            bool flag = false;

            if (((second ^ first) - 50) == 0)
            {
                flag = table.ContainsKey(key);
            }

            return flag;
        }
    }
    internal sealed class MiscHelpers : BinaryValue
    {

        static MiscHelpers()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// On a pair XORing to 103, returns the count written by Encoding.GetBytes into bytes
        /// starting at byteIndex; on any other pair nothing is written and 11 is returned.
        /// </summary>
        internal static int EncodeBytes<T0>(T0 encoding, char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, char first, short second) where T0 : System.Text.Encoding
        {
            int result = 11;

            if (((second ^ first) - 103) == 0)
            {
                result = encoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
            }

            return result;
        }

        /// <summary>
        /// Casts host to string before Dns.GetHostAddresses, so a non-string argument throws
        /// InvalidCastException; a pair not XORing to 86 returns null without a lookup.
        /// </summary>
        internal static System.Net.IPAddress[] ResolveHostAddresses<T0>(T0 host, short first, char second) where T0 : class
        {
            object obj = null;

            if (((first ^ second) - 86) == 0)
            {
                obj = System.Net.Dns.GetHostAddresses((string)(object)host);
            }

            return (System.Net.IPAddress[])obj;
        }

        /// <summary>
        /// Takes time by reference but does not change it; returns time plus seconds when the pair
        /// XORs to 56, else default(DateTime), which is DateTime.MinValue.
        /// </summary>
        internal static System.DateTime AddSecondsTo(ref System.DateTime time, double seconds, char first, char second)
        {
            System.DateTime result = default(System.DateTime);

            if (((second ^ first) - 56) == 0)
            {
                result = time.AddSeconds(seconds);
            }

            return result;
        }

        /// <summary>
        /// Unlike the other gates this one accepts two XOR results, 87 and 88, since key may be 0
        /// or 1; e.g. 80^7 = 87 and 80^8 = 88 both return the executing assembly.
        /// </summary>
        internal static System.Reflection.Assembly GetExecutingAssembly(short first, int second)
        {
            object obj = null;
            int key = (first ^ second) - 87;

            if (key == 0 || key == 1)
            {
                obj = System.Reflection.Assembly.GetExecutingAssembly();
            }

            return ((object)obj) as System.Reflection.Assembly;
        }
    }
    internal sealed class CertificateHelpers : SecureRecord
    {

        public CertificateHelpers()
        {
        }

        static CertificateHelpers()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Returns the handle from CertLib.FindCert when the pair XORs to 46; otherwise the store
        /// handle passed in comes back unchanged.
        /// </summary>
        internal static nint FindCertificate<T0>(nint store, T0 criteria, byte[] data, int first, int second) where T0 : class
        {
            nint nVar = store;

            if (((second ^ first) - 46) == 0)
            {
                nVar = nsoftware.Sys.Internal.Public.CertLib.FindCert(store, (string)(object)criteria, data);
            }

            return nVar;
        }

        /// <summary>
        /// AddrOfPinnedObject needs a handle allocated as Pinned; a pair not XORing to 90 returns
        /// the zero pointer without touching the handle.
        /// </summary>
        internal static nint PinnedAddress(ref System.Runtime.InteropServices.GCHandle handle, char first, int second)
        {
            nint nVar = default(nint);

            if (((second ^ first) - 90) == 0)
            {
                nVar = handle.AddrOfPinnedObject();
            }

            return nVar;
        }

        /// <summary>
        /// Returns a fresh Guid when the pair XORs to 78, else Guid.Empty.
        /// </summary>
        internal static System.Guid NewGuidValue(int first, int second)
        {
            System.Guid guid = default(System.Guid);

            if (((second ^ first) - 78) == 0)
            {
                guid = System.Guid.NewGuid();
            }

            return guid;
        }
    }
    /// <summary>
    /// A SEQUENCE (48) of attributes; Encode requires each item to be an AttributeBase, and Decode
    /// fills the list with new AttributeBase instances.
    /// </summary>
    internal sealed class PrivateKeyAttributes : AsnElementBase
    {
        internal ObjectList Items = new ObjectList();

        public PrivateKeyAttributes()
        {
            Tag = 48;
        }

        public void AddItem(Pkcs12Attribute item)
        {
            Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Items, item, 37, 0);
        }

        public override void Encode(BerStream stream)
        {
            object inner = new BerStream();

            int i = 0;
            while (i < Items.GetCount())
            {
                if (!(Items.GetValue(i) is AttributeBase))
                {
                    throw new SslChainException(222, "Type validation error in PrivateKeyAttributes.");
                }
                ((AttributeBase)Items.GetValue(i)).Encode(inner as BerStream);
                i++;
            }

            ((BerStream)inner).SetTagValue(Tag);
            stream.WriteRaw(((BerStream)inner).FinishEncoding(), (inner as BerStream).IsDefiniteLength(), (inner as BerStream).GetBytesWritten(), ((BerStream)inner).IsNoPadding());
        }

        public override void Decode(BerStream stream)
        {
            object container = stream.CreateChildReader();

            this.CheckTagStrict(container as BerStream);

            Items = new ObjectList();
            while (!((BerStream)container).AtEnd())
            {
                // Only the outer list goes through CheckTagStrict; each attribute is set
                // non-strict before its own Decode runs.
                object item = new AttributeBase();
                (item as AttributeBase).SetStrict(false);

                ((AttributeBase)item).Decode((BerStream)container);

                Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Items, item as AttributeBase, 173, 136);
            }

            (container as BerStream).SkipEndOfContents();
        }
        static PrivateKeyAttributes()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Passes data straight to CertSetCertificateContextProperty for the given context when the
        /// pair XORs to 3; otherwise returns false without calling it.
        /// </summary>
        internal static bool SetCertificateProperty(nint context, uint propertyId, uint flags, char[] data, short first, short second)
        {
            bool flag = false;

            if (((second ^ first) - 3) == 0)
            {
                flag = nsoftware.Sys.Internal.Public.WinSSL.CertSetCertificateContextProperty(context, propertyId, flags, data);
            }

            return flag;
        }
    }
    /// <summary>
    /// Nine required children followed by an optional OtherPrimeInfos block; the order of calls in
    /// Encode and Decode is the wire order, so both must change together to keep round-trips
    /// intact.
    /// </summary>
    internal sealed class CertificateSequence : AsnElementBase
    {
        internal IdentityReader Version = new IdentityReader();
        internal AsnOctetElement SerialNumber = new AsnOctetElement();
        internal AsnOctetElement Issuer = new AsnOctetElement();
        internal AsnOctetElement Validity = new AsnOctetElement();
        internal AsnOctetElement Subject = new AsnOctetElement();
        internal AsnOctetElement SubjectPublicKey = new AsnOctetElement();
        internal AsnOctetElement Extensions = new AsnOctetElement();
        internal AsnOctetElement Signature = new AsnOctetElement();
        internal AsnOctetElement Trailer = new AsnOctetElement();
        internal OtherPrimeInfos OtherPrimes = new OtherPrimeInfos();

        public CertificateSequence()
        {
            Tag = 48;
        }

        public override void Encode(BerStream stream)
        {
            object inner = new BerStream();

            Version.Encode(inner as BerStream);

            SerialNumber.Encode(inner as BerStream);

            Issuer.Encode(inner as BerStream);

            Validity.Encode(inner as BerStream);

            Subject.Encode(inner as BerStream);

            SubjectPublicKey.Encode(inner as BerStream);

            Extensions.Encode(inner as BerStream);

            Signature.Encode(inner as BerStream);

            Trailer.Encode(inner as BerStream);

            // The optional block is written only when the implicit flag is set, so a decoded
            // record without it re-encodes without it; 48 is the SEQUENCE tag that decoding looks
            // for.
            if (OtherPrimes.IsImplicit())
            {
                OtherPrimes.SetTag(48);
                OtherPrimes.Encode(inner as BerStream);
            }

            ((BerStream)inner).SetTagValue(Tag);
            stream.WriteRaw(((BerStream)inner).FinishEncoding(), ((BerStream)inner).IsDefiniteLength(), (inner as BerStream).GetBytesWritten(), (inner as BerStream).IsNoPadding());
        }

        /// <summary>
        /// Reads the nine children in the order Encode writes them; none is checked for presence
        /// first, so each must be in the input.
        /// </summary>
        public override void Decode(BerStream stream)
        {
            object container = stream.CreateChildReader();

            this.CheckTagStrict(container as BerStream);

            Version.Decode(container as BerStream);

            SerialNumber.Decode(container as BerStream);

            Issuer.Decode(container as BerStream);

            Validity.Decode(container as BerStream);

            Subject.Decode(container as BerStream);

            SubjectPublicKey.Decode(container as BerStream);

            Extensions.Decode(container as BerStream);

            Signature.Decode(container as BerStream);

            Trailer.Decode(container as BerStream);

            // The value TryReadInt returns is compared with 48, the tag Encode gives the block, to
            // decide whether the optional block follows; setting the flag in both branches clears
            // any value left by the caller or an earlier decode.
            if (((BerStream)container).TryReadInt() == 48)
            {
                OtherPrimes.SetImplicit(true);
                OtherPrimes.Decode(container as BerStream);
            }
            else
            {
                OtherPrimes.SetImplicit(false);
            }

            ((BerStream)container).SkipEndOfContents();
        }
        static CertificateSequence()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Returns later minus earlier, negative when later precedes earlier, if the pair XORs to
        /// 24; else TimeSpan.Zero.
        /// </summary>
        internal static System.TimeSpan Difference(System.DateTime later, System.DateTime earlier, short first, int second)
        {
            System.TimeSpan result = default(System.TimeSpan);

            if (((second ^ first) - 24) == 0)
            {
                result = later - earlier;
            }

            return result;
        }
    }
    /// <summary>
    /// A SEQUENCE of OtherPrimeInfo that follows the same list pattern as ExtKeyUsage, but decodes
    /// each entry with strict mode off.
    /// </summary>
    internal sealed class OtherPrimeInfos : AsnElementBase
    {
        internal ObjectList Entries = new ObjectList();

        public OtherPrimeInfos()
        {
            Tag = 48;
        }

        public void AddOtherPrime(OtherPrimeInfo info)
        {
            Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Entries, info, 906, 943);
        }

        public override void Encode(BerStream stream)
        {
            object inner = new BerStream();

            int i = 0;
            while (i < Entries.GetCount())
            {
                if (!(Entries.GetValue(i) is OtherPrimeInfo))
                {
                    throw new SslChainException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((OtherPrimeInfo)Entries.GetValue(i)).Encode(inner as BerStream);
                i++;
            }

            (inner as BerStream).SetTagValue(Tag);
            stream.WriteRaw((inner as BerStream).FinishEncoding(), (inner as BerStream).IsDefiniteLength(), ((BerStream)inner).GetBytesWritten(), (inner as BerStream).IsNoPadding());
        }

        public override void Decode(BerStream stream)
        {
            object container = stream.CreateChildReader();

            this.CheckTagStrict((BerStream)container);

            // Reset here so repeated decodes into one instance do not accumulate entries.
            Entries = new ObjectList();
            while (!(container as BerStream).AtEnd())
            {
                object info = new OtherPrimeInfo();
                (info as OtherPrimeInfo).SetStrict(false);
                ((OtherPrimeInfo)info).Decode(container as BerStream);

                Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Entries, (OtherPrimeInfo)info, 743, 706);
            }

            (container as BerStream).SkipEndOfContents();
        }
        static OtherPrimeInfos()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Returns time.Year when the pair XORs to 44; otherwise 10, which does not come from time.
        /// </summary>
        internal static int GetYear(ref System.DateTime time, char first, short second)
        {
            int year = 10;

            if (((second ^ first) - 44) == 0)
            {
                year = time.Year;
            }

            return year;
        }

        /// <summary>
        /// Reads the whole file into memory when the pair XORs to 80; path is cast to string, so a
        /// non-string argument throws, and a non-matching pair returns null.
        /// </summary>
        internal static byte[] ReadFileBytes<T0>(T0 path, short first, char second) where T0 : class
        {
            object obj = null;

            if (((second ^ first) - 80) == 0)
            {
                obj = System.IO.File.ReadAllBytes((string)(object)path);
            }

            return ((object)obj) as byte[];
        }
    }
    /// <summary>
    /// Three children, Prime, Exponent and Coefficient, written and read in that fixed order inside
    /// a SEQUENCE (48).
    /// </summary>
    internal sealed class OtherPrimeInfo : AsnElementBase
    {
        internal AsnLengthElement Prime = new AsnLengthElement();
        internal AsnLengthElement Exponent = new AsnLengthElement();
        internal AsnLengthElement Coefficient = new AsnLengthElement();

        public OtherPrimeInfo()
        {
            Tag = 48;
        }

        public override void Encode(BerStream stream)
        {
            object inner = new BerStream();
            Prime.Encode((BerStream)inner);
            Exponent.Encode(inner as BerStream);
            Coefficient.Encode((BerStream)inner);

            ((BerStream)inner).SetTagValue(Tag);

            stream.WriteRaw((inner as BerStream).FinishEncoding(), (inner as BerStream).IsDefiniteLength(), ((BerStream)inner).GetBytesWritten(), ((BerStream)inner).IsNoPadding());
        }

        /// <summary>
        /// The tag check runs on the child reader before any field is read; all three fields are
        /// required.
        /// </summary>
        public override void Decode(BerStream stream)
        {
            object container = stream.CreateChildReader();

            this.CheckTagStrict((BerStream)container);
            Prime.Decode(container as BerStream);
            Exponent.Decode((BerStream)container);
            Coefficient.Decode(container as BerStream);

            ((BerStream)container).SkipEndOfContents();
        }
        static OtherPrimeInfo()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Calls ToString through object, so a null reference-type value throws
        /// NullReferenceException; a pair not XORing to 112 returns null.
        /// </summary>
        internal static string ToText<T0>(T0 value, char first, int second)
        {
            string str = null;

            if (((second ^ first) - 112) == 0)
            {
                str = ((object)value).ToString();
            }

            return str;
        }

        /// <summary>
        /// Returns true without deleting when the pair does not XOR to 60, so true alone does not
        /// show that a deletion happened.
        /// </summary>
        internal static bool DeleteCertificate(nint context, short first, short second)
        {
            bool result = true;

            if (((second ^ first) - 60) == 0)
            {
                result = nsoftware.Sys.Internal.Public.WinSSL.CertDeleteCertificateFromStore(context);
            }

            return result;
        }

        /// <summary>
        /// Holds three WinForms control fields that stay null until assigned from outside, since
        /// the constructor creates no controls.
        /// </summary>
        internal sealed class ConnectForm
        {
            internal TextBox InputBox;
            internal Button OkButton;
            internal Label StatusLabel;

            internal ConnectForm()
            {
            }
        }
    }
}
