/*
 * Turns text into an IPAddress, gated by a numeric check on two extra arguments.
 */
namespace AS2Connector34y
{
    #region Using Directives
    using System.Net;

    #endregion

    internal sealed class AddressParser : ConnectorException2
    {
        public AddressParser(int pos, string text)
            : base(pos, text)
        {
        }

        internal static IPAddress ParseAddress<T0>(T0 address, short check, char salt) where T0 : class
        {
            // Parsing happens only when salt XOR check equals 45; any other pair returns null.
            if (((salt ^ check) - 45) != 0)
            {
                return null;
            }

            return IPAddress.Parse(address as string);
        }
    }
}
