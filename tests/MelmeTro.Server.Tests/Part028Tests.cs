using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part028Tests
    {
        // melmetro.exe as it is started (it writes to the process's standard output and ends a
        // failed run with Environment.Exit): a child of this Mono, in a temporary folder.
        internal static int RunConsole(string dir, out string stdout, out string stderr, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                string.Join(" ", new[] { typeof(RSBConsole).Assembly.Location }.Concat(args).Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = dir;
            using (Process process = Process.Start(start))
            {
                // A child that does not end fails the test (and is ended) rather than holding the run.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                bool ended = process.WaitForExit(60000);
                if (!ended) process.Kill();
                Assert.True(ended && output.Wait(10000) && error.Wait(10000), "melmetro.exe did not end");
                stdout = output.Result;
                stderr = error.Result;
                return process.ExitCode;
            }
        }

        [Fact]
        public void ConsoleRunsAScriptThatSetsCallsAndPushesAndReportsAnUnknownOperationOnStderr()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part028-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "data", "a.txt"), "1");
                File.WriteAllText(Path.Combine(dir, "data", "b.txt"), "hello");
                File.WriteAllText(Path.Combine(dir, "list.rsb"),
                    "<rsb:set attr=\"in.path\" value=\"[_input.folder]\" />\n" +
                    "<rsb:call op=\"fileListDir\" in=\"in\">\n" +
                    "  <rsb:set attr=\"out.found\" value=\"[file:name]\" />\n" +
                    "  <rsb:set attr=\"out.size\" value=\"[file:size]\" />\n" +
                    "  <rsb:push item=\"out\" />\n" +
                    "</rsb:call>\n");
                string stdout, stderr;
                Assert.Equal(0, RunConsole(dir, out stdout, out stderr, "list.rsb", "-folder", "data", "@json"));
                Assert.Equal("", stderr);
                Assert.StartsWith("{\"items\":[", stdout);
                Assert.Contains("{\"found\":\"a.txt\",\"size\":\"1\"}", stdout);
                Assert.Contains("{\"found\":\"b.txt\",\"size\":\"5\"}", stdout);

                Assert.Equal(1, RunConsole(dir, out stdout, out stderr, "noSuchOp", "-x", "1"));
                Assert.Equal("", stdout);
                Assert.Equal("Error Code: rsb:load_operation\nError Description: The operation 'noSuchOp' could not be found.", stderr.Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
