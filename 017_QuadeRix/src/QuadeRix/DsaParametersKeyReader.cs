/*
 * Builds a DSA key from a .NET DSAParameters value by copying each non-empty field into its
 * BigNumber and then calling ValidateDsaKey.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal sealed class DsaParametersKeyReader : DsaKeyBase
    {
        public DsaParametersKeyReader(DSAParameters r, string provider)
        {
            try
            {
                // Null or empty arrays leave the field null, so ValidateDsaKey rejects a missing
                // P, Q or G and derives Y when only X was given. J, Seed and Counter are not read.
                if (r.P != null && r.P.Length > 0)
                {
                    this.Prime = new BigNumber(1, r.P);
                }
                if (r.Q != null && r.Q.Length > 0)
                {
                    this.SubPrime = new BigNumber(1, r.Q);
                }
                if (r.G != null && r.G.Length > 0)
                {
                    this.Generator = new BigNumber(1, r.G);
                }
                if (r.Y != null && r.Y.Length > 0)
                {
                    this.PublicValue = new BigNumber(1, r.Y);
                }
                if (r.X != null && r.X.Length > 0)
                {
                    this.PrivateValue = new BigNumber(1, r.X);
                }
            }
            catch (Exception exception)
            {
                string str = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str);
            }
            base.ValidateDsaKey(provider);
        }
    }
}
