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
    }
}
