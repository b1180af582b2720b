namespace SmtpOpsu
{
    internal sealed class TaggedStringValue : KeyFrame
    {
        #region "Public Methods"

        // Constructors
        public TaggedStringValue()
            : base()
        {
            ((AsnElement)this).h = 160;
        }

        #endregion
    }
}
