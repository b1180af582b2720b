/*
 * Two gated helpers: each performs its library call only when the XOR of its key and check
 * arguments hits a fixed value, and otherwise returns null.
 */
using System;

namespace SFTPConnector10U
{
    internal sealed class ReflectionHelpers
    {
        /// <summary>
        /// Create Instance of Type
        /// </summary>
        internal static object CreateInstance<T0>(T0 type, char key, int check) where T0 : System.Type
        {
            object r = null;

            if (((key ^ check) - 22) == 0)
            {
                r = Activator.CreateInstance(type);
            }

            return r;
        }

        internal static System.Text.Encoding GetEncoding(short key, short check)
        {
            System.Text.Encoding encoding = null;

            // Selector 0 gives big-endian UTF-16 and 1 gives the system default code page; any
            // other value leaves the result null.
            int selector = (check ^ key) - 10;
            // ANDs byte 140 of the shared AttributeValueSet.CachedBytes array with key and 153, so
            // each call can clear bits in that shared state.
            AttributeValueSet.CachedBytes[140] = (byte)(AttributeValueSet.CachedBytes[140] & key & 153);

            switch (selector)
            {
                case 0:
                    encoding = System.Text.Encoding.BigEndianUnicode;// Gets BigEndian UTF-16
                    break;
                case 1:
                    encoding = System.Text.Encoding.Default;// Gets Computer's default code page
                    break;
            }

            return encoding;
        }
    }
}
