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
    }
}
