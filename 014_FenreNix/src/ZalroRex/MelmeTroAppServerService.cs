using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using FenreNix;

namespace ZalroRex
{
	internal sealed class MelmeTroAppServerService : ServiceBase
    {
        private AppEngineHost _worker; // Worker class that actually does the functionality

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            Program.InitializeLogs(Environment.UserInteractive);

            DirectoryInfo windowsTempDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            DirectorySecurity security = windowsTempDir.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule("SYSTEM", FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions, AccessControlType.Allow));
            windowsTempDir.SetAccessControl(security);

            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            
            XmlConfig config = new XmlConfig();
            bool success = config.GetRunAsService();
            if (!success)
            {
                LogError("MelmeTroAppServer - the service could not be started, the RunAsService config is false", null);
                Stop();
            }

            _worker = new AppEngine();
            if (!_worker.Initialize())
            {
                LogError("MelmeTroAppServer - the service could not be started", null);
                Stop();
            }
        }

        private void UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            LogError("An Unhandled Exception has been detected.", args.ExceptionObject as Exception);
        }

        protected override void OnStop()
        {
            try
            {
                base.OnStop();
                if (_worker != null) _worker.Shutdown();
            }
            finally
            {
                Program.RemoveFileTraceListener();
            }
        }

        private string GetSvcLogFile()
        {
            string programfiles = Environment.SystemDirectory;
            string logfile = Path.Combine(programfiles, "MelmeTroAppServerSvcLog.log");
            return logfile;
        }

        #region Component Designer generated code

        /// <summary>
        /// Initialize the service
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "MelmeTroAppServer";
            CanHandlePowerEvent = true;
            CanPauseAndContinue = false;
            AutoLog = true;
            CanShutdown = true;
        }

        #endregion

        public void LogError(string message, Exception e)
        {
            Debugger.E(message, e);
        }
    }
}
