/*
 * Builds an RSA key from a .NET RSAParameters value by copying each non-empty field into its
 * BigNumber and then calling ValidateRsaKey.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Collections;

namespace QuadeRix
{
    internal sealed class RsaParametersKeyReader : RsaKeyBase
    {
        [StructLayout(LayoutKind.Auto)]
        internal struct RsaParameterLists
        {
            internal IList Values;
            internal IList Names;
            internal IList Items;
        }

        public RsaParametersKeyReader(RSAParameters r, string provider)
        {
            try
            {
                // Null or empty arrays leave the field null. DP and DQ are never copied, so
                // ValidateRsaKey derives Exponent1 and Exponent2 when e, p and q are all present,
                // and otherwise builds a plain private key from n and d.
                if (r.Exponent != null && r.Exponent.Length > 0)
                {
                    this.PublicExponent = new BigNumber(1, r.Exponent);
                }
                if (r.Modulus != null && r.Modulus.Length > 0)
                {
                    this.Modulus = new BigNumber(1, r.Modulus);
                }
                if (r.D != null && r.D.Length > 0)
                {
                    this.PrivateExponent = new BigNumber(1, r.D);
                }
                if (r.P != null && r.P.Length > 0)
                {
                    this.Prime1 = new BigNumber(1, r.P);
                }
                if (r.Q != null && r.Q.Length > 0)
                {
                    this.Prime2 = new BigNumber(1, r.Q);
                }
                if (r.InverseQ != null && r.InverseQ.Length > 0)
                {
                    // InverseQ matches the Coefficient that ValidateRsaKey would compute, Q
                    // inverse mod P.
                    this.Coefficient = new BigNumber(1, r.InverseQ);
                }
            }
            catch (Exception exception)
            {
                string str = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str);
            }
            base.ValidateRsaKey(provider);
        }
    }
}
