using System;
using System.Globalization;

namespace SysOpsi
{
    internal sealed class ValueReader
    {
        /// <summary>
        /// The key pair picks the step: XOR 127 gives "" for null, 128 upper-cases (invariant),
        /// 129 trims.
        /// </summary>
        internal static string q<T0>(T0 value, char key, int salt) where T0 : class
        {
            string text = value as string;
            switch ((key ^ salt) - 127)
            {
                case 0:
                    return text ?? "";
                case 1:
                    return text.ToUpper(CultureInfo.InvariantCulture);
                default:
                    return text.Trim();
            }
        }

        internal static string ReadString<T0>(T0 value, char key, int salt) where T0 : class
        {
            return q<T0>(value, key, salt);
        }

        internal static int GetCount<T0>(T0 collection, int key, char salt) where T0 : System.Management.PropertyDataCollection
        {
            return collection.Count;
        }
    }
}
