namespace SmtpOpsu
{
    /// <summary>
    /// Same byte encoding as KeyFrame, under tag 12.
    /// </summary>
    internal sealed class HeaderFrame : AsnElement
    {
        public HeaderFrame()
        {
            ExpectedTag = 12;
        }

        public override void Encode(Asn1Codec codec)
        {
            codec.WriteTaggedBytes(Content, ExpectedTag);
        }
    }
}
