using System.Collections.Generic;

namespace QuadeRix
{
    internal sealed class NetworkAdapterReader : XmlWriter2
    {
        public NetworkAdapterReader(object helper, object context) : base(helper, context)
        {
            o(0);
        }

        internal static void QueryAdapterInfo<T>(T interfaces, bool blnPermanent, char q, int q1) where T : System.Collections.IList
        {
            // The call is made only when q XOR q1 equals 103; for any other pair the method does
            // nothing and interfaces is left as passed.
            if ((q ^ q1) - 103 == 0)
            {
                nsoftware.Sys.Internal.Public.SystemIPHlpAPI.GetAdapterInfo(interfaces, blnPermanent);
            }
        }

        internal static System.Security.Cryptography.Oid ExtractOid<T>(T encodedData, short value, int pos) where T : System.Security.Cryptography.AsnEncodedData
        {
            System.Security.Cryptography.Oid oid = null;
            // Oid is read only when pos XOR value equals 36; otherwise null is returned.
            if ((pos ^ value) - 36 == 0)
            {
                oid = encodedData.Oid;
            }
            return oid;
        }

        /// <summary>
        /// Holds one adapter's up state and its trace writer.
        /// </summary>
        internal sealed class AdapterEntry
        {
            internal bool IsUp;
            internal TraceWriter Info;
        }
    }
}
