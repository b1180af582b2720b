/*
 * Removes a directory on the remote SFTP server: Exec hands the context to the shared base run,
 * and RunOperation connects and passes the trimmed directory input to the client's remote removal
 * call.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.SftpportOps {
    public class RemoveDirectory : SftpOperationBase, RSBOperation {
        internal sealed class PathCountHolder {
            internal QuadeRix.TypedTable<string, int> PathCounts;
        }
        public string Info()
        {
            String info = "";

            info += "<rsb:info desc='Deletes a file from the remote SFTP server.'>";
            info += "<input name=portid desc='Port ID' required=true />";
            info += "<input name=directory      desc='The specified directory to be removed on the sftp server.' required=true default=''/>";
            info += "<output name=log#          desc='The server log for the FTPS session.' />";
            info += "</rsb:info>";

            return info;
        }

        public void Exec(RSBContext context) {
            this.RunWithContext(context);
        }

        protected internal override void RunOperation() {
            this.Connect();
            // The trimmed input is also stored in RemotePath; an empty or missing directory input
            // is passed on as an empty path rather than rejected.
            this.RemotePath = FileUtils.TrimOrEmpty(Context.GetInput("directory"));
            Client.RemoveRemote(RemotePath);
        }
    }
}
