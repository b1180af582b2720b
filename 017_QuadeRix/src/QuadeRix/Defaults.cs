/*
 * Supplies a helper that returns false on every call, using no inputs or state.
 */
namespace QuadeRix
{
    internal static class Defaults
    {
        public static bool AlwaysFalse()
        {
            bool flag = false;
            return flag;
        }
    }
}
