using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelmeTro.core.j2cs;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part013Tests
    {
        // The engine as the console starts it: the application root, the folder whose assemblies
        // hold the operations (here the tests' own), inputs as value lists, output to a stream.
        internal static string RunThroughEngine(string operation, Hashtable inputs)
        {
            string root = Path.Combine(Path.GetTempPath(), "part013-" + Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part013Tests).Assembly.Location));
                MemoryStream output = new MemoryStream();
                engine.SetResponseStream(output);
                engine.SetTemplateStream(output);
                inputs["@console"] = "console";
                engine.SetInput(inputs);
                engine.Call(operation);
                engine.Dispose();
                return Encoding.UTF8.GetString(output.ToArray());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void EngineFindsAnOperationOfTheFolderItIsPointedAtByNameAndChecksItsInfo()
        {
            Hashtable inputs = new Hashtable();
            inputs["name"] = new List<string> { "Ann", "Bob" };
            inputs["greeting"] = new List<string> { "Hi" };
            inputs["date"] = new List<string> { "2024-02-28" };
            string table = RunThroughEngine("testGreet", inputs);
            Assert.Contains("##### Item 1#####\n\ntext                 : Hi on 2024-02-29, Ann!", table);
            Assert.Contains("##### Item 2#####\n\ntext                 : Hi on 2024-02-29, Bob!", table);

            RSBException e = Assert.Throws<RSBException>(() => RunThroughEngine("testGreet", new Hashtable()));
            Assert.Equal("rsb:info_check", e.GetCode());
            Assert.Equal("The attribute name# is required by testGreet.", e.GetMessage());
        }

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

namespace MelmeTro.Server.Tests.TestOps
{
    /// <summary>
    /// An operation written against the extension API, found by the engine as "testGreet" in the
    /// assemblies of the folder it is pointed at.
    /// </summary>
    public class Greet : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info desc='Greets each name.'>" +
                "<input name='name#' desc='Who to greet.' required='true'/>" +
                "<input name='greeting' desc='The word to use.' default='Hello'/>" +
                "<input name='date' desc='A date given back a day later.'/>" +
                "<output name='text' desc='The greeting.'/>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext ctx)
        {
            string greeting = ctx.GetInput("greeting") ?? "Hello";
            if (ctx.GetInput("date") != null)
            {
                RSBLanguageService language = (RSBLanguageService)ctx.GetService("language.service");
                greeting += " on " + language.Format("dateadd", new[] { ctx.GetInput("date") }, new[] { "day", "1", "yyyy-MM-dd" });
            }
            for (int i = 0; i < ctx.GetInputCount("name"); i++)
            {
                ctx.SetOutput("text", greeting + ", " + ctx.GetInput("name", i) + "!");
                ctx.PushItem();
            }
        }
    }
}
