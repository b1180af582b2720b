/*
 * Creates a directory on the remote SFTP server: Exec hands the context to the shared base run,
 * and RunOperation connects and sends the trimmed directory input to the client.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.SftpportOps {
    public class MakeDirectory : SftpOperationBase, RSBOperation {

        protected internal override void RunOperation() {
            this.Connect();
            // The input is only trimmed, not checked, so an empty directory input is sent on as an
            // empty path.
            this.RemotePath = FileUtils.TrimOrEmpty(Context.GetInput("directory"));
            Client.Re(RemotePath);
        }

        public void Exec(RSBContext context) {
            this.RunWithContext(context);
        }

        public string Info() {
            String info = "";

            info += "<rsb:info desc='Deletes a file from the remote SFTP server.'>";
            info += "<input name=portid desc='Port ID' required=true />";
            info += "<input name=directory      desc='The specified directory to be created on the sftp server.' required=true default=''/>";
            info += "<output name=log#          desc='The server log for the FTPS session.' />";
            info += "</rsb:info>";
            return info;
        }
    }
}
