/*
 * Installs, uninstalls, starts, stops and queries the Windows service named by ServiceName. State
 * changes go through ServiceController, and the ImagePath is read from the HKLM Services registry
 * key. Because autoInstall is true, both StartService overloads run Install before they check the
 * status. Install in turn runs Uninstall before reinstalling when its check passes. Starting acts
 * only from Stopped and stopping only from Running, and each then blocks until the target state is
 * reached; WaitForStatus throws when a timeout passes first.
 */
namespace shared30f
{
    using System;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Configuration.Install;
    using shared30y;
    using Microsoft.Win32;

    internal sealed class ServiceManager
    {

        /// <summary>
        /// Public and mutable, and every method reads it at call time, so changing it redirects all
        /// later calls to another service and registry key.
        /// </summary>
        public static string ServiceName = "MelmeTro AppServer";
        private static bool autoInstall = true;

        public static void StartService()
        {
            if (ServiceManager.autoInstall)
            {
                Install();
            }
            ServiceController controller = new ServiceController(ServiceManager.ServiceName);
            // Only a Stopped service is started; any other state, such as StartPending, returns
            // without waiting.
            if (dm.D<ServiceController>(controller, 161, 248) == ServiceControllerStatus.Stopped)
            {
                IIm.Q<ServiceController>(controller, 725, 686);
                // WaitForStatus throws System.ServiceProcess.TimeoutException if Running is not
                // reached within 40 seconds.
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(40));
            }

        }

        public static void StartService(string[] args)
        {
            if (ServiceManager.autoInstall)
            {
                Install();
            }
            ServiceController controller = new ServiceController(ServiceManager.ServiceName);
            if (dm.D<ServiceController>(controller, 658, 715) == ServiceControllerStatus.Stopped)
            {
                Tn.o<ServiceController>(controller, args, 920, 959);
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(40));
            }

        }

        /// <summary>
        /// GetImagePath
        /// </summary>
        public static string GetImagePath()
        {
            // The method returns null when either the service key or its ImagePath value is
            // missing.
            var myKey = Xf.H<RegistryKey, string>(Registry.LocalMachine, Bl.G<string, string>("SYSTEM\\CurrentControlSet\\Services\\", ServiceManager.ServiceName, '\u028E', '\u02E9'), 117, '|') as RegistryKey;
            object path = null;
            if ((RegistryKey)myKey != null)
            {
                path = WK.j<string, RegistryKey>(myKey as RegistryKey, "ImagePath", 221, 219) as string;
                jv.I<RegistryKey>((myKey as RegistryKey), 956, 979);
            }

            // Example: a value of "C:\App\svc.exe" -x gives C:\App\svc.exe, while an unquoted
            // C:\App\svc.exe -x is returned whole, since Trim removes quote characters only at the
            // two ends.
            if ((path as string) != null)
            {
                // The registry value can be quoted; a quoted path is taken up to its closing quote,
                // but arguments appended after an unquoted path are kept.
                if ((path as string).StartsWith("\"") && (path as string).IndexOf('"', 1) > 0)
                    path = (path as string).Substring(1, (path as string).IndexOf('"', 1) - 1);
                else
                    path = (path as string).Trim((object)new char[] { '"' } as char[]);
            }

            return (path as string);
        }

        public static void StopService()
        {
            ServiceController serviceController = new ServiceController(ServiceManager.ServiceName);
            if (dm.D<ServiceController>(serviceController, 19, 74) == ServiceControllerStatus.Running)
            {
                Cj.r<ServiceController>(serviceController, 796, 890);
                // Waits at most 5 seconds for Stopped, and a longer shutdown throws
                // TimeoutException.
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
            }

        }

        public static void RestartService()
        {
            ServiceController controller = new ServiceController(ServiceManager.ServiceName);
            if (dm.D<ServiceController>(controller, 569, 608) == ServiceControllerStatus.Running)
            {
                Cj.r<ServiceController>(controller, 59, 93);
                eP.v<ServiceController>(controller, ServiceControllerStatus.Stopped, dz.A(5d, 947, '\u038E'), 203, 184);
            }

            // Start is called whatever the earlier state was; it follows the stop only when the
            // service was Running.
            controller.Start();
            controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
        }

        public static ServiceControllerStatus GetStatus()
        {
            try
            {
                ServiceController serviceController = new ServiceController(ServiceManager.ServiceName);
                return dm.D<ServiceController>(serviceController, 635, 546);
            }
            catch
            {
                // Any failure to read the status, including a service that is not installed, is
                // reported as Stopped.
                return ServiceControllerStatus.Stopped;
            }
        }

        public static void Install()
        {
            ServiceController controller = new ServiceController(ServiceManager.ServiceName);
            object insUtil;
            try
            {
                MelmeTro.FileOps.Move.c<ServiceController>(controller, '\u0097', 148);
                // Uninstall followed by reinstall happens only when Xf.u gives a zero-length
                // result for the controller.
                if (Xf.u<ServiceController>(controller, 721, 669).Length == 0)
                {
                    Uninstall();
                    insUtil = new string[] { "/AssemblyName", @or.D<Assembly>(ss.g<Type>(typeof(ZalroRex.MelmeTroAppServerService), 607, 568), '[', 28) };
                    oB.A(insUtil as string[], 496, 390);
                }
            }
            catch (Exception)
            {
                // Any exception in the try block falls back to ManagedInstallerClass.InstallHelper
                // with the full name of the service assembly.
                object installUtil = new string[] { "/AssemblyName", typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName };
                ManagedInstallerClass.InstallHelper(installUtil as string[]);
            }
        }

        public static void InstallWithArguments(string[] args)
        {
            Exception e;
            try
            {
                Install();
                // Opened for writing, which the true argument requests, so that ImagePath can be
                // rewritten after Install.
                var key = IQu.G<RegistryKey, string>(Registry.LocalMachine, Bl.G<string, string>("SYSTEM\\CurrentControlSet\\services\\", ServiceManager.ServiceName, '\u013E', '\u0159'), true, 122, 94) as RegistryKey;
                if ((key as RegistryKey) != null && (WK.j<string, RegistryKey>(key as RegistryKey, "ImagePath", 1011, 1013) != null))
                {
                    object path = dP.x<object>(WK.j<string, RegistryKey>(key as RegistryKey, "ImagePath", 597, 595), 680, 703);
                    // Each argument is appended after one space, so args {"-a", "-b"} turn svc.exe
                    // into svc.exe -a -b; a null args leaves the path as read but still writes it
                    // back.
                    if ((args as object) != null)
                    {
                        foreach (string s in (args as object[]))
                        {
                            path = (((((object)path as string) + " ") + s) as string);
                        }
                    }
                    key.SetValue("ImagePath", (path as string));
                }
            }
            catch (Exception ex)
            {
                // Failures are not rethrown; only the exception message is passed to Tl.D.
                e = ex;
                Tl.D(e.Message);
            }

        }

        public static void Uninstall()
        {
            try
            {
                // StopService acts only on a Running service, so the uninstall goes ahead from any
                // other state.
                StopService();
                object insUtil = new string[] { "/uninstall", "/AssemblyName", @or.D<Assembly>(ss.g<Type>(typeof(ZalroRex.MelmeTroAppServerService), 322, 293), '\u0160', 295) };
                oB.A(insUtil as string[], 355, 277);
            }
            catch (Exception ex)
            {
                object e = ex;
                // Errors go to Tl.Y with a format string and are not rethrown, so Install carries
                // on with its reinstall after a failed uninstall.
                Tl.Y("Exception uninstalling service {0}", (e as object));
            }

        }
    }
}
