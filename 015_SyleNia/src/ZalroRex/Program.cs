/*
 * Starts the program in one of three ways, depending on how it was launched. An interactive first
 * instance, detected through a machine-wide named mutex, sets up file logging and exception
 * handlers and runs ServerOptionsForm. A later interactive instance only opens the server's local
 * URL in the default browser, unless told not to. A non-interactive launch runs
 * MelmeTroAppServerService under ServiceBase, but only for an administrator on an accepted Windows
 * version. Logging is configured from XmlConfig keys into Trace listeners, and the mutex taken at
 * startup is held in a static field until Main closes it at exit.
 */
namespace ZalroRex
{
    using SyleNia;
    using FenreNix;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows.Forms;

    internal static class Program
    {
        public const int SW_HIDE = 0;
        /// <summary>
        /// Set by RunningAlone and kept referenced here, so the mutex stays owned for the whole
        /// run.
        /// </summary>
        private static Mutex _interactiveMutex = null;
        /// <summary>
        /// Assigned only on the first-instance path and null otherwise, which makes HandleException
        /// do nothing.
        /// </summary>
        private static Form server = null;

        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
        public static void ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            HandleException(args.Exception);
            Trace.Flush();
        }

        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleException((Exception) e.ExceptionObject);
            Trace.Flush();
        }

        /// <summary>
        /// Logs only when the form is a ServerOptionsForm, so exceptions before the form exists or
        /// in service mode are not logged here.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            if ((server != null) && (server is ServerOptionsForm))
            {
                Logger.b(("Exception" + ": ") + ex.ToString());
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            OperatingSystem osVersion = Environment.OSVersion;
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // UserInteractive is false when the service control manager starts the process, which
            // selects the service branch below.
            if (Environment.UserInteractive)
            {
                if (RunningAlone())
                {
                    // Logging is set up first so that the later steps can already write to the
                    // file.
                    InitializeLogs(true);
                    PrepareConsole();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Application.ThreadException covers UI-thread exceptions and the AppDomain
                    // handler covers the rest; both are attached before Run so the whole form
                    // lifetime is covered.
                    Application.ThreadException += new ThreadExceptionEventHandler(Program.ThreadException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Program.OnUnhandledException);
                    server = new ServerOptionsForm(args);
                    Application.Run(server);
                    DetachConsole();
                }
                else
                {
                    // Another instance holds the mutex, so this one only opens the browser; for
                    // example, the arguments "--app admin" give the path admin, and
                    // --omit-admin-console suppresses the browser.
                    bool flag = true;
                    string urlpath = "";
                    for (int i = 0; i < args.Length; i++)
                    {
                        string str3 = args[i];
                        if (str3.Equals("--omit-admin-console"))
                        {
                            flag = false;
                            continue;
                        }
                        if (str3.Equals("--app"))
                        {
                            // The value after --app is consumed by advancing i, so it is never
                            // tested as an option itself.
                            i++;
                            urlpath = args[i];
                            continue;
                        }
                    }
                    if (flag)
                    {
                        Process.Start(GetURL(urlpath));
                    }
                }
            }
            else
            {
                InitializeLogs(false);
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    // Accepts major 6 and above, 5.0, and 5.1 or later only with service pack 2 or
                    // higher; e.g. 5.1 with "Service Pack 1" parses to 1 and is rejected, while
                    // "Service Pack 3" passes. Short-circuiting means the service pack is parsed
                    // only when major is 5 and minor is at least 1.
                    if ((osVersion.Version.Major >= 5) && ((osVersion.Version.Major != 5) || (osVersion.Version.Minor < 1) || (int.Parse(osVersion.ServicePack.Replace("Service Pack ", "")) >= 2)))
                    {
                        PrepareConsole();
                        // ServiceBase.Run blocks until the service stops.
                        ServiceBase.Run(new MelmeTroAppServerService());
                        DetachConsole();
                    }
                    else
                    {
                        Logger.S("Error: This version of Windows is not supported.", new object[0]);
                    }
                }
                else
                {
                    ExtendedCertificateOrCertificate.WriteFormatted("Error: Invalid permissions. An account with Administrative permissions is required to run this server.", new object[0], 537, 608);
                }
            }
            // The flush and the mutex close run on every path; closing the handle lets the name be
            // created afresh once no other process holds it.
            Trace.Flush();
            if (_interactiveMutex != null)
            {
                _interactiveMutex.Close();
            }
        }

        private static string GetURL(string urlpath)
        {
            XmlConfig config = new XmlConfig();
            string str = (config["plainport"] == null) ? ("" + AppConstants.DefaultPort()) : config["plainport"];
            string str2 = (config["sslport"] == null) ? ("" + AppConstants.AlternatePort()) : config["sslport"];
            bool flag = (config["useplain"] == null) || "true".Equals(config["useplain"].ToLower());
            bool flag2 = (config["usessl"] != null) && "true".Equals(config["usessl"].ToLower());
            if (!Path.HasExtension(urlpath) && !urlpath.EndsWith("/"))
            {
                urlpath = urlpath + "/";
            }
            if (flag2)
            {
                return ("https://localhost:" + str2 + "/" + urlpath);
            }
            return ("http://localhost:" + str + "/" + urlpath);
        }

        private static bool RunningAlone()
        {
            try
            {
                bool flag;
                // initiallyOwned true makes the creator own the mutex, and flag reports whether
                // this call created it; the Global prefix spans sessions, so only the first
                // process sees true. Any failure to open it counts as not alone.
                _interactiveMutex = new Mutex(true, "Global\\SolviTiaMutex79248c6f-8916-4afd-92ef-684ca5ecd004", out flag);
                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both helpers end in FreeConsole, detaching the process from any console it has.
        /// </summary>
        private static void PrepareConsole()
        {
            DetachConsole();
        }

        private static void DetachConsole()
        {
            FreeConsole();
        }

        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();
        /// <summary>
        /// Removes and disposes only the first EventLogTraceListener found; returning right after
        /// RemoveAt avoids continuing over indexes that have shifted.
        /// </summary>
        public static void RemoveEventLogTraceListener()
        {
            for (int i = 0; i < Trace.Listeners.Count; i++)
            {
                if (Trace.Listeners[i] is EventLogTraceListener)
                {
                    Trace.Listeners[i].Dispose();
                    Trace.Listeners.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// The type test matches TextWriterTraceListener and any type derived from it, and only the
        /// first match is removed.
        /// </summary>
        public static void RemoveFileTraceListener()
        {
            for (int i = 0; i < Trace.Listeners.Count; i++)
            {
                if (Trace.Listeners[i] is TextWriterTraceListener)
                {
                    Trace.Listeners[i].Dispose();
                    Trace.Listeners.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces an event-log listener with one writing under the source "MelmeTro Connect";
        /// AutoFlush writes each entry at once.
        /// </summary>
        public static void InitializeLogForService()
        {
            RemoveEventLogTraceListener();
            Logger.K(TraceLevel.Verbose);
            TraceListener listener = new EventLogTraceListener("MelmeTro Connect");
            Trace.AutoFlush = true;
            Trace.Listeners.Add(listener);
        }

        /// <summary>
        /// Reads LogMode as a TraceLevel name, defaulting to Info when it is missing or unparsable.
        /// A daily file listener is then added only if AllowLogFile is absent or "true" and the
        /// level is not Off.
        /// </summary>
        public static void InitializeLogs(bool withUI)
        {
            RemoveFileTraceListener();
            XmlConfig config = new XmlConfig();
            string mode = config["LogMode"];
            TraceLevel info = TraceLevel.Info;
            try
            {
                if (!string.IsNullOrEmpty(mode))
                {
                    info = (TraceLevel) Enum.Parse(typeof(TraceLevel), mode);
                }
            }
            catch
            {
            }
            Logger.K(info);
            string str = config["AllowLogFile"];
            string path = config["LogFile"];
            if ((path == null) || (path.Length == 0))
            {
                path = "SolviTia.log";
            }
            if (!withUI)
            {
                // Service runs get a separate file: "logs\SolviTia.log" becomes
                // "logs\SolviTia-service.log", and the default "SolviTia.log" becomes
                // "SolviTia-service.log".
                path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "-service" + Path.GetExtension(path));
            }
            if (((str == null) || "true".Equals(str, StringComparison.InvariantCultureIgnoreCase)) && !string.IsNullOrEmpty(path))
            {
                if (info != TraceLevel.Off)
                {
                    // A bare file name is anchored in the executable's directory instead of the
                    // working directory.
                    if (string.IsNullOrEmpty(Path.GetDirectoryName(path)))
                    {
                        path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), path);
                    }
                    string str3 = config["RotateLog"];
                    string str4 = config["RotateLogDays"];
                    // Setting RotateLog or DeleteLog to false passes 0 days; otherwise an empty
                    // days value falls back to 30 for rotation and 90 for deletion.
                    if (!string.IsNullOrEmpty(str3) && !bool.Parse(str3))
                    {
                        str4 = "0";
                    }
                    string str5 = config.GetValue("DeleteLog");
                    string str6 = config.GetValue("DeleteLogDays");
                    if (!string.IsNullOrEmpty(str5) && !bool.Parse(str5))
                    {
                        str6 = "0";
                    }
                    TraceListener listener = new DailyFileTraceListener(path, int.Parse(string.IsNullOrEmpty(str4) ? "30" : str4), int.Parse(string.IsNullOrEmpty(str6) ? "90" : str6));
                    Trace.AutoFlush = true;
                    Trace.Listeners.Add(listener);
                }
            }
        }

        [DllImport("user32.dll")]
        public static extern void ShowWindow(nint hwnd, int show);
        [DllImport("kernel32.dll")]
        public static extern nint GetConsoleWindow();
    }
}
