namespace QuadeRix
{
    internal sealed class CharHolder : UrlEncodedFormRequest
    {
        /// <summary>
        /// Shared static array, null until assigned.
        /// </summary>
        internal static char[] Chars;

        public CharHolder(object first, object second) : base(first, second)
        {
        }
    }
}
