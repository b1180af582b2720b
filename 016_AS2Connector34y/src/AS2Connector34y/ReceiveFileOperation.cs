/*
 * Implements an operation that saves files posted in an HTTP request. Exec reads the inputname#,
 * path# and filename# inputs index by index into two tables keyed by input name, storing a missing
 * path or filename as "". It then hands both tables and the request to SaveReceivedFiles. That
 * method passes the request and a rebuilt "Content-Type: ..." line to VVX.t and walks the VVI
 * entries it yields. It handles only entries whose P() key is in the path table, saving or
 * returning their data and reporting the filename.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Specialized;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    public class ReceiveFileOperation : MelmeTro.RSBOperation
    {
        /// <summary>
        /// Returns the description markup, with the text from NamespaceXml.BuildNamespace("http")
        /// placed between the info opening and the input and output declarations.
        /// </summary>
        public string Info() {
			object info;

			info = MatchReader.JoinOrReplace<string, string, string>("<rsb:info desc='Receive files included in the HTTP request. The file content is sent using the input type=file element and encoded as multipart form data.'>", NamespaceXml.BuildNamespace("http"), "<input name='inputname#' desc='The name of the file input tag.' required='true'/><input name='path#' desc='Save received data to the path.'/><input name='filename#' desc='The name of the received file.'/><output name='filename#' desc='The name of the received file.'/><output name='filedata#' desc='The data of the received file.  This parameter will output if the path parameter is not specified.'/></rsb:info>", 436, 500);
			return (string)info;
		}

		public void Exec(MelmeTro.RSBContext ctx) {
			HttpRequest request;
			Hashtable paths;
			Hashtable fileNames;
			int index;
			string inputName;
			object path;
			string fileName;

			request = (HttpRequest)FileHelper.Rc(ctx).GetRequest();
			paths = new ObjectHashtable();
			fileNames = new ObjectHashtable();
			// Inputs are read by the same index, so the path and filename at index i belong to
			// inputname i; an input name failing the RY check is skipped together with its path
			// and filename.
			for (index = 0; index < ctx.GetInputCount("inputname"); index++) {
				inputName = (string)ctx.GetInput("inputname", index);
				path = ctx.GetInput("path", index);
				fileName = (string)ctx.GetInput("filename", index);
				if (FileHelper.RY(inputName)) {
					continue;
				}
				if (path != null) {
					((ObjectHashtable)paths).SetValue(inputName, (string)path);
				} else {
					((ObjectHashtable)paths).SetValue(inputName, "");
				}
				if (fileName != null) {
					((ObjectHashtable)fileNames).SetValue(inputName, fileName);
				} else {
					((ObjectHashtable)fileNames).SetValue(inputName, "");
				}
			}
			// Any failure is rethrown as TaskException built only from the message text of
			// GetExceptionMessage; the caught exception itself is not passed in.
			try {
				this.SaveReceivedFiles(ctx, (ObjectHashtable)paths, (ObjectHashtable)fileNames, request);
			} catch (Exception ex) {
				throw new TaskException(FeedItemCallback.GetExceptionMessage<Exception>(ex, 'đ', 359));
			}
		}

		protected internal void SaveReceivedFiles(MelmeTro.RSBContext ctx, ObjectHashtable pf, ObjectHashtable fs, HttpRequest request) {
			object parsed;
			VVI[] parts;
			int index;
			VVI part;
			string path;
			string fileName;

			parsed = VVX.t(PartnerConfigBase.x<HttpRequest>(request, DigestAlgorithmSet.L<HttpRequest>(request, 388, 'Ư'), 929, 922), ContextHelper.JoinStrings<string, string>("Content-Type: ", As2SettingsBuilder.GetCollectionValue<string, NameValueCollection>(ClientException.C<HttpRequest>(request, '}', '\t'), "Content-Type", 515, 'ȳ'), '̖', '͟'), "UTF-8");
			parts = (VVI[])((VVy)parsed).D();
			for (index = 0; index < parts.Length; index++) {
				part = parts[index];
				if (!EdiElementNode2.HasKey<object, Hashtable>(pf, part.P(), 918, 1013)) {
					continue;
				}
				path = (string)pf.GetValue(part.P());
				fileName = (string)fs.GetValue(part.P());
				// Without a configured name, the name comes from part.V() through FileHelper.n and
				// is cut down by LastNameSegment.
				if (FileHelper.RY(fileName)) {
					fileName = LastNameSegment(FileHelper.n(ctx, part.V()));
				}
				if (!FileHelper.RY(fileName)) {
					// filedata is reset to "" first, so a part saved under a path still sets
					// filedata, just empty.
					ctx.SetOutput("filedata", "");
					if (!FileHelper.RY(path)) {
						FileHelper.b(ctx, part.t(), FileHelper.L(path, fileName));
					} else {
						ctx.SetOutput("filedata", FileHelper.Rj(part.t()));
					}
					ctx.SetOutput("filename", fileName);
					// Each handled part pushes its own "Received <name>" item after filedata and
					// filename are set.
					ctx.PushItem(ContextHelper.JoinStrings<string, string>("Received ", fileName, 'ʲ', '˻'), (string)null);
				}
			}
		}

		/// <summary>
		/// Keeps only the text after the last '/', '\' or ':', so "C:\in\a.txt" and "../a.txt" both
		/// give "a.txt"; "." and ".." become "", and null stays null.
		/// </summary>
		private static string LastNameSegment(string name) {
			int separator;

			if (name == null) {
				return null;
			}
			separator = name.LastIndexOfAny(new char[] {'/', '\\', ':'});
			if (separator >= 0) {
				name = name.Substring(separator + 1);
			}
			if (name == "." || name == "..") {
				name = "";
			}
			return name;
		}
	}
}
