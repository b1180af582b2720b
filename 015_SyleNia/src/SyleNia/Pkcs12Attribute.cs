/*
 * Gives the AttributeBase SEQUENCE layout its own name and adds no behaviour.
 */
namespace SyleNia
{
    internal sealed class Pkcs12Attribute : AttributeBase
    {
        public Pkcs12Attribute() {
        }
    }
}
