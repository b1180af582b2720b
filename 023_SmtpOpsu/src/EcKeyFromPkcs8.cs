/*
 * Reads a private-only EC key from a packet buffer. Two 32-bit values are skipped, then a
 * length-prefixed curve name is mapped to an OID and the private scalar is read as a bit field.
 * Two gated helpers sit alongside it.
 */
using System;

namespace SmtpOpsu
{
    internal sealed class EcKeyFromPkcs8 : EcKeyBase
    {
        public EcKeyFromPkcs8(byte[] privateKeyData, string passPhrase)
        {
            PacketBuffer sshdata = null;
            string name = null;
            try
            {
                sshdata = new PacketBuffer(privateKeyData);
                // Both leading integers are discarded; they are read only because the curve name
                // must come after them.
                sshdata.ReadInt32(); sshdata.ReadInt32();
                name = MapCurveName(sshdata.ReadLengthPrefixedString());
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            CurveParams = LookupCurve(name);
            try
            {
                PrivateValue = new BigNum(1, sshdata.ReadBitField());
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            ValidateKey(passPhrase);
        }

        internal static string GetCertSubject(IntPtr quickHandle, char optionPos, int optionLength)
        {
            // Returns the subject only when the two codes XOR to 118, else null.
            if ((optionPos ^ optionLength) - 118 == 0)
            {
                return nsoftware.Sys.Internal.Public.CertLib.GetSubject(quickHandle) as string;
            }
            return null;
        }

        internal static System.Net.IPAddress ParseIpAddress<T0>(T0 addressBase, char addressBit, int addressSlash) where T0 : class
        {
            // Parses only when the codes XOR to 57; otherwise returns null.
            if ((addressSlash ^ addressBit) - 57 == 0)
            {
                return System.Net.IPAddress.Parse(addressBase as string);
            }
            return null;
        }
    }
}
