namespace QuadeRix
{
    /// <summary>
    /// Holder of state that several classes keep in one field.
    /// </summary>
    internal sealed partial class CountOrValueResult
    {
        /// <summary>
        /// The logon prompt's boxes and buttons: h the username box, y the password box, C the OK
        /// button and x the Cancel button.
        /// </summary>
        internal sealed class LogonFields
        {
            internal System.Windows.Forms.TextBox h;
            internal System.Windows.Forms.TextBox y;
            internal System.Windows.Forms.Button C;
            internal System.Windows.Forms.Button x;
        }

        /// <summary>
        /// The settings ConnectionSettings14 (Utility.cs) keeps: k the user name, V the title, E the
        /// owner, p the host, j the path, q the user, W the password, I the domain, N the key, b
        /// whether enabled, kqs the items.
        /// </summary>
        internal sealed class SettingsData
        {
            internal string k;
            internal string V;
            internal string E;
            internal string p;
            internal string j;
            internal string q;
            internal string W;
            internal string I;
            internal string N;
            internal bool b;
            internal ElementList kqs;
        }
    }
}
