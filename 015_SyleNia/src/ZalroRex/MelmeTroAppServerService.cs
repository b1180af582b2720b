/*
 * Runs the web server as a Windows service. On start it checks the RunAsService setting and makes
 * sure SYSTEM has allow access to the folder that holds the listener assembly. It then replaces
 * any earlier worker with a new ListenerHub, hooks its Started and Stopped events to trace
 * messages, and calls TryStart. Failure at either gate logs an error and stops the service. OnStop
 * asks the worker to stop if one exists.
 */
using System;
using System.ServiceProcess;
using System.Security;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;

using SyleNia;

namespace ZalroRex
{
  internal sealed class MelmeTroAppServerService : ServiceBase
  {
	private IStreamEvents _worker;

	protected override void OnStart(string[] args)
	{
	  base.OnStart(args);

	  // Registered before the checks run, so exceptions thrown later in the process reach
	  // LogError.
	  AppDomain.CurrentDomain.UnhandledException += 
		new UnhandledExceptionEventHandler(UnhandledException);

	  bool runAsService = new XmlConfig().RunAsService;
	  if (!runAsService)
	  {
		LogError("MelmeTro Connect - the service could not be started, the RunAsService config is false.", null);
		this.Stop();
		return;
	  }

	  var pathStr = Path.GetDirectoryName(typeof(FenreNix.DefaultListener).Assembly.Location);
	  var fullPath = new DirectoryInfo(pathStr);
	  var dsc = fullPath.GetAccessControl();
	  var isAuthSet = true;
	  // Scans explicit and inherited rules as NTAccount names. A match needs SYSTEM, Allow, and
	  // rights whose enum text is FullControl or begins with "Write, ReadAndExecute". Finding a
	  // match clears isAuthSet, and a true value means the rule still has to be added.
	  foreach (FileSystemAccessRule authRule in dsc.GetAccessRules(true, true, typeof(NTAccount)))
	  {
		if (authRule.IdentityReference.Value.Equals(@"NT AUTHORITY\SYSTEM")
		   && authRule.AccessControlType == AccessControlType.Allow
		   && (authRule.FileSystemRights.ToString() == "FullControl" 
			   || authRule.FileSystemRights.ToString().StartsWith("Write, ReadAndExecute")))
		{
		  isAuthSet = false;
		  break;
		}
	  }
	  if (isAuthSet)
	  {
		//system does not have authority, set it
		dsc.SetAccessRule(
		  new FileSystemAccessRule("SYSTEM", 
			FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
               FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes |
               FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions, AccessControlType.Allow));
		// SetAccessRule replaces SYSTEM's existing allow rules in the descriptor, and the change
		// takes effect only once it is written back to the directory.
		fullPath.SetAccessControl(dsc);
	  }

	  // Handlers are detached from a previous worker before it is replaced, so a repeated OnStart
	  // on this instance does not leave the old worker calling into the service.
	  if (_worker != null)
	  {
		_worker.Started -= new EventHandler<EventArgs>(OnWorkerStarted);
		_worker.Stopped -= new EventHandler<EventArgs>(OnWorkerStopped);
	  }

	  _worker = new ListenerHub();
	  _worker.Started += new EventHandler<EventArgs>(OnWorkerStarted);
	  _worker.Stopped += new EventHandler<EventArgs>(OnWorkerStopped);

	  bool ret = _worker.TryStart();
	  if (!ret)
	  {
		LogError("MelmeTro Connect - the service could not be started.", null);
		this.Stop();
	  }
	}

	void OnWorkerStarted(object sender, EventArgs e)
	{
	  TraceHelper.ApplyFileAction("Web server started.", 562, 540);
	}

	void OnWorkerStopped(object sender, EventArgs e)
	{
	  TraceHelper.ApplyFileAction("Web server stopped.", 919, 953);
	}

	void UnhandledException(object sender, UnhandledExceptionEventArgs args)
	{
	  LogError("An Unhandled Exception has been detected.", (Exception)args.ExceptionObject);
	}

	/// <summary>
	/// Only a worker that OnStart created is stopped; if start was refused before that point,
	/// _worker can be null.
	/// </summary>
	protected override void OnStop()
	{
	  base.OnStop();
	  if (_worker != null)
	  {
		_worker.TryStop();
	  }
	}

	private string GetSvcLogFile()
	{
	  var logFile = RandomHelper.CombinePaths(EncryptedKeyReader.CreateTempFilePath('\u00C8', '\u00AC'), "MelmeTro ConnectSvcLog.log", 562, '\u023E');
	  return logFile;
	}

	private void InitializeComponent()
	{
	  this.ServiceName = "MelmeTro Connect";
	  Cookie.ConfigureService(this, true, 582, 586);
	  CompositeSerializer.ConfigureServiceOptions(this, false, 797, 867);
	  this.AutoLog = true;
	  this.CanShutdown = true;
	}

	public void LogError( string message, Exception e )
	{
	  gh.M(message, e, 701, 735);
	}

	/// <summary>
	/// Ignores key and seed; the password is assigned only when it is a string, otherwise the
	/// installer receives null.
	/// </summary>
	internal static void SetPassword<TInstaller, TPassword>(TInstaller installer, TPassword password, char key, int seed)
	  where TInstaller : ServiceProcessInstaller
	  where TPassword : class
	{
	  installer.Password = password as string;
	}

	internal static string ToDateString(ref DateTime date, char key, short seed)
	{
	  return date.ToShortDateString();
	}

	internal static void ShowControl<TControl>(TControl control, char key, short seed) where TControl : System.Windows.Forms.Control
	{
	  control.Show();
	}
  }
}
