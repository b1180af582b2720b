/*
 * Encodes and decodes a BER SEQUENCE of three byte-array elements, and declares a nested
 * WriterState that only holds fields. The outer value carries 0x30, the universal constructed
 * SEQUENCE tag. The children are first written into a separate BerCodec so the whole body can be
 * emitted as one chunk with its own tag and length.
 */
using System.IO;
using System.Runtime;
using System.Web;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    #pragma warning disable 1591
    internal sealed class FrameCodec : AsnElement
    {
        internal ByteArrayPacket Prefix = new ByteArrayPacket();
        internal ByteArrayPacket Suffix = new ByteArrayPacket();
        internal ByteArrayPacket Trailer = new ByteArrayPacket();

        public FrameCodec()
        {
            base.Tag = 0x30;
        }

        public override void EncodeTo(BerCodec b)
        {
            BerCodec obj = new BerCodec();
            this.Prefix.EncodeTo(obj as BerCodec);
            this.Suffix.EncodeTo(obj as BerCodec);
            this.Trailer.EncodeTo(obj as BerCodec);
            (obj as BerCodec).SetCounter(this.Tag);
            // The primary flag, written count and indefinite-length choice all come from the inner
            // codec, so the chunk describes exactly what the three children produced.
            b.WriteChunk(obj.ToEncodedBytes(), obj.GetIsPrimary(), obj.GetWrittenCount(), obj.GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec obj = (BerCodec) b.CloneReader();
            base.CheckExactTag(obj as BerCodec);
            this.Prefix.DecodeFrom(obj as BerCodec);
            this.Suffix.DecodeFrom((BerCodec) obj);
            this.Trailer.DecodeFrom((BerCodec) obj);
            obj.ConsumeEndOfContents();
        }

        /// <summary>
        /// A holder with no logic, whose fields start at null or zero.
        /// </summary>
        internal sealed class WriterState
        {
            internal TrackedArrayList Owner;
            internal int Depth;
            internal int Length;
            internal int Width;
            internal string Text;
            internal string[] Lines;
            internal StringWriter Output;

            internal WriterState()
            {
            }
        }
    }
    #pragma warning restore 1591
}
