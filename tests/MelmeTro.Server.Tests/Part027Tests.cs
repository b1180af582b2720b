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

        // zipScan gives lastmodified in local time: UTC on the test machines.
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

        private static List<Dictionary<string, string>> Scan(string type, string archive)
        {
            return Engine.Call("zipScan", "type", type, "archive", archive);
        }

        // zipScan through the engine, on archives made in a temp folder.
        [Fact]
        public void ScanListsTheEntriesOfAZipAJarATarAndAGzip()
        {
            foreach (string type in new[] { "ZIP", "JAR" })
            {
                List<Dictionary<string, string>> items = Scan(type, MakeZip("t." + type));
                Assert.Equal(2, items.Count);
                Assert.Equal("a.txt", items[0]["zip:filename"]);
                Assert.Equal("23", items[0]["zip:decompressedsize"]);
                Assert.Equal("dir/b.txt", items[1]["zip:filename"]);
                Assert.Equal("3", items[1]["zip:decompressedsize"]);
                Assert.Equal("2024-05-06 07:08:10", items[1]["zip:lastmodified"]);
            }

            string tar = Make("t.tar", file =>
            {
                using (var writer = SharpCompress.Writers.WriterFactory.Open(file, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.None)))
                {
                    writer.Write("one.txt", new MemoryStream(new byte[1024]), Modified);
                    writer.Write("two.txt", new MemoryStream(new byte[5]), Modified);
                }
            });
            List<Dictionary<string, string>> entries = Scan("TAR", tar);
            Assert.Equal(2, entries.Count);
            Assert.Equal("one.txt", entries[0]["zip:filename"]);
            Assert.Equal("1024", entries[0]["zip:decompressedsize"]);
            Assert.Equal("two.txt", entries[1]["zip:filename"]);

            string gz = Make("t.gz", file =>
            {
                using (var gzip = new SharpCompress.Compressors.Deflate.GZipStream(file, SharpCompress.Compressors.CompressionMode.Compress))
                {
                    gzip.FileName = "data.txt";
                    gzip.LastModified = Modified;
                    gzip.Write(new byte[100], 0, 100);
                }
            });
            Dictionary<string, string> single = Assert.Single(Scan("GZIP", gz));
            Assert.Equal("data.txt", single["zip:filename"]);
            Assert.Equal("2024-05-06 07:08:10", single["zip:lastmodified"]);
        }

        // A zip cut short has no central directory: Scan gives the reader's error.
        [Fact]
        public void ScanOfADamagedZipGivesItsError()
        {
            string path = MakeZip("bad.zip");
            byte[] data = File.ReadAllBytes(path);
            Array.Resize(ref data, data.Length - 10);
            File.WriteAllBytes(path, data);
            Exception error = Assert.ThrowsAny<Exception>(() => Scan("ZIP", path));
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

        // With salt reuse on, the next entry still gets a fresh salt; a salt handed in is used.
        [Fact]
        public void AesKeyMaterialGivesEachEntryItsOwnSalt()
        {
            AesKeyMaterial keys = new AesKeyMaterial();
            keys.SetReuseSalt(true);
            byte[] password = Encoding.ASCII.GetBytes("secret");
            keys.Initialize(password, new AesStrength(3));
            byte[] first = keys.GetSalt();
            keys.Initialize(password, new AesStrength(3));
            Assert.NotEqual(first, keys.GetSalt());
            keys.salt = first;
            keys.SetReuseSalt(true);
            keys.Initialize(password, new AesStrength(3));
            Assert.Equal(first, keys.GetSalt());
        }
    }
}
