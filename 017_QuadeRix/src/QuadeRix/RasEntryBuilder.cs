/*
 * Provides two accessors: one sets a single RASENTRY field, the other reads an IPHostEntry host
 * name.
 */
using System.Net;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	internal sealed class RasEntryBuilder : SignatureCodec
	{
		public RasEntryBuilder()
		{
		}

		internal static void SetRasEntryFields<T0>(T0 entry, int value, char key1, int key2) where T0 : RASENTRY
		{
			// The selector is key2 XOR key1 minus 10. With key1 3 and key2 9, 9^3 is 10, which
			// gives 0 and sets the country code. A result of 11 gives 1 and sets the VPN strategy.
			// Any other value changes nothing.
			switch ((key2 ^ key1) - 10)
			{
			case 0:
				entry.dwCountryCode = value;
				break;
			case 1:
				entry.dwVpnStrategy = value;
				break;
			}
		}

		internal static string GetHostName<T0>(T0 entry, char key1, short key2) where T0 : IPHostEntry
		{
			return entry.HostName;
		}
	}
}
