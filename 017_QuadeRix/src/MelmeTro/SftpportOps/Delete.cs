/*
 * Deletes one remote file. Exec hands the context to the shared base run, which configures the
 * SFTP client and then calls RunOperation; RunOperation connects, reads the remotefile input
 * through TrimOrEmpty and deletes that path.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.SftpportOps
{

    public class Delete : SftpOperationBase, RSBOperation {
		public Delete() {
			OperationKey = "delete";
			OperationTitle = "Delete";
		}

        // The information of this operation.
        public String Info() {
			return "<rsb:info desc='Deletes a file from the remote SFTP server.'><input name=portid desc='Port ID' required=true /><input name=remotefile      desc='The file to be deleted from the sftp server.' default=''/><output name=log# desc='The server log for the SFTP session.' /></rsb:info>";
		}

        // execute the script
        public void Exec(RSBContext context)
        {
             RunWithContext(context);
        }
        protected internal override void RunOperation()
        {
			Connect();
			// RemotePath stays on the base so the final output item names the deleted file, for
			// example "Delete log for /in/a.txt.".
			RemotePath = FileUtils.TrimOrEmpty(Context.GetInput("remotefile"));
			Client.DeleteRemote(RemotePath);
		}

        internal sealed class SessionHolder
        {
            internal AS4Client Handle;

            internal SessionHolder()
            {
            }
        }
	}
}
