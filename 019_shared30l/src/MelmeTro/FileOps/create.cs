/*
 * Writes text to a file through the file.service service. Exec maps and re-encodes the file input
 * and checks the name part. It then encodes the data input with the requested encoding and opens
 * the file with a mode string built from the mode and force inputs. It writes the bytes and pushes
 * one item with the path and the current time. Errors from mapping and I/O become RSBExceptions.
 * GetWordSizeOrLastError returns the last Win32 error when the XOR of its two arguments is 71, and
 * IntPtr.Size otherwise.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using shared30l;
using MelmeTro;
using MelmeTro.FeedOps.Union;

namespace MelmeTro.FileOps
{
	public class Create: RSBOperation
	{
		public Create(){}

		private bool force = false;

		public string Info()
		{
			string info = Read.JoinStrings("<rsb:info desc='Creates a text file, and optionally writes to it.'>", FileHelper.NamespaceXml, FileHelper.ForceInputXml,
				"<input name=file desc='The name of the file to be created.' required=true/>" +
                "<input name=data desc='The data to be written in the file.' default=''/>"+
                "<input name=mode desc='The mode of writing - append or truncate.' values='truncate,append' default='truncate'/>" +
                "<input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' />" +
                "<output name=file desc='The full path of the file created.'/>" +
                "<output name=cdate desc='The creation date of the file.'/>" +
            "</rsb:info>", 352, 357);
			return info;
		}

		public void Exec(RSBContext ctx)
        {
            String filePath;
            try
            {
                // The mapped path is encoded to bytes and decoded back with UTF-8 by EncodeText.
                // Any exception from the lookup, mapping or encoding is rethrown under
                // file:create.
                filePath = FileHelper.EncodeText(ctx.MapPath(ctx.GetInput("file")), FileConstants.Utf8Name);
            }
            catch (Exception ex)
            {
                throw new RSBException("file:create", FileHelper.GetExceptionMessage(ex));
            }

            RSBFileService fileService = (FileServiceRouter)ctx.GetService("file.service");

            String fileName;
            try
            {
                // The name part returned here is checked below: null, empty or "." each end the
                // operation with an RSBException.
                fileName = fileService.GetFileName(filePath);
            }
            catch (IOException ex)
            {
                throw new RSBException("file:create", FileHelper.GetExceptionMessage(ex));
            }

            // The result is stored in the force field, so it also decides whether "f" is added to
            // the open mode below.
            force = LocalAddressHelper.IsRootedPath(ctx.GetInput("force"), 925, 920);
            if (fileName == null || StringChecks.AreEqual(fileName, "", 146, 241) || StringChecks.AreEqual(fileName, ".", 629, 534))
                FileHelper.ThrowFileError(RandomSource.JoinParts("The file name specified \"", fileName, "\" is not a valid file name.", 958, 971));
            String       data   = ctx.GetInput("data");
            String       mode   = ctx.GetInput("mode");
            String       encoding = PrefixedEntry.ToUpperKey(ctx.GetInput("encoding"), 601, 637);

            // A missing mode becomes empty, which matches neither truncate nor append, so both
            // flags stay false.
            if (mode == null)
                mode = "";

            bool truncate = false;
            if (StringChecks.AreEqual(mode, "truncate", 895, 796))
                truncate = true;
            bool append = (StringChecks.AreEqual(mode, "append", 243, 144));

            // The mode string grows by suffixes. For example, mode append with force true gives
            // WriteMode, then "+", then "f". Truncate adds nothing to the string and is passed to
            // OpenWrite as its own flag.
            String openMode = FileConstants.WriteMode;

            if (append)
                openMode = CryptoParameters.ConcatStrings(openMode, "+", 44, 51);
            
            if (this.force) 
                openMode =  CryptoParameters.ConcatStrings(openMode, "f", 783, 784);

            try
            {
                // The encoding name was upper-cased above. The whole text is converted before the
                // file is opened, so a failure here happens before OpenWrite is called.
                byte[] bytes = TextComparer.GetBytes(Cookie.GetEncoding(encoding, 212, 178), data, 22, 17);
                ByteStream stream;
                // The returned stream is cast to ByteStream and closed right after the single
                // write.
                stream = (ByteStream)fileService.OpenWrite(filePath, openMode, truncate);
                stream.WriteBytes(bytes);
                stream.Close();
            }
            catch (IOException ex)
            {
                // Only IOException is turned into a file error message here; other exceptions
                // propagate unchanged.
                String message = FileHelper.GetExceptionMessage(ex);
                FileHelper.ThrowFileError(MetadataSection.ConcatStrings(
                    new string[]{"Unable to write data to \"", filePath, "\". Error: ", message, "."}, 951, 986));
            }
            // cdate is the time at which this output is set, not a time read from the file. The
            // pushed message reads the clock again.
            ctx.SetOutput("file", filePath);
            ctx.SetOutput("cdate", FileHelper.FormatCurrentTime());
            ctx.PushItem("File creation.", string.Concat("File \"", filePath, "\" was created on ", FileHelper.FormatCurrentTime(), "."));
        }

        internal static int GetWordSizeOrLastError(int a, int b)
        {
            if ((b ^ a) == 71)
                return Marshal.GetLastWin32Error();
            return IntPtr.Size;
        }
	}
}
