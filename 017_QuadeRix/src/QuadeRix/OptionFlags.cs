/*
 * Three option constants with distinct single-bit values: 1, 4 and 512.
 */
namespace QuadeRix
{
    internal class OptionFlags
    {
        public const int OptionBasic = 1;
        public const int OptionExtended = 512;
        public const int OptionStrict = 4;
    }
}
