/*
 * Lists the files held in the Send and Receive folders of one or more ports and writes one output
 * row per file to the request context, honouring OData item-query, $filter, $skip, $top and $count
 * options. Exec reads the inputs and OData attributes and turns the leaves of a $filter into port,
 * folder, filename, filesize and creation-time criteria. It then loads the matching files of each
 * port folder through GetLocalFiles into a table keyed by port id and folder. A second pass walks
 * that table, applies skip/top and the filters, and pushes rows. CombineInFolder keeps a requested
 * filename inside its port folder, and convertWildcard strips escape backslashes from LIKE
 * patterns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using QuadeRix;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// Request operation that reports port files; Info describes its inputs and outputs and Exec
	/// produces the rows.
	/// </summary>
	public class GetFiles : RSBOperation
	{
		
		
		/// <summary>
		/// Returns the operation's metadata as a fixed rsb:info markup string listing its inputs
		/// and outputs; Exec does not read it.
		/// </summary>
		public string Info() {
			return "<rsb:info desc=\'Get all unsent files.\'>" +

                   "<input  name=\'portid\'      description=\'The id of the port.\'/>" +
                   "<input  name=\'folder\'      description=\'The folder of the file.\' values=\'Send,Receive\'/>" +
                   "<input  name=\'filename\'    description=\'The name of the file.\'/>" +
                   "<input  name=\'messageid\'   description=\'The id of the file.\'/>" +
                   "<input  name=\'returncontent\' description=\'Is return file content.\'/>" +

                   "<output name=\'messageid\'   description=\'The message id of the file. This will only have a value if the file is a message.\'/>" +
                   "<output name=\'timecreated\' description=\'The time the file was created.\'/>" +
                   "<output name=\'filepath\'    description=\'The full path to the file.\'/>" +
                   "<output name=\'filesize\'    description=\'The size of the file.\'/>" +
                   "<output name=\'content\'     description=\'The file contents. This will only be returned when a specific file is requested.\'/>" +

 					"</rsb:info>";
		}
		
        /// <summary>
        /// Builds the port list, collects candidate files per port folder, then filters, pages and
        /// emits them; any exception raised inside, including its own RSBExceptions, is rewrapped
        /// as an RSBException labelled GetFiles.
        /// </summary>
        public void Exec(RSBContext context) {
            try {
                System.String portId = context.GetInput("portid");
                System.String filename = context.GetInput("filename");
                System.String folder = context.GetInput("folder");
                System.String messageId = context.GetInput("messageid");
                
                System.Boolean odataQuery = FileUtils.ParseBool(context.GetMetaItem().GetAttr("odata:itemquery"), false);
                // File content is returned by default only for an item query, so a plain listing
                // stays small unless returncontent asks for content.
                System.Boolean returnContent = FileUtils.ParseBool(context.GetInput("returncontent"), odataQuery);

                // Lower bound for file creation time; only files created strictly after it are
                // output, and it is replaced only when the filter has a TimeCreated leaf.
                FlexibleDateTime odataCreated = new FlexibleDateTime(0L);
                // -1 means the option was not given for both skip and top; the paging loop relies
                // on that value.
                System.Int32 skip = FileUtils.ParseIntOrDefault(context.GetMetaItem().GetAttr("odata:skip"), (-1));
                System.Int32 top = FileUtils.ParseIntOrDefault(context.GetMetaItem().GetAttr("odata:top"), (-1));
                // $count is detected by the attribute being present at all, whatever its value.
                bool count = context.GetMetaItem().GetAttrCount("odata:count") > 0;
                System.String filter = context.GetMetaItem().GetAttr("odata:filter");

                if (odataQuery) {
                    // An item query must name exactly one file: portid, filename and folder must
                    // be non-empty, while messageid only has to be present and may be empty.
                    if (!(!FileUtils.IsNullOrEmpty(portId) && !FileUtils.IsNullOrEmpty(filename) && !FileUtils.IsNullOrEmpty(folder) && messageId != null)) {
                        throw new RSBException("GetFiles", "The PortId, Folder, Filename and MessageId are required.");
                    } 
                    
                    // Paging, filtering and counting make no sense on a single addressed resource,
                    // so any of them is rejected.
                    if (skip > -1 || top > -1 || !FileUtils.IsNullOrEmpty(filter) || count) {
                        throw new RSBException("GetFiles", "Query options $count, $skip and $top cannot be applied to the requested resource.");
                    } 
                }

                // Defaults to equality so a portid given as a plain input selects just that port.
                string portIdOp = "=";
                string filenameOp = null;
                string filenameVal = null;
                string filesizeOp = null;
                string filesizeVal = null;

                // The filter is split into its leaf conditions; each leaf is checked against an
                // allowed column and operator set and its value saved. If a column appears in
                // several leaves, the last one wins, and the way leaves are combined is not
                // examined.
                if (!FileUtils.IsNullOrEmpty(filter)) {
                    ODataQueryBuilder query = ODataQueryBuilder.Parse(null, "files", null, filter, null, null, null, null);
                    TypedList<BinaryCondition2> filterCols = new TypedList<BinaryCondition2>();
                    As2Connector.CollectLeafConditions(query.Query.where, filterCols);

                    System.String portIdVal = null;
                    System.String folderVal = null;
                    System.String timeCreatedAfterVal = null;
                    
                    for (System.Int32 z = 0; (z < filterCols.CountItems()); z++) {
                        BinaryCondition2 col = (BinaryCondition2)filterCols.PeekAt(z);
                        if (FileUtils.EqualsIgnoreCase(col.leftToken.Text, "PortId")) {
                            if (!TextHelper2.Matches(col.operatorText, "=", 982, 993) && !TextHelper2.Matches(col.operatorText, "<>", 845, 890)) {
                                throw new RSBException("GetFiles", PathAndCryptoSupport.JoinPaths("PortId can only be filtered with the \'eq\' and \'ne\' operators: ", filter, 285, 314));
                            } else {
                                
                                // The value list is read at the same index z as the condition
                                // list, so the two lists are taken to be in the same order.
                                portIdVal = query.FilterValues.PeekAt(z).Text;
                                portIdOp = col.operatorText;
                            }
                        } else if (FileUtils.EqualsIgnoreCase(col.leftToken.Text, "Folder")) {
                            if (!TextHelper2.Matches(col.operatorText, "=", 293, 274)) {
                                throw new RSBException("GetFiles", PathAndCryptoSupport.JoinPaths("Folder can only be filtered with the \'eq\' operator: ", filter, 500, 467));
                            } else {
                                
                                folderVal = query.FilterValues.PeekAt(z).Text;
                            }
                        } else if (FileUtils.EqualsIgnoreCase(col.leftToken.Text, "TimeCreated")) {
                            if (!TextHelper2.Matches(col.operatorText, ">", 838, 881)) {
                                throw new RSBException("GetFiles", PathAndCryptoSupport.JoinPaths("TimeCreated can only be filtered with the \'gt\' operator: ", filter, 309, 274));
                            } else {
                                
                                timeCreatedAfterVal = query.FilterValues.PeekAt(z).Text;
                            }
                        } else if (FileUtils.EqualsIgnoreCase(col.leftToken.Text, "Filename")) {
                            if (!TextHelper2.Matches(col.operatorText, "=", 581, 626) && !TextHelper2.Matches(col.operatorText, "<>", 102, 81) && !FileUtils.EqualsIgnoreCase(col.operatorText, "LIKE") && !FileUtils.EqualsIgnoreCase(col.operatorText, "NOT LIKE")) {
                                throw new RSBException("GetFiles", PathAndCryptoSupport.JoinPaths("Filename can only be filtered with the \'eq\', \'ne\', \'startswith\', \'endswith\', \'substringof\' and \'contains\' operator: ", filter, 121, 94));
                            } else {
                                
                                filenameVal = query.FilterValues.PeekAt(z).Text;
                                filenameOp = col.operatorText;
                            }
                        } else if (FileUtils.EqualsIgnoreCase(col.leftToken.Text, "Filesize")) {
                            if (!TextHelper2.Matches(col.operatorText, "=", 134, 177) && !TextHelper2.Matches(col.operatorText, "<>", 656, 679) && !TextHelper2.Matches(col.operatorText, ">", 705, 758) && !TextHelper2.Matches(col.operatorText, ">=", 732, 747) && !TextHelper2.Matches(col.operatorText, "<", 246, 193) && !TextHelper2.Matches(col.operatorText, "<=", 466, 485)) {
                                throw new RSBException("GetFiles", PathAndCryptoSupport.JoinPaths("Filesize can only be filtered with the \'eq\', \'ne\', \'gt\', \'ge\', \'lt\' and \'le\' operator: ", filter, 868, 835));
                            } else {
                                
                                filesizeVal = query.FilterValues.PeekAt(z).Text;
                                filesizeOp = col.operatorText;
                            }
                        } else {
                            // Any column other than PortId, Folder, TimeCreated, Filename or
                            // Filesize is rejected rather than ignored.
                            throw new RSBException("GetFiles", PathAndCryptoSupport.JoinPaths("Unsupported OData filter for: ", col.leftToken.Text, 235, 204));
                        }
                    }
                    
                    // Explicit portid and folder inputs take precedence; the filter values fill
                    // them only when the input is empty.
                    if (FileUtils.IsNullOrEmpty(portId)) {
                        portId = portIdVal;
                    }
                    
                    if (FileUtils.IsNullOrEmpty(folder)) {
                        folder = folderVal;
                    }
                    
                    if (!FileUtils.IsNullOrEmpty(timeCreatedAfterVal)) {
                        odataCreated = FlexibleDateTime.TryParse(timeCreatedAfterVal);
                    }
                }

                TypedList<string> portIds = null;
                System.String currSearchPath = DbHelper.ReadDataPath(context);

                if (!FileUtils.IsNullOrEmpty(portId)) {
                    // With '=' only the named port is searched; otherwise every port under the
                    // data path is listed and the first case-insensitive match to portId goes to
                    // InsertAt with a null value before the loop stops, and empty ids are skipped
                    // during the port pass.
                    if (TextHelper2.Matches(portIdOp, "=", 883, 836)) {
                        portIds = new TypedList<string>();
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(portIds, portId, 516, 609);
                    } else  {
                        portIds = Port2.ListPortIds(currSearchPath);
                        for (System.Int32 z = 0; (z < portIds.CountItems()); z++) {
                            if (FileUtils.EqualsIgnoreCase(portId, (System.String)portIds.PeekAt(z))) {
                                OutputStreamBase.InsertAt<System.Collections.ArrayList, object>(portIds, z, null, '\u03B4', '\u03D0');
                                break;
                            }
                        }
                    }
                } else {
                    // Without a port id every port under the data path is searched.
                    portIds = Port2.ListPortIds(currSearchPath);
                }

                // A message id replaces the filename as the lookup target, built from the id and
                // the .eml extension, so the folder search goes straight to that message file.
                System.String searchFilename = filename;
                if (!FileUtils.IsNullOrEmpty(messageId)) {
                    searchFilename = PathAndCryptoSupport.JoinPaths(messageId, ".eml", 872, 847);
                }

                System.Int32 total = 0;
                // Collected files per port folder, keyed as portId?Send or portId?Receive; the key
                // is split on '?' later, so it carries both parts to the output pass.
                TypedTable<string, TypedList<MimeMessage3>> attachmentFolders = new TypedTable<string, TypedList<MimeMessage3>>();
                
                System.Collections.IEnumerator portEnumerator = (System.Collections.IEnumerator)MySqlKeys.GetItemEnumerator<System.Collections.ArrayList>(portIds, 151, 199);
                try {
                    while (portEnumerator.MoveNext()) {
                        System.String currPortId = (System.String)portEnumerator.Current;
                        if (!FileUtils.IsNullOrEmpty(currPortId)) {
                            Port2 port = (Port2)Port2.GetPort(currSearchPath, currPortId);
                            // The Send folder is searched when no folder was asked for or Send
                            // was, and only if that folder exists.
                            if ((FileUtils.IsNullOrEmpty(folder) || TextCodec.EqualsIgnoreCase(folder, "Send")) && FileUtils.FileExists(port.GetSendFolder())) {
                                // With a search name the path is checked by CombineInFolder before
                                // loading; the send folder applies the port's excluded extensions,
                                // while the receive folder is read with none.
                                TypedList<MimeMessage3> files = GetLocalFiles(port.GetPortId(), (FileUtils.IsNullOrEmpty(searchFilename) ? port.GetSendFolder() : CombineInFolder(port.GetSendFolder(), searchFilename)), port.GetExcludedExtensions());
                                if (files.CountItems() > 0) {
                                    TypedList<MimeMessage3> matchFiles = new TypedList<MimeMessage3>();
                                    // When a filename or message id was given, only loaded files
                                    // whose filename or message id equals it case-insensitively
                                    // are kept; otherwise every loaded file is kept.
                                    if (!FileUtils.IsNullOrEmpty(filename) || !FileUtils.IsNullOrEmpty(messageId)) {
                                        System.Collections.IEnumerator fileEnumerator = (System.Collections.IEnumerator)MySqlKeys.GetItemEnumerator<System.Collections.ArrayList>(files, 656, 704);
                                        try {
                                            while (fileEnumerator.MoveNext()) {
                                                MimeMessage3 file = (MimeMessage3)fileEnumerator.Current;
                                                if (!FileUtils.IsNullOrEmpty(filename) && TextCodec.EqualsIgnoreCase(filename, file.GetFileName())) {
                                                    SessionHandler.CollectState<System.Collections.ArrayList, object>(matchFiles, file, 696, 733);
                                                }
                                                
                                                if (!FileUtils.IsNullOrEmpty(messageId) && TextCodec.EqualsIgnoreCase(messageId, file.GetMessageId())) {
                                                    SessionHandler.CollectState<System.Collections.ArrayList, object>(matchFiles, file, 117, 16);
                                                }
                                            }
                                        } finally {
                                            System.IDisposable disposable = fileEnumerator as System.IDisposable;
                                            if (disposable != null) {
                                                disposable.Dispose();
                                            }
                                        }
                                    } else  {
                                        matchFiles.AppendAll(files);
                                    }
                                    
                                    // total counts kept files before skip, top and the filename,
                                    // filesize and time filters, and is what the count output
                                    // reports.
                                    total += matchFiles.CountItems();
                                    attachmentFolders.Put(PathAndCryptoSupport.JoinPaths(port.GetPortId(), "?Send", 344, 383), matchFiles);
                                }
                            }
                            
                            // Same steps as the Send branch, for the Receive folder and without
                            // excluded extensions.
                            if ((FileUtils.IsNullOrEmpty(folder) || TextCodec.EqualsIgnoreCase(folder, "Receive")) && FileUtils.FileExists(port.GetReceiveFolder())) {
                                TypedList<MimeMessage3> files = GetLocalFiles(port.GetPortId(), (FileUtils.IsNullOrEmpty(searchFilename) ? port.GetReceiveFolder() : CombineInFolder(port.GetReceiveFolder(), searchFilename)), null);
                                if (files.CountItems() > 0) {
                                    TypedList<MimeMessage3> matchFiles = new TypedList<MimeMessage3>();
                                    if (!FileUtils.IsNullOrEmpty(filename) || !FileUtils.IsNullOrEmpty(messageId)) {
                                        System.Collections.IEnumerator fileEnumerator = (System.Collections.IEnumerator)MySqlKeys.GetItemEnumerator<System.Collections.ArrayList>(files, 793, 841);
                                        try {
                                            while (fileEnumerator.MoveNext()) {
                                                MimeMessage3 file = (MimeMessage3)fileEnumerator.Current;
                                                if (!FileUtils.IsNullOrEmpty(filename) && TextCodec.EqualsIgnoreCase(filename, file.GetFileName())) {
                                                    SessionHandler.CollectState<System.Collections.ArrayList, object>(matchFiles, file, 613, 512);
                                                }
                                                
                                                if (!FileUtils.IsNullOrEmpty(messageId) && TextCodec.EqualsIgnoreCase(messageId, file.GetMessageId())) {
                                                    SessionHandler.CollectState<System.Collections.ArrayList, object>(matchFiles, file, 10, 111);
                                                }
                                            }
                                        } finally {
                                            System.IDisposable disposable = fileEnumerator as System.IDisposable;
                                            if (disposable != null) {
                                                disposable.Dispose();
                                            }
                                        }
                                    } else  {
                                        matchFiles.AppendAll(files);
                                    }
                                    
                                    total += matchFiles.CountItems();
                                    attachmentFolders.Put(PathAndCryptoSupport.JoinPaths(port.GetPortId(), "?Receive", 166, 129), matchFiles);
                                }
                            }
                        }
                    }
                } finally {
                    // The enumerator is disposed in a finally block so it is released even when
                    // loading a port throws.
                    System.IDisposable disposable = portEnumerator as System.IDisposable;
                    if (disposable != null) {
                        disposable.Dispose();
                    }
                }

                System.Int32 matchCount = 0;
                // Second pass: each stored port folder is expanded into output rows.
                ListCursor en = (ListCursor)FileUtils.CopyMap<string, TypedList<MimeMessage3>>(attachmentFolders);
                while (en.HasNext()) {
                    System.String key = (System.String)en.Next();
                    System.String[] split = (System.String[])FileUtils.SplitByChar(key, '?');
                    // The loop variables portId and folder are overwritten here so each row
                    // reports the folder it came from.
                    portId = split[0];
                    folder = split[1];
                    TypedList<MimeMessage3> attachments = attachmentFolders.Get(key);
                    // skip counts across all folders: for example skip 3 over folders with 2 and 5
                    // files gives no rows from the first, skip becomes 1, and the second starts at
                    // index 1.
                    System.Int32 start = ((skip < 0) ? 0 : skip);
                    // top -1 means unlimited; otherwise each pass through the condition uses up
                    // one unit, so top 2 allows two iterations. A file later passed over by
                    // continue still uses a unit, because continue goes back through this
                    // condition.
                    for (System.Int32 j = start; (j < attachments.CountItems() && (top == -1 || top > 0 && top-- > 0)); j++) {
                        MimeMessage3 touch = (MimeMessage3)attachments.PeekAt(j);
                        if (!(FileUtils.IsNullOrEmpty(filenameVal) || FileUtils.IsNullOrEmpty(filenameVal))) {
                            System.String filename2 = touch.GetFileName();
                            // For the LIKE cases this working pattern is passed through
                            // convertWildcard before matching.
                            System.String tmpFilenameVal = FileUtils.FirstNonEmpty(filenameVal, "%", "");
                            // eq keeps only files passing Matches against the filter value; ne
                            // drops them.
                            if (FileUtils.EqualsIgnoreCase(filenameOp, "=")) {
                                if (!TextHelper2.Matches(filename2, filenameVal, 616, 607)) {
                                    continue;
                                }
                            } else if (FileUtils.EqualsIgnoreCase(filenameOp, "<>")) {
                                if (TextHelper2.Matches(filename2, filenameVal, 547, 532)) {
                                    continue;
                                }
                            }
                            
                            // For LIKE, one of three tests is chosen by the two helper checks of
                            // the filter value against '%', and each result is XORed with notLike
                            // so NOT LIKE keeps exactly the files LIKE would drop.
                            if (FileUtils.EqualsIgnoreCase(filenameOp, "LIKE") || FileUtils.EqualsIgnoreCase(filenameOp, "NOT LIKE")) {
                                tmpFilenameVal = convertWildcard(tmpFilenameVal);
                                System.Boolean notLike = FileUtils.EqualsIgnoreCase(filenameOp, "NOT LIKE");
                                
                                if (TextHelper2.Matches(filenameVal, "%", 397, 437) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(filenameVal, "%", 414, '\u0183')) {
                                    if (!(Extensions.MatchesValue(filename2, tmpFilenameVal, 964, 979) ^ notLike)) {
                                        continue;
                                    }
                                } else if (TextHelper2.Matches(filenameVal, "%", 1007, 983) && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(filenameVal, "%", 547, '\u023E')) {
                                    if (!(MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(filename2, tmpFilenameVal, 784, '\u030D') ^ notLike)) {
                                        continue;
                                    }
                                } else if (!TextHelper2.Matches(filenameVal, "%", 561, 521) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(filenameVal, "%", 598, '\u024B')) {
                                    if (!(TextHelper2.Matches(filename2, tmpFilenameVal, 232, 208) ^ notLike)) {
                                        continue;
                                    }
                                }
                            }
                        }
                        
                        // Only the first operator that matches in the chain is tested; a file
                        // failing that comparison is passed over, e.g. gt 100 drops a 100-byte
                        // file and keeps a 101-byte one.
                        if (!(FileUtils.IsNullOrEmpty(filesizeOp) || FileUtils.IsNullOrEmpty(filesizeVal))) {
                            System.Int64 filesize = touch.GetDataLength();
                            System.Int64 filesizeVal2 = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong(filesizeVal, '\u0271', 538);
                            if (TextHelper2.Matches(filesizeOp, "=", 881, 838) && filesize != filesizeVal2) {
                                continue;
                            } else if (TextHelper2.Matches(filesizeOp, "<>", 305, 262) && filesize == filesizeVal2) {
                                continue;
                            } else if (TextHelper2.Matches(filesizeOp, ">", 166, 145) && filesize <= filesizeVal2) {
                                continue;
                            } else if (TextHelper2.Matches(filesizeOp, "<", 876, 859) && filesize >= filesizeVal2) {
                                continue;
                            } else if (TextHelper2.Matches(filesizeOp, ">=", 812, 795) && filesize < filesizeVal2) {
                                continue;
                            } else if (TextHelper2.Matches(filesizeOp, "<=", 426, 413) && filesize > filesizeVal2) {
                                continue;
                            }
                        }

                        // The creation time comes from the file system entry at the source path,
                        // not from the message content.
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(touch.GetSourcePath());
                        FlexibleDateTime timeCreated = new FlexibleDateTime(Atan2Function.FileTimestamp<System.IO.FileSystemInfo>(fileInfo, '\u018C', '\u01FB'));
                        // Files created at or before the TimeCreated filter value are passed over.
                        if (timeCreated.CompareValue(odataCreated) <= 0) {
                            continue;
                        }

                        context.SetOutput("portid", portId);
                        context.SetOutput("folder", folder);
                        // Creation time is written with four fractional-second digits.
                        context.SetOutput("timecreated", timeCreated.FormatWith("yyyy-MM-dd\'T\'HH:mm:ss.ffff"));
                        context.SetOutput("filename", touch.GetFileName());
                        context.SetOutput("filepath", touch.GetSourcePath());
                        context.SetOutput("filesize", FileUtils.LongToString(touch.GetDataLength()));

                        // messageid is filled only when this test on the source path succeeds, and
                        // is otherwise an empty string.
                        if (FileUtils.EqualsIgnoreCase(FileUtils.ToStringOrEmpty(touch.GetSourcePath()), ".eml")) {
                            context.SetOutput("messageid", touch.GetMessageId());
                        } else  {
                            context.SetOutput("messageid", "");
                        }

                        // Content is sent base64-encoded so binary bodies survive as text.
                        if (returnContent) {
                            context.SetOutput("content", FileUtils.Base64EncodeToString(touch.GetBodyBytes()));
                        } 

                        if (count) {
                            // With $count each row also reports how many results
                            // GetProcessResults(1) returns for the file (0 when it returns null)
                            // and the total from the collection pass.
                            TypedList<string> failedResults = (TypedList<string>)touch.GetProcessResults(1);
                            context.SetOutput("failedcount", FileUtils.IntToString(failedResults == null ? 0 : failedResults.CountItems()));
                            context.SetOutput("count", ("" + total));
                        } 
                        
                        context.PushItem();
                        matchCount++;
                    }
                    
                    // Reduces skip by this folder's full file count, not by rows emitted, so the
                    // next folder starts at the remaining offset; once it goes negative the next
                    // start is 0.
                    skip -= attachments.CountItems();
                }

                // An item query that produced no row is reported as not found rather than as an
                // empty result.
                if ((matchCount <= 0 && odataQuery)) {
                    throw new RSBException("GetFiles", "Resource not found.");
                } 
                
                // With $count and no rows, one row holding only the total is still pushed so the
                // caller gets a count.
                if (count && matchCount <= 0) {
                    context.SetOutput("count", ("" + total));
                    context.PushItem();
                }

            } catch (System.Exception e) {
                throw new RSBException("GetFiles", FileUtils.ExceptionMessage(e));
            }
        }
        
        /// <summary>
        /// Removes escape backslashes: a single backslash is dropped and a doubled one yields one
        /// backslash, e.g. a\\b becomes a\b and a\b becomes ab. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static System.String convertWildcard(System.String like) {
            if (!FileUtils.IsNullOrEmpty(like)) {
                TextBuilder sb = new TextBuilder();
                System.Char previousChar = ((System.Char)0);
                for (System.Int32 i = 0; (i < EncodeStream.GetStringLength<string>(like, 478, 489)); i++) {
                    System.Char c = DotStuffedReader.CharAt<string>(like, i, '\u0266', 630);
                    if ((c != '\\')) {
                        sb.Append(c);
                    } else {
                        if ((previousChar == '\\')) {
                            sb.Append(c);
                            // Clearing c makes previousChar zero, so in a run of three backslashes
                            // the third is again treated as a lone backslash and dropped.
                            c = ((System.Char)0);
                        }
                    }
                        previousChar = c;
                }
                return (System.String)EdiHelpers.FormatAsString<object>(sb, '\u013F', 377);
            }
            else  {
                return like;
            }
        }
        
        /// <summary>
        /// Combines a port folder and a requested name and throws unless the full result lies under
        /// the folder. For example, folder C:\p\Send with name ..\x resolves to C:\p\x, which
        /// fails; the added trailing separator also keeps C:\p\SendX from passing as inside
        /// C:\p\Send.
        /// </summary>
        private static string CombineInFolder(string folder, string name) {
            string combined = FileUtils.CombineRelativePath(folder, name);
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
                throw new RSBException("GetFiles", "The requested file must be located in the port folder.");
            }
            return combined;
        }
        
        /// <summary>
        /// Loads the files at a path as messages for a port, dropping entries rejected by the
        /// excluded-extension filter. A directory path is replaced by the array from SplitString,
        /// and each non-empty entry is loaded. Empty paths and I/O errors are raised as
        /// RSBExceptions labelled GetMessages.
        /// </summary>
        private static TypedList<MimeMessage3> GetLocalFiles(string portId, string path, string excludedExtensions) {
            if (FileUtils.IsNullOrEmpty(path)) {
                throw new RSBException("GetMessages", "Path can't be null or empty.");
            }
            
            TypedList<MimeMessage3> localfiles = new TypedList<MimeMessage3>();
            try {
                As2Connector.ReceiveFileFilter iterFilter = new As2Connector.ReceiveFileFilter(excludedExtensions);
                // A non-directory path is treated as a single file entry.
                System.String[] paths = new string[] { path };
                if (FileUtils.IsDirectory(path)) {
                    paths = (System.String[])FileUtils.SplitString(path, "*");
                }
                
                if (paths != null) {
                    for (System.Int32 i = 0; (i < paths.Length); i++) {
                        System.String key = paths[i];
                        if ((!FileUtils.IsNullOrEmpty(key) && iterFilter.IsNotListed(new FileInfoWrapper(key)))) {
                            SessionHandler.CollectState<System.Collections.ArrayList, object>(localfiles, MimeMessage3.LoadMessage(portId, key), 905, 1004);
                        }
                        
                    }
                    
                }
                
            }
            catch (System.IO.IOException e) {
                throw new RSBException("GetMessages", FileUtils.ExceptionMessage(e));
            } 
            return localfiles;
        }
	}
}
