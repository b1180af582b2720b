/*
 * Subclass of SftpException2 that passes both constructor values to its base, plus a static helper
 * concatenating two strings.
 */
#region 
#endregion

namespace SFTPConnector10U
{
    internal sealed class StringJoiner : SftpException2
    {
        public StringJoiner(int b, string c) : base(b, c)
        {
        }
        internal static string JoinStrings<T0, T1>(T1 first, T0 second, int seed, char marker) where T0 : class where T1 : class
        {
            // Arguments that are not strings make these casts throw; null arguments concatenate as
            // empty.
            return string.Concat((string)(object)first, (string)(object)second);
        }
    }
}
