/*
 * Handles an HTTP multipart upload: it saves each requested file field to disk or returns its
 * contents as base64 output. Exec reads the per-field inputs into two tables keyed by field name,
 * holding the target path and filename, plus the allowed and blocked extension lists. ReceiveFiles
 * then reads the request body either into memory or, for large or unknown lengths when a temp path
 * is given, into a spooled temp file. It checks every matching part's name against the extension
 * lists before writing anything, and only then saves or outputs each part. Any failure in Exec
 * surfaces as a WrappedBusException that carries just the message.
 */
namespace MelmeTro.HttpOps
{
	using HttpOpsl;
	using MelmeTro;
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Resources;
	using System.Security.Cryptography.X509Certificates;
	using System.Web;
	using System.Windows.Forms;

	public class Receive : RSBOperation
	{
		/// <summary>
		/// Returns the operation's descriptor XML, which lists its inputs and outputs.
		/// </summary>
		public String Info()
		{
			return String.Concat("<rsb:info desc='Receive files included in the HTTP request. The file content is sent using the input type=file element and encoded as multipart form data.'>", HttpOptionNames.GetNamespace("http"), "<input name='inputname#' desc='The name of the file input tag.' required='true'/><input name='path#' desc='Save received data to the path.'/><input name='filename#' desc='The name of the received file.'/><input name='allowedextensions' desc='Specifies the types of files that the server accepts. To specify more than one value, separate the values with a comma (e.g., .gif, .jpg, .png, .doc).'/><input name='blockedextensions' desc='Specifies the types of files that the server unaccepts. To specify more than one value, separate the values with a comma (e.g., .gif, .jpg, .png, .doc).'/><input name='temppath' desc='Specifies the temp path to avoid load data into memory.'/><output name='filename#' desc='The name of the received file.'/><output name='filedata#' desc='The data of the received file.  This parameter will output if the path parameter is not specified.'/></rsb:info>");
		}

        public void Exec(RSBContext ctx)
        {
            HttpRequest request = ((HttpRequest) OAuthValidator.GetHttpService(ctx).GetRequest());

            // Both tables are keyed by the input field name. A missing path or filename is stored
            // as an empty string, so that a field counts as requested even with no options.
            PropertyTable files = new PropertyTable();
            PropertyTable fileNames = new PropertyTable();
            
            for (int i = 0; i < ctx.GetInputCount("inputname"); i++ )
            {
                String name = ctx.GetInput("inputname", i);
                String path = ctx.GetInput("path", i);
                String fname = ctx.GetInput("filename", i);
                
                // An empty input name is skipped, so its path and filename entries at the same
                // index are ignored.
                if (!OAuthValidator.IsNullOrEmpty(name))
                {
                    if (path != null)
                    {
                        files.Set(name, path);
                    }
                    else
                    {
                        files.Set(name, "");
                    }

                    if (fname != null)
                    {
                        fileNames.Set(name, fname);
                    }
                    else
                    {
                        fileNames.Set(name, "");
                    }
                }                
            }

            // Uses allowedextensions when it is set and falls back to the accept input otherwise.
            // Both lists are comma-separated.
            String[] accepts = OAuthValidator.SplitItems(OAuthValidator.DefaultIfEmpty(ctx.GetInput("allowedextensions"), ctx.GetInput("accept")), true, ',');
            String[] unaccepts = OAuthValidator.SplitItems(ctx.GetInput("blockedextensions"), true, ',');

            String tempPath = ctx.GetInput("temppath");

			try
			{
                ReceiveFiles(ctx, files, fileNames, accepts, unaccepts, tempPath, request);
            }
			catch (System.Exception e)
			{
				// Drops the original exception and keeps only its message.
				throw new WrappedBusException(e.Message);
			}
        }

        protected internal void ReceiveFiles(RSBContext ctx, PropertyTable files, PropertyTable fileNames, String[] accepts, String[] unaccepts, String tempPath, System.Web.HttpRequest request)
        {
            FileReference memFile = null;
            try
            {
                bool useStreamInput = false;
                int length = request.ContentLength;
                // When the body is larger than 100 MB, or its length is unknown (negative), and
                // temppath is set, the body is written to a temp file instead of being held in
                // memory. Without temppath, even a large body is buffered in memory.
                int limit = 100 * 1024 * 1024; //100M memory

                if (!OAuthValidator.IsNullOrEmpty(tempPath) &&
                    (length > limit || length < 0))
                {
                    useStreamInput = true;
                    memFile = FileReference.Create(tempPath);

                    QuadeRix.StreamWrapper outStream = new QuadeRix.FileWriteStream(memFile.GetFullPath());
                    try
                    {
                        OAuthValidator.CopyStream(request.InputStream, (Stream)outStream, false);
                    }
                    finally
                    {
                        outStream.Flush();
                        ((Stream)outStream).Close();
                    }
                }

                // Only a blocked ".exe" (matched case-insensitively) adds a content signature.
                // These are the leading bytes 'M','Z', and they are checked against each part's
                // data later.
                ObjectList sigs = new ObjectList();
                if (unaccepts != null)
                {
                    for (int i = 0; i < unaccepts.Length; i++)
                    {
                        if (OAuthValidator.EqualsNoCase(unaccepts[i], ".exe"))
                        {
                            byte[] exeHeader = new byte[] { 77, 90 }; //MZ
                            sigs.Add(exeHeader);
                        }
                    }
                }

                CertificateCollection reqParts = null;
                // Both branches pass the request's Content-Type as a header line so that the
                // multipart boundary can be found.
                if (useStreamInput)
                {
                    reqParts = CertificateLoader.LoadFromFile(memFile.GetPath(),
                        "Content-Type: " + request.Headers.Get("Content-Type"), "UTF-8", tempPath);
                }
                else
                {
                    QuadeRix.MemoryBufferStream streamData = new QuadeRix.MemoryBufferStream();
                    OAuthValidator.CopyStream(request.InputStream, (Stream)streamData, false);
                    reqParts = CertificateLoader.LoadFromBytes(streamData.ToArray2(),
                            "Content-Type: " + request.Headers.Get("Content-Type"), "UTF-8");
                }

                CertificateInfo[] parts = reqParts.A();

                // The first pass checks every requested part's name before any part is saved. One
                // rejected name therefore aborts the whole upload before any file is written.
                if ((accepts != null && accepts.Length > 0) ||
                    (unaccepts != null && unaccepts.Length > 0))
                {
                    //check the files in advance.
                    for (int i = 0; i < parts.Length; i++)
                    {
                        CertificateInfo part = parts[i];
                        if (!files.ContainsKey(part.GetFieldName()))
                        {
                            continue;
                        }

                        // The configured filename wins. The name sent by the client is used only
                        // when none was configured, and a part that has neither is skipped.
                        String filename = (String)fileNames.Get(part.GetFieldName());
                        if (OAuthValidator.IsNullOrEmpty(filename))
                        {
                            filename = OAuthValidator.GetClientFileName(ctx, part.GetFileName());
                        }

                        if (OAuthValidator.IsNullOrEmpty(filename))
                        {
                            continue;
                        }

                        bool accepted = true;
                        // A blocked suffix rejects the file even if it is also in the allowed
                        // list. For example, "a.EXE" is lowercased to "a.exe" and fails on ".exe".
                        if (unaccepts != null && unaccepts.Length > 0)
                        {
                            accepted = true;
                            for (int j = 0; accepted && j < unaccepts.Length; j++)
                            {
                                accepted = !OAuthValidator.ToLowerInvariant(filename).EndsWith(OAuthValidator.ToLowerInvariant(unaccepts[j]));
                            }
                        }

                        // With an allowed list, the name must end with at least one entry. For
                        // example, "Photo.JPG" passes for ".jpg,.png".
                        if (accepted && accepts != null && accepts.Length > 0)
                        {
                            accepted = false;
                            for (int j = 0; !accepted && j < accepts.Length; j++)
                            {
                                accepted = OAuthValidator.ToLowerInvariant(filename).EndsWith(OAuthValidator.ToLowerInvariant(accepts[j]));
                            }
                        }

                        if (!accepted)
                        {
                            throw new WrappedBusException("The file \"" + filename + "\" is not accepted.  Please remove it and upload all rest files again.");
                        }
                    }
                }

                // The second pass saves or outputs each part. The output index is the part's
                // position in the body, not the index of the input.
                for (int i = 0; i < parts.Length; i++)
                {
                    CertificateInfo part = parts[i];
                    if (!files.ContainsKey(part.GetFieldName()))
                    {
                        continue;
                    }

                    String path = (String)files.Get(part.GetFieldName());
                    String filename = (String)fileNames.Get(part.GetFieldName());
                    // Marks names that came from the client, so that CombineTargetPath checks them
                    // against the target directory.
                    bool nameFromRequest = false;
                    if (OAuthValidator.IsNullOrEmpty(filename))
                    {
                        filename = OAuthValidator.GetClientFileName(ctx, part.GetFileName());
                        nameFromRequest = true;
                    }

                    if (OAuthValidator.IsNullOrEmpty(filename))
                    {
                        continue;
                    }

                    ctx.SetOutput("filedata", "");

                    //verify content.
                    if (!useStreamInput)
                    {
                        // The content-signature check runs only for in-memory parts. Spooled parts
                        // are moved or read without it.
                        Byte[] value = part.GetData();
                        for (int j = 0; j < sigs.GetCount(); j++)
                        {
                            byte[] flag = ((byte[])sigs.GetItem(j));
                            if (value.Length >= flag.Length)
                            {
                                bool found = true;
                                for (int k = 0; found && k < flag.Length; k++)
                                {
                                    found = value[k] == flag[k];
                                }

                                if (found)
                                {
                                    throw new WrappedBusException("The file \"" + filename + "\" is not accepted.  Please remove it and upload all rest files again.");
                                }
                            }
                        }

                        // A non-empty path writes the data to a file. Otherwise the data goes into
                        // filedata as base64.
                        if (!OAuthValidator.IsNullOrEmpty(path))
                        {
                            OAuthValidator.WriteStreamToFile(ctx, value, CombineTargetPath(path, filename, nameFromRequest));
                        }
                        else
                        {
                            ctx.SetOutput("filedata", OAuthValidator.ToBase64(value), i);
                        }
                    }
                    else
                    {
                        if (!OAuthValidator.IsNullOrEmpty(path))
                        {
                            String filePath = CombineTargetPath(path, filename, nameFromRequest);
                            // Any existing file at the target is deleted first, so that the move
                            // of the part's temp file can take its place.
                            OAuthValidator.DeleteFile(filePath);
                            OAuthValidator.MoveFile(part.GetFilePath(), filePath);
                        }
                        else
                        {
                            // The part's temp file is deleted once it has been read, because its
                            // contents now live in the output.
                            ctx.SetOutput("filedata", OAuthValidator.ReadFileBase64(part.GetFilePath()), i);
                            
                            OAuthValidator.DeleteFile(part.GetFilePath());
                        }
                    }

                    // Reports each saved or output file as output and as a pushed item.
                    ctx.SetOutput("filename", filename);
                    ctx.PushItem("Received " + filename, (string)null);
                }
            }
            finally
            {
                // Runs even when parsing or a check throws, so the spooled body is always
                // deleted.
                if (memFile != null)
                {
                    // Runs even when parsing or a check throws, so the spooled body is always
                    // removed.
                    memFile.TryDelete();
                }
            }
        }

        /// <summary>
        /// Builds the target file path from the directory and the filename.
        /// </summary>
        private static String CombineTargetPath(String path, String filename, bool nameFromRequest)
        {
            String filePath = OAuthValidator.CombinePath(path, filename);
            if (nameFromRequest)
            {
                String baseDir = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    throw new WrappedBusException("The file \"" + filename + "\" is not accepted.  Please remove it and upload all rest files again.");
                }
            }
            return filePath;
        }
	}
}
