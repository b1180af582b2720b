/*
 * Wraps the set-task command as a bus operation: Info returns its description, and Exec checks the
 * license before applying the task from the context.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;

namespace MelmeTro.SftpconnectorOps
{
	public class AppSetTask : RSBOperation
	{
		SFTPConnector10U.SetTaskCommand mControl = new SFTPConnector10U.SetTaskCommand();

		public string Info()
		{
			string s = mControl.DescribeSetTask();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			// The license check runs before the command, so an unlicensed call never changes a
			// task.
			SFTPConnector10U.LicenseManager.CheckLicense(ctx);
			mControl.ExecuteSetTask(ctx);
		}
	}
}
