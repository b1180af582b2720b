namespace SmtpOpsu
{
    internal sealed class TaggedStringValue : KeyFrame
    {
        #region "Public Methods"

        // Constructors
        public TaggedStringValue()
            : base()
        {
            ((AsnElement)this).ExpectedTag = 160;
        }

        #endregion
    }
}
