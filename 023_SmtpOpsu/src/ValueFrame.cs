namespace SmtpOpsu
{
    internal sealed class ValueFrame : AsnElement
    {
        public ValueFrame()
        {
            ExpectedTag = 3;
        }

        public ValueFrame(byte[] data)
        {
            ExpectedTag = 3;
            Content = data;
        }

        /// <summary>
        /// Goes through WriteBitString rather than WriteTaggedBytes, so the codec applies its
        /// bit-string layout to qc.
        /// </summary>
        public override void Encode(Asn1Codec codec)
        {
            codec.WriteBitString(Content, ExpectedTag);
        }

        /// <summary>
        /// Throws NullReferenceException when first is a null reference; boxes value types.
        /// </summary>
        internal static bool ValuesEqual<T0, T1>(T0 first, T1 second, short check1, int check2)
        {
            return first.Equals(second);
        }

        /// <summary>
        /// Plain holder for one set of login details; all fields start as null.
        /// </summary>
        internal sealed class Credentials
        {
            internal string UserName;
            internal string Password;
            internal string Domain;

            internal Credentials()
            {
            }
        }
    }
}
