using System.Security.Principal;

namespace SyleNia
{
	internal sealed class IdentityReader : AsnLengthElement
	{
		public IdentityReader()
		{
		}

		static IdentityReader()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static string GetIdentityValue<T>(T identity, short key1, short key2) where T : IdentityReference
		{
			if ((key2 ^ key1) == 44)
			{
				return identity.Value;
			}
			return null;
		}
	}
}
