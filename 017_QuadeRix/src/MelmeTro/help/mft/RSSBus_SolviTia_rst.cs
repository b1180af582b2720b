namespace MelmeTro.help.mft
{
    using QuadeRix;

    internal class RSSBus_SolviTia_rst
    {
        /// <summary>
        /// The scope a CookieStore reads and writes cookies in: the accessor of the current
        /// request and response (j) and the script context the store was made for (w).
        /// </summary>
        internal sealed class i
        {
            internal IFileAccessor j;

            internal ScriptContext w;
        }
    }
}
