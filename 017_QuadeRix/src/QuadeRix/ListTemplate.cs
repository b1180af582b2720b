namespace QuadeRix
{
    internal static partial class ListTemplate
    {
        /// <summary>The edges a control is anchored to; the last two arguments are not used.</summary>
        internal static void SetControlAnchor<T0>(T0 control, System.Windows.Forms.AnchorStyles anchor, int key1, int key2) where T0 : System.Windows.Forms.Control
        {
            control.Anchor = anchor;
        }
    }
}
