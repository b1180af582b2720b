/*
 * Encodes and decodes a BER SEQUENCE of a nested session structure, an optional-part element and a
 * buffer element. It also exposes a helper that returns a WebRequest's header collection. Headers
 * is itself a complete SEQUENCE, so its bytes appear as one chunk inside this one.
 */
using System.Net;
using System.Net.Security;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    #pragma warning disable 1591
    internal sealed class RequestCodec : AsnElement
    {
        internal SessionCodec Headers = new SessionCodec();
        internal OptionalPartCodec Cookies = new OptionalPartCodec();
        internal BufferPacket Options = new BufferPacket();

        public RequestCodec()
        {
            base.Tag = 0x30;
        }

        public override void EncodeTo(BerCodec b)
        {
            BerCodec obj = new BerCodec();
            this.Headers.EncodeTo((BerCodec) obj);
            this.Cookies.EncodeTo((BerCodec) obj);
            this.Options.EncodeTo((BerCodec) obj);
            // The tag is set after all children are written, so it labels the whole accumulated
            // body rather than any single child.
            obj.SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), ((BerCodec) obj).GetIsPrimary(), obj.GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec obj = (BerCodec) b.CloneReader();
            base.CheckExactTag(obj as BerCodec);
            this.Headers.DecodeFrom((BerCodec) obj);
            this.Cookies.DecodeFrom((BerCodec) obj);
            this.Options.DecodeFrom(obj as BerCodec);
            (obj as BerCodec).ConsumeEndOfContents();
        }

        internal static System.Net.WebHeaderCollection GetHeaders<T0>(T0 b, int c, short f) where T0:System.Net.WebRequest
        {
            // WebRequest.Headers is already typed as WebHeaderCollection, so the cast through
            // object leaves the value unchanged.
            object expr_000 = b.Headers;
            return (System.Net.WebHeaderCollection) expr_000;
        }
    }

    #pragma warning restore 1591
}
