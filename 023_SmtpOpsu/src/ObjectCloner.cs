namespace SmtpOpsu
{
    internal sealed class ObjectCloner : BuilderCharReader
    {
        #region "Public Methods"

        // Constructors
        public ObjectCloner()
            : base()
        { }

        #endregion
    }
}
