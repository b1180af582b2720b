namespace SmtpOpsu
{
    internal sealed class ObjectCloner : BuilderCharReader
    {
    	internal static object CloneValue<T0>(T0 a, int c, int d) where T0 : System.Collections.Hashtable { return a.Clone(); }

        #region "Public Methods"

        // Constructors
        public ObjectCloner()
            : base()
        { }

        #endregion
    }
}
