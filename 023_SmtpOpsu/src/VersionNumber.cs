namespace SmtpOpsu
{
    internal sealed class VersionNumber : IntegerField
    {
        #region "Public Methods"

        // Constructors
        public VersionNumber()
            : base()
        { }

        #endregion
    }
}
