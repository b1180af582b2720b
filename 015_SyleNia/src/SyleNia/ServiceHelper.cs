/*
 * Manages the Windows service through ServiceController, its registry key under Services and
 * ManagedInstallerClass, installing from the assembly that holds
 * ZalroRex.MelmeTroAppServerService. Installing can run an uninstall, which stops the service,
 * followed by a reinstall; SetImagePathArguments runs it first, as does StartService while
 * installOnStart is true. Status changes block on WaitForStatus, which throws a timeout exception
 * if the state is not reached in time.
 */
using System;
using FenreNix;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Reflection;
using System.Configuration.Install;


namespace SyleNia
{
    /// <summary>
    /// All members act on the Windows service registered under the name "MelmeTro Connect".
    /// </summary>
    internal sealed class ServiceHelper
    {
		/// <summary>
		/// Set to true by the static constructor, so StartService reinstalls before starting.
		/// </summary>
		static bool installOnStart;


		public static void StartService()
		{
			if(installOnStart)
			{
				InstallService();
			}

			ServiceController service = new ServiceController("MelmeTro Connect");

			// Only a stopped service is started; any other state, including a pending one, returns
			// without waiting.
			if (service.Status == ServiceControllerStatus.Stopped)
			{
				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(40));
			}
		}

		public static string GetImagePath()
		{
			RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MelmeTro Connect");

			object path = null;
			if (serviceKey != null)
			{
				// The result is null when the key or value is missing. A quoted path is taken up to
				// its closing quote, so "\"C:\\a.exe\" -x" gives C:\\a.exe.
				path = serviceKey.GetValue("ImagePath") as string;
				serviceKey.Close();
			}


			if (path as string != null)
			{
				// Unquoted paths only lose quotes at their ends, so C:\a.exe -x comes back with
				// its arguments.
				if ((path as string).StartsWith("\"") && (path as string).IndexOf('"', 1) > 0)
					path = (path as string).Substring(1, (path as string).IndexOf('"', 1) - 1);
				else
					path = (path as string).Trim(new char[1] { '\"' });
			}

			return (path as string);
		}

		public static void StopService()
		{
			ServiceController service = new ServiceController("MelmeTro Connect");

			if (service.Status == ServiceControllerStatus.Running)
			{
				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
			}
		}

		public static void RestartService()
		{
			ServiceController service = new ServiceController("MelmeTro Connect");

			if (service.Status == ServiceControllerStatus.Running)
			{
				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
			}
			service.Start();
			service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
		}



		public static ServiceControllerStatus GetServiceStatus()
		{
			try
			{
				ServiceController service = new ServiceController("MelmeTro Connect");
				return service.Status;
			}
			catch
			{
				// Any failure, such as the service not being installed, is reported as Stopped.
				return ServiceControllerStatus.Stopped;
			}

		}

		public static void InstallService()
		{
			ServiceController service = new ServiceController("MelmeTro Connect");

			try
			{
				// With no dependents the service is removed and installed again; if dependents
				// exist it is left untouched; if the query throws, for instance because the
				// service does not exist, the catch installs it.
				if (service.DependentServices.Length == 0)
				{
					UninstallService();

					var ips = new[] {
						"/AssemblyName",
						typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName };
					ManagedInstallerClass.InstallHelper(ips);
				}
			}
			catch (Exception)
			{
				var ips = new[] {
						"/AssemblyName",
						typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName };
				ManagedInstallerClass.InstallHelper(ips);
			}


		}

		public static void SetImagePathArguments(string[] a)
		{

			try
			{
				InstallService();
				RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\MelmeTro Connect", true);

				if ((regkey != null) && (((RegistryKey)regkey).GetValue("ImagePath") != null))
				{
					IConvertible imagePath = ((((RegistryKey)regkey).GetValue("ImagePath") as string)) as IConvertible;
					if (a != null)
					{
						foreach (var arg in a as string[])
						{

							// Each argument is appended after a single space without quoting:
							// {"-a", "b c"} turns X into X -a b c.
							imagePath = ((imagePath as string) + " " + arg) as IConvertible;

						}

					}
					regkey.SetValue("ImagePath", (imagePath as string));
				}
			}
			catch (Exception e)
			{
				// Errors are logged by message only and not rethrown.
				Logger.b((e as Exception).Message);
			}

		}

		public static void UninstallService()
		{
			try
			{
				// Stops first; any failure here or in the uninstall is logged and swallowed, so
				// InstallService still goes on to install.
				StopService();
				var ips = new[] {
						"/uninstall",
						"/AssemblyName",
						typeof(ZalroRex.MelmeTroAppServerService).Assembly.FullName };
				ManagedInstallerClass.InstallHelper(ips);
			}
			catch (Exception ex)
			{
				Logger.W("Exception uninstalling service {0}", ex);
			}

		}

		static ServiceHelper()
		{
			installOnStart = true;
		}
    }
}
