/*
 * Lists the entries of a remote SFTP directory. RunOperation connects, moves to the trimmed
 * remotepath input when it is non-empty, and passes the trimmed filter input, which may be empty,
 * to the client. WriteOwnOutput then writes one set of outputs for each entry in MatchedFiles.
 */
using System;
using System.Collections;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.SftpportOps {
  public class IList : SftpOperationBase, RSBOperation {
    public String Info() {
      String info = "";

      info += "<rsb:info desc='List files and directories on the remote SFTP server.'>";
      info += "<input name=portid desc='Port ID' required=true />";
      info += "<input name=remotepath  desc='The path on the remote host to list.' default='' />";
      info += "<input name=filter      desc='Use this attribute for filtering out the output (for example &apos;*.dat&apos; will list only the .dat files on the server).' default=''/>";
      info += "<output name=name       desc='The name of the file or directory in the current entry.'/>";
      info += "<output name=isdir      desc='Indicates if the current entry is a directory.'/>";
      info += "<output name=size       desc='The size of the file in the current entry (in bytes).'/>";
      info += "<output name=time       desc='The last modification time of the file.'/>";
      info += "<output name=direntry   desc='The raw entry as it was sent from the ftp server.'/>";
      info += "<output name=log#       desc='The server log for the SFTP session.' />";
      info += "</rsb:info>";
      return info;
    }

    public IList() : base() {
      this.OperationKey = "list";
      this.OperationTitle = "List";
      this.UseOwnOutput = true;
      this.IsListing = false;
    }

    public void Exec(RSBContext context) {
      this.RunWithContext(context);
    }

    protected internal override void RunOperation() {
      this.Connect();
      // An empty or missing remotepath leaves the session in its current working directory.
      string object1 = FileUtils.TrimOrEmpty(Context.GetInput("remotepath"));
      if (!FileUtils.IsNullOrEmpty(object1)) {
        this.Client.SetWorkingPath(object1);
      }
      string str1 = FileUtils.TrimOrEmpty(Context.GetInput("filter"));
      this.Client.On(str1);
      this.Client.by();
    }

    protected internal override void WriteOwnOutput() {
      // The outputs reuse the generic CacheRecord fields: IsDirty becomes isdir, Timestamp becomes
      // size, Label becomes time, and Key fills both rss:guid and direntry. Each entry also gets a
      // file-log line naming it as a directory or a file.
      for (int i = 0; i < this.MatchedFiles.CountItems(); ++i) {
        CacheRecord t1 = (CacheRecord)this.MatchedFiles.PeekAt(i);
        Context.SetOutput("rss:guid", (t1).Key);
        Context.SetOutput("name", ((CacheRecord)t1).Value);
        Context.SetOutput("isdir", "" + (t1).IsDirty);
        Context.SetOutput("size", "" + ((CacheRecord)t1).Timestamp);
        Context.SetOutput("time", ((CacheRecord)t1).Label);
        Context.SetOutput("direntry", "" + (t1).Key);
        this.PushFileLog(this.OperationTitle, "" + ((t1).IsDirty ? " directory " : " file ") + ((CacheRecord)t1).Value);
      }
    }
  }
}
