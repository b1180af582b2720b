namespace FenreNix
{
    internal sealed class CipherParamsCodec : AsnElement
    {
        /// <summary>
        /// Adds no wrapper of its own; encoding and decoding go straight to the inner name.
        /// </summary>
        public override void EncodeTo(BerCodec b)
        {
            Inner.EncodeTo(b);
        }

        public override void DecodeFrom(BerCodec b)
        {
            Inner.DecodeFrom(b);
        }

        internal RdnSequenceName Inner = new RdnSequenceName();
        internal RdnSequenceName Name { get { return Inner; } set { Inner = value; } }

        public CipherParamsCodec()
        {
        }

        internal static System.Security.Cryptography.CipherMode GetCipherMode<T0>(T0 b, short c, char f)
            where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            return b.Mode;
        }

        internal static object CloneTable<T0>(T0 b, int c, int f)
            where T0 : System.Collections.Hashtable
        {
            return b.Clone();
        }
    }

    internal sealed class NativeHelpers : ByteArrayPacket
    {
        public NativeHelpers()
        {
        }

        internal static string GetExceptionMessage<T0>(T0 b, char c, char f)
            where T0 : System.Exception
        {
            return b.Message;
        }

        internal static string ConcatStrings(object[] b, char c, int f)
        {
            return string.Concat(b);
        }

        internal static int CountList<T0>(T0 b, int c, char f)
            where T0 : System.Collections.ArrayList
        {
            return b.Count;
        }

        internal static string GetCertEffectiveDate(System.IntPtr b, short c, short f)
        {
            return (string)(object)nsoftware.Sys.Internal.Public.CertLib.GetEffectiveDate(b);
        }
    }

    internal sealed class TextEncodingCodec : AsnElement
    {
        internal CipherParamsCodec ParamsCodec = new CipherParamsCodec();

        internal NativeHelpers Utilities = new NativeHelpers();

        public TextEncodingCodec()
        {
            Tag = 48;
        }

        #region Properties

        /// <summary>
        /// Fields are encoded into a scratch writer first so the outer tag can wrap the finished
        /// contents; the field order must match DecodeFrom.
        /// </summary>
        public override void EncodeTo(BerCodec b)
        {
            BerCodec c = new BerCodec();
            this.ParamsCodec.EncodeTo(c);
            Utilities.EncodeTo(c);
            // The outer tag is applied only after all inner fields are written.
            c.SetCounter(Tag);
            b.WriteChunk(c.ToEncodedBytes(), c.GetIsPrimary(), c.GetWrittenCount(), c.GetUseIndefinite());
        }

        /// <summary>
        /// Reads from a cloned reader positioned on this element, then checks that all contents
        /// were consumed.
        /// </summary>
        public override void DecodeFrom(BerCodec b)
        {
            BerCodec c = b.CloneReader();
            CheckExactTag(c);
            this.ParamsCodec.DecodeFrom(c);
            Utilities.DecodeFrom(c);
            c.ConsumeEndOfContents();
        }

        #endregion

        /// <summary>
        /// Returns the worst-case byte count for c characters in the given encoding.
        /// </summary>
        internal static int GetEncodedMaxBytes<T0>(T0 b, int c, char f, char g)
            where T0 : System.Text.Encoding
        {
            return b.GetMaxByteCount(c);
        }
    }

    internal sealed class Rc2KeyCodec : AsnElement
    {
        public const int UnsupportedKeyErrorCode = 0xDF;

        internal IntegerElement KeyState = new IntegerElement();

        internal DigestPacket ExtraState = new DigestPacket();

        public Rc2KeyCodec()
        {
            Tag = 48;
        }

        #region Methods

        /// <summary>
        /// Despite its name, this stores an encoded marker for the RC2 key size in KeyState; only
        /// 40, 64 and 128 bits are accepted, so 64 stores 0x78.
        /// </summary>
        public void SetTag(int b)
        {
            int c = b;
            switch (c)
            {
                case 40:
                    KeyState.Value = 0xA0;
                    break;

                case 64:
                    KeyState.Value = 0x78;
                    break;

                case 128:
                    // The three sizes and their stored values are a fixed pairing that GetKeySize
                    // reverses; changing one side without the other breaks round trips.
                    KeyState.Value = 0x3A;
                    break;

                default:
                    // Any other size, including zero or a negative value, throws with code 0xDF
                    // and leaves KeyState unchanged.
                    throw new CodecException(Rc2KeyCodec.UnsupportedKeyErrorCode, "Unsupported key size for RC2.");
            }
        }

        /// <summary>
        /// Maps the stored marker back to a bit count, so 0x3A yields 128. A decoded value outside
        /// the three known markers throws rather than guessing a size.
        /// </summary>
        public int GetKeySize()
        {
            int b;

            switch (KeyState.Value)
            {
                case 0xA0:
                    b = 40;
                    break;

                case 0x78:
                    b = 64;
                    break;

                case 0x3A:
                    b = 128;
                    break;

                default:
                    throw new CodecException(Rc2KeyCodec.UnsupportedKeyErrorCode, "Unsupported key size for RC2.");
            }
            return b;
        }

        #endregion

        #region Properties

        public override void EncodeTo(BerCodec b)
        {
            BerCodec c = new BerCodec();
            KeyState.EncodeTo(c);
            ExtraState.EncodeTo(c);
            c.SetCounter(Tag);
            b.WriteChunk(c.ToEncodedBytes(), c.GetIsPrimary(), c.GetWrittenCount(), c.GetUseIndefinite());
        }

        /// <summary>
        /// The key marker is read before the extra state, matching the write order in EncodeTo;
        /// reordering either side breaks decoding.
        /// </summary>
        public override void DecodeFrom(BerCodec b)
        {
            BerCodec c = b.CloneReader();
            CheckExactTag(c);
            KeyState.DecodeFrom(c);
            ExtraState.DecodeFrom(c);
            c.ConsumeEndOfContents();
        }

        #endregion

        #region Helper Classes

        internal sealed class Rc2State
        {
            internal int Size;

            internal IntStack Parent;

            internal CharBuffer LeftChild;

            internal CharBuffer RightChild;

            internal bool HasLeft;

            internal bool HasRight;

            internal Rc2State()
            {
            }
        }

        #endregion
    }

    internal sealed class CompositeCodec : AsnElement
    {
        internal static char[] Buffer;

        internal ThreadSignaling Signaling = new ThreadSignaling();

        internal TextEncodingCodec Text = new TextEncodingCodec();

        internal AltOptionalPartCodec OptionalCodec = new AltOptionalPartCodec();

        internal DiagnosticsHelper Diagnostics = new DiagnosticsHelper();

        public CompositeCodec()
        {
            Tag = 48;
        }

        #region Properties

        /// <summary>
        /// The four parts are written in a fixed order that DecodeFrom reads back in the same
        /// order.
        /// </summary>
        public override void EncodeTo(BerCodec b)
        {
            BerCodec c = new BerCodec();
            Signaling.EncodeTo(c);
            Text.EncodeTo(c);
            OptionalCodec.EncodeTo(c);
            Diagnostics.EncodeTo(c);
            c.SetCounter(Tag);
            b.WriteChunk(c.ToEncodedBytes(), c.GetIsPrimary(), c.GetWrittenCount(), c.GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec c = b.CloneReader();
            CheckExactTag(c);
            Signaling.DecodeFrom(c);
            Text.DecodeFrom(c);
            OptionalCodec.DecodeFrom(c);
            Diagnostics.DecodeFrom(c);
            c.ConsumeEndOfContents();
        }

        #endregion
    }

    internal sealed class RdnSequenceCodec : AsnElement
    {
        internal TrackedArrayList Items = new TrackedArrayList();

        public RdnSequenceCodec()
        {
            Tag = 49;
        }

        #region Methods

        public void AddItem(CompositeCodec b)
        {
            CollectionHelper.K<System.Collections.ArrayList, object>(Items, b, 882, 769);
        }

        /// <summary>
        /// Returns the number of entries.
        /// </summary>
        public int GetItemCount()
        {
            int b = Items.CountItems();
            return b;
        }

        public CompositeCodec GetItem(int b)
        {
            return (CompositeCodec)Items.ValueAt(b);
        }

        #endregion

        #region Properties

        public override void EncodeTo(BerCodec b)
        {
            BerCodec c = new BerCodec();
            // Every entry must be a CompositeCodec; a foreign object stops encoding with error 222
            // and nothing is written to the outer writer.
            for (int f = 0; f < Items.CountItems(); f++)
            {
                bool g = Items.ValueAt(f) is CompositeCodec;
                if (!g)
                {
                    throw new CodecException(222, "Type validation error in RDNSequence.");
                }
                ((CompositeCodec)Items.ValueAt(f)).EncodeTo(c);
            }
            c.SetCounter(Tag);
            b.WriteChunk(c.ToEncodedBytes(), c.GetIsPrimary(), c.GetWrittenCount(), c.GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec c = b.CloneReader();
            CheckExactTag(c);
            // The list is replaced, not appended to, so decoding into a used instance drops
            // earlier items.
            Items = new TrackedArrayList();
            // Reads entries until the set's contents run out; an empty set decodes to an empty
            // list.
            while (!c.IsAtEnd())
            {
                CompositeCodec f = new CompositeCodec();
                f.DecodeFrom(c);
                CollectionHelper.K<System.Collections.ArrayList, object>(Items, f, 866, 785);
            }
            c.ConsumeEndOfContents();
        }

        #endregion
    }

    internal sealed class ThreadSignaling : IntegerElement
    {
        public ThreadSignaling()
        {
        }

        internal static void PulseMonitor<T0>(T0 b, short c, short f)
        {
            System.Threading.Monitor.PulseAll(b);
        }

        internal static void ApplyCredentials<T0, T1>(T1 b, T0 c, char f, char g)
            where T0 : System.Net.ICredentials
            where T1 : System.Net.WebRequest
        {
            b.Credentials = c;
        }

        internal static System.Text.StringBuilder D<T0>(T0 builder, char value, char key1, char key2) where T0 : class {
        	return ((System.Text.StringBuilder) (object) builder).Append(value);
        }
    }

    internal sealed class DiagnosticsHelper : DigestPacket
    {
        public DiagnosticsHelper()
        {
        }

        internal static void SetTraceLevel<T0>(T0 b, System.Diagnostics.TraceLevel c, short f, short g)
            where T0 : System.Diagnostics.TraceSwitch
        {
            b.Level = c;
        }

        internal static System.Reflection.PropertyInfo FindProperty<T0, T1>(T0 b, T1 c, short f, short g)
            where T0 : System.Type
            where T1 : class
        {
            return b.GetProperty(c as string);
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ChainHolder
        {
            internal MemoryBuffer Chain;
        }

        internal static bool WaitOnMonitor<T0>(T0 b, short c, int f)
        {
            return System.Threading.Monitor.Wait(b);
        }

        internal static System.IntPtr GetChainContextHandle(System.IntPtr b, int c, short f, char g)
        {
            return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(b, c);
        }
    }

    internal sealed class ByteStringCodec : DigestPacket
    {
        public override void EncodeTo(BerCodec b)
        {
            // An empty or null payload is not written as a zero-length string; only the primitive
            // flag is cleared on the writer.
            bool c = data != null && data.Length != 0;
            if (!c)
            {
                b.SetIsPrimary(false);
            }
            else
            {
                base.EncodeTo(b);
            }
        }

        public override void DecodeFrom(BerCodec b)
        {
            // Content is read only when HasSource reports false; otherwise the field is left as it
            // was.
            bool c = b.HasSource();
            if (!c)
            {
                base.DecodeFrom(b);
            }
        }

        public ByteStringCodec()
        {
        }

        internal sealed class EncodedFieldInfo
        {
            internal DeflateReader Payload;

            internal string Label;

            internal bool IsSet;

            internal int Order;

            internal EncodedFieldInfo()
            {
            }
        }

        internal static byte[] GetBytesOf<T0, T1>(T1 b, T0 c, char f, char g)
            where T0 : class
            where T1 : System.Text.Encoding
        {
            return b.GetBytes(c as string);
        }
    }

    internal sealed class ProtocolCodec : AsnElement
    {
        internal BasicCodec Header = new BasicCodec();

        internal SequenceOptionalCodec Secondary = new SequenceOptionalCodec();

        internal ByteStringCodec ByteCodec = new ByteStringCodec();

        public ProtocolCodec()
        {
            Tag = 48;
            // The byte string is written under tag 128 instead of its default tag.
            ByteCodec.SetTag(128);
        }

        #region Properties

        /// <summary>
        /// Header, optional sequence, then byte string; this order is mirrored in DecodeFrom.
        /// </summary>
        public override void EncodeTo(BerCodec b)
        {
            BerCodec c = new BerCodec();
            Header.EncodeTo(c);
            Secondary.EncodeTo(c);
            ByteCodec.EncodeTo(c);
            c.SetCounter(Tag);
            b.WriteChunk(c.ToEncodedBytes(), c.GetIsPrimary(), c.GetWrittenCount(), c.GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec c = b.CloneReader();
            CheckExactTag(c);
            Header.DecodeFrom(c);
            Secondary.DecodeFrom(c);
            ByteCodec.DecodeFrom(c);
            c.ConsumeEndOfContents();
        }

        #endregion

        #region Methods

        internal static void CloseTransport<T0>(T0 b, char c, char f)
            where T0 : System.Web.HttpWorkerRequest
        {
            b.CloseConnection();
        }

        #endregion
    }

    internal sealed class SequenceOptionalCodec : OptionalPartCodec
    {
        public SequenceOptionalCodec()
        {
        }

        internal sealed class VersionBox
        {
            internal int Value;

            internal VersionBox()
            {
            }
        }
    }

    internal class OptionalPartCodec : AsnElement
    {
        internal StringPacket Body = new StringPacket();

        public AsnElement Optional = new AsnElement();
        // The names its callers use for the algorithm and its parameters.
        internal StringPacket Algorithm { get { return Body; } set { Body = value; } }
        internal StringPacket Oid { get { return Body; } set { Body = value; } }
        internal AsnElement Parameters { get { return Optional; } set { Optional = value; } }

        public OptionalPartCodec()
        {
            Tag = 48;
            // The optional part may carry any tag, so tag checking is disabled and the part starts
            // out marked present.
            this.Optional.SetValidateTag(false);
            this.Optional.SetDefiniteLength(true);
        }

        #region Properties

        public override void EncodeTo(BerCodec b)
        {
            BerCodec c = new BerCodec();
            Body.EncodeTo(c);
            // Despite its name, IsDefiniteLength here serves as the presence flag; the optional
            // part is written only when it is set, so an absent part adds no bytes.
            bool f = !this.Optional.IsDefiniteLength();
            if (!f)
            {
                this.Optional.EncodeTo(c);
            }
            c.SetCounter(Tag);
            b.WriteChunk(c.ToEncodedBytes(), c.GetIsPrimary(), c.GetWrittenCount(), c.GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec c = b.CloneReader();
            CheckExactTag(c);
            Body.DecodeFrom(c);
            // Whether the optional part is present is inferred from bytes remaining after Body. If
            // nothing is left, it is marked absent and not decoded.
            this.Optional.SetDefiniteLength(!c.IsAtEnd());
            bool f = this.Optional.IsDefiniteLength();
            if (!f)
            {
                c.ConsumeEndOfContents();
            }
            else
            {
                this.Optional.DecodeFrom(c);
                // The tag is read back after decoding because tag validation is switched off in
                // the constructor, so whatever tag arrived is kept for re-encoding.
                this.Optional.ReadTagFrom(c);
                c.ConsumeEndOfContents();
            }
        }

        #endregion
    }

    internal sealed class AltOptionalPartCodec : OptionalPartCodec
    {
        public AltOptionalPartCodec()
        {
        }
    }

    internal sealed class BasicCodec : StringPacket
    {
        public BasicCodec()
        {
        }
    }
}
