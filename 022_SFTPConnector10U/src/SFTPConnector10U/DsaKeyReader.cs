/*
 * Turns the components of a DSA parameter set into BigNumber fields and then passes the password
 * to M.
 */
using System;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
    internal sealed class DsaKeyReader : BufferFiller
    {
        // Builds the key from the given DSA parameters.
        public DsaKeyReader(DSAParameters dsa, String password)
        {
            try {
                // Null or empty components are skipped, leaving their fields unassigned by this
                // constructor.
                if (dsa.P != null && dsa.P.Length > 0)
                    H = new BigNumber(1, dsa.P);
                if (dsa.Q != null && dsa.Q.Length > 0)
                    a = new BigNumber(1, dsa.Q);
                if (dsa.G != null && dsa.G.Length > 0)
                    this.T = new BigNumber(1, dsa.G);
                if (dsa.Y != null && dsa.Y.Length > 0)
                    this.W = new BigNumber(1, dsa.Y);
                if (dsa.X != null && dsa.X.Length > 0)
                    k = new BigNumber(1, dsa.X);
            }
            catch (Exception) {
                // Any exception while converting is rethrown as SftpException2 with code 280.
                Object tempObject2; tempObject2 = "Error decoding key: password was incorrect.";
                throw new SftpException2(280, tempObject2 as String);
            }

            // Runs only after every supplied component is converted.
            M(password);
        }
    }
}
