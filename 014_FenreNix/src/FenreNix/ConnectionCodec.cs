/*
 * Encodes and decodes a BER SEQUENCE (tag 0x30) holding three integer elements. It also has two
 * static helpers, one that sets a symmetric cipher's IV and one that reads a socket's local
 * endpoint. EncodeTo collects the children in a new BerCodec and writes that codec to the outer
 * one as a single tagged chunk. DecodeFrom checks the tag and reads the children back in the same
 * order.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Net.Security;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    #pragma warning disable 1591
    internal sealed class ConnectionCodec : AsnElement
    {
        /// <summary>
        /// Field order is wire order: EncodeTo and DecodeFrom both take Primary, Secondary, then
        /// Tertiary, so reordering either method would misassign values.
        /// </summary>
        internal IntegerElement Primary = new IntegerElement();
        internal IntegerElement Secondary = new IntegerElement();
        internal IntegerElement Tertiary = new IntegerElement();

        public ConnectionCodec()
        {
            base.Tag = 0x30;
        }

        public override void EncodeTo(BerCodec b)
        {
            BerCodec obj = new BerCodec();
            this.Primary.EncodeTo(obj as BerCodec);
            this.Secondary.EncodeTo(obj as BerCodec);
            this.Tertiary.EncodeTo(obj as BerCodec);
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk((obj as BerCodec).ToEncodedBytes(), (obj as BerCodec).GetIsPrimary(), (obj as BerCodec).GetWrittenCount(), ((BerCodec) obj).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec obj = (BerCodec) b.CloneReader();
            base.CheckExactTag(obj as BerCodec);
            this.Primary.DecodeFrom(obj as BerCodec);
            this.Secondary.DecodeFrom((BerCodec) obj);
            this.Tertiary.DecodeFrom(obj as BerCodec);
            ((BerCodec) obj).ConsumeEndOfContents();
        }

        internal static void ApplyInitVector<T0>(T0 b, byte[] c, int f, short g) where T0:System.Security.Cryptography.SymmetricAlgorithm
        {
            // The base SymmetricAlgorithm setter rejects an IV whose length differs from the block
            // size in bytes.
            b.IV = c;
        }

        internal static System.Net.EndPoint GetLocalEndPoint<T0>(T0 b, char c, short f) where T0:System.Net.Sockets.Socket
        {
            // LocalEndPoint is null until the socket is bound, so callers can receive null.
            object lists = b.LocalEndPoint;
            return (System.Net.EndPoint) lists;
        }

    }
    #pragma warning restore 1591
}
