using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Threading;
using System.Web;
using Microsoft.Win32;
using System.ServiceProcess;

namespace ZalroRex
{
    static class Program
    {
        public const string PRODUCT_NAME = "MelmeTro AppServer";
        public const string STARTUP_URL = "http://localhost:8181/";
        private const string MUTEX_NAME = @"Global\MelmeTroAppEngineMutexf8d12c6f-8916-4afd-92ef-684ca5ecd004";

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool FreeConsole();
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern void ShowWindow(IntPtr hwnd, int show);
        public const int SW_HIDE = 0;
        
        private static Mutex _interactiveMutex = null;
        private static Form server;

        public static void ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            HandleException(args.Exception);
            Trace.Flush();
        }

        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleException(e.ExceptionObject as Exception);
            Trace.Flush();
        }

        public static void HandleException(Exception ex)
        {
            string aMessage = "Exception";
            if (server != null)
            {
                if (server is HttpsysServer)
                {
                    FenreNix.Debugger.TR($"{aMessage}: {ex?.ToString()}", new object[0]);
                }
            }
        }
 
        [STAThread]
        public static void Main(string[] args)
        {
            OperatingSystem osInfo = Environment.OSVersion;
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            
            // Mono reports no interactive session anywhere, and runs services only under mono-service
            if (Environment.UserInteractive || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                if (RunningAlone())
                {
                    PrepareConsole();
                    
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.ThreadException += new ThreadExceptionEventHandler(ThreadException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException); // Add this trap as well
                    server = new HttpsysServer(args);
                    Application.Run(server);
                    DetachConsole();
                }
                else
                {
                    bool openBrowser = true;
                    string urlpath = "";
                    
                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        if (String.Equals(arg, "--omit-admin-console"))
                        {
                            openBrowser = false;
                        }
                        else if (String.Equals(arg, "--app"))
                        {
                            urlpath = args[++i];
                        }
                    }
                    if (openBrowser)
                    {
                        Process.Start(GetURL(urlpath));
                    }
                }
            }
            else
            {
                // Check for Windows XP SP2, 2003 SP1, Vista, etc.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator) &&
                  ((Int32.Parse(osInfo.Version.Major.ToString()) > 5) || ((Int32.Parse(osInfo.Version.Major.ToString()) == 5) && ((Int32.Parse(osInfo.Version.Minor.ToString()) >= 1) && (int.Parse(osInfo.ServicePack.Replace("Service Pack ", "")) >= 2)))))
                {
                    // Run under service
                    PrepareConsole();
                    InitializeLogForService();
                    ServiceBase.Run(new MelmeTroAppServerService());
                    DetachConsole();
                }
            }
            Trace.Flush();
            if (_interactiveMutex != null)
                _interactiveMutex.Close();
        }
        
        internal static string GetURL(string urlpath)
        {
            XmlConfig config = new XmlConfig();
            string plainport = config.GetValue("plainport") == null ? "8181" : config.GetValue("plainport");
            string sslport = config.GetValue("sslport") == null ? "8282" : config.GetValue("sslport");
            bool useplain = (config.GetValue("useplain") == null || config.GetValue("useplain").ToLower().Equals("true"));
            bool usessl = config.GetValue("usessl") == null ? false : config.GetValue("usessl").ToLower().Equals("true");
            string url;
            if (usessl)
            {
                url = "https://localhost:" + sslport + "/" + urlpath;
            }
            else
            {
                url = "http://localhost:" + plainport + "/" + urlpath;
            }
            return url;
        }

        private static bool RunningAlone()
        {
            try
            {
                bool eventCreated = false;
                // Must be Global Mutex to be detected in user sessions
                _interactiveMutex = new Mutex(true, MUTEX_NAME, out eventCreated);
                return eventCreated;
            }
            catch
            {
                return false;
            }
        }

        private static void PrepareConsole()
        {
            DetachConsole();
        }

        private static void DetachConsole()
        {
            // kernel32 is there only on Windows
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                FreeConsole();
        }

        public static void RemoveFileTraceListener()
        {
            for (int i = 0; i < Trace.Listeners.Count; i++)
            {
                if (Trace.Listeners[i] is TextWriterTraceListener)
                {
                    Trace.Listeners[i].Close();
                    Trace.Listeners.RemoveAt(i);
                    break;
                }
            }
        }

        private static void InitializeLogForService()
        {
            InitializeLogs(false);

            TraceListener eventListener = new EventLogTraceListener(PRODUCT_NAME);
            Trace.Listeners.Add(eventListener);
        }

        public static void InitializeLogs(bool withUI)
        {
            RemoveFileTraceListener();

            XmlConfig config = new XmlConfig();
            string log = config.GetValue("log");
            FenreNix.Debugger.SetMode(TraceLevel.Verbose);
            if (!String.IsNullOrEmpty(log))
            {
                TraceListener fileListener = new TextWriterTraceListener(log);
                Trace.AutoFlush = true;
                Trace.Listeners.Add(fileListener);
            }
        }
    }
}
