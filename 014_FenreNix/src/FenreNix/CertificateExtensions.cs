/*
 * Encodes and decodes BER structures: extensions made of an OID, an optional BOOLEAN flag and a
 * value; sequences of extensions, name entries, usage OIDs and attributes; and an RSA private key
 * with optional extra primes. Each EncodeTo encodes its children into a fresh BerCodec, stamps the
 * element's tag on it with SetCounter, and then hands its bytes, primary flag, written count and
 * indefinite flag to the parent through WriteChunk. Each decoder except StringExtension's works
 * through the reader returned by CloneReader, checks the tag with CheckExactTag, and calls
 * ConsumeEndOfContents last. Optional members use IsDefiniteLength as a presence marker: decoding
 * sets it and encoding tests it. Several classes also carry small generic helpers that each wrap
 * one library call.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    /// <summary>
    /// Holds one extension inside a SEQUENCE. The OID, the optional critical flag and the value are
    /// written and read in that order, so EncodeTo and DecodeFrom must keep the same order.
    /// </summary>
    internal sealed class Extension : AsnElement {
        internal StringPacket ExtensionOid = new StringPacket();
        /// <summary>
        /// The constructor tags this as 1, the universal BOOLEAN. Its IsDefiniteLength flag records
        /// whether the flag exists in the encoding at all, not what its value is.
        /// </summary>
        internal AsnElement IsCritical = new AsnElement();
        internal DigestPacket ExtensionValue = new DigestPacket();

        public Extension() {
            this.Tag = 48;
            this.IsCritical.SetTag(1);
        }

        /// <summary>
        /// The critical flag is written only when IsDefiniteLength is true, so an extension decoded
        /// without one is encoded again without one.
        /// </summary>
        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            this.ExtensionOid.EncodeTo((BerCodec)obj);
            bool flag = !this.IsCritical.IsDefiniteLength();
            if (!flag) {
                this.IsCritical.EncodeTo(obj as BerCodec);
            }
            this.ExtensionValue.EncodeTo((BerCodec)obj);
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            this.ExtensionOid.DecodeFrom(obj as BerCodec);
            // The next tag decides the branch. Tag 1 means a BOOLEAN follows the OID, so it is
            // decoded and marked present. Any other tag marks it absent, and the value is read
            // straight after the OID.
            bool flag = !(((BerCodec)obj).TryReadByte() == 1);
            if (!flag) {
                this.IsCritical.SetDefiniteLength(true);
                this.IsCritical.DecodeFrom((BerCodec)obj);
            } else {
                this.IsCritical.SetDefiniteLength(false);
            }
            this.ExtensionValue.DecodeFrom(obj as BerCodec);
            ((BerCodec)obj).ConsumeEndOfContents();
        }

        /// <summary>
        /// Removes every prefix from the given collection through its Clear method.
        /// </summary>
        internal static void ClearPrefixes<T0>(T0 prefixes, short keyA, short keyB) where T0: System.Net.HttpListenerPrefixCollection {
            prefixes.Clear();
        }
    }

    /// <summary>
    /// A SEQUENCE whose items must all be Extension objects when encoded; decoding fills it with
    /// Extension objects.
    /// </summary>
    internal sealed class ExtensionCollection : AsnElement {
        internal TrackedArrayList Items = new TrackedArrayList();

        public ExtensionCollection() {
            this.Tag = 48;
        }

        public void AddExtension(Extension b) {
            CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, b, 531, 608);
        }

        /// <summary>
        /// Items are checked one at a time, and the first one that is not an Extension throws
        /// CodecException 222. WriteChunk runs only after the loop, so on that throw nothing is
        /// handed to b. An empty list still sets the tag and calls WriteChunk.
        /// </summary>
        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            for (int i = 0; i < this.Items.CountItems(); ++i) {
                bool flag = !(this.Items.ValueAt(i) is Extension);
                if (flag) {
                    throw new CodecException(222, "Type validation error in Extensions.");
                }
                ((Extension)this.Items.ValueAt(i)).EncodeTo(obj as BerCodec);
            }
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), ((BerCodec)obj).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            // The list is replaced before reading, so items from an earlier decode or from
            // AddExtension are dropped; an empty SEQUENCE leaves the list empty.
            this.Items = new TrackedArrayList();
            while (!(obj as BerCodec).IsAtEnd()) {
                object obj2 = new Extension();
                ((Extension)obj2).DecodeFrom((BerCodec)obj);
                CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, (Extension)obj2, 124, 15);
            }
            ((BerCodec)obj).ConsumeEndOfContents();
        }
    }

    /// <summary>
    /// A SEQUENCE of name entries, read and written as StringExtension objects.
    /// </summary>
    internal sealed class ExtensionList : AsnElement {
        internal TrackedArrayList Items = new TrackedArrayList();

        public ExtensionList() {
            this.Tag = 48;
        }

        public void AddExtension(Extension b) {
            CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, b, 167, 212);
        }

        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            for (int i = 0; i < this.Items.CountItems(); ++i) {
                // Only StringExtension items pass this check; any other item throws CodecException
                // 222 before anything is written to b.
                bool flag = !(this.Items.ValueAt(i) is StringExtension);
                if (flag) {
                    throw new CodecException(222, "Type validation error in Extensions.");
                }
                ((StringExtension)this.Items.ValueAt(i)).EncodeTo(obj as BerCodec);
            }
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), ((BerCodec)obj).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            // A new list replaces the old one, so decoding never appends to earlier contents.
            this.Items = new TrackedArrayList();
            while (!(obj as BerCodec).IsAtEnd()) {
                object obj2 = new StringExtension();
                ((StringExtension)obj2).DecodeFrom((BerCodec)obj);
                CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, (StringExtension)obj2, 444, 463);
            }
            (obj as BerCodec).ConsumeEndOfContents();
        }

        /// <summary>
        /// At runtime T0 must be string, or the cast throws InvalidCastException. float.Parse uses
        /// the current culture, so a decimal comma or point is read according to the locale, and
        /// text that does not parse throws FormatException.
        /// </summary>
        internal static float ParseFloat<T0>(T0 text, int keyA, char keyB) where T0: class {
            return float.Parse((string)(object)text);
        }

        /// <summary>
        /// Passes the handle to SSLSockFilter.QueryContextAttributes, which fills sizes by
        /// reference, and returns that call's status code unchanged.
        /// </summary>
        internal static int QueryStreamSizes<T0>(T0 handle, ref SecPkgContext_StreamSizes sizes, int keyA, int keyB) where T0: SecHandle {
            return SSLSockFilter.QueryContextAttributes((SecHandle)handle, ref sizes);
        }
    }

    /// <summary>
    /// One name entry read into Value. Tag 160 is the context-specific, constructed tag number 0.
    /// </summary>
    internal sealed class StringExtension : AsnElement {
        internal string Value = "";

        public StringExtension() {
            this.Tag = 160;
        }

        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), ((BerCodec)obj).GetUseIndefinite());
        }

        /// <summary>
        /// The low four bits of the first byte select the name form. Only forms 0, 1, 2, 6 and 7
        /// are read; any other is skipped and leaves Value as it was, which is "" on a new instance.
        /// </summary>
        public override void DecodeFrom(BerCodec b) {
            // The first byte is used only to choose the branch; each branch then reads the entry
            // itself from b. Example: 0x82 gives 2 and is read as text, 0x87 gives 7 and is read
            // as an IPv4 address, and 0xA0 gives 0.
            int num = b.TryReadByte() & 15;
            if (num != 6) {
                switch (num) {
                case 0:
                {
                    // Form 0 is the only constructed form read here. Its tag is checked and an OID
                    // read, and a value is taken only when the OID matches the one fixed string.
                    object obj = b.CloneReader();
                    this.CheckExactTag((BerCodec)obj);
                    string s = (obj as BerCodec).ReadObjectIdentifierString();
                    bool flag = !StringMatcher.StringEquals<string, string>(s, "1.3.6.1.4.1.311.20.2.3", 'h', '|');
                    if (!flag) {
                        object obj3 = (obj as BerCodec).CloneReader();
                        int num2 = 0;
                        // The content bytes are read from the nested reader opened after the OID,
                        // so the OID must be read first.
                        object obj2 = ((BerCodec)obj3).ReadContentBytes();
                        ((BerCodec)obj3).ConsumeEndOfContents();
                        // The scan stops at the first zero byte. For bytes {0x61, 0x62, 0x00,
                        // 0x63}, num2 ends at 2 and only the first two bytes are decoded. With no
                        // zero byte, the whole array is decoded.
                        for (num2 = 0; num2 < (obj2 as byte[]).Length && ((byte[])obj2)[num2] != 0; ++num2) {
                        }
                        this.Value = PemConverter.DecodeRange((byte[])obj2, 0, num2);
                    }
                    ((BerCodec)obj).ConsumeEndOfContents();
                    break;
                }
                case 1:
                    this.Value = PemConverter.DecodeDefault(b.ReadContentBytes());
                    break;
                case 2:
                    this.Value = PemConverter.DecodeDefault(b.ReadContentBytes());
                    break;
                case 7:
                    this.Value = b.ReadIpv4Address();
                    break;
                default:
                    // Content bytes of forms that are not handled are read and discarded, and
                    // Value keeps its previous contents.
                    b.ReadContentBytes();
                    break;
                }
            } else {
                // Form 6 is decoded as text in the same way as forms 1 and 2.
                this.Value = PemConverter.DecodeDefault(b.ReadContentBytes());
            }
        }

        /// <summary>
        /// Returns the pointer size of the running process: 4 in a 32-bit process and 8 in a 64-bit
        /// one.
        /// </summary>
        internal static int ComputeSize(char keyA, char keyB) {
            return IntPtr.Size;
        }
    }

    /// <summary>
    /// A SEQUENCE of usage OIDs, each held as a StringPacket.
    /// </summary>
    internal sealed class ExtendedKeyUsage : AsnElement {
        internal TrackedArrayList Usages = new TrackedArrayList();

        public ExtendedKeyUsage() {
            this.Tag = 48;
        }

        public void AddUsage(StringPacket b) {
            CollectionHelper.Add<System.Collections.ArrayList, object>(this.Usages, b, 307, 320);
        }

        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            for (int i = 0; i < this.Usages.CountItems(); ++i) {
                // Any item that is not a StringPacket throws CodecException 222. Items checked
                // before it have gone only into the nested writer, not into b.
                bool flag = !(this.Usages.ValueAt(i) is StringPacket);
                if (flag) {
                    throw new CodecException(222, "Type validation error in ExtKeyUsage.");
                }
                ((StringPacket)this.Usages.ValueAt(i)).EncodeTo(obj as BerCodec);
            }
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            // The list is replaced first, so usages from AddUsage or from an earlier decode do not
            // survive a decode.
            this.Usages = new TrackedArrayList();
            while (!(obj as BerCodec).IsAtEnd()) {
                object obj2 = new StringPacket();
                ((StringPacket)obj2).DecodeFrom((BerCodec)obj);
                CollectionHelper.Add<System.Collections.ArrayList, object>(this.Usages, (StringPacket)obj2, 787, 864);
            }
            (obj as BerCodec).ConsumeEndOfContents();
        }

        /// <summary>
        /// Holds one list reference in Item, which starts as null.
        /// </summary>
        internal sealed class UsageHolder
        {
            internal TrackedArrayList Item;

            internal UsageHolder() {
            }
        }

        /// <summary>
        /// Copies the first length elements, starting at index 0, from source into destination.
        /// Both arguments must be arrays or the casts throw. A length larger than either array
        /// throws ArgumentException.
        /// </summary>
        internal static void U<T0, T1>(T0 source, T1 destination, int length, int key1, int key2) where T0 : class where T1 : class {
        	System.Array.Copy((System.Array) (object) source, (System.Array) (object) destination, length);
        }
    }
    internal sealed class SequenceBase : DigestPacket {
        public SequenceBase() {
        }
    }

    internal sealed class LookupTables : OptionalPartCodec {
        /// <summary>
        /// Shared by every user of the class. It is static and null until something assigns it.
        /// </summary>
        internal static char[] CharBuffer;
    }

    /// <summary>
    /// A SEQUENCE of attribute entries, which are decoded and encoded as PfxExporter objects.
    /// </summary>
    internal sealed class PrivateKeyAttributes : AsnElement {
        internal TrackedArrayList Attributes = new TrackedArrayList();

        public PrivateKeyAttributes() {
            this.Tag = 48;
        }

        public void AddAttribute(OrdinalComparer b) {
            CollectionHelper.Add<System.Collections.ArrayList, object>(this.Attributes, b, 643, 752);
        }

        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            for (int i = 0; i < this.Attributes.CountItems(); ++i) {
                // Encoding accepts only PfxExporter items; the first other item throws
                // CodecException 222.
                bool flag = !(this.Attributes.ValueAt(i) is PfxExporter);
                if (flag) {
                    throw new CodecException(222, "Type validation error in PrivateKeyAttributes.");
                }
                ((PfxExporter)this.Attributes.ValueAt(i)).EncodeTo(obj as BerCodec);
            }
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            this.Attributes = new TrackedArrayList();
            while (!(obj as BerCodec).IsAtEnd()) {
                object obj2 = new PfxExporter();
                ((PfxExporter)obj2).SetValidateTag(false);
                ((PfxExporter)obj2).DecodeFrom((BerCodec)obj);
                CollectionHelper.Add<System.Collections.ArrayList, object>(this.Attributes, (PfxExporter)obj2, 559, 604);
            }
            (obj as BerCodec).ConsumeEndOfContents();
        }

        internal static string GetCertificateValue<T0>(T0 certificate, short keyA, short keyB) where T0: X509Certificate2 {
            // The two keys choose the field. For example, keyA 80 and keyB 1 XOR to 81, giving
            // case 0 and the Thumbprint. Keys 83 and 1 XOR to 82, giving case 1 and the
            // SerialNumber. Every other result returns null.
            switch ((keyA ^ keyB) - 81) {
            case 0:
                return certificate.Thumbprint;
            case 1:
                return certificate.SerialNumber;
            default:
                return null;
            }
        }

        internal static TextInfo GetTextInfo<T0>(T0 cultureInfo, short keyA, int keyB) where T0: CultureInfo {
            return cultureInfo.TextInfo;
        }

        internal static int GetCodePage<T0>(T0 encoding, char keyA, int keyB) where T0: System.Text.Encoding {
            return encoding.CodePage;
        }

        /// <summary>
        /// T0 must be string at runtime. Directory.Delete with only a path removes an empty
        /// directory and throws IOException if the directory still has contents.
        /// </summary>
        internal static void DeleteDirectory<T0>(T0 path, char keyA, int keyB) where T0: class {
            System.IO.Directory.Delete((string)(object)path);
        }

        /// <summary>
        /// Sizes the blob through its own Allocate method.
        /// </summary>
        internal static void AllocateBlob<T0>(T0 blob, int size, short keyA, int keyB) where T0: CAPIBlob {
            blob.Allocate(size);
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime choose the order and padding of Flags and Length.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct NativeHandle
        {
            internal int Flags;
            internal long Length;
        }
    }

    /// <summary>
    /// Nine fixed fields followed by optional extra primes, all in one SEQUENCE.
    /// </summary>
    internal sealed class RsaPrivateKey : AsnElement {
        internal ThreadSignaling Version = new ThreadSignaling();
        internal ByteArrayPacket Modulus = new ByteArrayPacket();
        internal ByteArrayPacket PublicExponent = new ByteArrayPacket();
        internal ByteArrayPacket PrivateExponent = new ByteArrayPacket();
        internal ByteArrayPacket Prime1 = new ByteArrayPacket();
        internal ByteArrayPacket Prime2 = new ByteArrayPacket();
        internal ByteArrayPacket Exponent1 = new ByteArrayPacket();
        internal ByteArrayPacket Exponent2 = new ByteArrayPacket();
        internal ByteArrayPacket Coefficient = new ByteArrayPacket();
        internal OtherPrimeInfos OtherPrimeInfos = new OtherPrimeInfos();

        public RsaPrivateKey() {
            base.Tag = 48;
        }

        /// <summary>
        /// The nine fixed fields are written in exactly the order DecodeFrom reads them. The
        /// encoding carries no field names, so a change in order on either side breaks round trips.
        /// </summary>
        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            this.Version.EncodeTo((BerCodec)obj);
            this.Modulus.EncodeTo((BerCodec)obj);
            this.PublicExponent.EncodeTo((BerCodec)obj);
            this.PrivateExponent.EncodeTo((BerCodec)obj);
            this.Prime1.EncodeTo((BerCodec)obj);
            this.Prime2.EncodeTo((BerCodec)obj);
            this.Exponent1.EncodeTo((BerCodec)obj);
            this.Exponent2.EncodeTo((BerCodec)obj);
            this.Coefficient.EncodeTo((BerCodec)obj);
            // The extra primes are written only when marked present, and they are tagged as 48
            // (universal constructed SEQUENCE) before encoding.
            bool flag = !this.OtherPrimeInfos.IsDefiniteLength();
            if (!flag) {
                this.OtherPrimeInfos.SetTag(48);
                this.OtherPrimeInfos.EncodeTo((BerCodec)obj);
            }
            (obj as BerCodec).SetCounter(base.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), (obj as BerCodec).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            this.Version.DecodeFrom((BerCodec)obj);
            this.Modulus.DecodeFrom((BerCodec)obj);
            this.PublicExponent.DecodeFrom((BerCodec)obj);
            this.PrivateExponent.DecodeFrom((BerCodec)obj);
            this.Prime1.DecodeFrom((BerCodec)obj);
            this.Prime2.DecodeFrom((BerCodec)obj);
            this.Exponent1.DecodeFrom((BerCodec)obj);
            this.Exponent2.DecodeFrom((BerCodec)obj);
            this.Coefficient.DecodeFrom((BerCodec)obj);
            // The next tag decides the branch. 48, a SEQUENCE, means extra primes follow and are
            // decoded and marked present. Any other tag marks them absent, so EncodeTo will not
            // write them.
            bool flag = !(((BerCodec)obj).TryReadByte() == 48);
            if (!flag) {
                this.OtherPrimeInfos.SetDefiniteLength(true);
                this.OtherPrimeInfos.DecodeFrom((BerCodec)obj);
            } else {
                this.OtherPrimeInfos.SetDefiniteLength(false);
            }
            (obj as BerCodec).ConsumeEndOfContents();
        }

        /// <summary>
        /// The output order is first, second, third, even though second has type T2 and third has
        /// type T1. A null argument adds nothing to the result.
        /// </summary>
        internal static string ConcatValues<T0, T1, T2>(T0 first, T2 second, T1 third, char keyA, char keyB) {
            return string.Concat((object)first, (object)second, (object)third);
        }

        /// <summary>
        /// The as cast gives null when FormatMessage returns something other than a string.
        /// </summary>
        internal static string FormatError(int errorCode, int keyA, short keyB) {
            return NSSystem.FormatMessage(errorCode) as string;
        }

        /// <summary>
        /// Holds three BigIntegerWrapper values, each null until assigned.
        /// </summary>
        internal sealed class KeyComponents
        {
            internal BigIntegerWrapper First;

            internal BigIntegerWrapper Second;

            internal BigIntegerWrapper Third;

            internal KeyComponents() {
            }
        }
    }

    /// <summary>
    /// A SEQUENCE of extra prime entries held as ConnectionCodec objects.
    /// </summary>
    internal sealed class OtherPrimeInfos : AsnElement {
        internal TrackedArrayList Items = new TrackedArrayList();

        public OtherPrimeInfos() {
            this.Tag = 48;
        }

        public void AddPrimeInfo(ConnectionCodec b) {
            CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, b, 956, 975);
        }

        public override void EncodeTo(BerCodec b) {
            object obj = new BerCodec();
            // Every item must be a ConnectionCodec; the first one that is not throws
            // CodecException 222 before WriteChunk runs.
            for (int i = 0; i < this.Items.CountItems(); ++i) {
                bool flag = !(this.Items.ValueAt(i) is ConnectionCodec);
                if (flag) {
                    throw new CodecException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((ConnectionCodec)this.Items.ValueAt(i)).EncodeTo(obj as BerCodec);
            }
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), ((BerCodec)obj).GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b) {
            object obj = b.CloneReader();
            this.CheckExactTag((BerCodec)obj);
            this.Items = new TrackedArrayList();
            while (!(obj as BerCodec).IsAtEnd()) {
                object obj2 = new ConnectionCodec();
                ((ConnectionCodec)obj2).SetValidateTag(false);
                ((ConnectionCodec)obj2).DecodeFrom((BerCodec)obj);
                CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, (ConnectionCodec)obj2, 574, 589);
            }
            (obj as BerCodec).ConsumeEndOfContents();
        }

        /// <summary>
        /// Flushes the given stream through Stream.Flush.
        /// </summary>
        internal static void FlushStream<T0>(T0 stream, short keyA, int keyB) where T0: System.IO.Stream {
            stream.Flush();
        }
    }
}
