/*
 * Decodes a DSA private key from ASN.1 bytes. It accepts a wrapped form, whose first element
 * carries an algorithm identifier plus the domain parameters, and a flat form with the parameters
 * inline. It reads prime, subprime and generator, then an optional public value, then the private
 * value, and hands them to BuildKeys. Any exception inside the outer try, including the
 * SftpException2 from the tag checks, is replaced by code 280 with the incorrect-password message.
 */
namespace SFTPConnector10U
{
    using System;
    using System.Text.RegularExpressions;
    internal sealed class DsaPrivateKeyAsn : BufferFiller
    {
        internal DsaPrivateKeyAsn(byte[] data, string provider)
        {
            try
            {
                Asn1Reader reader = new Asn1Reader(data);
                Asn1Reader parameterReader = reader;
                try
                {
                    // G and y must succeed before any value is read; their failure is reported the
                    // same way as a bad password.
                    reader.G();
                    reader.y();
                }
                catch (Exception)
                {
                    throw new SftpException2(280, "Error decoding key: password was incorrect.");
                }
                byte[] buffer = reader.P();
                // Tag bit 0x10 on the first element selects the wrapped form. For example, tag
                // 0x30 gives 0x30 & 0x10 = 0x10, so after the D call the parameters are read from
                // a reader nested in that element's bytes.
                if ((reader.GetTag() & 0x10) == 0x10)
                {
                    Asn1Reader algorithmReader = new Asn1Reader(buffer);
                    ICloneable algorithm = algorithmReader.D();
                    parameterReader = new Asn1Reader(algorithmReader.P());
                    buffer = parameterReader.P();
                }
                // In the flat form parameterReader is still reader, so prime, subprime and
                // generator come straight from the outer sequence.
                if ((parameterReader.GetTag() & 2) != 2)
                {
                    throw new SftpException2(280, "Unknown ASN.1 format for DSA key.");
                }
                this.prime = new BigNumber(1, buffer);
                this.subprime = new BigNumber(1, parameterReader.P());
                this.generator = new BigNumber(1, parameterReader.P());
                buffer = reader.P();
                // When tag bit 4 is set, the rest is held inside the returned bytes. A new reader
                // is opened on them and replaces the outer one.
                if ((reader.GetTag() & 4) == 4)
                {
                    reader = new Asn1Reader(buffer);
                    buffer = reader.P();
                }
                if ((reader.GetTag() & 2) != 2)
                {
                    throw new SftpException2(280, "Unknown ASN.1 format for DSA key.");
                }
                // When w returns true, the integer just read is the public value and one more
                // integer follows as the private value. Otherwise that integer is the private
                // value, and publicValue stays null for BuildKeys to derive.
                if (reader.w())
                {
                    this.publicValue = new BigNumber(1, buffer);
                    buffer = reader.P();
                    if ((reader.GetTag() & 2) != 2)
                    {
                        throw new SftpException2(280, "Unknown ASN.1 format for DSA key.");
                    }
                }
                this.privateValue = new BigNumber(1, buffer);
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }

        internal static string GetStackTrace<T0>(T0 exception, int key1, int key2) where T0 : Exception
        {
            return exception.StackTrace;
        }

        internal static int GetCaptureLength<T0>(T0 capture, int key1, short key2) where T0 : Capture
        {
            return capture.Length;
        }
    }
}
