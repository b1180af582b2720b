/*
 * Adds nothing to SecureRecord except registering the resolver before first use.
 */
namespace SyleNia
{
  internal sealed class ClientHelpers : SyleNia.SecureRecord
  {
    static ClientHelpers()
    {
      AsnResolverElement.RegisterResolver();
    }
    public ClientHelpers()
    {
    }
  }
}
