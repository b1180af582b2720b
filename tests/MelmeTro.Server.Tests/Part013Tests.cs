using System.IO;
using MelmeTro.core.j2cs;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part013Tests
    {
        [Fact]
        public void DortaRoParsesOperationInputsAndRejectsOthersWithStrFormat()
        {
            Assert.Equal(42, DortaRo.GetAsInt(" 42 "));
            Assert.Equal(0, DortaRo.GetAsInt(null));
            Assert.True(DortaRo.GetAsBool(" Yes"));
            Assert.False(DortaRo.GetAsBool("0"));
            Assert.Equal("Mon, 15 Jan 2024 10:00:00 GMT", DortaRo.GetAsDate("2024-01-15 10:00:00"));

            RSBException e = Assert.Throws<RSBException>(() => DortaRo.GetAsBool("maybe"));
            Assert.Equal("rsb:StrFormat", e.GetCode());
            Assert.Equal("rsb:StrFormat -- Error parsing boolean value [maybe]", e.GetDetails());
            Assert.Throws<RSBException>(() => DortaRo.GetAsLong("99999999999999999999"));
            Assert.Throws<RSBException>(() => DortaRo.GetAsDate(null));
        }

        [Fact]
        public void RandomAccessFileReadsLinesEndedByCrLfCrOrLfInPlatformEncoding()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part013-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "lines.txt");
                File.WriteAllBytes(path, new byte[] { (byte)'a', 0xE9, 13, 10, (byte)'b', 13, (byte)'c', 10, 10, (byte)'d', 13 });
                RandomAccessFile file = new RandomAccessFile(new JavaFile(path), "r");
                Assert.Equal("a\u00e9", file.ReadLine());
                Assert.Equal("b", file.ReadLine());
                Assert.Equal("c", file.ReadLine());
                Assert.Equal("", file.ReadLine());
                Assert.Equal("d", file.ReadLine());
                Assert.Equal(file.Length, file.GetFilePointer());
                file.Close();
                Assert.Throws<IOException>(() => new RandomAccessFile(path, "R"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CustomByteBufferAppendsBigEndianIntegersAndEncodedText()
        {
            CustomByteBuffer buffer = new CustomByteBuffer();
            buffer.Append(0x01020304).Append(0x0506, 2).Append("\u00e9");
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0xC3, 0xA9 }, buffer.GetBytes());
            Assert.Equal("\u00e9", buffer.SubString(6, 8));
        }
    }
}
