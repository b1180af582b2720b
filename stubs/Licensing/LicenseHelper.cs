// Stand-in for the licence library of the provider's maker (LicenseHelper, KeyLicense, BuildInfo), which
// no package serves. It holds no key and accepts none: GetLicenseKey and GetLicenseInfo find no licence on
// this machine, ApplyRuntimeKey refuses every runtime key. The callers' own rules about when they check
// stay as they are.
using System;
using System.ComponentModel;

namespace App.Archiving
{
	internal static class LicenseHelper
	{
		public static string GetLicenseKey(int productCode, Type type, ref int status)
		{
			throw new LicenseException(type, null, "No licence for this product is installed on this machine.");
		}

		public static void ApplyRuntimeKey(int productCode, Type type, string key, ref int days)
		{
			throw new LicenseException(type, null, "The runtime licence key can not be verified.");
		}

		public static string GetLicenseInfo(int productCode, Type type, ref int serial, ref string comment, bool check)
		{
			throw new LicenseException(type, null, "No licence for this product is installed on this machine.");
		}
	}

	/// <summary>The licence handed to LicenseManager; its key is the bytes the provider read.</summary>
	internal sealed class KeyLicense : License
	{
		private readonly byte[] key;

		public KeyLicense(byte[] key) { this.key = key; }

		public override string LicenseKey
		{
			get { return key == null ? null : System.Text.Encoding.Default.GetString(key).TrimEnd('\0'); }
		}

		public override void Dispose() { }
	}

	internal static class BuildInfo
	{
		public static string GetNodeId() { return ""; }
	}
}
