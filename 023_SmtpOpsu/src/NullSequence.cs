namespace SmtpOpsu
{
    internal sealed class NullSequence : AsnBase
    {
        #region "Public Fields"

        // Fields
        internal static char[] Empty;

        #endregion

        #region "Public Methods"

        // Constructors
        public NullSequence()
            : base()
        { }

        #endregion
    }
}
