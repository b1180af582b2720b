using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part025Tests
    {
        private static SecBuffer Buffer(uint type, int length)
        {
            SecBuffer buffer = new SecBuffer();
            buffer.BufferType = type;
            buffer.cbBuffer = length;
            return buffer;
        }

        [Fact]
        public void LocateDataKeepsUnreadPlaintextThenTheDecryptedRecordThenTheNextRecord()
        {
            // Two unread plaintext bytes, then a record decrypted in place (header 3, data 2,
            // trailer 2) and the first 2 bytes of the next record.
            byte[] received = { 1, 2, 9, 9, 9, 20, 21, 8, 8, 30, 31 };
            SecBuffer[] buffers = { Buffer(7, 3), Buffer(1, 2), Buffer(6, 2), Buffer(5, 2) };
            int encryptedIndex = 2, freeIndex = received.Length;

            SSLSockFilter.LocateData(received, buffers, ref encryptedIndex, ref freeIndex);

            Assert.Equal(4, encryptedIndex);
            Assert.Equal(6, freeIndex);
            Assert.Equal(new byte[] { 1, 2, 20, 21, 30, 31 }, new System.ArraySegment<byte>(received, 0, 6));
        }

        [Fact]
        public void SaveExtraMovesTheHandshakeBytesTheRecordDidNotUseAndNothingElse()
        {
            byte[] received = { 7, 40, 41, 42, 43, 44 };
            SecBuffer[] buffers = { Buffer(2, 5), Buffer(5, 2) };
            int freeIndex = 1;
            SSLSockFilter.SaveExtra(received, buffers, ref freeIndex);
            Assert.Equal(3, freeIndex);
            Assert.Equal(new byte[] { 7, 43, 44 }, new System.ArraySegment<byte>(received, 0, 3));

            buffers[1] = Buffer(0, 0);
            freeIndex = 1;
            SSLSockFilter.SaveExtra(received, buffers, ref freeIndex);
            Assert.Equal(1, freeIndex);
        }

        [Fact]
        public void IssuerNamesCompareWithTheirPairsSortedAndSNamedST()
        {
            Assert.Equal("CN=0,CN=a,O=b", zalvodor.CertificateHelpers.ParseNameValuePairs("O=b,CN=a,CN=0"));
            Assert.Equal(zalvodor.CertificateHelpers.ParseNameValuePairs("CN=y, ST=x"), zalvodor.CertificateHelpers.ParseNameValuePairs("S=x,CN=y"));
            // A pair without "=" leaves the name as it was given.
            Assert.Equal("CN,O=b", zalvodor.CertificateHelpers.ParseNameValuePairs("CN,O=b"));
        }

        [Fact]
        public void SubjectSearchMatchesWhateverTheSpacingAfterCommas()
        {
            Assert.True(zalvodor.CertificateHelpers.ListContainsValue("CN=host,O=org", "CN=host, O=org, C=US"));
            Assert.True(zalvodor.CertificateHelpers.ListContainsValue("CN=host,  O=org", "CN=host, O=org"));
            Assert.False(zalvodor.CertificateHelpers.ListContainsValue("CN=host,O=other", "CN=host, O=org"));
        }

        [Fact]
        public void CipherSuiteNamesMapToCryptoApiAlgorithmIds()
        {
            uint id = 0;
            Assert.True(CertLib.TransCipherName(" calg_3des ", ref id));
            Assert.Equal(26115u, id);
            Assert.False(CertLib.TransCipherName("CALG_NONE", ref id));
        }

        [Fact]
        public void EncodedNameBlobHoldsTheDistinguishedName()
        {
            CAPIBlob blob = new CAPIBlob();
            blob.EncodeName("CN=host, O=org");
            CRYPT_BLOB encoded = blob.GetBlob();
            byte[] der = new byte[encoded.cbData];
            Marshal.Copy(encoded.pbData, der, 0, der.Length);
            Assert.Equal("CN=host, O=org", new X500DistinguishedName(der).Name);
        }

        [Fact]
        public void NetworkParamsNameThisMachine()
        {
            NetworkParameters parameters = SystemIPHlpAPI.GetNetworkParams();
            Assert.Equal(System.Environment.MachineName, parameters.hostName);
            Assert.Equal(parameters.dnsServer != "", parameters.dnsEnabled);
            if (parameters.dnsServer != "") Assert.DoesNotContain(parameters.dnsServer, parameters.otherDNSServers.Split(' '));
        }
    }
}
