/*
 * Declares a sealed ConnectorException2 subclass that forwards its code and message unchanged to
 * the base constructor.
 */
namespace AS2Connector34y
{
    internal sealed class ConnectorEndpoint : ConnectorException2
    {
        internal ConnectorEndpoint(int code, string message)
            : base(code, message)
        {
        }
    }
}
