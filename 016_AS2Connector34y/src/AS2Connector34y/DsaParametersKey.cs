/*
 * Builds a DSA key from a DSAParameters structure. Each of P, Q, G, Y and X that is non-null and
 * non-empty is copied into the matching field, and the rest stay null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class DsaParametersKey : DsaKeyBase
	{
		public DsaParametersKey(DSAParameters di, string passPhrase)
		{
			try
			{
				// Absent members stay null, so InitializeKey decides validity: a missing P, Q or G
				// throws, and a structure with X but no Y gets Y derived.
				if (di.P != null && di.P.Length > 0)
				{
					this.Prime = new BigNumber(1, di.P);
				}
				if (di.Q != null && di.Q.Length > 0)
				{
					this.SubPrime = new BigNumber(1, di.Q);
				}
				if (di.G != null && di.G.Length > 0)
				{
					this.Generator = new BigNumber(1, di.G);
				}
				if (di.Y != null && di.Y.Length > 0)
				{
					this.PublicValue = new BigNumber(1, di.Y);
				}
				if (di.X != null && di.X.Length > 0)
				{
					this.PrivateValue = new BigNumber(1, di.X);
				}
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			this.InitializeKey(passPhrase);
		}

		internal sealed class DateRecord
		{
			internal string Title;
			internal string Author;
			internal string Category;
			internal string Location;
			internal int Priority;
			internal string Note;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct KeyMaterial
		{
			internal byte[] Data;
		}
	}
}
