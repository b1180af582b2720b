namespace QuadeRix
{
    /// <summary>
    /// The controls of PasswordDialog kept outside the form's own fields: the components
    /// container, the Cancel button, the password box and the "show password" check box.
    /// </summary>
    internal sealed class ControlHolder
    {
        internal System.ComponentModel.IContainer j;

        internal System.Windows.Forms.Button w;

        internal System.Windows.Forms.TextBox u;

        internal System.Windows.Forms.CheckBox K;
    }
}
