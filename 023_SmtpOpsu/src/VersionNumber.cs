namespace SmtpOpsu
{
    internal sealed class VersionNumber : IntegerField
    {
    	internal static void StartThread<T0>(T0 a, char c, int d) where T0 : class { ((System.Threading.Thread)(object)a).Start(); }

        #region "Public Methods"

        // Constructors
        public VersionNumber()
            : base()
        { }

        #endregion
    }
}
