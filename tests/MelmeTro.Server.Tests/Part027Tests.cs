using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Xunit;
using ZipOpsc;

namespace MelmeTro.Server.Tests
{
    public class Part027Tests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "part027-" + Guid.NewGuid().ToString("N"));

        public Part027Tests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        private static readonly DateTime Modified = new DateTime(2024, 5, 6, 7, 8, 10, DateTimeKind.Utc);

        private string Make(string name, Action<Stream> write)
        {
            string path = Path.Combine(folder, name);
            using (FileStream file = File.Create(path)) write(file);
            return path;
        }

        // A zip of two deflated entries, as SharpCompress writes one.
        private string MakeZip(string name)
        {
            return Make(name, file =>
            {
                using (var zip = SharpCompress.Writers.WriterFactory.Open(file, SharpCompress.Common.ArchiveType.Zip, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.Deflate)))
                {
                    zip.Write("a.txt", new MemoryStream(Encoding.ASCII.GetBytes("hello hello hello hello")), Modified);
                    zip.Write("dir/b.txt", new MemoryStream(Encoding.ASCII.GetBytes("bee")), Modified);
                }
            });
        }

        private List<OpItem> Scan(string type, string archive)
        {
            OpContext ctx = new OpContext("type", type, "archive", archive);
            new MelmeTro.ZipOps.Scan().Exec(ctx);
            return ctx.Items;
        }

        // Scan through its Exec, as the engine runs zipScan, on archives made in a temp folder.
        [Fact]
        public void ScanListsTheEntriesOfAZipAJarATarAndAGzip()
        {
            foreach (string type in new[] { "zip", "JAR" })
            {
                List<OpItem> items = Scan(type, MakeZip("t." + type));
                Assert.Equal(2, items.Count);
                Assert.Equal("a.txt", items[0].GetAttr("filename#"));
                Assert.Equal("23", items[0].GetAttr("decompressedsize#"));
                Assert.Equal("dir/b.txt", items[1].GetAttr("filename#"));
                Assert.Equal("3", items[1].GetAttr("decompressedsize#"));
                Assert.Equal(MelmeTro.ZipOps.Core.FormatDate(1714979290000L), items[1].GetAttr("lastmodified#"));
            }

            string tar = Make("t.tar", file =>
            {
                using (var writer = SharpCompress.Writers.WriterFactory.Open(file, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.None)))
                {
                    writer.Write("one.txt", new MemoryStream(new byte[1024]), Modified);
                    writer.Write("two.txt", new MemoryStream(new byte[5]), Modified);
                }
            });
            List<OpItem> entries = Scan("TAR", tar);
            Assert.Equal(2, entries.Count);
            Assert.Equal("one.txt", entries[0].GetAttr("filename#"));
            Assert.Equal("1024", entries[0].GetAttr("decompressedsize#"));
            Assert.Equal("two.txt", entries[1].GetAttr("filename#"));

            string gz = Make("t.gz", file =>
            {
                using (var gzip = new SharpCompress.Compressors.Deflate.GZipStream(file, SharpCompress.Compressors.CompressionMode.Compress))
                {
                    gzip.FileName = "data.txt";
                    gzip.LastModified = Modified;
                    gzip.Write(new byte[100], 0, 100);
                }
            });
            OpItem single = Assert.Single(Scan("gzip", gz));
            Assert.Equal("data.txt", single.GetAttr("filename#"));
            Assert.Equal(MelmeTro.ZipOps.Core.FormatDate(1714979290000L), single.GetAttr("lastmodified#"));
        }

        // A zip cut short has no central directory: Scan gives the reader's error.
        [Fact]
        public void ScanOfADamagedZipGivesItsError()
        {
            string path = MakeZip("bad.zip");
            byte[] data = File.ReadAllBytes(path);
            Array.Resize(ref data, data.Length - 10);
            File.WriteAllBytes(path, data);
            ArchiveException error = Assert.Throws<ArchiveException>(() => Scan("ZIP", path));
            Assert.Equal("The central directory was not found.", error.Message);
        }

        // The AES counter mode of encrypted ZIP entries: the key stream is AES-ECB of a
        // little-endian counter that starts at 1, and the same call decrypts.
        [Fact]
        public void AesCtrTransformUsesALittleEndianCounterFromOne()
        {
            byte[] key = new byte[16];
            for (int i = 0; i < key.Length; i++) key[i] = (byte)(i * 7 + 1);
            byte[] counters = new byte[32];
            counters[0] = 1;
            counters[16] = 2;
            byte[] expected = new byte[32];
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.CreateEncryptor(key, new byte[16]).TransformBlock(counters, 0, 32, expected, 0);
            }

            byte[] data = new byte[32];
            new AesCtrTransform(key).Transform(data);
            Assert.Equal(expected, data);

            new AesCtrTransform(key).Transform(data);
            Assert.Equal(new byte[32], data);

            Assert.Throws<IOException>(() => new AesCtrTransform(key).TransformRange(new byte[20], 0, 20));
        }
    }
}
