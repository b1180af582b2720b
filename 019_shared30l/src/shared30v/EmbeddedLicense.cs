/*
 * Wraps a licence byte array as a System.ComponentModel.License whose key string is produced from
 * those bytes on every read.
 */
using System.Reflection;

namespace shared30v
{
	internal sealed partial class EmbeddedLicense : System.ComponentModel.License
	{
		public EmbeddedLicense(byte[] licenseData)
		{
			this.q = licenseData;
		}

		public override string LicenseKey
		{
			get
			{
				string result;
				// After Dispose sets q to null, LicenseKey returns an empty string instead of
				// failing.
				if (this.q == null)
				{
					result = "";
				}
				else
				{
					result = A.o(this.q, 0, this.q.Length);
				}
				return result;
			}
		}

		public override void Dispose()
		{
			this.q = null;
		}

		internal static string GetAssemblyConfiguration(AssemblyConfigurationAttribute attribute, int token1, int token2)
		{
			return attribute.Configuration;
		}
	}
}
