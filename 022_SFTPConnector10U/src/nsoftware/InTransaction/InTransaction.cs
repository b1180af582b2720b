// The namespace the connector's operations import; it holds no types of its own.
namespace nsoftware.InTransaction
{
}
