/*
 * Wraps the run-tasks command as a bus operation: Info returns its description, and Exec checks
 * the license before running the tasks against the context.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;

namespace MelmeTro.SftpconnectorOps
{
	public class AppRunTasks : RSBOperation
	{
		SFTPConnector10U.RunTasksCommand  mControl = new SFTPConnector10U.RunTasksCommand();

		public string Info()
		{
			string s = mControl.DescribeRunTasks();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			// The license check comes first, so unlicensed calls stop before any task runs.
			SFTPConnector10U.LicenseManager.CheckLicense(ctx);
			mControl.ExecuteRunTasks(ctx);
		}
	}
}
