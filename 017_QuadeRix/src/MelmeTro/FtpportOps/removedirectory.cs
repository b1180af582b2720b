/*
 * Exposes an RSB operation that reads a required directory input, connects through the shared FTP
 * session base and hands the trimmed path to the client's RemoveFile call. Exec forwards the
 * context to RunSession.
 */
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.FtpportOps
{
    public class RemoveDirectory : FtpSessionBase, RSBOperation
    {
        public string Info()
        {
			string strInfo = "<rsb:info desc='Deletes a file from the remote SFTP server.'>" +
            "<input name=portid desc='Port ID' required=true />" +
            "<input name=directory      desc='The specified directory to be removed on the sftp server.' required=true default=''/>" +
            "<output name=log#          desc='The server log for the FTPS session.' />" +
            "</rsb:info>";
			return strInfo as string;
        }

        public void Exec(RSBContext context)
        {
            RunSession(context);
        }

        /// <summary>
        /// Removes a directory on the remote FTP server.
        /// </summary>
        protected internal override void RunOperation()
        {
            ConnectToServer();

            // A missing or blank input becomes an empty string rather than null, and the path is
            // stored in the base-class RemoteFile field before the client call.
            RemoteFile = FileUtils.TrimOrEmpty(Context.GetInput("directory"));
            Client.RemoveFile(RemoteFile);
        }
    }
}
