/*
 * Builds a DSA key from a .NET DSAParameters structure and imports it through the named provider.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;
namespace HttpOpsl
{
	internal sealed class DsaParametersKey : DsaKeyBase
	{
		public DsaParametersKey(DSAParameters parameters, string provider)
		{
			// Each field is set only when its array is non-null and non-empty. A missing component
			// leaves the matching field null rather than failing here.
			try
			{
				if (parameters.P != null && parameters.P.Length > 0)
				{
					this.Prime = new BigNumber(1, parameters.P);
				}
				if (parameters.Q != null && parameters.Q.Length > 0)
				{
					this.SubPrime = new BigNumber(1, parameters.Q);
				}
				if (parameters.G != null && parameters.G.Length > 0)
				{
					this.Generator = new BigNumber(1, parameters.G);
				}
				if (parameters.Y != null && parameters.Y.Length > 0)
				{
					this.PrivateValue = new BigNumber(1, parameters.Y);
				}
				if (parameters.X != null && parameters.X.Length > 0)
				{
					this.PublicValue = new BigNumber(1, parameters.X);
				}
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new HttpOpsException(280, text);
			}
			this.ImportKey(provider);
		}

		internal static string GetKeyContainerName(IntPtr handle, char token1, char token2)
		{
			// Looks up the private key container for the given handle; the two char arguments are
			// not used.
			return CertLib.GetPrivateKeyContainer(handle);
		}

		internal sealed class KeyDetails
		{
			internal string N;
			internal string a;
			internal int b;
			internal string d;
			internal string Q;
			internal int l;
			internal ExtensionListReader C;
			internal CertificateStoreReader f;
			internal int s;
			internal string h;
			internal byte[] m;
			internal string J;
			internal string y;
			internal string t;
			internal string E;
		}
	}
}
