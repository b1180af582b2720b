using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web;
using MelmeTro.BeldeVio;
using MelmeTro.Shared;
using SyleNia;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part015Tests : IClassFixture<Part017OpsTests.AppRoot>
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
        public void AuthenticateUserSetsTheRequestUserAndRefusesAWrongOrBlankPassword()
        {
            Engine.Call("appWebStart");
            string user = "a" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string token = Engine.Call("appCreateUser", "user", user)[0]["authtoken"];
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                Engine.Call("rsbAuthenticateUser", "username", user, "password", token);
                Assert.Equal(user, HttpContext.Current.User.Identity.Name);
                Assert.Equal("Basic", HttpContext.Current.User.Identity.AuthenticationType);

                HttpContext.Current.User = null;
                Assert.Throws<RSBException>(() => Engine.Call("rsbAuthenticateUser", "username", user, "password", "secret"));
                Assert.Throws<RSBException>(() => Engine.Call("rsbAuthenticateUser", "username", user, "password", ""));
                Assert.Null(HttpContext.Current.User);
            }
            finally
            {
                HttpContext.Current = null;
                Engine.Call("appDeleteUser", "user", user);
            }
        }

        /// <summary>
        /// The certificate selector opened as the app server's CertificateSelectorForm opens it (private keys, System Store
        /// only), then in its basic mode, whose User Store tab's Change User opens the credentials form. WinForms binds to one
        /// X display per process, so the windows open in a child process on an Xvfb of this test.
        /// </summary>
        [Fact]
        public void CertificateSelectorOpensAndItsChangeUserOpensTheCredentialsForm()
        {
            const string child = @"using System; using System.Linq; using System.Reflection; using System.Windows.Forms;
static class P {
  const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
  static object Field(Form f, string n) { return f.GetType().GetField(n, F).GetValue(f); }
  [STAThread] static void Main(string[] a) {
    Type t = Assembly.LoadFrom(a[0]).GetType(""SyleNia.CertificateSelectorForm2"", true);
    foreach (object mode in new object[] { true, 1 }) {
      Form selector = (Form)Activator.CreateInstance(t, F, null, new object[] { mode }, null);
      Timer timer = new Timer { Interval = 200 };
      timer.Tick += (s, e) => {
        Form other = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != selector && f.Visible);
        if (other != null) { timer.Stop(); Console.WriteLine(""credentials: "" + other.GetType().FullName + "": "" + other.Text); other.DialogResult = DialogResult.Cancel; return; }
        if (!selector.Visible || timer.Tag != null) return;
        timer.Tag = selector;
        Console.WriteLine(""selector: "" + selector.Text);
        TabControl tabs = (TabControl)Field(selector, ""tabControl1"");
        if (!tabs.TabPages.Contains((TabPage)Field(selector, ""userTab""))) { timer.Stop(); selector.Close(); return; }
        tabs.SelectedTab = (TabPage)Field(selector, ""userTab"");
        selector.BeginInvoke((MethodInvoker)delegate { ((Button)Field(selector, ""btnChangeUser"")).PerformClick(); selector.Close(); });
      };
      timer.Start();
      Application.Run(selector);
    }
  }
}";
            string dir = Path.Combine(Path.GetTempPath(), "p015-forms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process x = null;
            int n = 420;
            try
            {
                File.WriteAllText(Path.Combine(dir, "Open.cs"), child);
                Assert.Equal("", Run("mcs", "-nologo -r:System.Windows.Forms -r:System.Drawing -out:\"" + Path.Combine(dir, "Open.exe") + "\" \"" + Path.Combine(dir, "Open.cs") + "\"", null));
                for (; n < 700; n++)
                {
                    if (File.Exists("/tmp/.X" + n + "-lock") || File.Exists("/tmp/.X11-unix/X" + n)) continue;
                    x = Process.Start(new ProcessStartInfo("Xvfb", ":" + n + " -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
                    x.ErrorDataReceived += (s, e) => { };
                    x.BeginErrorReadLine();
                    // The display is this Xvfb's once its socket is there and its lock names it (another
                    // that started on the same number at the same time gives up and ends).
                    for (int i = 0; i < 600 && !x.HasExited && !Serves(n, x); i++) Thread.Sleep(50);
                    if (!x.HasExited) break;
                }
                string output = Run("mono", "\"" + Path.Combine(dir, "Open.exe") + "\" \"" + typeof(DailyFileTraceListener).Assembly.Location + "\"", ":" + n);
                Assert.Equal("selector: Select a Private Key\nselector: Select a Public Key or Certificate\ncredentials: shared30E.UserSelectorForm: Enter a Username and Password\n", output.Replace("\r", ""));
            }
            finally
            {
                if (x != null && !x.HasExited) { x.Kill(); x.WaitForExit(); File.Delete("/tmp/.X" + n + "-lock"); File.Delete("/tmp/.X11-unix/X" + n); }
                Directory.Delete(dir, true);
            }
        }

        static bool Serves(int n, Process x)
        {
            try { return File.Exists("/tmp/.X11-unix/X" + n) && File.ReadAllText("/tmp/.X" + n + "-lock").Trim() == x.Id.ToString(); }
            catch (IOException) { return false; }
        }

        static string Run(string file, string args, string display)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            if (display != null) start.EnvironmentVariables["DISPLAY"] = display;
            using (Process p = Process.Start(start))
            {
                string err = null;
                Thread t = new Thread(() => err = p.StandardError.ReadToEnd());
                t.Start();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000), file + " hung");
                t.Join();
                Assert.True(p.ExitCode == 0, file + " failed: " + output + err);
                return output;
            }
        }
    }
}
