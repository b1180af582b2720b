using System;
using System.Collections;
using System.IO;
using System.Text;
using MelmeTro;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part028OpsTests
    {
        // 028's rsb ReadItem (MelmeTro.BeldeVio.ReadItem), found by the engine by name, reads a
        // vCard file into its output item, named by the card's FN.
        [Fact]
        public void ReadItemReadsAVCardFileThroughTheEngine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p028ops-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "ann.vcf");
                File.WriteAllText(file, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann Lee\r\nTEL;TYPE=work;VALUE=uri:tel:+1-555-1234\r\nEND:VCARD\r\n");
                MemoryStream output = new MemoryStream();
                using (RSBEngine engine = new RSBEngine(dir, Path.GetDirectoryName(typeof(Part028OpsTests).Assembly.Location)))
                {
                    engine.SetResponseStream(output);
                    Hashtable input = new Hashtable();
                    input["file"] = file;
                    input["format"] = "VCARD";
                    engine.SetInput(input);
                    engine.Call("BeldeVio.ReadItem");
                }
                string rss = Encoding.UTF8.GetString(output.ToArray());
                Assert.Contains("<rsb:fn>Ann Lee</rsb:fn>", rss);
                Assert.Contains("<rsb:tel>+1-555-1234</rsb:tel>", rss);
                Assert.Contains("<title>Ann Lee</title>", rss);
                Assert.DoesNotContain("rsb:ecode", rss);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A plain TEL number (no "tel:" scheme) and a GEO URI keep their values.
        [Fact]
        public void ReadItemKeepsAPlainTelAndGeoCoordinates()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p028tel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "bo.vcf");
                File.WriteAllText(file, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Bo\r\nTEL:+1-555-9876\r\nGEO:geo:37.38,-122.08\r\nEND:VCARD\r\n");
                MemoryStream output = new MemoryStream();
                using (RSBEngine engine = new RSBEngine(dir, Path.GetDirectoryName(typeof(Part028OpsTests).Assembly.Location)))
                {
                    engine.SetResponseStream(output);
                    engine.SetInput(new Hashtable { { "file", file }, { "format", "VCARD" } });
                    engine.Call("BeldeVio.ReadItem");
                }
                string rss = Encoding.UTF8.GetString(output.ToArray());
                Assert.Contains("<rsb:tel>+1-555-9876</rsb:tel>", rss);
                Assert.Contains("<rsb:geo>37.38,-122.08</rsb:geo>", rss);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
