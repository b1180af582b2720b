using System;
using System.IO;
using HttpOpsl;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part021Tests
    {
        [Fact]
        public void ErrorFactoryFormatsTheMessageAndAddsTheInnerTraceToTheDetails()
        {
            Exception inner;
            try { throw new IOException("disk gone"); } catch (IOException e) { inner = e; }
            RSBException ex = ErrorFactory.CreateExceptionWithInner(null, "http:get", "Could not read {0}.", inner, new object[] { "a.txt" });
            Assert.Equal("http:get", ex.GetCode());
            Assert.Equal("Could not read a.txt.", ex.Message);
            Assert.Same(inner, ex.InnerException);
            Assert.StartsWith("http:get -- Could not read a.txt.\n", ex.GetDetails());
            Assert.Contains("disk gone", ex.GetDetails());
        }

        [Fact]
        public void ErrorFactoryLeavesAKeyWithoutArgumentsUnformatted()
        {
            Assert.Equal("Value {0} kept", ErrorFactory.GetLocalizedMessage(null, "Value {0} kept", new object[0]));
            Assert.Equal("http:put -- x", ErrorFactory.CreateException(null, "http:put", "x", new object[0]).GetDetails());
        }

        [Fact]
        public void CertificateInfoLoadsItsDataFromTheFileOnlyWhenTheFileStands()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part021-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "cert.cer");
                File.WriteAllBytes(path, new byte[] { 48, 130, 1, 2 });
                CertificateInfo info = new CertificateInfo();
                info.SetFilePath(path);
                Assert.Equal(new byte[] { 48, 130, 1, 2 }, info.GetData());
                File.Delete(path);

                CertificateInfo missing = new CertificateInfo();
                missing.SetFilePath(path);
                Assert.Null(missing.GetData());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A self-signed certificate (CN=127.0.0.1), as a server hands it in the TLS handshake.
        private static readonly byte[] ServerCert = Convert.FromBase64String("MIICBDCCAW2gAwIBAgIUYMH+WwXZfNHBm6zQvMl42ndsvpQwDQYJKoZIhvcNAQELBQAwFDESMBAGA1UEAwwJMTI3LjAuMC4xMB4XDTI2MTIxMzE2NDQ0NVoXDTM2MTIxMDE2NDQ0NVowFDESMBAGA1UEAwwJMTI3LjAuMC4xMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCcGG4w6FYfaJz+R6AR2CPoT69jI2DJV+LvwJQL0BKRjkfsy+MbSuMzHdUIIwXRn8Ko2VbqIhJp/AjoLPc1n5XBxXdrF+caVuX3hGPRDT5AIHidmWhmkIdtN/f+QUDyi8slreSbcXUG3hSCwSQHN5aQr1lD4Jxz8EotURRLEnYbLQIDAQABo1MwUTAdBgNVHQ4EFgQUFi1SLK9PDBsUSJ1KXTFQTfSIJDAwHwYDVR0jBBgwFoAUFi1SLK9PDBsUSJ1KXTFQTfSIJDAwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQB9auemE96+N/QC6nfgXAGbNIN3eS8FVoBjLMFtqWkWr3egWtFT2+OZzdM60dxdGn6WGfB7ukTW58VCQTtSmky1fDxc0klWD5XpqybN4waxCYagU96WiUvRIvItUCBCHJ5ghNM/ZYEq8NR6wWITQ0SwKqUqeWutATL1EMC1HisTqw==");

        [Fact]
        public void TheOperationBaseChecksTheServerCertificateAgainstTheSslcertInput()
        {
            string sha1 = BitConverter.ToString(System.Security.Cryptography.SHA1.Create().ComputeHash(ServerCert)).Replace("-", ":");
            // "*" takes any certificate; none or "TRUSTED" keeps the verdict of the chain check.
            Assert.True(DsaContext.ValidateServerCertificate("*", null, ServerCert, false));
            Assert.False(DsaContext.ValidateServerCertificate("TRUSTED", null, ServerCert, false));
            Assert.True(DsaContext.ValidateServerCertificate("", null, ServerCert, true));
            // A thumbprint as a browser shows it (colons or spaces, any case) names the certificate.
            Assert.True(DsaContext.ValidateServerCertificate(sha1.ToLower(), null, ServerCert, false));
            Assert.True(DsaContext.ValidateServerCertificate(sha1.Replace(":", " "), null, ServerCert, false));
            Assert.False(DsaContext.ValidateServerCertificate(sha1.Replace(sha1.Substring(0, 2), "00"), null, ServerCert, true));
            // A PEM certificate pasted on one line matches the same certificate, and no other.
            string pem = "-----BEGIN CERTIFICATE----- " + Convert.ToBase64String(ServerCert) + " -----END CERTIFICATE-----";
            Assert.True(DsaContext.ValidateServerCertificate(pem, null, ServerCert, false));
            byte[] other = (byte[])ServerCert.Clone();
            other[other.Length - 1] ^= 1;
            Assert.False(DsaContext.ValidateServerCertificate(pem, null, other, true));
        }
    }
}
