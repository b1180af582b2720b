using System.Collections;
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;
using MelmeTro.FtpportOps;

namespace MelmeTro.FtpportOps
{
    public class IList : FtpSessionBase, RSBOperation
    {
        /// <summary>
        /// Initializes a new instance of the IList class.
        /// </summary>
        public IList()
        {
            CommandName = "list";
			DisplayName = "List";
            UsesOwnOutput = true;
			IsListing = false;
        }

        /// <summary>
        /// <para>Returns RSBInfo consisting of input and output parameters for list operation.</para>
        /// </summary>
        public string Info()
        {
            string strInfo = "<rsb:info desc='List files and directories on the remote SFTP server.'>" +
            "<input name=portid desc='Port ID' required=true />" +
            "<input name=remotepath  desc='The path on the remote host to list.' default='' />" +
            "<input name=filter      desc='Use this attribute for filtering out the output (for example &apos;*.dat&apos; will list only the .dat files on the server).' default=''/>" +
            "<output name=name       desc='The name of the file or directory in the current entry.'/>" +
            "<output name=isdir      desc='Indicates if the current entry is a directory.'/>" +
            "<output name=size       desc='The size of the file in the current entry (in bytes).'/>" +
            "<output name=time       desc='The last modification time of the file.'/>" +
            "<output name=direntry   desc='The raw entry as it was sent from the ftp server.'/>" +
            "<output name=log#       desc='The server log for the SFTP session.' />" +
            "</rsb:info>";
            return strInfo as string;
        }

        /// <summary>
        /// Runs the operation with the given context.
        /// </summary>
        /// <param name="context">RSBContext from which input parameters are read.</param>
        public void Exec(RSBContext context)
        {
            RunSession(context);
        }

        /// <summary>
        /// Lists files and directories on the remote FTP server.
        /// </summary>
        protected internal override void RunOperation()
        {
            ConnectToServer();

            string strRemotePath = FileUtils.TrimOrEmpty(Context.GetInput("remotepath"));
            if (!string.IsNullOrEmpty(strRemotePath as string))
            {
                // SetKeyPassphrase changes the remote directory (CWD); ChangeDirectory deletes a file.
                Client.SetKeyPassphrase(strRemotePath);
            }

            string strFilter = FileUtils.TrimOrEmpty(Context.GetInput("filter"));
            Client.SetAccountPassword(strFilter);

            ListFiles();
        }

        /// <summary>
        /// Writes the listed entries as output.
        /// </summary>
        protected internal override void WriteCustomOutput()
        {
            for (int i = 0; i < FileList.CountItems(); i++)
            {
				DirectoryEntry oP = (DirectoryEntry) FileList.PeekAt(i);
				Context.SetOutput("rss:guid", oP.Guid);
				Context.SetOutput("name", oP.Name);
				Context.SetOutput("isdir", oP.IsDirectory.ToString());
				Context.SetOutput("size", oP.Size.ToString());
				Context.SetOutput("time", oP.Modified);
                Context.SetOutput("direntry", "" + oP.Guid);
                SetSslOutputs();
                ReportLogFile(DisplayName, (oP.IsDirectory ? " directory " : " file ") + oP.Name);
            }
        }
    }
}
