/*
 * Deletes a file or a whole directory tree through the file.service service. Exec maps the file
 * input to a path, fails if nothing exists there, and then branches on the kind that Resolve
 * reports. A file is removed directly, while a directory is first emptied by DeleteContents and
 * then removed. DeleteContents works depth first, and DeleteEntries removes and reports each
 * listed entry. Each successful removal pushes an item, so a tree deletion yields one item per
 * file and per directory. The two static helpers pass through to RSA.ExportParameters and
 * DirectoryInfo.Parent.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using shared30l;
using MelmeTro;

namespace MelmeTro.FileOps
{
	public class Delete: RSBOperation
	{
		internal RSBContext Context;

        public string Info()
        {
            string info = RandomSource.JoinParts("<rsb:info desc='Deletes a file or directory.'>", FileHelper.NamespaceXml,
                "<input name=file desc='The name of the file or directory to be deleted.' required=true/>" +
                "<output name=file desc='The name of the file or directory that got deleted.'/>" +
            "</rsb:info>", 352, 277);
            return info;
        }

        public void Exec(RSBContext ctx)
            {
            // This is stored first because DeleteContents and DeleteEntries fetch the service
            // through Context.
            Context = ctx;
            IFileManager fileService = (FileServiceRouter)ctx.GetService("file.service");
            String path;
            try
            {
                path = FileHelper.EncodeText(ctx.MapPath(ctx.GetInput("file")), FileConstants.Utf8Name);
            }
            catch (Exception ex)
            {
                throw new RSBException("file:delete", FileHelper.GetExceptionMessage(ex));
            }

            String kind = "";
            try
            {
                // The existence check and Resolve share one try, so an IOException from either is
                // reported under file:delete.
                if (!fileService.Contains(path, ""))
                    FileHelper.ThrowFileError(RandomSource.JoinParts("The specified file or directory \"", path, "\" could not be found.", 925, 1000));
                
                kind = fileService.Resolve(path, "");
            }
            catch (IOException ex)
            {
                throw new RSBException("file:delete", FileHelper.GetExceptionMessage(ex));
            }

            // A kind other than file or dir matches neither branch, so the operation ends with no
            // output and no item.
            if (StringChecks.AreEqual(kind, "file", 146, 241))
            {
                try
                {
                    fileService.RemoveFile(path, "");
                    ctx.SetOutput("file", path);
                    ctx.PushItem("File delete.", RandomSource.JoinParts("Deleted file \"", path, "\".", 629, 512));
                }
                catch (IOException)
                {
                    FileHelper.ThrowFileError(RandomSource.JoinParts( "The specified file \"", path, "\" could not be deleted.", 958, 971));
                }
            }
            else if (StringChecks.AreEqual(kind, "dir", 601, 570))
            {
                 // The contents go first and the directory itself is removed afterwards. An
                 // exception inside DeleteContents stops Exec before that removal.
                 DeleteContents(path);
                try
                {
                    fileService.RemoveFile(path, "");
                    ctx.SetOutput("file", path);
                    ctx.PushItem("Directory delete", 
                        RandomSource.JoinParts("Deleted directory \"", path, "\".", 895, 778));
                }
                catch (IOException)
                {
                    FileHelper.ThrowFileError("The specified directory \"" + path + "\" could not be deleted.");
                }
            }
        }

        private void DeleteContents(String path)
        {
            IFileManager fileService = (FileServiceRouter)this.Context.GetService("file.service");

            try
            {
                // The order matters. Files at this level go first, then the contents of each
                // subdirectory through recursion, then the subdirectories themselves. For a/x.txt
                // and a/b/y.txt, x.txt is removed first, then y.txt, then b, and Exec finally
                // removes a.
                DeleteEntries(fileService.Find(path, "*", "file"));
                FeedItemRecord[] directories = fileService.Find(path, "*", "dir");
                for (int index = 0; index < directories.Length; index++)
                {
                    DeleteContents(directories[index].Link);
                }
                // The directory list is fetched again rather than reused, so it reflects the state
                // after the recursive deletions.
                DeleteEntries(fileService.Find(path, "*", "dir"));
            }
            catch (IOException ex)
            {
                throw new RSBException("file:delete", FileHelper.GetExceptionMessage(ex));
            }
        }

        private void DeleteEntries(FeedItemRecord[] entries)
        {
            IFileManager fileService = (FileServiceRouter)Context.GetService("file.service");
            for (int index = 0; index < entries.Length; index++)
            {
                FeedItemRecord entry = entries[index];
                // isDirectory only changes the wording of the pushed message; the removal call is
                // the same for both kinds.
                bool isDirectory = StringChecks.AreEqual(entry.Author, "dir", 243, 144);
                try
                {
                    fileService.RemoveFile(entry.Link, "");
                    Context.SetOutput("file", entry.Link);
                    Context.PushItem(entry.Link, Read.JoinStrings("Deleted ", (isDirectory ? "directory " : "file \""), entry.Link, "\".", 44, 41));
                }
                catch (IOException)
                {
                    // ThrowFileError always throws, so an IOException on one entry stops the loop
                    // and leaves the remaining entries in place.
                    FileHelper.ThrowFileError(RandomSource.JoinParts("The specified directory \"", entry.Link, "\" could not be deleted.", 783, 890));
                }
            }
        }

        internal static RSAParameters ExportRsaParameters(RSA rsa, bool includePrivate, int a, int b)
        {
            return rsa.ExportParameters(includePrivate);
        }

        internal static DirectoryInfo GetParentDirectory(DirectoryInfo directory, int a, int b)
        {
            return directory.Parent;
        }
    }
}
