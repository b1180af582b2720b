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
        // A SysOps operation by the name a script or the console calls it, through the engine (its items
        // without the "sys:" prefix).
        private static List<Dictionary<string, string>> Call(string operation, params string[] inputs)
        {
            return Engine.Call(operation, inputs).ConvertAll(item =>
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (var kv in item) values[kv.Key.StartsWith("sys:") ? kv.Key.Substring(4) : kv.Key] = kv.Value;
                return values;
            });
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
            // A computer of the list that can't be reached leaves the others listed.
            Assert.Contains(Call("sysProcesses", "computer", "otherbox " + Environment.MachineName), i => i["pid"] == pid);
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
                // Up to today, with no FROM date; and audit entries by their code.
                Assert.Single(Call("sysReadEventLog", "log", "APPLICATION", "sev", "w", "dateto", DateTime.Now.ToString("yyyyMMdd")));
                Assert.Empty(Call("sysWriteEventLog", "log", "APPLICATION", "src", "part024", "sev", "s", "msg", "logon", "id", "8"));
                Assert.Equal("logon", Assert.Single(Call("sysReadEventLog", "log", "APPLICATION", "sev", "s"))["msg"]);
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
            Assert.Throws<RSBException>(() => Call("sysProcesses", "license:data", "1234"));
            Assert.Throws<RSBException>(() => Call("sysSoftware", "license:data", "1234"));
        }
    }
}
