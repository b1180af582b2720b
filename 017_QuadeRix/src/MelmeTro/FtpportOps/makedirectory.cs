/*
 * Exposes an RSB operation that reads a required directory input, connects through the shared FTP
 * session base and passes the trimmed path to the client's Rename call. Exec only forwards the
 * context to RunSession; RunOperation holds the steps.
 */
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.FtpportOps
{
    public class MakeDirectory : FtpSessionBase, RSBOperation
    {
        internal sealed class OperationState {
            internal QuadeRix.RfcConnection2 Connection;
            internal QuadeRix.IConnectionPayloadSink Progress;
        }
        public string Info()
        {
			string strInfo = "<rsb:info desc='Deletes a file from the remote SFTP server.'>" +
            "<input name=portid desc='Port ID' required=true />" +
            "<input name=directory      desc='The specified directory to be created on the sftp server.' required=true default=''/>" +
            "<output name=log#          desc='The server log for the FTPS session.' />" +
            "</rsb:info>";
			return strInfo as string;
        }

        public void Exec(RSBContext context)
        {
            RunSession(context);
        }

        protected internal override void RunOperation()
        {
            ConnectToServer();

            // ConnectToServer has already run, so Client is set up; a missing input becomes an
            // empty string and is kept in the base-class RemoteFile field.
            RemoteFile = FileUtils.TrimOrEmpty(Context.GetInput("directory"));
            Client.Rename(RemoteFile);
        }
    }
}
