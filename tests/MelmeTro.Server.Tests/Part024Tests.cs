using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelmeTro.SysOps;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part024Tests
    {
        /// <summary>
        /// The items of a call as the engine's callback sees them (the item is reused, so its
        /// values are copied, without the "sys:" prefix); an error comes as its RSBException.
        /// </summary>
        private sealed class Feed : RSBCallback
        {
            public readonly List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();

            public void FireItem(RSBItem item)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (string name in item.ListAttrs()) values[name.StartsWith("sys:") ? name.Substring(4) : name] = item.GetAttr(name);
                Items.Add(values);
            }
        }

        // A SysOps operation by the name a script or the console calls it, through the engine.
        private static List<Dictionary<string, string>> Call(string operation, params string[] inputs)
        {
            string root = Path.Combine(Path.GetTempPath(), "part024-" + Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                Hashtable args = new Hashtable();
                for (int i = 0; i < inputs.Length; i += 2) args[inputs[i]] = inputs[i + 1];
                Feed feed = new Feed();
                using (RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part024Tests).Assembly.Location)))
                {
                    engine.SetResponseCallBack(feed);
                    engine.SetInput(args);
                    engine.Call(operation);
                }
                return feed.Items;
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void SysProcessesListsThisProcessWithItsCommandLine()
        {
            string pid = Process.GetCurrentProcess().Id.ToString();
            Dictionary<string, string> self = Call("sysProcesses").Find(i => i["pid"] == pid);
            Assert.NotNull(self);
            Assert.Equal(Environment.MachineName, self["computer"]);
            Assert.Contains("xunit", self["cmd"]);
            Assert.Matches(@"^\.?\d*\.\d{3}$", self["usrcpu"]);
        }

        [Fact]
        public void SysFileInformationReportsTheFileItWasGiven()
        {
            string path = typeof(RSBEngine).Assembly.Location;
            Dictionary<string, string> info = Assert.Single(Call("sysFileInformation", "path", path));
            Assert.Equal(path, info["filename"]);
            Assert.Equal(typeof(RSBEngine).Assembly.GetName().Version.ToString(), info["fileversion"]);
            Assert.Equal("FILEINFORMATION_FAILED", Assert.Throws<RSBException>(() => Call("sysFileInformation", "path", path + ".missing")).GetCode());
        }

        [Fact]
        public void SysWmiQueryOutputsTheSelectedPropertiesOfEachRow()
        {
            string pid = Process.GetCurrentProcess().Id.ToString();
            Dictionary<string, string> self = Call("sysWMIQuery", "query", "SELECT Name, ProcessId FROM Win32_Process WHERE ProcessId = " + pid).Single();
            Assert.Equal(Process.GetCurrentProcess().ProcessName, self["name"]);
            Assert.False(self.ContainsKey("workingsetsize"));

            Assert.Equal(".NET Error", Call("sysWMIQuery", "query", "SELECT * FROM Win32_Nothing").Single()["rss:title"]);
            // The query runs on the computer given (the stand-in serves this one only).
            Assert.Single(Call("sysWMIQuery", "computer", @"\\" + Environment.MachineName + @"\root\cimv2", "query", "SELECT Name FROM Win32_Process WHERE ProcessId = " + pid));
            Assert.Equal(".NET Error", Call("sysWMIQuery", "computer", @"\\otherbox\root\cimv2", "query", "SELECT Name FROM Win32_Process").Single()["rss:title"]);
        }

        [Fact]
        public void SysFeaturesListsTheStandInsInstallerFeaturesNone()
        {
            Assert.Empty(Call("sysFeatures"));
        }

        [Fact]
        public void AMessageWrittenToTheEventLogIsReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part024-" + Path.GetRandomFileName());
            // Mono keeps the event logs in files under this folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                Assert.Empty(Call("sysWriteEventLog", "log", "APPLICATION", "src", "part024", "sev", "w", "msg", "disk low", "id", "7"));
                Dictionary<string, string> entry = Assert.Single(Call("sysReadEventLog", "log", "APPLICATION", "sev", "wi"));
                Assert.Equal("part024", entry["src"]);
                Assert.Equal("Warning", entry["sev"]);
                Assert.Equal("disk low", entry["msg"]);
                Assert.Equal("7", entry["id"]);
                Assert.Empty(Call("sysReadEventLog", "log", "APPLICATION", "sev", "e"));
                Assert.Empty(Call("sysReadEventLog", "log", "APPLICATION", "sev", "w", "id", "8 9"));
                Assert.Equal("evt04", Assert.Throws<RSBException>(() => Call("sysReadEventLog", "log", "APPLICATION", "sev", "w", "dateto", "20000101")).GetCode());
                Assert.Equal("rsb:info_check", Assert.Throws<RSBException>(() => Call("sysReadEventLog", "log", "sys")).GetCode());
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        // Services and Software read the registry, which Mono keeps in files under the folder
        // MONO_REGISTRY_PATH names, read once a process: so they run in melmetro.exe, as started.
        [Fact]
        public void SysServicesAndSysSoftwareListThisComputersRegistryThroughTheConsole()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part024-" + Path.GetRandomFileName());
            string machine = Path.Combine(dir, "registry", "LocalMachine");
            try
            {
                Directory.CreateDirectory(Path.Combine(machine, "system", "currentcontrolset", "services", "sshd"));
                File.WriteAllText(Path.Combine(machine, "system", "currentcontrolset", "services", "sshd", "values.xml"),
                    "<values><value name=\"ImagePath\" type=\"string\">/usr/sbin/sshd</value><value name=\"Start\" type=\"int\">3</value>" +
                    "<value name=\"Type\" type=\"int\">16</value><value name=\"DependOnService\" type=\"string-array\"><string>net</string><string>log</string></value></values>");
                Directory.CreateDirectory(Path.Combine(machine, "system", "currentcontrolset", "services", "nopath"));
                string uninstall = Path.Combine(machine, "software", "microsoft", "windows", "currentversion", "uninstall", "tool");
                Directory.CreateDirectory(uninstall);
                File.WriteAllText(Path.Combine(uninstall, "values.xml"),
                    "<values><value name=\"DisplayName\" type=\"string\">My Tool</value><value name=\"VersionMajor\" type=\"int\">2</value>" +
                    "<value name=\"VersionMinor\" type=\"int\">5</value></values>");

                string stdout = RunConsole(dir, "sysServices", "@json");
                Assert.Equal("{\"items\":[{\"rss:title\":\"sshd\",\"sys:caption\":\"\",\"sys:computer\":\"" + Environment.MachineName + "\",\"sys:context\":\"\",\"sys:desc\":\"\"," +
                    "\"sys:group\":\"\",\"sys:grpdep\":\"\",\"sys:name\":\"sshd\",\"sys:path\":\"/usr/sbin/sshd\",\"sys:start\":\"Manual\",\"sys:svcdep\":\"\\\"net\\\",\\\"log\\\"\"," +
                    "\"sys:tag\":\"\",\"sys:type\":\"Own Process \"}]}", stdout);
                Assert.Contains("\"sys:name\":\"My Tool\",\"sys:version\":\"2.5\"", RunConsole(dir, "sysSoftware", "@json"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string RunConsole(string dir, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                string.Join(" ", new[] { typeof(RSBConsole).Assembly.Location }.Concat(args).Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = dir;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            using (Process process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                bool ended = process.WaitForExit(60000);
                if (!ended) process.Kill();
                Assert.True(ended && output.Wait(10000) && error.Wait(10000), "melmetro.exe did not end");
                string stdout = output.Result;
                Assert.Equal("", error.Result);
                Assert.Equal(0, process.ExitCode);
                return stdout;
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
            Assert.Throws<RSBException>(() => new Processes().Exec(new FakeContext(new FakeItem("license:data", "1234"))));
            Assert.Throws<RSBException>(() => new Software().Exec(new FakeContext(new FakeItem("license:data", "1234"))));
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
