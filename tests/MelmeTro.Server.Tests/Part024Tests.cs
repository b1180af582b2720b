using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MelmeTro.SysOps;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part024Tests
    {
        private static FakeContext Exec(RSBOperation operation, params string[] inputs)
        {
            FakeContext ctx = new FakeContext(new FakeItem(inputs));
            operation.Exec(ctx);
            return ctx;
        }

        [Fact]
        public void ProcessesListsThisProcessWithItsCommandLine()
        {
            FakeContext ctx = Exec(new Processes(), "computer", "");
            string pid = Process.GetCurrentProcess().Id.ToString();
            FakeItem self = ctx.Items.Find(i => i.GetAttr("pid") == pid);
            Assert.NotNull(self);
            Assert.Equal(Environment.MachineName, self.GetAttr("computer"));
            Assert.Contains("xunit", self.GetAttr("cmd"));
            Assert.Matches(@"^\.?\d*\.\d{3}$", self.GetAttr("usrcpu"));
        }

        [Fact]
        public void FileInformationReportsTheFileItWasGiven()
        {
            string path = Path.GetTempFileName();
            try
            {
                FakeContext ctx = Exec(new FileInformation(), "path", path);
                Assert.Single(ctx.Items);
                Assert.Equal(path, ctx.Items[0].GetAttr("FileName"));
                Assert.Throws<RSBException>(() => Exec(new FileInformation(), "path", path + ".missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WmiQueryOutputsTheSelectedPropertiesOfEachRow()
        {
            FakeContext ctx = Exec(new WMIQuery(), "query", "SELECT Name, ProcessId FROM Win32_Process");
            string pid = Process.GetCurrentProcess().Id.ToString();
            FakeItem self = ctx.Items.Find(i => i.GetAttr("ProcessId") == pid);
            Assert.NotNull(self);
            Assert.Equal(Process.GetCurrentProcess().ProcessName, self.GetAttr("Name"));
            Assert.Null(self.GetAttr("WorkingSetSize"));

            ctx = Exec(new WMIQuery(), "query", "SELECT * FROM Win32_Nothing");
            Assert.Equal(".NET Error", ctx.Items[0].Title);
        }

        [Fact]
        public void AMessageWrittenToTheEventLogIsReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part024-" + Path.GetRandomFileName());
            // Mono keeps the event logs in files under this folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                Exec(new WriteEventLog(), "log", "application", "src", "part024", "sev", "w", "msg", "disk low");
                FakeContext ctx = Exec(new ReadEventLog(), "computer", "", "log", "APPLICATION", "sev", "w", "datefrom", "", "dateto", "", "id", "");
                FakeItem entry = Assert.Single(ctx.Items);
                Assert.Equal("part024", entry.GetAttr("src"));
                Assert.Equal("Warning", entry.GetAttr("sev"));
                Assert.Equal("disk low", entry.GetAttr("msg"));
                Assert.Empty(Exec(new ReadEventLog(), "computer", "", "log", "APPLICATION", "sev", "e", "datefrom", "", "dateto", "", "id", "").Items);
                Assert.Throws<RSBException>(() => Exec(new ReadEventLog(), "computer", "", "log", "sys", "sev", "e", "datefrom", "", "dateto", "", "id", ""));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServerListSplitsOnSpacesAndKeepsQuotedNamesWhole()
        {
            Assert.Equal(new[] { "a", "my server", "b" }, new Processes().GetServerList("a \"my server\" b", "me").ToArray());
            Assert.Equal(new[] { "me" }, new Processes().GetServerList("", "me").ToArray());
            Assert.Throws<RSBException>(() => new Processes().GetServerList("\"open", "me"));
        }

        [Fact]
        public void LicenceSigningIsRefused()
        {
            Assert.Throws<RSBException>(() => Exec(new Processes(), "license:data", "1234"));
            Assert.Throws<RSBException>(() => Exec(new Software(), "license:data", "1234"));
        }
    }

    /// <summary>
    /// Hands an operation its inputs and gathers the items it pushes, as the engine does.
    /// </summary>
    internal class FakeContext : RSBContext
    {
        private readonly FakeItem input;
        private FakeItem output = new FakeItem();
        public readonly List<FakeItem> Items = new List<FakeItem>();

        public FakeContext(FakeItem input) { this.input = input; }

        public RSBItem GetInputItem() { return input; }
        public RSBItem GetOutputItem() { return output; }
        public int GetInputCount(string attr) { return input.GetAttrCount(attr); }
        public string GetInput(string attr) { return input.GetAttr(attr); }
        public string GetInput(string attr, int index) { return input.GetAttr(attr, index); }
        public void SetOutput(string attr, string value) { output.SetAttr(attr, value); }
        public RSBItem CreateItem() { return new FakeItem(); }
        public void PushItem() { PushItem(null, null); }
        public void PushItem(string title, string description) { output.Title = title; Items.Add(output); output = new FakeItem(); }
        public string MapPath(string path) { return path; }

        public RSBItem GetMetaItem() { throw new NotSupportedException(); }
        public void SetOutput(string attr, string value, int index) { throw new NotSupportedException(); }
        public void Clear(string prefix) { throw new NotSupportedException(); }
        public void Call(string feed) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem, RSBCallback cb) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw new NotSupportedException(); }
        public void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public void CallAsync(string feed) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw new NotSupportedException(); }
        public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(string url, RSBItem inputItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(string url, RSBItem inputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public object GetService(string name) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb) { throw new NotSupportedException(); }
        public void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem, RSBItem metaItem) { throw new NotSupportedException(); }
        public object GetObject(string objName) { throw new NotSupportedException(); }
        public void SetObject(string objName, object objVal) { throw new NotSupportedException(); }
        public RSBIterator Iterate(RSBOperation feed, RSBItem inputItem) { throw new NotSupportedException(); }
        public RSBIterator Iterate(string feed, RSBItem inputItem) { throw new NotSupportedException(); }
    }
}
