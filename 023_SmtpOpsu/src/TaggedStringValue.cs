namespace SmtpOpsu
{
    internal sealed class TaggedStringValue : KeyFrame
    {
    	internal static int GetCaptureIndex<T0>(T0 a, char c, char d) where T0 : System.Text.RegularExpressions.Capture { return a.Index; }

    	internal static object FormatString<T0, T1>(T1 format, T0 arg, int c, int d) where T1 : class { return string.Format((string)(object)format, (object)arg); }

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
