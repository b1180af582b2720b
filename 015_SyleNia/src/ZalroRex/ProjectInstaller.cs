/*
 * Registers the service with the installer tools: it runs as LocalSystem, starts automatically,
 * and depends on a service chosen from the OS major version.
 */
using System;
using System.Collections;

using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using SyleNia;

namespace ZalroRex
{
  [RunInstaller(true)]
  public class ProjectInstaller : Installer
  {
	private ServiceProcessInstaller serviceProcessInstaller1;
	private ServiceInstaller serviceInstaller1;
	private System.ComponentModel.IContainer components = null;

	public ProjectInstaller()
	{
	  InitializeComponent();
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
	  if (disposing && (components != null))
	  {
		components.Dispose();
	  }
	  base.Dispose(disposing);
	}

	/// <summary>
	/// Windows major version 6 or later depends on NlaSvc, and earlier versions depend on
	/// HTTPFilter. Both installers are added so that install and uninstall handle the account and
	/// the service together.
	/// </summary>
	private void InitializeComponent()
	{
	  this.serviceProcessInstaller1 = new ServiceProcessInstaller();
	  this.serviceInstaller1 = new ServiceInstaller();

	  this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
	  this.serviceProcessInstaller1.Password = null;
	  this.serviceProcessInstaller1.Username = null;

	  this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
	  this.serviceInstaller1.Description = "Runs the MelmeTro Connect";
	  this.serviceInstaller1.DisplayName = "MelmeTro Connect";
	  this.serviceInstaller1.ServiceName = "MelmeTro Connect";

	  var osolation = Environment.OSVersion;
	  if (osolation.Version.Major >= 6)
	  {
		this.serviceInstaller1.ServicesDependedOn = new string[] { "NlaSvc" };
	  }
	  else
	  {
		this.serviceInstaller1.ServicesDependedOn = new string[] { "HTTPFilter" };
	  }
	  Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1 });
	}

	internal static bool ListContains<TList, TValue>(TList services, TValue value, int start, short end) where TList : ArrayList
	{
	  return services.Contains(value);
	}

	internal static AppDomain GetCurrentDomain(int input, short multiplier)
	{
	  return AppDomain.CurrentDomain;
	}
  }
}
