/*
 * Installs, starts, stops and inspects the one Windows service named by ServiceName through
 * ServiceController, and reads or rewrites its ImagePath registry value. The start methods call
 * EnsureInstalled first. EnsureInstalled installs from the assembly holding
 * ZalroRex.MelmeTroAppServerService when reading the status throws, and uninstalls then reinstalls
 * when the check on the controller yields an empty result. Each method builds a fresh controller,
 * acts only on the states it tests and waits with fixed timeouts.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using Microsoft.Win32;

namespace shared30E
{
    internal sealed class ServiceHelper
    {
        /// <summary>
        /// Name of the installed service
        /// </summary>
        public static string ServiceName = "MelmeTro AppServer";

        /// <summary>
        /// This private field is only read and stays true, so both start methods run
        /// EnsureInstalled on every call.
        /// </summary>
        private static bool _monitoredServiceInstallNeeded = true;

        public static void WaitForRunning()
        {
            ServiceController serviceController;
            if (_monitoredServiceInstallNeeded)
            {
                // check if the service is already installed
                // if not then install it
                EnsureInstalled();
            }
            
            serviceController = new ServiceController(ServiceName);
            // Only a Stopped service is started; a starting, paused or running one is left alone,
            // and WaitForStatus throws a timeout exception if Running is not reached within 40
            // seconds.
            if (serviceController.Status == ServiceControllerStatus.Stopped)
            {
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(40));
            }

        }
        
        public static void StartWithArguments(string[] args)
        {
            ServiceController serviceController;
            if (_monitoredServiceInstallNeeded)
            {
                // check if the service is already installed
                // if not then install it
                EnsureInstalled();
            }

            serviceController = new ServiceController(ServiceName);
            if (serviceController.Status == ServiceControllerStatus.Stopped)
            {
                // The arguments reach the service only through this start; if it is already
                // running they are not delivered.
                serviceController.Start(args);
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(40));
            }
        }

        public static string GetImagePath()
        {
            string filePath = null;
            // get binary location from registry
            object regService = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + ServiceName);
            
            if (regService != null)
            {
                //get the value "ImagePath" that indicates the location of the service program
                filePath = (((RegistryKey)regService).GetValue("ImagePath", null)) as string;
                ((RegistryKey)regService).Close();
            }
            
            // The registry value can be quoted; a quoted path is taken up to its closing quote,
            // but any arguments after an unquoted path remain.
            if (filePath != null)
            {
                // For the value "C:\svc\app.exe" -x the result is C:\svc\app.exe; a missing key or
                // value returns null.
                if (filePath.StartsWith("\"") && filePath.IndexOf('"', 1) > 0)
                    filePath = filePath.Substring(1, filePath.IndexOf('"', 1) - 1);
                else
                    filePath = (filePath as string).Trim(new char[] { '"' });
            }
            return filePath as string;
        }

        public static void StopService()
        {
            ServiceController serviceController = new ServiceController(ServiceName);

            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
            }
        }

        public static void RestartService()
        {
            ServiceController serviceController = new ServiceController(ServiceName);

            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
            }

            // Start is called whatever the earlier state was, so this also starts a service that
            // was already stopped.
            serviceController.Start();
            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
        }

        public static ServiceControllerStatus GetStatus()
        {
            try
            {
                ServiceController serviceController = new ServiceController(ServiceName);
                return serviceController.Status;
            }
            catch
            {
                // Any failure, including a service that is not installed, is reported as Stopped,
                // so callers cannot tell the two apart.
                return ServiceControllerStatus.Stopped;
            }
        }

        public static void EnsureInstalled()
        {
            ServiceController serviceController = new ServiceController(ServiceName);
            try
            {
                ServiceControllerStatus status = serviceController.Status;
                // if this throws then it wasn't installed

                if (FileWriteOps.P<ServiceController>(serviceController, 816, 843).Length == 0)
                {
                    // An empty result removes the existing registration before reinstalling; any
                    // exception here, including from these two steps, falls into the catch and
                    // causes another install attempt.
                    UninstallService();
                    ManagedInstallerClass.InstallHelper(new string[] { "/AssemblyName", typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName });
                }
            }
            catch (Exception exc)
            {

                // Install the service
                ManagedInstallerClass.InstallHelper(new string[] { "/AssemblyName", typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName });
            }
        }

        public static void RepairImagePath(string[] newArguments)
        {
            try
            {
                EnsureInstalled();

                // The key is opened writable; if the key or its ImagePath is missing, nothing is
                // changed.
                RegistryKey k2 = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\" + ServiceName, true);

                if (k2 != null && k2.GetValue("ImagePath") != null)
                {
                    string path = (k2.GetValue("ImagePath") as string);

                    // Arguments are appended to whatever is stored, so C:\app.exe with -a and -b
                    // becomes "C:\app.exe -a -b", and a second call appends them again.
                    if (newArguments != null)
                        foreach (string argValue in (string[])newArguments)
                            path += " " + argValue;

                    k2.SetValue("ImagePath", path);
                }

            }
            catch (Exception exc)
            {
                // Only the message is logged; the failure does not reach the caller.
                shared30x.ErrorLog.J(exc.Message);
            }


        }

        public static void UninstallService()
        {
            try
            {
                // Stopping first gives the service up to 5 seconds to reach Stopped; a failure in
                // either step is logged and swallowed.
                StopService();
                // Uninstall the service
                ManagedInstallerClass.InstallHelper(new string[] { "/uninstall", "/AssemblyName", typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName });
            }
            catch (Exception Exc)
            {
                shared30x.ErrorLog.k("Exception uninstalling service {0}", Exc as Exception);
            }
        }
    }
}
