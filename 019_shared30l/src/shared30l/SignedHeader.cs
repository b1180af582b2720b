using System.Net;

namespace shared30l
{
    /// <summary>
    /// A SEQUENCE of three required parts. The trailer is encoded even when its enabled state is
    /// off.
    /// </summary>
    internal sealed class SignedHeader : Asn1Object
    {
        internal ApplicationStateAccessor Header = new ApplicationStateAccessor();


        internal SignedAttributes Body = new SignedAttributes();


        internal Asn1Untagged Trailer = new Asn1Untagged();
        public SignedHeader()
        {

            this.Tag = 48;

        }


        /// <summary>
        /// The fields are written in the same order DecodeFrom reads them.
        /// </summary>
        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.Header.Encode(content);

            this.Body.Encode(content);

            this.Trailer.Encode(content);


            content.SetTag(this.Tag);


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }


        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.Header.DecodeFrom(reader);

            this.Body.DecodeFrom(reader);

            // The trailer is read unconditionally, so input that ends after the body fails here.
            this.Trailer.DecodeFrom(reader);


            reader.ReadEndOfContents();

        }

        internal static System.Net.Sockets.AddressFamily GetAddressFamily(System.Net.IPAddress address, int key1, int key2)
        {

            return address.AddressFamily;

        }

        internal static void SetCookieValue(System.Web.HttpCookie cookie, string value, int key1, int key2)
        {

            cookie.Value = value;

        }
    }


}
