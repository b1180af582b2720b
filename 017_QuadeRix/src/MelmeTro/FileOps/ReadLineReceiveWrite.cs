/*
 * Three pipeline operations move file data through the file service the context returns under
 * "file.service". ReadLine splits a file into items by a separator. Receive stores either the HTTP
 * request body or a form field at a path. Write encodes a string and writes it with a mode built
 * from its inputs. Each Exec reads named inputs from the RSBContext, sets outputs and then calls
 * PushItem, so the outputs set just before a push are the ones that item carries. Failures surface
 * as RSBException; ReadLine and Write also wrap errors from mapping the path.
 */
using System;
using System.IO;
using System.Text;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FileOps
{
	public class ReadLine : RSBOperation
	{
		/// <summary>
		/// Returns the operation's descriptor (namespace, inputs, outputs) as markup text; none of
		/// the shown Exec methods read it.
		/// </summary>
		public string Info()
		{
			return "<rsb:info desc='Reads a text file and pushes the data out.'><ns prefix='file' name='http://www.vendor.example/ns?FileOps/2.0'/><input name=file desc='The name of the file to read.' required=true/><input name=separator desc='The separator of the file' default='\n' /><input name=encoding desc='The encoding of the file.' default='UTF-8' /><output name=line desc='The line number of the file.'/><output name=data desc='The file data.'/></rsb:info>";
		}

		/// <summary>
		/// Reads the file one byte at a time into a growing buffer. Whenever the buffer ends with
		/// the separator's bytes, it pushes the bytes before the separator as one item with a
		/// 1-based line number and starts a new buffer. Whatever is left at end of file is pushed
		/// as a last item, so a file ending in the separator yields a final item with empty data.
		/// </summary>
		public void Exec(RSBContext context)
		{
			RoutingFileService rsbFileService = (RoutingFileService)context.GetService("file.service");
			string fullPath;
			try
			{
				// The mapped path goes through ReencodeText with "utf-8" before use; any exception
				// here is rethrown as RSBException under file:readLine.
				fullPath = FileHelper.ReencodeText(context.MapPath(context.GetInput("file")), "utf-8");
			}
			catch (Exception value)
			{
				throw new RSBException("file:readLine", FileHelper.GetErrorMessage(value));
			}
			string fileName = string.Empty;
			InputStream fileStream = null;
			// These defaults are replaced by the inputs inside the try block; only IOException
			// from that block is mapped to file:read.
			string input = "\n";
			string typeFromName = "";
			try
			{
				fileName = ((IFileService)rsbFileService).GetFileName(fullPath);
				fileStream = (InputStream)((IFileService)rsbFileService).Open(fullPath, "r", false);
				input = context.GetInput("separator");
				typeFromName = EnumParser.Parse<string>(context.GetInput("encoding"), 736, 745);
				int num = 1;
				byte[] array = new byte[1];
				byte[] array2 = new byte[0];
				// Read returns -1 at end of stream. Each pass adds exactly one byte, so the
				// separator test runs after every byte and a match can only sit at the very end of
				// the buffer.
				while (fileStream.Read(array) != -1)
				{
					array2 = Concat(array2, array);
					int num2 = LastIndexOf(array2, input);
					if (num2 != -1)
					{
						// Left drops the separator itself. The line bytes are decoded with the
						// chosen encoding, while the separator was matched using the encoding
						// looked up for "UTF-8".
						context.SetOutput("data", FileHelper.DecodeBytes(Left(array2, num2), typeFromName));
						context.SetOutput("line", num.ToString());
						context.PushItem("File read.", "File data for " + fileName);
						array2 = new byte[0];
						num++;
					}
				}
				fileStream.Close();
				// Example: "a\nb" with separator "\n" pushes (1, "a") inside the loop and (2, "b")
				// here, because num was already incremented after the first match.
				context.SetOutput("data", FileHelper.DecodeBytes(array2, typeFromName));
				context.SetOutput("line", num.ToString());
				context.PushItem("File read.", "File data for " + fileName);
			}
			catch (IOException value2)
			{
				throw new RSBException("file:read", FileHelper.GetErrorMessage(value2));
			}
		}

		/// <summary>
		/// Despite its name, this only tests whether source ends with the separator's bytes,
		/// comparing both from their last byte backward. It returns the index where that suffix
		/// starts, or -1. Example: source "ab\n", separator "\n": separator index 0 matches source
		/// index 2, num becomes -1 and num2 becomes 1, so 2 is returned. An empty separator returns
		/// source.Length, which makes every byte end an item.
		/// </summary>
		private int LastIndexOf(byte[] source, string text)
		{
			Encoding encoding = MelmeTro.FeedOps.Sql.GetTextEncoding<string>("UTF-8", '\u020A', 589) as Encoding;
			byte[] bytes = PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(encoding, text, 70, '\u0003');
			// The separator is encoded again on every call, which means once per byte read by
			// Exec.
			int num = checked(bytes.Length - 1);
			int num2 = checked(source.Length - 1);
			checked
			{
				while (true)
				{
					if (num >= 0 && num2 >= 0)
					{
						if (bytes[num] != source[num2])
						{
							return -1;
						}
						num--;
						num2--;
						continue;
					}
					if (num == -1)
					{
						return num2 + 1;
					}
					// The source ran out while separator bytes were still left to compare, so
					// source is shorter than the separator and there is no match.
					if (num2 == -1)
					{
						return -1;
					}
					break;
				}
				return -1;
			}
		}

		/// <summary>
		/// Returns a new array holding source followed by target and leaves both inputs unchanged.
		/// With ReadLine's one-byte target, each call copies the whole current buffer, so the work
		/// grows with the line length.
		/// </summary>
		private byte[] Concat(byte[] source, byte[] target)
		{
			checked
			{
				byte[] array = new byte[unchecked(source.Length + target.Length)];
				int num = 0;
				while (num < source.Length)
				{
					array[num] = source[num];
					num = unchecked(num + 1);
				}
				int num2 = 0;
				while (num < array.Length)
				{
					array[num] = target[num2];
					num = unchecked(num + 1);
					num2 = unchecked(num2 + 1);
				}
				return array;
			}
		}

		/// <summary>
		/// Copies the first total bytes. In ReadLine, total comes from LastIndexOf and is never
		/// larger than bytes.Length.
		/// </summary>
		private byte[] Left(byte[] bytes, int total)
		{
			byte[] array = new byte[total];
			for (int i = 0; i < array.Length; i = unchecked(i + 1))
			{
				array[i] = bytes[i];
			}
			return array;
		}
	}
}
namespace MelmeTro.FileOps
{
	public class Receive : RSBOperation
	{
		/// <summary>The hash of a byte range; the last two arguments are not used.</summary>
		internal static byte[] ComputeHashOf<T0>(T0 hash, byte[] data, int offset, int count, char check1, char check2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(data, offset, count);
		}

		public string Info()
		{
			return "<rsb:info desc='Receives a file from the request.'><ns prefix='file' name='http://www.vendor.example/ns?FileOps/2.0'/><input name='File' desc='The name of the file being received.' required='true' /><input name='Data' desc='The file contents.  This input must be the last field in the form.' /><input name='Encoding' desc='The transfer encoding of the data.' values='None,Base64' /><input name='ReadFromRequest' desc='When set to true, the file contents will be read directly from the body contents of the HTTP Post.' values='true,false' def='false'/><output name='File' desc='The full path of the file written.'/></rsb:info>";
		}

		/// <summary>
		/// Writes the target file in one of two ways. If ReadFromRequest equals "true" (compared
		/// through EqualsIgnoreCase), it streams the request body. Otherwise it uses the data
		/// input, which must be non-empty and is replaced by RsbUtilities.ConvertBytes output when
		/// encoding is base64. The path is mapped but, unlike in ReadLine and Write, not passed
		/// through ReencodeText.
		/// </summary>
		public void Exec(RSBContext context)
		{
			RoutingFileService rSBFileService = (RoutingFileService)context.GetService("file.service");
			string text = context.MapPath(context.GetInput("File"));
			InputStream stream = null;
			try
			{
				IFileAccessor accessor = (IFileAccessor)ContextFactory.CreateWrapper();
				IFileInfoReader request = (IFileInfoReader)accessor.CreateRequest();
				string readFromRequest = context.GetInput("ReadFromRequest");
				if (readFromRequest != null && TextCodec.EqualsIgnoreCase(readFromRequest, "true"))
				{
					InputStream inputStream = (InputStream)request.GetBrowser();
					stream = (InputStream)((RSBFileService)rSBFileService).OpenWrite(text, "w", true);
					// Copies in 64 KB chunks; the loop stops when Read returns 0 or less, and only
					// count bytes of each chunk are written.
					byte[] array = new byte[65536];
					int count;
					while ((count = inputStream.Read(array, 0, array.Length)) > 0)
					{
						stream.Write(array, 0, count);
					}
				}
				else
				{
					string input = context.GetInput("data");
					if (input == null || input.Length == 0)
					{
						throw new RSBException("file:Receive", "File contents must be specified.");
					}
					byte[] bytes = PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(StringLiteral.GetEncoding('\u0144', 272), input, 525, '\u0248');
					string input2 = context.GetInput("encoding");
					if (input2 != null && TextCodec.EqualsIgnoreCase(input2, "base64"))
					{
						bytes = RsbUtilities.ConvertBytes(bytes);
					}
					stream = (InputStream)((RSBFileService)rSBFileService).OpenWrite(text, "w", true);
					stream.Write(bytes, 0, bytes.Length);
				}
				// The output is the mapped path and is set only after the chosen branch has
				// written without throwing.
				context.SetOutput("file", text);
				context.PushItem("Receive file.", "File \"" + text + "\" was uploaded.");
			}
			catch (IOException ex)
			{
				throw new RSBException("file:Receive", "Unable to write data to \"" + text + "\". Error: " + ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 369, 290) + ".");
			}
			finally
			{
				// Closing in finally covers both branches and every error path. A close failure is
				// swallowed so it cannot replace the original exception or a completed result.
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (IOException)
					{
					}
				}
			}
		}
	}
}
namespace MelmeTro.FileOps
{
	public class Write : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Write encoded data to a file.'><ns prefix='file' name='http://www.vendor.example/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=file desc='The name of the file.' required=true/><input name=data desc='The data to be written to the file.' required=true/><input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/><input name=encoding desc='The encoding of the file. If none is specified the default encoding of the platform is used.' def='UTF-8'/><output name=file desc='The full path of the file written to.'/><output name=cdate desc='The modified date of the file.'/></rsb:info>";
		}

		/// <summary>
		/// Builds the OpenWrite mode string from the inputs: "w", plus "+" when mode matches append
		/// and "f" when force parses true. Truncate is passed separately and is true only when mode
		/// matches truncate. Example: mode=append with force=true gives "w+f" with truncate false.
		/// A missing mode leaves both flags off, giving "w" or "wf" with truncate false.
		/// </summary>
		public void Exec(RSBContext context)
		{
			RoutingFileService rsbFileService = (RoutingFileService)context.GetService("file.service");
			string fullPath;
			try
			{
				fullPath = FileHelper.ReencodeText(context.MapPath(context.GetInput("file")), "utf-8");
			}
			catch (Exception value)
			{
				throw new RSBException("file:write", FileHelper.GetErrorMessage(value));
			}
			string fileName;
			try
			{
				fileName = ((RSBFileService)rsbFileService).GetFileName(fullPath);
			}
			catch (IOException value2)
			{
				throw new RSBException("file:write", FileHelper.GetErrorMessage(value2));
			}
			string mode = context.GetInput("mode");
			if (mode == null)
			{
				mode = "";
			}
			bool truncate = false;
			if (TextHelper2.Matches<string, string>(mode, "truncate", 361, 350))
			{
				truncate = true;
			}
			bool append = TextHelper2.Matches<string, string>(mode, "append", 569, 526);
			bool force = ReadOnlyItemException.ParseBool<string>(context.GetInput("force"), 645, 733);
			string data = context.GetInput("data");
			string encodingName = EnumParser.Parse<string>(context.GetInput("encoding"), 558, 551);
			string fileMode = "w";
			if (append)
			{
				fileMode = fileMode + "+";
			}
			if (force)
			{
				fileMode = fileMode + "f";
			}
			// A null, empty or "." file name is rejected through FileHelper.ThrowError before any
			// data is encoded or any file is opened.
			if (fileName == null || TextHelper2.Matches<string, string>(fileName, "", 250, 205) || TextHelper2.Matches<string, string>(fileName, ".", 847, 888))
			{
				FileHelper.ThrowError("The file name specified \"" + fileName + "\" is not a valid file name.");
			}
			try
			{
				// Data is encoded before OpenWrite runs, and the stream is closed only after Write
				// returns.
				byte[] bytes = PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encodingName, '\u0141', 262) as Encoding, data, 421, '\u01E0');
				InputStream stream = (InputStream)((RSBFileService)rsbFileService).OpenWrite(fullPath, fileMode, truncate);
				stream.Write(bytes);
				stream.Close();
			}
			catch (IOException ex)
			{
				// IOException goes to RethrowOrWrap with a message naming the path; the outputs
				// below are set after this block.
				FileHelper.RethrowOrWrap(ex, "Unable to write data to \"" + fullPath + "\". Error: " + FileHelper.GetErrorMessage(ex) + ".");
			}
			context.SetOutput("file", fullPath);
			// GetTimestamp is called once for the cdate output and again for the pushed message.
			context.SetOutput("cdate", FileHelper.GetTimestamp());
			context.PushItem("File write.", "File \"" + fullPath + "\" was created on " + FileHelper.GetTimestamp() + ".");
		}
	}
}
