using System;
using QuadeRix;

namespace MelmeTro.includes {
	/// <summary>
	/// The AS4 port settings page; RasDialer reads the DNS address of a phone-book entry through it.
	/// </summary>
	internal sealed partial class as4PortSettingsForm_rst {
		internal static int ReadRasEntryField<T0>(T0 entry, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY {
			return ProfileManager.FromRasIpAddr(entry.ipaddrDns);
		}
	}
}
