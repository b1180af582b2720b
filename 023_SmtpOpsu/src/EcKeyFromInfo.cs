/*
 * Reads a public-only EC key from an SSH-style packet: a length-prefixed curve name, which is
 * mapped to an OID, followed by the length-prefixed uncompressed point.
 */
using System;

namespace SmtpOpsu
{
    internal sealed class EcKeyFromInfo : EcKeyBase
    {
        public EcKeyFromInfo(PacketBuffer sshdata, string password)
        {
            string curveName = null;
            try
            {
                curveName = MapCurveName(sshdata.ReadLengthPrefixedString());
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            // Read and decode failures are reported as SmtpException 280; no private value is set,
            // so ValidateKey builds only the public key.
            CurveParams = LookupCurve(curveName);
            try
            {
                PublicPoint = DecodePublicPoint(sshdata.ReadLengthPrefixedBytes(), curveName);
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            ValidateKey(password);
        }
    }
}
