/*
 * Moves data files from a port's send folder into relational database tables, one database
 * transaction per file. Run picks the files to process, takes a lock on each one, and hands it to
 * LoadHashtable. LoadHashtable checks the file as XML, matches each top-level record to a loaded
 * template, then writes it through LoadTable inside the transaction. LoadTable turns one XML
 * element into a column-to-value map and chooses INSERT, UPDATE, upsert or a template query. It
 * then recurses into nested table elements, with the parent's values pushed through AddRef/PopRef.
 * Errors are kept in lastError, and Run throws only after every file has been tried.
 */
using System;
using System.Collections;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.DatabaseOps
{
	/// <summary>
	///  This business operation sends(updates) data files to a relational database.
	/// </summary>
    public class SendFile : DatabasePortOperation, RSBOperation
    {
        /// <summary>
        /// Outcome codes for one file. LoadHashtable starts at FlowPreparing, ends at FlowSucceed
        /// or FlowFailed, and reports the value as the "result" output and to ApplySendStatus.
        /// </summary>
        private const int FlowPreparing = 0;
        private const int FlowSucceed = 2;
        private const int FlowFailed = 3;

        /// <summary>
        /// Bits of a template's operation mask. OpUpsert equals OpInsert | OpUpdate, so the test
        /// (mask &amp; OpInsert) in LoadTable is zero for update, delete and select.
        /// </summary>
        private const int OpInsert = 1;
        private const int OpUpdate = 2;
        private const int OpUpsert = 3;
        private const int OpDelete = 4;
        private const int OpSelect = 8;

        /// <summary>
        /// Declares PortId and File as required inputs and IsAuto (default false) as optional, plus
        /// the MessageId and Result outputs, as rsb:info markup.
        /// </summary>
        public override string Info()
        {
            return "<rsb:info " +
                "desc='Update data from file(s) to relation database.'>" +
                "<input name=PortId      desc='Port ID' required=true />" +
                "<input name='File'      desc='The source file.' required=true />" +
                "<input name='IsAuto'    desc='Is automation.' def='false' />" +
                "<output name='MessageId' desc='The message id for the transfer.' />" +
                "<output name='Result'   desc='The result for the transfer.' />"
                + "</rsb:info>";
        }

        /// <summary>
        /// Delegates straight to the base operation, which in turn drives Run.
        /// </summary>
        public override void Exec(RSBContext ctx)
        {
            base.Exec(ctx);
        }

        /// <summary>
        /// Narrows the send folder to the requested file when one is given, then processes each
        /// ready file under a lock. A file that fails does not stop the loop, because LoadHashtable
        /// records its error and returns.
        /// </summary>
        protected internal override void Run()
        {
            // The default scope is the port's whole send folder.
            string filelist = this.connection.GetSendFolder();
            string sendfile = this.Context.GetInput("file");

            // A non-empty file input that does not match the "*" wildcard narrows the scope to
            // that one file under the send folder; an empty input or a wildcard keeps the whole
            // folder.
            if (!FileUtils.IsNullOrEmpty(sendfile) && !TextHelper2.Matches<string, string>(sendfile, "*", 555, 540))
            {
                filelist = FileUtils.CombineRelativePath(filelist, sendfile);
            }

            // The excluded extensions and the license flag are passed to the helper, which does
            // the filtering.
            TypedList<MimeMessage3> srcfile = As2Connector.GetFilesReadyToSend(this.portId, filelist, this.connection.GetExcludedExtensions(), this.isLicensed) as TypedList<MimeMessage3>;
            // No files means no templates load, no outputs are pushed, and no exception is thrown.
            if (srcfile.CountItems() <= 0)
            {
                return;
            }
            // Reset before the loop. Any error set later, here or inside LoadHashtable, makes the
            // finally block throw once all files have been handled.
            this.lastError = null;
            try
            {
                // Templates are loaded once per run for the port type. LoadHashtable and LoadTable
                // read them from this.templates.
                LoadTemplates(this.connection.GetPortType());

                for (int i = 0; i < srcfile.CountItems(); i++)
                {
                    MimeMessage3 fileitem = srcfile.PeekAt(i);
                    // Manual runs process every file. Automated runs skip files that are still
                    // within the connection's safe interval.
                    if (!this.isAuto || As2Connector.IsTimedOut(fileitem.GetSourcePath(), this.connection.GetSafeInterval()))
                    {
                        // In automation the retry policy can also skip a file: at most the
                        // configured number of attempts, spaced by the retry interval scaled by
                        // 60.
                        if (this.isAuto && !As2Connector.ShouldRetryDelivery(fileitem, this.connection.GetAutomationMaxAttempts(), this.connection.GetAutomationRetryInterval() * 60, 1))
                        {
                            continue;
                        }
                        // An empty token means the lock was not obtained. The code treats that as
                        // the file already being handled elsewhere.
                        string fileToken = FileLockHelper.ReadLockedFile(this.Context, this.connection.GetLockFolder(), fileitem.GetSourcePath());
                        if (FileUtils.IsNullOrEmpty(fileToken))
                        {
                            string note = TransferPump.ReplaceText<string, string, string>("[", fileitem.GetSourcePath(), "] is translating already, so skip.", 'Ǭ', 'ǧ');
                            this.LogDebug(note);

                            // A skipped file still pushes an item, with result "sending" and the
                            // note, so the caller sees every file.
                            this.Context.SetOutput("result", "sending");
                            this.Context.SetOutput("exmessage", note);
                            this.Context.PushItem();
                        }
                        else
                        {
                            // The finally block releases the lock even if LoadHashtable throws, so
                            // the file is not left locked for later runs.
                            try
                            {
                                this.LoadHashtable(fileitem);
                            }
                            finally
                            {
                                if (!FileUtils.IsNullOrEmpty(fileToken))
                                {
                                    FileLockHelper.ReleaseLock(this.Context, fileToken);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Catches failures outside LoadHashtable, such as template loading. The message is
                // logged, optionally emailed, and rethrown by the finally block.
                this.lastError = FileUtils.ExceptionMessage(x);

                this.WriteLog(this.lastError);

                // The administrator is emailed only in automation mode and only when the session
                // has email notification turned on.
                if (this.isAuto && this.session.NotifyByEmail())
                {
                    As2Connector.NotifyAdministrator(this.Context, this.session, "SQLServer Automation Failure: Update Failure.", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
                        "An attempt to update files to [", this.portId, "] failed: \r\n", this.lastError, '̓', 871));
                }
            }
            finally
            {
                // Also fires for an error that LoadHashtable stored, so one failed file makes the
                // whole operation throw an RSBException after the loop ends.
                if (!FileUtils.IsNullOrEmpty(this.lastError))
                {
                    throw new RSBException("SendFile", this.lastError);
                }
            }
        }

        /// <summary>
        /// Opens the operation log at level 1.
        /// </summary>
        protected internal override void OpenLog()
        {
            this.StartLog(1);
        }

        /// <summary>
        /// Load content of one data file xml to transfer database once.
        /// </summary>
        /// <param name="fileInXml">the one instance object of data file class.</param>
        private void LoadHashtable(MimeMessage3 fileInXml)
        {
            // The status stays FlowPreparing until the whole parse and load succeeds. The catch
            // block sets FlowFailed.
            int flowType = FlowPreparing;

            // The path combines the port's sent subfolder with the message id and is passed to
            // ApplySendStatus and LogTransfer in the finally block.
            string srcfile = FileUtils.CombineRelativePath(((Port2)this.connection).GetSentSubfolder(), fileInXml.GetMessageId());
            FileUtils.EnsureDirectory(srcfile);

            string cMsg = null;
            TypedList<string> tableList = new TypedList<string>();
            this.ResetState();
            try
            {
                // Runs the before-send hook and logs what it returns, before any validation.
                WriteLog(As2Connector.ExecuteBeforeSend(this.Context, this.connection, fileInXml));

                WriteLog(PathAndCryptoSupport.JoinPaths<string, string>("Validate XML file: ", fileInXml.GetFileName(), 263, 288));

                // The parser settings keep bad element and attribute prefixes as errors and
                // register a custom namespace before the body is parsed.
                SolviTiaion4 npc = new SolviTiaion4();
                npc.ResolveId("IgnoreBadElementPrefixes=false");
                npc.ResolveId("IgnoreBadAttributePrefixes=false");
                npc.ResolveId("CustomNamespace=:http://www.melmetro.com");
                npc.SetEnabled(true);
                try
                {
                    TextBuilder sb = new TextBuilder();
                    // The body is decoded as UTF-8 and wrapped in a single <Data> root, so any
                    // number of top-level records form one document. That root is later addressed
                    // as "/[1]".
                    sb.Append("<Data>").Append(FileUtils.BytesToUtf8(fileInXml.GetBodyBytes())).Append("</Data>");
                    npc.RemoveItem(EdiHelpers.FormatAsString<object>(sb, '˫', 685));

                    npc.Refresh();

                    WriteLog("The XML file is valid.");
                }
                catch (Exception x)
                {
                    // Any parser exception becomes a BusException. The outer catch then marks the
                    // file as failed.
                    throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>("Unable to process file. Invalid XML detected, ", FileUtils.ExceptionMessage(x), 937, 910));
                }

                WriteLog(PathAndCryptoSupport.JoinPaths<string, string>("Begin parsing file: ", fileInXml.GetFileName(), 514, 549));

                // Each child of the <Data> root is one table record. A document with no children
                // writes nothing but still counts as success.
                if (npc.PathExists("/[1]"))
                {
                    npc.SetTarget("/[1]");

                    int Len = npc.GetRowCount();
                    if (Len > 0)
                    {
                        //Get all definition of tables usded in one input file.
                        for (int i = 0; i < Len; i++)
                        {
                            // Path of the i-th child. XPath-style positions start at 1, so the
                            // loop index is offset by one.
                            string str = Asn1BitString.JoinValues<object, object, object>("/[1]/[", (i + 1), "]/", 853, 821);

                            npc.SetTarget(str);

                            // First pass: finds the template whose Name matches the child
                            // element's name, ignoring case. It adds one entry per child, and the
                            // same template can appear more than once.
                            ListCursor crtbmans = FileUtils.CopyMap<string, TemplateSchema>(this.templates) as ListCursor;
                            while (crtbmans.HasNext())
                            {
                                string crtableName = (string)crtbmans.Next();
                                TemplateSchema crtbman = this.templates.Get(crtableName);

                                if (FileUtils.EqualsIgnoreCase(crtbman.Name(), npc.GetSource()))
                                {
                                    SessionHandler.CollectState<ArrayList, object>(tableList, crtableName, 672, 709);
                                    break;
                                }
                            }

                            // tableList grows by one for each matched child. If it is still i
                            // after the search, nothing matched, and the file fails before the
                            // transaction begins.
                            if (tableList.CountItems() == i)
                            {
                                throw new BusException("No matching template for input XML. Please check to make sure a template exists for the file being processed.");
                            }
                        }

                        // Opened only after every child has a template, so a missing template
                        // never leaves a partial transaction. Each row below is written within it.
                        this.BeginTransaction();

                        //Load data from source file.
                        for (int i = 0; i < Len; i++)
                        {
                            string str = Asn1BitString.JoinValues<object, object, object>("/[1]/[", (i + 1), "]/", 217, 185);

                            npc.SetTarget(str);

                            // tableList.PeekAt(i) is the template matched to the same child in the
                            // first pass.
                            LoadTable(npc, str, this.templates.Get(tableList.PeekAt(i)));
                        }

                    }
                }


                WriteLog("End parsing file.");

                // Reached only if every child loaded without throwing.
                flowType = FlowSucceed;
            }
            catch (Exception x)
            {
                // Any failure here, from the before-send hook, validation, matching or any SQL
                // call, is recorded rather than rethrown. Run then throws it after the remaining
                // files.
                flowType = FlowFailed;
                cMsg = FileUtils.ExceptionMessage(x);
                this.lastError = cMsg;

                WriteLog(cMsg);

                if (this.isAuto && this.session.NotifyByEmail())
                {
                    As2Connector.NotifyAdministrator(this.Context, this.session, "SQLServer Automation Failure: Update Failure.", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
                        "An attempt to update files to [", this.portId, "] failed: \r\n", cMsg, 'ũ', 333));
                }
            }
            finally
            {
                // Passes true only on success. The call is made even when the failure happened
                // before BeginTransaction.
                this.EndTransaction(flowType == FlowSucceed);

            	// Builds "TemplateName#"/name pairs for the after-send hook. For example, two
            	// matched templates give four entries: marker, name, marker, name.
            	string[] l = new string[tableList.CountItems() * 2];
            	int idx = 0; 
            	
                foreach (String tableCK in tableList)
                {
                	l[idx++] = "TemplateName#";
                	l[idx++] = tableCK;
                }

                // Status, after-send hook and transfer log all run for both success and failure.
                // cMsg is null on success.
                As2Connector.ApplySendStatus(this.connection, fileInXml, flowType, srcfile);

                WriteLog(As2Connector.RunAfterSendWithArgs(this.Context, this.connection, fileInXml, cMsg, l));

                LogTransfer(fileInXml, srcfile, 1, flowType);

                // Result is the numeric flow code as text, e.g. "2" on success or "3" on failure.
                this.Context.SetOutput("result", FileUtils.IntToString(flowType));
                this.Context.SetOutput("messageid", fileInXml.GetMessageId());
                this.Context.PushItem();
            }
        }

        /// <summary>
        /// Writes one XML element (mancrTableName) as a row using template manu. It first collects
        /// values from the element's children, then fills template columns the input left out, then
        /// runs the chosen operation, and finally recurses into nested tables.
        /// </summary>
        private void LoadTable(SolviTiaion4 npc, String mancrTableName, TemplateSchema manu) {
			TypedTable<String, ColumnFilter> rowcdV = new TypedTable<string, ColumnFilter>();
			TypedList<String> keyNames = new TypedList<string>();
			TypedTable<String, String> valueV = new TypedTable<string, String>();
			ColumnFilter idColumn = null;
			
			// Target table name, taken from the template.
			String TableName = this.GetTemplatePath(manu);
			
			String sourceTablePath = null;

			// rValues counts key columns that have a value. Together with rowcdV's size, it
			// decides between plain insert and query-then-update in upsert mode.
			int rValues = 0;
			// Turned off when a key column has no value, which forces upsert into a plain INSERT.
			bool canUpdate = true;
			
			int Len = npc.GetRowCount();

			for(int i=0;i<Len;i++)
			{
				// Path of the i-th child of the current element, built from its 1-based position.
				String elementPath = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { mancrTableName, "[", i + 1, "]/" }, 427, 'Ǩ');
				npc.SetTarget(elementPath);

				String keyPath = npc.GetSource();

			    // A child that has children of its own must be a nested table defined in the
			    // template. It is queued in keyNames and loaded after this row is written.
			    if (npc.PathExists(PathAndCryptoSupport.JoinPaths<string, string>(elementPath, "[1]", 105, 78)))
			    {
					if (manu.FindTable(keyPath) != null)
					{
						SessionHandler.CollectState<ArrayList, object>(keyNames, elementPath, 888, 797);
					}
					else
					{
						throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>("Can not find the definition of current table element: ", keyPath, 673, 646));
					}
				}
				else if (manu.FindColumn(keyPath) != null)
				{
					if (manu.FindTable(keyPath) == null)
					{
						ColumnFilter crrowcd = manu.FindColumn(keyPath) as ColumnFilter;

						// A column whose reference name the connection marks is treated as the
						// identity column. Its input value is kept in sourceTablePath rather than
						// in the row's values, and a second such column is an error.
						if (!FileUtils.IsNullOrEmpty(crrowcd.ReferenceName()) && this.connection.IsMarkedValue(crrowcd.ReferenceName()))
						{
							if (idColumn == null)
							{
								idColumn = crrowcd;
                    			sourceTablePath = npc.GetRemark();
							}
							else
							{
									throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
										"There are too many identity columns definition(",
										idColumn.Name(), ",", crrowcd.Name(), ") under table ",
										manu.Name() }, 614, 601));

							}
						}
						else
						{
							// Ordinary column: a reference name takes its value through
							// ResolveRef, which reads values pushed by a parent table. Otherwise
							// the element text is used, falling back to the column's default when
							// empty.
							rowcdV.Put(keyPath, crrowcd);

							if (!FileUtils.IsNullOrEmpty(crrowcd.ReferenceName()))
							{
								valueV.Put(this.GetFilePath(crrowcd), this.ResolveRef(crrowcd.ReferenceName()));
							}
							else
							{
								valueV.Put(this.GetFilePath(crrowcd), FileUtils.DefaultIfEmpty(npc.GetRemark(), crrowcd.ToText()));
							}

							if (crrowcd.IsKeyEnabled())
							{
								rValues++;
							}
						}
					}
					else
					{
						throw new BusException(TransferPump.ReplaceText<string, string, string>("The definition of current element: ", keyPath, " is confused.", '\u0380', '\u038B'));
					}
				}
				else if (manu.FindTable(keyPath) != null)
				{
					SessionHandler.CollectState<ArrayList, object>(keyNames, elementPath, 334, 299);
				}
				else if (manu.GetAllColumns())
				{
					// Templates that accept all columns take an undeclared element as a new
					// column, using the element text as both definition text and value.
					ColumnFilter crrowcd_1 = new ColumnFilter(keyPath, npc.GetRemark());

					rowcdV.Put(keyPath, crrowcd_1);
					valueV.Put(this.GetFilePath(crrowcd_1), npc.GetRemark());
				}
				else
				{
                    // Undeclared elements are logged and skipped rather than failing the file.
                    WriteLog(TransferPump.ReplaceText<string, string, string>("Can not find the definition of current element ", keyPath,
                        ", so it will be ignored.", 'ȭ', 'Ȧ'));
				}
			}

			// A mask of 0 defaults to upsert.
			int autoIncreaseFlag = manu.GetOperationMask() != 0 ? manu.GetOperationMask() : OpUpsert;

			// Second pass over the template's columns: only columns the input did not supply get
			// identity handling, reference values or defaults.
			TypedTable<string, ColumnFilter> cursorOfrowcd = manu.GetColumns() as TypedTable<string, ColumnFilter>;
			ListCursor curKey = FileUtils.CopyMap<string, ColumnFilter>(cursorOfrowcd) as ListCursor;
			while (curKey.HasNext())
			{
				String columnName = (string)curKey.Next();
				// rowcdV is keyed by element name in the first pass and by GetFilePath in this
				// pass, and this check uses the template's column key.
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(rowcdV, columnName, 467, 'ƈ'))
				{
					ColumnFilter crrowcd_2 = cursorOfrowcd.Get(columnName);

					if (!FileUtils.IsNullOrEmpty(crrowcd_2.ReferenceName()) && this.connection.IsMarkedValue(crrowcd_2.ReferenceName()))
					{
						// The column becomes the identity column if none is set yet or if it
						// compares equal to the one already chosen; any other identity column is
						// an error.
						if (idColumn == null || MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(idColumn, 'ʶ', 677) == MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(crrowcd_2, 'Ⱦ', 557))
						{
							// For an identity column taken from the template, its default text
							// becomes the identity value, but only if no identity was found
							// earlier.
							if (idColumn == null && EncodeStream.GetStringLength<string>(crrowcd_2.ToText(), 618, 605) > 0)
							{
								sourceTablePath = crrowcd_2.ToText();
							}
							idColumn = crrowcd_2;
						}
						else
						{
							throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
								"There are too many identity columns definitions (",
								idColumn.Name(), ",", crrowcd_2.Name(), ") under table ",
								manu.Name() }, 514, 573));
						}
					}
					else
					{
						// The value comes from a parent reference first, then from the column
						// default; with neither, the column is left out of the row.
						String val = null;
						String s = GetFilePath(crrowcd_2);
						if (!FileUtils.IsNullOrEmpty(crrowcd_2.ReferenceName()))
						{
					        val = ResolveRef(crrowcd_2.ReferenceName());
						}
						else if (EncodeStream.GetStringLength<string>(crrowcd_2.ToText(), 91, 108) > 0)
						{
							val = crrowcd_2.ToText();
							WriteLog(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Use default value ", val, " for column ", s, "." }, 863, 864));
						}

						if (val != null)
						{
					        valueV.Put(s, val);
					        rowcdV.Put(s, crrowcd_2);
							if (crrowcd_2.IsKeyEnabled())
							{
								rValues++;
							}
						}
						else
						{
							// A key column that stays empty leaves nothing to match an existing
							// row on in upsert mode, so canUpdate is cleared.
							if (crrowcd_2.IsKeyEnabled() && (autoIncreaseFlag == OpUpsert))
							{
								WriteLog(TransferPump.ReplaceText<string, string, string>("The key column ", crrowcd_2.Name(), " is not specified from input, so will do INSERT only.", '˶', '˽'));
								canUpdate = false;
							}
						}
					}
				}
			}


			// For masks without the insert bit (update, delete, select), the identity value is
			// used as an ordinary parameter and idColumn is cleared, so no generated id is fetched
			// after the write.
			if ((autoIncreaseFlag & OpInsert) == 0 && idColumn != null)
			{
				if (sourceTablePath != null)
				{
					String xpath = this.GetFilePath(idColumn);
					rowcdV.Put(xpath, idColumn);
					valueV.Put(xpath, sourceTablePath);
					if (idColumn.IsKeyEnabled())
					{
						rValues++;
					}
				}
				idColumn = null;
			}

			// Upsert needs at least one column value and otherwise fails the file.
			if (autoIncreaseFlag == OpUpsert)
			{
                if (rowcdV.CountEntries() <= 0)
				{
					throw new BusException("You must specify at least one column to do UPSERT.");
				}
				// Insert directly if a key is missing, if there are no keys (nothing to match on),
				// or if every column is a key (nothing to SET). For example, 3 columns with 1 key
				// runs QueryInfo and updates the 2 non-key columns when a row exists.
				if (!canUpdate || rValues == 0 || rValues == rowcdV.CountEntries())
				{
					this.UPDATEOP(TableName, valueV);
				}
				else if (this.QueryInfo(TableName, rowcdV, valueV))
				{
					this.UpdateInfo(TableName, rowcdV, valueV);
				}
				else
				{
					this.UPDATEOP(TableName, valueV);
				}
			}
			else
			{
				// The other masks run the template's own stored query for that operation, with
				// parameters taken from valueV.
				if (autoIncreaseFlag == OpInsert)
				{
					this.InsertInfo(valueV, manu.GetInsertQuery());
				}
				else if (autoIncreaseFlag == OpUpdate)
				{
					this.InsertInfo(valueV, manu.GetUpdateQuery());
				}
				else if (autoIncreaseFlag == OpDelete)
				{
					this.InsertInfo(valueV, manu.GetDeleteQuery());
				}
				else if (autoIncreaseFlag == OpSelect)
				{
					throw new BusException("Can not support select query/OP.");
				}
                else
                {
                    throw new BusException("Unknown operation.");
                }
			}

            // Nested tables are loaded only after the parent row is written, so a generated
            // identity is available to them.
            if (keyNames.CountItems() > 0)
			{
				if (idColumn != null)
				{
					String xpath_1 = this.GetFilePath(idColumn);
					// When an identity column is still set, the generated id is fetched with the
					// connection's identity query. The "id" field of the first returned row is
					// stored under the identity column's path.
					valueV.Put(xpath_1, this.RunQuery(this.connection.ComposeQuery(idColumn.ReferenceName(), TableName)).PeekAt(0).Get("id"));
					WriteLog(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
						"The value of identity/autoincrease column ",
						xpath_1,
						" is ",
						valueV.Get(xpath_1), 'Ò', 246));
				}

                // Pushes this row's values so that ResolveRef in the child rows can read parent
                // columns. PopRef below must stay paired with it.
                this.AddRef(valueV);

				// Each queued element is loaded with the nested template found under its own
				// element name.
				foreach (String sectionTable in keyNames)
				{
					npc.SetTarget(sectionTable);

					LoadTable(npc, sectionTable, manu.FindTable(npc.GetSource()));
				}

				this.PopRef();
			}

		}

		/// <summary>
		/// Query record in database table.
		/// </summary>
		/// <param name="tableName">The destination table name.</param>
		/// <param name="keyV">The array of column key.</param>
		/// <param name="valueV">The value map between column and value.</param>
		/// <returns>The execution result is true or false.</returns>
		private bool QueryInfo(String tableName, TypedTable<String, ColumnFilter> keyV, TypedTable<String, String> valueV)
		{
			// Builds "SELECT COUNT(*) AS count FROM table WHERE k1=p1 AND k2=p2". Callers reach it
			// only when at least one key column is present, so the WHERE clause is never empty.
			TextBuilder sb = new TextBuilder(TransferPump.ReplaceText<string, string, string>("SELECT COUNT(*) AS count FROM ", tableName, " WHERE", 'ΰ', 'λ'));
			TextBuilder paramKV = new TextBuilder();

			RSBItem ifitem = this.Context.CreateItem();

			ListCursor cursorOfkeyV = FileUtils.CopyMap<string, ColumnFilter>(keyV) as ListCursor;
			String connectTag = " ";
			for (; cursorOfkeyV.HasNext(); )
			{
				ColumnFilter crrowcd = keyV.Get((String)cursorOfkeyV.Next());
				// Only key columns filter the query. LookupValue gives the column text and
				// GetPortSetting the parameter placeholder.
				if (crrowcd.IsKeyEnabled())
				{
					String s = GetFilePath(crrowcd);
					// Every parameter's name and value are also set on ifitem under
					// "paramname#"/"paramvalue#", and paramKV keeps a text copy for the log.
					sb.Append(connectTag).Append(this.LookupValue(s)).Append("=").Append(this.GetPortSetting(s));

                    ifitem.SetAttr("paramname#", s);
                    ifitem.SetAttr("paramvalue#", valueV.Get(s));


                    paramKV.Append("; ").Append(this.connection.GetMarkerChar()).Append(s).Append("=").Append(valueV.Get(s));
                    connectTag = " AND ";
				}
			}
			WriteLog(TransferPump.ReplaceText<string, string, string>("SQLCommand: ", EdiHelpers.FormatAsString<object>(sb, '˶', 688), EdiHelpers.FormatAsString<object>(paramKV, '§', 225), 'ł', 'ŉ'));
			
			// A true result means at least one matching row exists. A missing or unparsable count
			// is read as 0, which leads to an insert.
			return FileUtils.ParseIntOrDefault(this.RunQueryItem(EdiHelpers.FormatAsString<object>(sb, 'ǭ', 427), ifitem).PeekAt(0).Get("count"), 0) > 0;
		}

		/// <summary>
		/// Update record in database table.
		/// </summary>
		/// <param name="tableName">The destination table name.</param>
		/// <param name="keyV">The array of column key.</param>
		/// <param name="valueV">The value map between column and value.</param>
		private void UpdateInfo(String tableName, TypedTable<String, ColumnFilter> keyV, TypedTable<String, String> valueV)
		{
			// Builds "UPDATE table SET c1=p1, c2=p2 WHERE k1=q1 AND k2=q2". The caller ensures
			// there is at least one non-key and one key column.
			TextBuilder sb = new TextBuilder(TransferPump.ReplaceText<string, string, string>("UPDATE ", tableName, " SET", 'ĺ', 'ı'));
			TextBuilder paramKV = new TextBuilder();
			RSBItem ifitem = this.Context.CreateItem();

			ListCursor cursorOfkeyV = FileUtils.CopyMap<string, ColumnFilter>(keyV) as ListCursor;
			String connectTag = " ";
			for (; cursorOfkeyV.HasNext(); )
			{
				ColumnFilter crrowcd = keyV.Get((String)cursorOfkeyV.Next());
				// The SET list takes only non-key columns, joined by ", ".
				if (!crrowcd.IsKeyEnabled())
				{
					String s = GetFilePath(crrowcd);
					sb.Append(connectTag).Append(LookupValue(s)).Append("=").Append(GetPortSetting(s));

                    ifitem.SetAttr("paramname#", s);
                    ifitem.SetAttr("paramvalue#", valueV.Get(s));


					paramKV.Append("; ").Append(this.connection.GetMarkerChar()).Append(s).Append("=").Append(valueV.Get(s));
					connectTag = ", ";
				}
			}

			// The separator is reset so that the first WHERE term gets a space instead of a
			// trailing comma.
			connectTag = " ";
			cursorOfkeyV = FileUtils.CopyMap<string, ColumnFilter>(keyV) as ListCursor;
			// The WHERE list takes only key columns, joined by " AND ". Parameters for both lists
			// go into the same ifitem in the order they appear.
			sb.Append(connectTag).Append("WHERE");
			for (; cursorOfkeyV.HasNext(); )
			{
				ColumnFilter crrowcd = keyV.Get((String)cursorOfkeyV.Next());
				if (crrowcd.IsKeyEnabled())
				{
					String s = GetFilePath(crrowcd);
					sb.Append(connectTag).Append(LookupValue(s)).Append("=").Append(GetPortSetting(s));

                    ifitem.SetAttr("paramname#", s);
                    ifitem.SetAttr("paramvalue#", valueV.Get(s));


					paramKV.Append("; ").Append(this.connection.GetMarkerChar()).Append(s).Append("=").Append(valueV.Get(s));
					connectTag = " AND ";
				}
			}

			WriteLog(TransferPump.ReplaceText<string, string, string>("SQLCommand: ", EdiHelpers.FormatAsString<object>(sb, 'Ĝ', 346), EdiHelpers.FormatAsString<object>(paramKV, 'β', 1012), 'ɖ', 'ɝ'));
			// The result is not checked, so an update that matches no row does not count as an
			// error here.
			this.RunQueryItem(sb.ToString(), ifitem);
		}

		/// <summary>
		/// Insert record in database table.
		/// </summary>
		/// <param name="tableName">The destination table name.</param>
		/// <param name="valueV">The value map between column and value.</param>
		private void UPDATEOP(String tableName, TypedTable<String, String> valueV)
		{
			// Builds "INSERT INTO table (c1, c2) VALUES (p1, p2)" from every entry in valueV, with
			// the column list and placeholder list in the same order.
			TextBuilder sb = new TextBuilder(PathAndCryptoSupport.JoinPaths<string, string>("INSERT INTO ", tableName, 439, 400));
			TextBuilder sb2 = new TextBuilder(") VALUES");
			TextBuilder paramKV = new TextBuilder();
			RSBItem ifitem = this.Context.CreateItem();

			ListCursor cursorOfvalueV = FileUtils.CopyMap<string, string>(valueV) as ListCursor;
			// The first item opens both lists with " (", and later items add ", ". sb2 then closes
			// the VALUES list after being appended to sb.
			String connectTag = " (";
			for (; cursorOfvalueV.HasNext(); )
			{
				String s = (string)cursorOfvalueV.Next();
				sb.Append(connectTag).Append(LookupValue(s));
				sb2.Append(connectTag).Append(GetPortSetting(s));

                ifitem.SetAttr("paramname#", s);
                ifitem.SetAttr("paramvalue#", valueV.Get(s));


				paramKV.Append("; ").Append(this.connection.GetMarkerChar()).Append(s).Append("=").Append(valueV.Get(s));
                connectTag = ", ";
            }
			// With an empty valueV this gives "INSERT INTO table) VALUES)". Upsert avoids that by
			// requiring at least one column.
			sb.Append(sb2).Append(")");

			WriteLog(TransferPump.ReplaceText<string, string, string>("SQLCommand: ", EdiHelpers.FormatAsString<object>(sb, '¼', 250), EdiHelpers.FormatAsString<object>(paramKV, 'ϲ', 948), 'ʶ', 'ʽ'));
			this.RunQueryItem(sb.ToString(), ifitem);
		}

		/// <summary>
		/// Execute the template query of the table for one record.
		/// </summary>
		/// <param name="valueV">The value map between column and value.</param>
		/// <param name="sqlQuery">The SQL statement of the template.</param>
		/// <returns>The rows returned by the query.</returns>
        private TypedList<TypedTable<String, String>> InsertInfo(TypedTable<String, String> valueV, string sqlQuery)
        {
        	// Takes the parameter names from the template query. Each must be in valueV, or the
        	// row fails with "value of parameter ... is unknown".
        	TypedList<string> valueList = this.ParseQuery(sqlQuery);
        	TextBuilder paramVL = new TextBuilder();
        	RSBItem ifitem = this.Context.CreateItem();
        	
        	for (int i = 0; i < valueList.CountItems(); i++)
        	{
        		string ifName = this.connection.EscapeValue(valueList.PeekAt(i));
        		// Names are escaped by the connection before the lookup, so valueV keys must match
        		// the escaped form.
        		if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(valueV, ifName, 607, 'Ȅ'))
        		{
        			throw new BusException(TransferPump.ReplaceText<string, string, string>("The value of parameter ", ifName, " is unknown.", '΅', 'Ύ'));
       			}
        		ifitem.SetAttr("paramname#", ifName);
        		ifitem.SetAttr("paramvalue#", valueV.Get(ifName));
        		paramVL.Append("; ").Append(this.connection.GetMarkerChar()).Append(ifName).Append("=").Append(valueV.Get(ifName));
        	}
        	// The query is rewritten with the parsed parameter list before it runs.
        	sqlQuery = this.BuildPath(sqlQuery, valueList);
			WriteLog(TransferPump.ReplaceText<string, string, string>("SQLCommand: ", sqlQuery, EdiHelpers.FormatAsString<object>(paramVL, 'Æ', 128), '˱', '˺'));
			object result = this.RunQueryItem(sqlQuery, ifitem);
			// Returns null if the result is not a list of rows. LoadTable ignores the result
			// either way.
			return result as TypedList<TypedTable<String, String>>;
        }
    }
}
