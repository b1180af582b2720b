/*
 * Encodes and decodes a four-element BER SEQUENCE whose last element is retagged as
 * context-specific [0]. It also collects static wrappers for a remoting disconnect, a
 * NameValueCollection lookup and a system-time conversion. EncodeTo and DecodeFrom both walk Lead,
 * Trail, Cursor and Payload in that order. K and O are read-only properties that return the Trail
 * and Cursor instances themselves, so changes made through them affect the encoded fields.
 */
using System;
using System.Collections.Specialized;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    #pragma warning disable 1591
    internal sealed class SessionCodec : AsnElement
    {
        internal ThreadSignaling Lead = new ThreadSignaling();
        internal CipherParamsCodec Trail = new CipherParamsCodec();
        internal PublicKeyInfoHandler Cursor = new PublicKeyInfoHandler();
        internal SetOfAttributeValues Payload = new SetOfAttributeValues();
        internal CipherParamsCodec K { get { return Trail; } }
        internal PublicKeyInfoHandler O { get { return Cursor; } }

        public SessionCodec()
        {
            base.Tag = 0x30;
            ((AsnElement) this.Payload).Tag = 0xa0;
        }

        public override void EncodeTo(BerCodec b)
        {
            BerCodec obj = new BerCodec();
            this.Lead.EncodeTo(obj as BerCodec);
            this.Trail.EncodeTo(obj as BerCodec);
            this.Cursor.EncodeTo(obj as BerCodec);
            this.Payload.EncodeTo(obj as BerCodec);
            obj.SetCounter(this.Tag);
            b.WriteChunk(obj.ToEncodedBytes(), ((BerCodec) obj).GetIsPrimary(), obj.GetWrittenCount(), (obj as BerCodec).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec obj = (BerCodec) b.CloneReader();
            base.CheckExactTag(obj as BerCodec);
            this.Lead.DecodeFrom((BerCodec) obj);
            this.Trail.DecodeFrom((BerCodec) obj);
            this.Cursor.DecodeFrom((BerCodec) obj);
            this.Payload.DecodeFrom((BerCodec) obj);
            obj.ConsumeEndOfContents();
        }

        internal static bool DisconnectRemote<T0>(T0 b, int c, int f) where T0:System.MarshalByRefObject
        {
            bool p_000 = System.Runtime.Remoting.RemotingServices.Disconnect((System.MarshalByRefObject) b);
            return p_000;
        }

        internal static string[] GetValuesArray<T0, T1>(T1 b, T0 c, char f, char h) where T0:class where T1:System.Collections.Specialized.NameValueCollection
        {
            // Casting c through object to string throws InvalidCastException for any non-null key
            // that is not a string. GetValues returns null when the key is absent.
            object obj2 = b.GetValues((string)(object) c);
            return (string[]) obj2;
        }

        internal static bool ConvertFileTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME b, ref nsoftware.Sys.Internal.Public.MYFILETIME c, int f, int h)
        {
            // Both arguments are ref, so the conversion fills the caller's MYFILETIME, and the
            // success flag is passed back unchanged.
            bool p_000 = nsoftware.Sys.Internal.Public.RtlLib.SystemTimeToFileTime(ref b, ref c);
            return p_000;
        }
    }
    #pragma warning restore 1591
}
