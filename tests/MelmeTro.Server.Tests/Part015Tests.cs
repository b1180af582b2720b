using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using MelmeTro.BeldeVio;
using MelmeTro.Shared;
using SyleNia;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part015Tests
    {
        private sealed class RecordingHandler : IVCardHandler
        {
            public readonly List<string> Calls = new List<string>();
            public void OnProperty(string name, string value) { Calls.Add("P " + name + "=" + value); }
            public void OnParameter(string name, string value) { Calls.Add("A " + name + "=" + value); }
        }

        [Fact]
        public void VCardParserReportsPropertiesAndParametersOfFoldedLines()
        {
            RecordingHandler handler = new RecordingHandler();
            new VCardParser(handler).Parse("BEGIN:VCARD\r\nFN;CHARSET=utf-8:John\r\n  Smith\r\nNOTE;X-A=\"a;b\";X-B=line\\nnext:x:y\r\nEND:VCARD");
            Assert.Equal(new[] {
                "P BEGIN=VCARD",
                "P FN=John Smith",
                "A CHARSET=utf-8",
                "P NOTE=x:y",
                "A X-A=a;b",
                "A X-B=line\nnext",
                "P END=VCARD" }, handler.Calls);
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part015-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void DailyFileTraceListenerRollsAnOldLogAndDeletesExpiredOnes()
        {
            string dir = TempDir();
            try
            {
                string log = Path.Combine(dir, "server.log");
                File.WriteAllText(log, "old\n");
                DateTime written = DateTime.Now.AddDays(-3);
                File.SetLastWriteTime(log, written);
                string expired = Path.Combine(dir, "server-2000-01-01.log");
                string kept = Path.Combine(dir, "server-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                File.WriteAllText(expired, "");
                File.WriteAllText(kept, "");

                DailyFileTraceListener listener = new DailyFileTraceListener(log, 2, 10);
                listener.WriteLine("new");
                listener.Flush();
                listener.Close();

                Assert.Equal("new" + Environment.NewLine, File.ReadAllText(log));
                Assert.Equal("old\n", File.ReadAllText(Path.Combine(dir, "server-" + written.ToString("yyyy-MM-dd") + ".log")));
                Assert.False(File.Exists(expired));
                Assert.True(File.Exists(kept));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DailyFileTraceListenerAppendsToAYoungLog()
        {
            string dir = TempDir();
            try
            {
                string log = Path.Combine(dir, "server.log");
                File.WriteAllText(log, "old\n");
                DailyFileTraceListener listener = new DailyFileTraceListener(log, 2, 0);
                listener.WriteLine("new");
                listener.Close();
                Assert.Equal("old\nnew" + Environment.NewLine, File.ReadAllText(log));
                Assert.Single(Directory.GetFiles(dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
            [Fact]
        public void AuthenticateUserSetsTheRequestUserAndRefusesABlankPassword()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                new AuthenticateUser().Exec(new FakeContext(new FakeItem("username", "alice", "password", "secret")));
                Assert.Equal("alice", HttpContext.Current.User.Identity.Name);
                Assert.Equal("Basic", HttpContext.Current.User.Identity.AuthenticationType);

                HttpContext.Current.User = null;
                Assert.Throws<RSBException>(() => new AuthenticateUser().Exec(new FakeContext(new FakeItem("username", "alice", "password", ""))));
                Assert.Null(HttpContext.Current.User);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
