/*
 * ExtensionBase subclass that adds no members and inherits all its behavior.
 */
namespace AS2Connector34y
{
    internal sealed class NullField : ExtensionBase
    {
    }
}
