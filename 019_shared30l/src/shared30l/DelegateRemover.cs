using System;
using System.Collections.Generic;

namespace shared30l
{
    /// <summary>
    /// Has no members of its own. It is encoded and decoded as an octet string.
    /// </summary>
    internal sealed class DelegateRemover : Asn1OctetString
    {
        public DelegateRemover() { }

        /// <summary>
        /// Delegate.Remove returns null when removing the value empties the invocation list, and
        /// returns the source unchanged when the value is not found.
        /// </summary>
        internal static System.Delegate RemoveDelegate(System.Delegate source, System.Delegate value, int key1, int key2)
        {

            return System.Delegate.Remove(source, value);

        }
    }


}
