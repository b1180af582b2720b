/*
 * Runs each output template against a relational database and turns the returned rows into XML
 * message bodies, with either one message per row or one batched message per template. Run walks
 * the templates, and QueryTemplate opens the transactions, names the messages and reports the
 * outcome. QueryData builds and runs the SELECT through GenerateSqlStr and PrepareSqlCommand,
 * writes each row with GenerateRowXml, and descends into child tables through GenerateTableXml,
 * pushing the current row with AddRef around that descent and popping it after. When a template
 * skips processed rows, each row's key and optional SHA1 hash are checked against a history table
 * and then recorded in it. Init creates that table once per port id, under a lock on a static map
 * shared by every instance. TransactionId is cleared by ResetState before each template, and
 * DigestAlgorithm is created once and reused across rows.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.DatabaseOps
{
    /// <summary>
    /// Query rows from a database and write them as XML messages.
    /// </summary>
    public class DownloadFile : DatabasePortOperation, RSBOperation
    {
        /// <summary>
        /// Appended after every key value and every name=value pair so that different splits cannot
        /// collide: values "ab","c" give "ab\0c\0", while "a","bc" give "a\0bc\0".
        /// </summary>
        private const string Separator = "\0";

        /// <summary>
        /// Query data from database.
        /// </summary>
        public override string Info()
        {
            string s = @"<rsb:info desc='Query data from relation database.'><input name=PortId        desc='Port ID' required=true /><input name='IsAuto'      desc='Is automation.' def='false' /><input name='Templates#'  desc='The template names.' /><output name='Result'     desc='The result for the query.' /></rsb:info>";
            
            return s;
        }


        /// <summary>
        /// Execute this operation.
        /// </summary>
        public override void Exec(RSBContext ctx)
        {
            base.Exec(ctx);
        } //End Exec Func

        
        #region Run Functions
        /// <summary>
        /// Override the function: Run of DatabasePortOperation.
        /// </summary>
        protected internal override void Run()
        {
            // In automatic mode the run is skipped unless it is due. The last query timestamp gets
            // its hour from GetSentSubfolder, and if comparing it with the current time gives a
            // positive result, Run returns before loading templates, and the saved timestamp stays
            // unchanged.
            if(isAuto)
            {
                FlexibleDateTime nextQuery = connection.GetLastQueryTimestamp();
                nextQuery.SetHour(connection.GetSentSubfolder());
                if(nextQuery.CompareValue(FlexibleDateTime.Create()) > 0)
                    return;
            } //end if

            try
            {
                LoadTemplates(connection.GetOutputTemplate());
                // The cursor yields template names, and each name is used as a key to fetch its
                // schema from templates.
                Object cursor = FileUtils.CopyMap<string, TemplateSchema>(templates);
                while((cursor as ListCursor).HasNext())
                {
                    string templateName = (string)((ListCursor)cursor).Next();
                    TemplateSchema template = (TemplateSchema)templates.Get(templateName);
                    // A zero mask falls back to 8. Any other mask throws, and the catch below ends
                    // the loop, so templates after the offending one are not queried in this run.
                    int operation = template.GetOperationMask() != 0 ? template.GetOperationMask() : 8;

                    if(operation != 8)
                        throw new BusException("The root table operation should be SELECT.");

                    QueryTemplate(templateName, template); //Query data.
                } //end while
            }
            catch(Exception ex)
            {
                // lastError is also set inside QueryTemplate, which catches its own failures.
                // Either way, the finally block below turns a non-empty value into an exception
                // after the loop.
                lastError = FileUtils.ExceptionMessage(ex);
                WriteLog(lastError);

                if(isAuto && session.NotifyByEmail())
                    As2Connector.NotifyAdministrator(Context, session, "SQLServer Automation Failure: Query Failure.", "An attempt to query data from [" + portId + "] failed: \r\n" + lastError);
            }
            finally
            {
                // Runs after success or failure alike. The connection is reloaded before the
                // timestamp is set and saved, so the next automatic run is measured from this
                // attempt whatever its outcome.
                if(isAuto)
                {
                    connection.Load();
                    connection.SetLastQueryTimestamp(FlexibleDateTime.Create());
                    ((PortBase2)connection).Save();
                } //end if

                // Rethrows only after the automatic timestamp has been saved. Because
                // QueryTemplate swallows its exceptions, one failed template still lets the
                // remaining templates run before this throw.
                if(!FileUtils.IsNullOrEmpty(lastError))
                    throw new RSBException("QueryData", lastError); //Make sure the port knows something was wrong.
            } //End Catch

        } //End Run


        /// <summary>
        /// Reset the base operation.
        /// </summary>
        protected internal override void ResetState()
        {
            base.ResetState();

            // Clearing the id means EndDbTransaction acts only on a database transaction opened
            // for the current template.
            TransactionId = null;
        }


        /// <summary>
        /// Open the log.
        /// </summary>
        protected internal override void OpenLog()
        {
            StartLog(2);
        }
        #endregion


        #region Utilities
        /// <summary>
        /// Query one template and generate its messages.
        /// </summary>
        void QueryTemplate(string templateName, TemplateSchema template)
        {
            // Outcome code passed to both transaction ends, ApplyReceiveStatus and LogTransfer: it
            // stays 0 when no message is produced, becomes 1 on an exception and 2 on success.
            // Only 2 commits, so the two warning outcomes roll back.
            int action = 0;
            // Fallback message with the unnumbered file name. It is added to messages only when an
            // exception occurs before any message exists, so the failure still goes through the
            // status, hook and transfer log in the finally block.
            MimeMessage3 rspOp = new MimeMessage3(MimeMessage3.GenerateMessageId(portId));
            string baseName = template.Name() + "_" + FlexibleDateTime.Create().FormatWith("");
            TypedList<MimeMessage3> messages = new TypedList<MimeMessage3>();
            string errorMessage = null;

            // Must come before BeginDbTransaction, which assigns the new TransactionId that
            // ResetState would otherwise clear.
            ResetState();
            try
            {
                rspOp.SetFileName(BuildFileName(baseName, 0));
                BeginTransaction();
                // A database transaction is opened only when processed rows are skipped. Its Init
                // call makes sure the history table exists before QueryData reads or inserts
                // history rows.
                if(template.GetSkipProcessedRows())
                    BeginDbTransaction();

                WriteLog("Begin generating XML file.");

                int recordCount = QueryData(template, messages);

                // recordCount counts every row the query returned, including skipped ones. Zero
                // means the query matched nothing, while a positive count with no messages means
                // every row was already in history.
                if(recordCount == 0)
                {
                    if(connection.IsLogDebug())
                        Log("warning", "The query did not return any matching rows.");

                    Context.SetOutput("result", "warning");
                    Context.SetOutput("message", "The query did not return any matching rows.");
                    Context.PushItem();
                }
                else if(messages.CountItems() == 0)
                {
                    if(connection.IsLogDebug())
                        Log("warning", "No new rows detected.");

                    Context.SetOutput("result", "warning");
                    Context.SetOutput("message", "No new rows detected.");
                    Context.PushItem();
                }
                else
                {
                    // A single message keeps the unnumbered name. Several messages are numbered
                    // from 1, so three messages get indexes 1, 2 and 3 in BuildFileName.
                    if(messages.CountItems() == 1)
                    {
                        messages.PeekAt(0).SetFileName(rspOp.GetFileName());
                    }
                    else
                    {
                        for(int recCount = 0; recCount < messages.CountItems(); recCount ++)
                        {
                            messages.PeekAt(recCount).SetFileName(BuildFileName(baseName, recCount + 1));
                        } //End For
                    } //End Else

                    WriteLog("End generating XML file.");
                    action = 2;

                    Context.SetOutput("result", "success");
                    Context.SetOutput("message", "Retrieved data successfully.");
                    Context.PushItem();
                } //End Else
            }
            catch(Exception ex)
            {
                // Marks failure so that the finally block rolls back both transactions, including
                // history rows inserted under TransactionId during this template.
                action = 1;

                if(messages.CountItems() == 0)
                    messages.Add(rspOp);

                errorMessage = FileUtils.ExceptionMessage(ex);
                // Feeds Run's final rethrow. The loop in Run still goes on to the next template,
                // because this catch does not rethrow.
                lastError = errorMessage;
                WriteLog(errorMessage);

                Context.SetOutput("result", "error");
                Context.SetOutput("message", errorMessage);
                Context.PushItem();

                if(isAuto && session.NotifyByEmail())
                    As2Connector.NotifyAdministrator(Context, session, "SQLServer Automation Failure: Query Failure.", "An attempt to query data from [" + portId + "] failed: \r\n" + errorMessage);
            }
            finally
            {
                // Commits only on action 2. EndDbTransaction does nothing when no database
                // transaction was opened for this template.
                EndTransaction(2 == action);
                EndDbTransaction(2 == action);

                // Each message, including the fallback, gets its receive status and runs the
                // after-receive hook with the template name as an argument, and the hook's
                // returned text is logged. It also gets a transfer log entry whose path is the
                // received subfolder joined with the message id.
                foreach(MimeMessage3 message in messages)
                {
                    As2Connector.ApplyReceiveStatus((Port2)connection, message, action, null);
                    WriteLog(As2Connector.RunAfterReceiveWithArgs(Context, (Port2)connection, message, errorMessage, 
                        new string[] { "TemplateName", templateName }
                    ));

                    LogTransfer(message, FileUtils.CombineRelativePath(connection.GetReceivedSubfolder(), message.GetMessageId()), 2, action);
                } //end foreach
            } //End Finally
        } //End QueryTemplate


        /// <summary>
        /// Generate XML messages for the given template.
        /// </summary>
        int QueryData(TemplateSchema template, 
                      TypedList<MimeMessage3> messages)
        {
            // Maps each column's file path to its filter. The map checks SQL parameter names,
            // selects the row fields for output and supplies the key columns for history.
            TypedTable<string,ColumnFilter> document = BuildParamsList(template);
            TypedList<TypedTable<string,string>> paramsList = PrepareSqlCommand(template, document);

            int recCount = 0;
            string sTempStr = "";

            MimeMessage3 rspMsg = null;
            TextBuilder xmlList = null;

            // Batch mode shares one message and one buffer across all rows. A configured root
            // element wraps them, and row elements are then indented by one tab.
            if(connection.GetBatchResults())
            {
                rspMsg = new MimeMessage3(MimeMessage3.GenerateMessageId(portId));
                xmlList = new TextBuilder();

                if(!FileUtils.IsNullOrEmpty(connection.GetRootElement()))
                {
                    xmlList.Append("<").Append(connection.GetRootElement()).Append(">").Append(FileUtils.ValueSeparator);
                    sTempStr = "\t";
                } //end if
            } //end if

            // In per-row mode, a fresh message is created before the history check, so the message
            // id recorded in history is the one the row's XML goes into. A skipped row's message
            // is simply dropped.
            for(int pCount = 0; pCount < paramsList.CountItems(); pCount ++)
            {
                TypedTable<string,string> row = paramsList.PeekAt(pCount);

                if(!connection.GetBatchResults()) //One message for each row
                {
                    rspMsg = new MimeMessage3(MimeMessage3.GenerateMessageId(portId));
                    xmlList = new TextBuilder();
                } //end if

                // A row is skipped only when history holds its key with no hash to compare, or
                // with a matching hash. When both the key and the hash are empty, the row is
                // emitted and nothing is recorded.
                if(template.GetSkipProcessedRows())
                {
                    string uniqueKey = GetUniqueKey(document, row);
                    string hash = "";

                    if(template.GetCheckModification())
                    {
                        // Created on first use and kept in the instance, so later rows and
                        // templates reuse the same SHA1 object.
                        if(DigestAlgorithm==null)
                            DigestAlgorithm = System.Security.Cryptography.HashAlgorithm.Create("SHA1");

                        hash = GetHashKey(row);
                    } //End If

                    if(!(FileUtils.IsNullOrEmpty(uniqueKey) && FileUtils.IsNullOrEmpty(hash)))
                    {
                        WriteLog("RowId=" + uniqueKey + "; Hash=" + hash);

                        if(isHistoryProcessed(uniqueKey, hash))
                            continue;

                        // History is written before the row's XML is built. In batch mode every
                        // recorded row shares the single batch message id.
                        AddMsgId(rspMsg.GetMessageId(), uniqueKey, hash);
                    } //end if
                } //end if

                xmlList.Append(sTempStr).Append("<").Append(template.Name()).Append(">").Append(FileUtils.ValueSeparator);
                GenerateRowXml(template, document, 
                    row, sTempStr + "\t", xmlList);

                // Child tables are written inside the row element, one tab deeper, and each runs
                // its own query while this row stays pushed through AddRef.
                if(template.GetTables().CountEntries() > 0)
                {
                    AddRef(row);

                    Object tables = FileUtils.CopyMap<string, TemplateSchema>(template.GetTables());
                    while(((ListCursor)tables).HasNext())
                        GenerateTableXml(
                            template.FindTable((string)((ListCursor)tables).Next()), sTempStr + "\t", xmlList);

                    PopRef();
                } //end if

                xmlList.Append(sTempStr).Append("</").Append(template.Name()).Append(">").Append(FileUtils.ValueSeparator);

                //发送一条输出消息
                if(!connection.GetBatchResults())
                {
                    // Per-row mode finishes the message here as UTF-8 bytes of the buffer.
                    rspMsg.SetBodyBytes(FileUtils.GetUtf8Bytes(xmlList.ToString()));
                    messages.Add(rspMsg);
                } //End If

                recCount = recCount + 1;
            } //end for

            
            // The batch message is added only if at least one row was emitted, so a batch whose
            // rows were all skipped yields no message and QueryTemplate reports no new rows.
            if(recCount > 0 && connection.GetBatchResults())
            {
                if(!FileUtils.IsNullOrEmpty(connection.GetRootElement()))
                {
                    xmlList.Append("</").Append(connection.GetRootElement()).Append(">").Append(FileUtils.ValueSeparator);
                } //end if
                    
                rspMsg.SetBodyBytes(FileUtils.GetUtf8Bytes(xmlList.ToString()));

                messages.Add(rspMsg);
            } //END IF
            
            // Returns the number of rows the query produced, not the number emitted. QueryTemplate
            // relies on this to tell an empty query apart from all-skipped rows.
            return paramsList.CountItems();
        } //end QueryData


        /// <summary>
        /// Generate Table XML.
        /// </summary>
        void GenerateTableXml(TemplateSchema template, 
            string indent,
            TextBuilder xmlBuffer)
        {
            // Same element layout as QueryData's row loop, but without history checks or messages:
            // every returned child row is appended to the parent's buffer, and nesting recurses
            // for deeper tables.
            TypedTable<string,ColumnFilter> document = BuildParamsList(template);
            TypedList<TypedTable<string,string>> paramsList = PrepareSqlCommand(template, document);

            for(int pCount = 0; pCount < paramsList.CountItems(); pCount ++)
            {
                TypedTable<string,string> row = paramsList.PeekAt(pCount);
                xmlBuffer.Append(indent).Append("<").Append(template.Name()).Append(">").Append(FileUtils.ValueSeparator);
                GenerateRowXml(template, document, row, indent + "\t", xmlBuffer);

                if(template.GetTables().CountEntries() > 0)
                {
                    AddRef(row);

                    Object tables = FileUtils.CopyMap<string, TemplateSchema>(template.GetTables());
                    while(((ListCursor)tables).HasNext())
                        GenerateTableXml(template.FindTable((string)((ListCursor)tables).Next()), indent + "\t", xmlBuffer);

                    PopRef();
                } //end if

                xmlBuffer.Append(indent).Append("</").Append(template.Name()).Append(">").Append(FileUtils.ValueSeparator);
            } //end FOR
        } //End GenerateTable


        /// <summary>
        /// Build the column map of the template.
        /// </summary>
        TypedTable<string,ColumnFilter> BuildParamsList(TemplateSchema template)
        {
            // Keys are the column file paths from GetFilePath, and values are the column filters
            // found through FindColumn for each column name in the template.
            TypedTable<string,ColumnFilter> document = new TypedTable<string,ColumnFilter>();
            Object columns = FileUtils.CopyMap<string,ColumnFilter>(template.GetColumns());

            while((columns as ListCursor).HasNext())
            {
                ColumnFilter column = template.FindColumn((string)((ListCursor)columns).Next());
                document.Put(GetFilePath(column), column);
            }

            return document;
        }


        /// <summary>
        /// Prepare Sql Command and execute it.
        /// </summary>
        TypedList<TypedTable<string,string>> PrepareSqlCommand(TemplateSchema template, 
                                                  TypedTable<string,ColumnFilter> columns)
        {
            // The statement comes from GenerateSqlStr, and ParseQuery lists its parameter names.
            // Each name, after EscapeValue, must be a key in columns, or a BusException aborts the
            // template.
            string sqlStr = GenerateSqlStr(template, columns);
            TypedList<string> params0 = (TypedList<string>)ParseQuery(sqlStr);

            TextBuilder paramLog = new TextBuilder();
            RSBItem allParams = Context.CreateItem();

            for(int pCount = 0; pCount < params0.CountItems(); pCount ++) // Each param
            {
                string paramName = connection.EscapeValue(params0.PeekAt(pCount));

                if(!columns.ContainsKey(paramName))
                    throw new BusException("The value of parameter " + paramName + " is unknown.");

                ColumnFilter column = columns.Get(paramName);
                // Only when this Matches check passes is a value bound. The value is the column's
                // text, or ResolveRef's result when the column names a reference. Names and values
                // are added to allParams as repeated paramname#/paramvalue# attribute pairs.
                if(TextHelper2.Matches<string, string>(paramName, GetFilePath(column), 100, 83))
                {
                    string paramValue = column.ToText();
                    if(!FileUtils.IsNullOrEmpty(column.ReferenceName()))
                        paramValue = ResolveRef(column.ReferenceName());

                    allParams.SetAttr("paramname#", paramName);
                    allParams.SetAttr("paramvalue#", paramValue);
                    paramLog.Append("; ").Append(connection.GetMarkerChar()).Append(paramName).Append("=").Append(paramValue);
                } //end if
            } //End for

            // The rewritten statement is the one that is both logged, followed by the
            // marker-prefixed name=value pairs, and run.
            sqlStr = BuildPath(sqlStr, params0);

            WriteLog("SQLCommand: " + sqlStr + paramLog.ToString());

            // The result is cast to a list of rows, each a table from column name to value.
            Object hIC = RunQueryItem(sqlStr, allParams);

            return (TypedList<TypedTable<string,string>>)hIC;
        }


        /// <summary>
        /// Build the unique key of a row from its key columns.
        /// </summary>
        string GetUniqueKey(TypedTable<string,ColumnFilter> columns, TypedTable<string,string> row)
        {
            // Joins the values of key-enabled columns in cursor order, each followed by Separator.
            // Key columns id=5 and site=A give "5\0A\0", and a template with no key columns gives
            // an empty key.
            TextBuilder key = new TextBuilder();
            Object p = FileUtils.CopyMap<string,ColumnFilter>(columns);

            while((p as ListCursor).HasNext())
            {
                string name = (string)((ListCursor)p).Next();

                if(columns.Get(name).IsKeyEnabled())
                    key.Append(row.Get(name)).Append(Separator);
            }

            return key.ToString();
        }


        /// <summary>
        /// Compute the hash of a row.
        /// </summary>
        string GetHashKey(TypedTable<string,string> row)
        {
            // Hashes every field of the row, not only the configured columns, as name=value plus
            // Separator. For {id:5, qty:2} that is "id=5\0qty=2\0", so any changed value produces
            // a new hash and the row is emitted again.
            TextBuilder values = new TextBuilder();
            Object p = FileUtils.CopyMap<string,string>(row);

            // Resets the shared algorithm before it is reused for this row.
            DigestAlgorithm.Initialize();
            while((p as ListCursor).HasNext())
            {
                string name = (string)((ListCursor)p).Next();
                values.Append(name).Append("=").Append(row.Get(name)).Append(Separator);
            }

            byte[] bytes = FileUtils.GetUtf8Bytes(values.ToString());
            return FileUtils.BytesToUtf8(FileUtils.BytesToHex(DigestAlgorithm.ComputeHash(bytes, 0, bytes.Length), true));
        }


        /// <summary>
        /// Writes one element per column at the given indent. With GetAllColumns it walks every row
        /// field and then adds configured columns that are missing from the row; otherwise it
        /// writes only the configured columns. Configured columns are written under column.Name(),
        /// and a null value becomes a self-closing element, so a missing Qty with no default text
        /// gives &lt;Qty null="true"/&gt;.
        /// </summary>
        void GenerateRowXml(TemplateSchema template, TypedTable<string,ColumnFilter> columns, TypedTable<string,string> row, string indent, /*seperator*/ 
            TextBuilder xmlBuffer /*XML Buffer*/)
        {
            // The cursor source decides which names are visited: the row's own field names when
            // all columns are output, otherwise the configured column paths.
            Object p = (template.GetAllColumns()? FileUtils.CopyMap<string,string>(row): FileUtils.CopyMap<string,ColumnFilter>(columns));

            while((p as ListCursor).HasNext())
            {
                string name = (string)((ListCursor)p).Next();
                string value = row.Get(name);

                if(columns.ContainsKey(name))
                {
                    ColumnFilter column = columns.Get(name);
                    name = column.Name();

                    // Default text replaces only a null value. An empty string from the database
                    // is kept as is.
                    if(value == null && (column.ToText() ?? "").Length > 0)
                        value = column.ToText();
                }
                else if(!template.GetAllColumns())
                {
                    // Fields the template does not configure are dropped unless all columns are
                    // output.
                    continue;
                } //end if


                xmlBuffer.Append(indent).Append("<").Append(name);
                if(value != null)
                {
                    // The value is cleaned and then XML-escaped before it goes between the tags.
                    xmlBuffer.Append(">").Append(FileUtils.XmlEscape(EnumParser.Clean<string>(value, 642, 648))).Append("</").Append(name).Append(">");
                }
                else
                {
                    xmlBuffer.Append(" null=\"true\"/>");
                } //end if

                xmlBuffer.Append(FileUtils.ValueSeparator);
            } //End While

            // Second pass for configured columns the query did not return. Their value comes only
            // from the column text, and when DefaultIfEmpty yields null they are written with
            // null="true".
            if(template.GetAllColumns())
            {
                p = FileUtils.CopyMap<string,ColumnFilter>(columns);
                while((p as ListCursor).HasNext())
                {
                    string name = (string)((ListCursor)p).Next();
                    
                    if(!row.ContainsKey(name))
                    {
                        ColumnFilter column = columns.Get(name);
                        name = column.Name();

                        string value = FileUtils.DefaultIfEmpty(column.ToText(), null);

                        xmlBuffer.Append(indent).Append("<").Append(name);
                        if(value != null)
                        {
                            xmlBuffer.Append(">").Append(FileUtils.XmlEscape(EnumParser.Clean<string>(value, 537, 531))).Append("</").Append(name).Append(">");
                        }
                        else
                        {
                            xmlBuffer.Append(" null=\"true\"/>");
                        } //end if


                        xmlBuffer.Append(FileUtils.ValueSeparator);
                    } //end if
                } //End While
            } //end If
        } //End GenerateRowXml


        /// <summary>
        /// Generate the SELECT statement for the template.
        /// </summary>
        string GenerateSqlStr(TemplateSchema template, TypedTable<string,ColumnFilter> columns)
        {
            // A non-empty select query on the template is used verbatim. Otherwise a statement is
            // assembled from the columns: the field list uses LookupValue of each key, or * when
            // all columns are output, then FROM the template path, then a WHERE clause.
            string selectQuery = template.GetSelectQuery();

            if(FileUtils.IsNullOrEmpty(selectQuery)) //No select query in the template
            {
                TextBuilder fields = new TextBuilder("");
                TextBuilder where = new TextBuilder("");
                
                string outSep = "";
                string inSep = "";

                Object p = FileUtils.CopyMap<string,ColumnFilter>(columns);
                while((p as ListCursor).HasNext())
                {
                    string name = (string)((ListCursor)p).Next();
                    ColumnFilter column = columns.Get(name);

                    if(!template.GetAllColumns())
                    {
                        fields.Append(outSep).Append(LookupValue(name));
                        outSep = ",";
                    } //end if

                    // A condition is added only for columns with a reference name that
                    // IsMarkedValue does not accept. With columns id and pid, where pid references
                    // a parent, the result is roughly SELECT id,pid FROM t WHERE pid=@pid, with
                    // each field in its LookupValue form.
                    if(!(FileUtils.IsNullOrEmpty(column.ReferenceName()) || connection.IsMarkedValue(column.ReferenceName())))
                    {
                        where.Append(inSep).Append(LookupValue(name)).Append("=@").Append(name);
                        inSep = " AND ";
                    } //End If
                } //end while


                if(fields.Length == 0) //empty
                {
                    fields.Append("*");
                } //end if

                fields.Append(" FROM ").Append(GetTemplatePath(template));

                if(where.Length > 0)
                {
                    // Once its text has been copied into fields, the where buffer is emptied and
                    // reused to assemble the final statement.
                    fields.Append(" WHERE ").Append(where);
                    where.SetLength(0);
                } //end if

                where.Append("SELECT ").Append(fields);

                return where.ToString();
            }
            else
            {
                return selectQuery;
            } //end if
        }


        /// <summary>
        /// Build the file name of a message.
        /// </summary>
        string BuildFileName(string baseName, int index)
        {
            // Index 0 gives baseName.xml. A positive index appends "_" and a number built from
            // "000"+index, so 7 starts as "0007", trimmed by TailOfString relative to its length
            // minus four.
            string fileName = baseName;

            if(index > 0)
            {
                string number = "000" + index;
                fileName = fileName + "_" + TextCodec.TailOfString(number, number.Length - 4);
            } //end if

            fileName = fileName + ".xml";

            // When isLicensed is false, the local file scheme is expanded when one is set, and the
            // name is resolved against the receive folder. When it is true, the plain name is
            // returned.
            if(!isLicensed)
            {
                if(!FileUtils.IsNullOrEmpty(connection.GetLocalFileScheme()))
                    fileName = As2Connector.ExpandFileTemplate(connection.GetLocalFileScheme(), fileName, (Port2)connection);

                fileName = FileUtils.GetFileName3(Context, FileUtils.ResolveTemplatePath(Context, fileName, connection.GetReceiveFolder()));
            } //end if

            return fileName;
        }


        /// <summary>
        /// Check whether the row has been processed.
        /// </summary>
        bool isHistoryProcessed(string rowId, string hash)
        {
            // Looks up every history row with the same rowid. A match counts as processed when no
            // hash was computed, or when any stored hash matches; no rows means the row is new.
            RSBItem p = Context.CreateItem();
            p.SetAttr("paramname#", "rowid"); p.SetAttr("paramvalue#", rowId);

            RSBItem[] items = ExecJob("SELECT timestamp,messageid,hash FROM history WHERE rowid=@rowid", p);

            for(int i = 0; i < items.Length; i ++)
            {
                RSBItem item = items[i];

                if(FileUtils.IsNullOrEmpty(hash) || TextHelper2.Matches<string, string>(hash, item.GetAttr("db:hash"), 365, 346))
                {
                    WriteLog("The item has been processed, Timestamp=" + item.GetAttr("db:timestamp") + "; MessageId=" + item.GetAttr("db:messageid"));
                    return true;
                } //end if
            } //end for

            return false;
        }


        /// <summary>
        /// Add a message id to history.
        /// </summary>
        void AddMsgId(/*MessageId*/
                      string messageId, /*Unique key*/ 
                      string rowId, /*Hash*/
                      string hash)
        {
            RSBItem p = Context.CreateItem();

            // All four parameters are passed as repeated name/value pairs. The timestamp is
            // written to millisecond precision, and the insert joins TransactionId through
            // ExecJob, so a rollback removes it.
            p.SetAttr("paramname#", "timestamp"); p.SetAttr("paramvalue#", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
            p.SetAttr("paramname#", "messageid"); p.SetAttr("paramvalue#", messageId);
            p.SetAttr("paramname#", "rowid"); p.SetAttr("paramvalue#", rowId);
            p.SetAttr("paramname#", "hash");  p.SetAttr("paramvalue#", hash);

            ExecJob("INSERT INTO history(timestamp,messageid,rowid,hash) "
                + "VALUES (@timestamp,@messageid,@rowid,@hash)", p);
        }
        #endregion


        #region Database Functions
        /// <summary>
        /// Begin a database transaction.
        /// </summary>
        void BeginDbTransaction()
        {
            // Init runs before TransactionId is assigned, so its probe and CREATE statements go
            // out with a null transaction id. Queries and inserts after this point carry the new
            // id through ExecJob.
            Init();

            RSBItem p = Context.CreateItem();
            TransactionId = As2Connector.CreateMessageId();

            p.SetAttr("conn", GetConnectionString());
            p.SetAttr("provider", DbHelper.GetProviderName());
            p.SetAttr("transactionid", TransactionId);

            Context.GetFeed(new MelmeTro.DbOps.BeginTransaction(), p);
        }


        /// <summary>
        /// Commit or roll back the database transaction if it exists.
        /// </summary>
        void EndDbTransaction(bool commit)
        {
            // A null id means no database transaction was begun for this template, so nothing is
            // sent.
            if(TransactionId != null)
            {
                RSBItem p = Context.CreateItem();

                p.SetAttr("conn", GetConnectionString());
                p.SetAttr("provider", DbHelper.GetProviderName());
                p.SetAttr("transactionid", TransactionId);
                p.SetAttr("transactionaction", commit ? "commit" : "rollback");

                Context.GetFeed(new MelmeTro.DbOps.EndTransaction(), p);
            } //end if
        }


        /// <summary>
        /// Check the history table whether it has been initialized.
        /// </summary>
        void Init()
        {
            // initializedPorts is static and is locked here, so concurrent operations check and
            // create history at most once per port id. The probe with 0=1 returns no rows but
            // throws when the table is absent, which leads to the CREATE.
            TypedTable<string,string> ceV = initializedPorts;
            
            Monitor.Enter(ceV);
            try
            {
                if(!(initializedPorts.ContainsKey(portId)
                    && FileUtils.ParseBool(initializedPorts.Get(portId), false)))
                {
                    try
                    {
                        try
                        {
                            ExecuteSql("SELECT * FROM history WHERE 0=1");
                        }
                        catch(Exception)
                        {
                            ExecuteSql("CREATE TABLE history (  Timestamp DATETIME NOT NULL,  MessageId VARCHAR(250) NOT NULL,  RowId VARCHAR(250) NOT NULL,  Hash VARCHAR(250) NOT NULL)");
                            try
                            {
                                // Failure to create the index is ignored, and the table is still
                                // used without it.
                                ExecuteSql("CREATE INDEX IF NOT EXISTS RowId_Index on history (RowId);");
                            }
                            catch(Exception)
                            {
                                ;//No matter
                            } //end Catch
                        } //end catch

                        // Once a port is marked True, later calls skip the probe. An RSBException
                        // marks it False and is rethrown, while other exception types pass out
                        // without updating the map.
                        initializedPorts.Put(portId, "True");
                    }
                    catch(RSBException rsb)
                    {
                        initializedPorts.Put(portId, "False");
                        throw rsb;
                    } //end catch
                } //End if
            }
            finally
            {
                Monitor.Exit(ceV);
            } //end Lock
        }


        /// <summary>
        /// Execute SQL and return results.
        /// </summary>
        /// <param name="sql">SQL Statement.</param>
        RSBItem[] ExecuteSql(string sql)
        {
            // Runs a statement with no parameters through ExecJob.
            Object p = ExecJob(sql, Context.CreateItem());
            return (RSBItem[])p;
        }


        /// <summary>
        /// Execute SQL and return results with parameter lists.
        /// </summary>
        /// <param name="sql">SQL Statement.</param>
        /// <param name="execParams">Execute parameter list.</param>
        RSBItem[] ExecJob(string sql, RSBItem execParams)
        {
            // Every statement carries the connection string, the provider and the current
            // TransactionId, which is null outside a database transaction. The feed's result is
            // cast to an item array.
            execParams.SetAttr("conn", GetConnectionString());
            execParams.SetAttr("provider", DbHelper.GetProviderName());
            execParams.SetAttr("transactionid", TransactionId);
            execParams.SetAttr("query", sql);

            Object bts = Context.GetFeed(new MelmeTro.DbOps.Query(), execParams);
            return (RSBItem[])bts;
        }
        #endregion


        #region Fields
        /// <summary>
        /// For generating the Sha1 of a row.
        /// </summary>
        private HashAlgorithm DigestAlgorithm = null;

        /// <summary>
        /// Transaction Id
        /// </summary>
        private string TransactionId = null;

        /// <summary>
        /// Keyed by port id with "True" or "False". It is shared by every instance and read or
        /// written only under the lock in Init.
        /// </summary>
        private static TypedTable<string,string> initializedPorts = new TypedTable<string,string>();
        #endregion Fields
    } // End Class DownloadFile
} //End Namespcae
