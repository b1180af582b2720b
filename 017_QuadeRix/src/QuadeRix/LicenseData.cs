using System.Text.RegularExpressions;

namespace QuadeRix
{
	/// <summary>
	/// Whether a pattern matches a text, for the user agent and host key checks; and the licence
	/// lookup of the port operations, which finds and imports no licence: it always refuses.
	/// </summary>
	internal static class LicenseData
	{
		internal static bool IsMatch<T0, T1>(T1 regex, T0 input, int key1, int key2) where T0 : class where T1 : Regex
		{
			return regex.IsMatch(input as string);
		}

		/// <summary>This build is no beta release.</summary>
		internal static bool IsBetaRelease()
		{
			return false;
		}

		/// <summary>
		/// Looks for the licence of this system. None is ever found or imported and no key material is
		/// handed back: the lookup refuses with the no-licence error (code 17: the key can't be looked up).
		/// </summary>
		internal static void GetOrImportKeyMaterial(MelmeTro.RSBContext c, string[] serialNumber, byte[][] keys)
		{
			throw new MelmeTro.RSBException("License", string.Format(LicenseManager.NoLicenseMessage, "MelmeTro Connect", "http://www.vendor.example", "sales@vendor.example", LicenseManager.ValidateLicenseKey(null, null, 0), LicenseManager.GetHostName()));
		}
	}
}
