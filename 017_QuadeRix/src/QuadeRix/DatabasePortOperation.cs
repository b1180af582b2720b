/*
 * Base class for database port operations. Exec stores the context and reads the license and auto
 * flags. It then resolves the port connection and its connection profile, probes the ADO.NET
 * provider and calls the subclass's Run. Any failure is logged and rethrown as a BusException, and
 * Finish runs in every case. Helpers share one state record: the transaction id set by
 * BeginTransaction and sent by EndTransaction and RunQueryItem, the reference depth used by
 * AddRef, PopRef and ResolveRef, and the log name and path set by StartLog. Queries and
 * transaction steps go to the context as feed items carrying the connection's provider, location
 * and user.
 */
using System;
using System.Collections;
using MelmeTro;
using System.Xml.XPath;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Data.Common;
using System.Text;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	/// <summary>
	/// All database port operations will extend this base class.  We
	/// will include re-usable components here.
	/// </summary>
	
	public abstract class DatabasePortOperation
	{
		/// <summary>Signs a hash with the named hash algorithm; the last two arguments are not used.</summary>
		internal static byte[] l<T0, T1>(T0 rsa, byte[] hash, T1 hashName, char check1, int check2)
		{
			// Passing anything other than an RSACryptoServiceProvider throws InvalidCastException
			// at this cast.
			return ((System.Security.Cryptography.RSACryptoServiceProvider)(object)rsa).SignHash(hash, (string)(object)hashName);
		}

		/// <summary>
		/// Assigned in Exec; the helpers below read it, so they can only run once Exec has started.
		/// </summary>
		protected internal RSBContext Context;
		
		protected internal string portId;
		protected internal RssConnector connection;
		protected internal ConnectionProfile session;
		
		/// <summary>
		/// Both flags are set in Exec before Run is called.
		/// </summary>
		protected internal bool isLicensed = false;
		protected internal bool isAuto = false;
		/// <summary>
		/// Holds the message of the exception that Exec caught; ResetState clears it.
		/// </summary>
		protected internal string lastError;
		/// <summary>
		/// Null until LoadTemplates runs. Keys are template file names without the extension.
		/// </summary>
		protected internal TypedTable<string, TemplateSchema> templates = null;
		/// <summary>
		/// Attribute tables added by AddRef. Only the first state.q entries are searched by
		/// ResolveRef.
		/// </summary>
		private TypedList<TypedTable<string, string>> hashTable = new TypedList<TypedTable<string, string>>();
		private FileLogger logger;
		/// <summary>
		/// Trail log paths queued by LogTransfer. Finish copies the working log to each of them.
		/// </summary>
		private TypedList<string> trailLogFiles = new TypedList<string>();
		
		private LogListenerBase.LogRecord state;
		
		/// <summary>
		/// Starts with no log service, depth 0, no transaction id and empty log name and path.
		/// </summary>
		protected DatabasePortOperation()
		{
			state = new LogListenerBase.LogRecord();
			state.I = null;
			state.q = 0;
			state.n = null;
			state.Y = "";
			state.K = "";
		}
		
		public abstract string Info();
		
		protected internal abstract void Run();
		
		public virtual void Exec(RSBContext ctxt)
		{
			// This call sits outside the try, so a failure here skips the error logging and
			// Finish.
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(ctxt);
			
			try
			{
				this.Context = ctxt;
				
				RSBLogService logSrv = (RSBLogService) ctxt.GetService("log.service");
				state.I = logSrv;
				
				this.isLicensed = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
				// A missing or unreadable "isauto" input falls back to false.
				this.isAuto = FileUtils.ParseBool(ctxt.GetInput("isauto"), false);
				
				this.portId = ctxt.GetInput("portid");
				
				this.connection = (RssConnector)Port2.GetPort(DbHelper.ReadDataPath(ctxt), this.portId);
				// The profile is looked up by the port's type, so the port must be resolved first.
				this.session = ConnectionProfile.GetProfile(DbHelper.ReadDataPath(ctxt), ((Port2)this.connection).GetPortType());
				
				// Probing the provider before Run makes a missing driver fail before any work is
				// done.
				this.LoadProvider();
				
				this.Run();
			}
			catch (Exception e)
			{
				// Only the message survives; the rethrown BusException does not keep the original
				// exception type.
				this.lastError = FileUtils.ExceptionMessage(e);
				//Log the errors.
				this.LogError3(this.lastError);
				
				throw new BusException(lastError);
			}
			finally
			{
				// Runs after both success and failure; if Finish itself throws, its exception
				// replaces the one from the catch.
				this.Finish();
			}
		}
		
		protected internal virtual void LoadProvider()
		{
			// Can the driver be loaded?
			try
			{
				// Creating and closing one connection is the probe. Any failure is replaced by a
				// message naming the provider kind.
				ConnectionFactory da = new ConnectionFactory(connection.GetConnectionKind());
				ConnectionSettings16.CloseConnection<System.Data.Common.DbConnection>(da.CreateConnection(), 775, '\u0364');
			}
			catch (Exception)
			{
				throw new BusException("Unable to load ADO.NET provider " + connection.GetConnectionKind() + " to connect to database.  Make sure this driver is installed on your machine and MelmeTro Connect can access it.  See the help section for more details.");
			}
		}
		
		protected internal virtual void Finish()
		{
			// The log is closed first so the file can be copied and then deleted.
			closeLog();
			deleteTempFiles();
			
			// The working log is removed only when transfers queued trail copies; otherwise it
			// stays in place.
			if (trailLogFiles.CountItems() > 0)
			{
				this.delLog();
			}
		}
		
		/// <summary>
		/// Prepares the operation for another pass: no transaction id, no error and a reference
		/// depth of zero.
		/// </summary>
		protected internal virtual void ResetState()
		{
			state.n = null;
			lastError = null;
			
			ListClearer.j<System.Collections.ArrayList>(hashTable, 'Ĥ', 'ŷ');
			
			state.q = 0;
		}
		
		/// <summary>
		/// Fills templates either with every *.xml file in dir or, when "templates" inputs exist,
		/// with just those names plus ".xml". Files that do not exist are skipped. An IOException
		/// is only logged, leaving the templates loaded so far. Any other error becomes a
		/// BusException.
		/// </summary>
		protected internal void LoadTemplates(string dir)
		{
			System.Array files = null;
			templates = new TypedTable<string, TemplateSchema>();
			
			int count = Context.GetInputCount("templates");
			
			try
			{
				if (count == 0)
				{
					files = FileUtils.SplitString(dir, "*.xml");
				}
				else
				{
					files = new string[count];
					
					// Fills the array from the end. With inputs "a" and "b", files[1] becomes
					// dir/b.xml and files[0] becomes dir/a.xml.
					while (count-- > 0)
					{
						string templateFile = FileUtils.CombineRelativePath(dir, PathAndCryptoSupport.JoinPaths<string, string>(Context.GetInput("templates", count), ".xml", 897, 934));
						// Blocks template names that climb out of dir, just as DeleteTemplate
						// does.
						if (!IsInsideFolder(dir, templateFile))
						{
							throw new BusException("Invalid template name: " + Context.GetInput("templates", count));
						}
						((string[])files)[count] = templateFile;
					}
				}
				
				// Recounts because the wildcard branch does not know its length in advance.
				count = ((string[])files).Length;
				
				while (count-- > 0)
				{
					string file = ((string[])files)[count];
					if (FileUtils.FileExists(file))
					{
						this.WriteLog(PathAndCryptoSupport.JoinPaths<string, string>("LoadTemplate ", file, 814, 777));
						object template = TemplateSchema.LoadFromFile(file);
						(template as TemplateSchema).CanHandle(this.logger);
						
						// The file name without extension becomes the key used to look the
						// template up later.
						this.templates.Put(FileUtils.GetFileNameWithoutExtension(Context, file), template as TemplateSchema);
					}
				}
			}
			catch (System.IO.IOException io)
			{
				this.WriteLog(FileUtils.ExceptionMessage(io));
			}
			catch (Exception e)
			{
				throw new BusException("Invalid template detected, " + FileUtils.ExceptionMessage(e as Exception));
			}
		}
		
		/// <summary>
		/// Same check as in DeleteTemplate: the path must lie under the folder, with a trailing
		/// separator added and case ignored.
		/// </summary>
		private static bool IsInsideFolder(string folder, string file)
		{
			string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(file).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// The file logger comes from StartLog or from an OpenLog override. Any failure while
		/// writing is reported to the log service and the file logger is closed.
		/// </summary>
		protected internal void WriteLog(string msg)
		{
			try
			{
				if (logger == null)
				{
					this.OpenLog();
				}
				logger.WriteEntry(msg);
			}
			catch (Exception le)
			{
				this.LogError3("(Database) Unable to write log file (" + FileUtils.ExceptionMessage(le) + " ).");
				closeLog();
			}
		}
		
		protected internal void LogException(Exception e)
		{
			// Does nothing before Exec has stored a log service.
			if (state.I != null)
			{
				state.I.LogError(e);
			}
		}

		protected internal void LogError3(string msg)
		{
			if (state.I != null)
			{
				state.I.LogError(msg);
			}
		}

		protected internal void LogDebug(string msg)
		{
			this.Log("debug", msg);
		}

		protected internal void Log(string type, string msg)
		{
			if (state.I != null)
			{
				state.I.Log(type, msg);
			}
		}
	
		/// <summary>
		/// Empty here; subclasses can override it to open the file logger on demand.
		/// </summary>
		protected internal virtual void OpenLog()
		{}

		/// <summary>
		/// Direction 1 writes "&lt;time&gt;-sent.log" in the sent subfolder; any other value writes
		/// "&lt;time&gt;-received.log" in the received subfolder. The subfolder is created if
		/// needed.
		/// </summary>
		protected internal void StartLog(int direction)
		{
			string folder;
			
			try
			{
				state.Y = PathAndCryptoSupport.JoinPaths<string, string>(FlexibleDateTime.Create().FormatWith(""), direction == 1 ? "-sent" : "-received", 1002, 973);
				
				folder = direction == 1 ? ((Port2)connection).GetSentSubfolder() : connection.GetReceivedSubfolder();
				FileUtils.CreateDirectory(Context, folder);
				
				state.K = PathAndCryptoSupport.JoinPaths<string, string>(FileUtils.CombineRelativePath(folder, state.Y), ".log", 440, 415);
				logger = new FileLogger(((Port2)connection).GetPortType(), state.K);
			}
			catch (Exception)
			{
				// state.Y may still be empty if the failure came before the name was built.
				throw new BusException("unable to create logfile" + state.Y);
			}
		}

		/// <summary>
		/// Creates a new transaction id and announces it to the BeginTransaction feed. Later
		/// RunQueryItem and EndTransaction calls pass the same id.
		/// </summary>
		protected internal void BeginTransaction() 
		{
			this.WriteLog("Begin Transaction");
			 
			object cItem = Context.CreateItem();
			
			state.n = As2Connector.CreateMessageId();
	
			(cItem as RSBItem).SetAttr("provider", connection.GetConnectionKind());
			(cItem as RSBItem).SetAttr("conn", connection.GetDefaultLocation());
			(cItem as RSBItem).SetAttr("user", connection.GetUserName());
			(cItem as RSBItem).SetAttr("password", connection.GetSendFolder());
			(cItem as RSBItem).SetAttr("transactionid", state.n);
	
			// The log shows the location resolved with a masked argument, not the "conn" value
			// sent to the feed.
			object maskedConnection = connection.ResolveLocation("******"); object provider = connection.GetConnectionKind(); object transactionId = state.n;
			
			this.WriteLog(new StringBuilder("ConnectionString: ").Append(maskedConnection).ToString());
			this.WriteLog(new StringBuilder("Provider: ").Append(provider).ToString());
			this.WriteLog(new StringBuilder("TransactionId: ").Append(transactionId).ToString());
		
			Context.GetFeed(new MelmeTro.DbOps.BeginTransaction(), (cItem as RSBItem));
		}

		/// <summary>
		/// Does nothing unless BeginTransaction set an id. True commits and false rolls back. The
		/// id is not cleared here; ResetState clears it.
		/// </summary>
		protected internal void EndTransaction(bool action) 
		{
			if (state.n != null)
			{		
				this.WriteLog("End Transaction: " +  state.n);
				
				object cItem = Context.CreateItem();
	
				(cItem as RSBItem).SetAttr("provider", connection.GetConnectionKind());
				(cItem as RSBItem).SetAttr("conn", connection.GetDefaultLocation());
				(cItem as RSBItem).SetAttr("user", connection.GetUserName());
				(cItem as RSBItem).SetAttr("password", connection.GetSendFolder());
				(cItem as RSBItem).SetAttr("transactionid", state.n);
				(cItem as RSBItem).SetAttr("transactionaction", action ? "commit" : "rollback");
				
				this.WriteLog("TransactionAction: " + (action ? "commit" : "rollback"));
				Context.GetFeed(new MelmeTro.DbOps.EndTransaction(), (cItem as RSBItem));
			}		
		}

		protected internal string GetFilePath(ColumnFilter column)
		{
			// Uses the column's ColumnName, or Name when that is empty, escaped by the connection.
			object path = connection.EscapeValue(FileUtils.DefaultIfEmpty(column.ColumnName(), column.Name()));
			return path as string;
		}

		protected internal string GetTemplatePath(TemplateSchema template)
		{
			// Uses the template's table, or its Name when the table is empty, together with the
			// connection's dialect.
			object sql = DictionaryLookup.i<object, string>(connection.GetDialect(), FileUtils.DefaultIfEmpty(template.GetTable(), template.Name()), 'Ǌ', 481);
			return sql as string;
		}

		protected internal string LookupValue(string fname)
		{
			object s;
			s = DictionaryLookup.i<object, string>(connection.GetDialect(), fname, 'ˊ', 737);
			return s as string;
		}

		/// <summary>
		/// Pushes a table onto the reference stack. When entries left over from earlier pops lie
		/// past the current depth, the table goes in at index state.q; otherwise it is appended.
		/// The depth then grows by one.
		/// </summary>
		protected internal void AddRef(TypedTable<string, string> attrs) 
		{
			if (hashTable.CountItems() > state.q)
			{
				OutputStreamBase.InsertAt<System.Collections.ArrayList, object>(hashTable, state.q, attrs, 'Ö', '²');
			}
			else
			{
				SessionHandler.CollectState<System.Collections.ArrayList, object>(hashTable, attrs, 397, 488);
			}
	
			state.q = state.q + 1;
		}

		protected internal void PopRef() 
		{
			// Only lowers the depth. The table stays in the list but is no longer searched.
			state.q = state.q - 1;
		}

		protected internal string ResolveRef(string ref_name)
		{
			object value;
			if (ref_name != null && ref_name.Length > 1 && ref_name[0] == '@')
			{
				ref_name = connection.EscapeValue(TextCodec.TailOfString(ref_name, 1));
				
				int i = state.q;
				while (i-- > 0)
				{
					if (SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(hashTable.PeekAt(i), ref_name, 845, '\u0316'))
					{
						value = hashTable.PeekAt(i).Get(ref_name);
						return value as string;
					}
				}
				throw new BusException("Can not find ref value for ref: " + ref_name);
			}
			throw new BusException("Invalid ref name: " + ref_name);
		}

		protected internal TypedList<string> ParseQuery(string queryParams)
		{
			object vars = new TypedList<string>();
			bool isVar = false;
			object data = new TextBuilder();
			queryParams = FileUtils.DefaultIfEmpty(queryParams, "");

			for (int i = 0; i < EncodeStream.GetStringLength<string>(queryParams, 581, 626); i++)
			{
				char c = DotStuffedReader.CharAt<string>(queryParams, i, 'ĥ', 309);
				if (isVar)
				{
					if (FileUtils.IsAsciiLetter(c) || (c >= '0' && c <= '9'))
					{
						((TextBuilder)data).Append(c);
					}
					else if ((data as TextBuilder).Length > 0)
					{
						SessionHandler.CollectState<System.Collections.ArrayList, object>((vars as TypedList<string>), EdiHelpers.FormatAsString<object>(data as TextBuilder, 'Ǵ', 434), 838, 803);
						((TextBuilder)data).SetLength(0);
						isVar = false;
					}
					else
					{
						throw new BusException(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] {"The query is invalid: ", queryParams, "(", i, ")"}, 374, 'ĵ'));
					}
				}
				else
				{
					isVar = c == '@';
				}
			}

			// A variable at the very end of the text has no closing character, so it is added
			// here.
			if ((data as TextBuilder).Length > 0)
			{
				(vars as TypedList<string>).Add(((TextBuilder)data).ToString());
			}

			return vars as TypedList<string>;
		}
	
		protected internal string GetPortSetting(string name)
		{
			object value = MelmeTro.BeldeVio.Profile.l<object, object>((object)connection.GetMarkerChar(), name, 107, 102);
			return value as string;
		}
		
		protected internal string BuildPath(string id, TypedList<string> vars)
		{
			object value;
			if (connection.GetMarkerChar() != '@')
			{
				id = ServiceClient.ReplaceCharacters<string>(id, '@', connection.GetMarkerChar(), 121, 'Q');
			}
			value  = id;
			return value as string;
		}

		protected internal TypedList<TypedTable<string, string>> RunQuery(string sql) 
		{
			return RunQueryItem(sql, Context.CreateItem());
		}

		/// <summary>
		/// Sends the query with the current transaction id, which is null outside a transaction.
		/// The first returned item defines the column list, and each returned item becomes one row.
		/// A null or empty result gives an empty list.
		/// </summary>
		protected internal TypedList<TypedTable<string, string>> RunQueryItem(string sql, RSBItem cItem) 
		{
			cItem.SetAttr("provider", connection.GetConnectionKind());
			cItem.SetAttr("conn", connection.GetDefaultLocation());
			cItem.SetAttr("user", connection.GetUserName());
			cItem.SetAttr("password", connection.GetSendFolder());
			cItem.SetAttr("transactionid", state.n);
			cItem.SetAttr("query", sql);
			
			var feedOutputs = Context.GetFeed(new MelmeTro.DbOps.Query(), cItem);
			
			object results = new TypedList<TypedTable<string, string>>(feedOutputs != null ? ((RSBItem[])feedOutputs).Length : 0);

			if (feedOutputs != null && ((RSBItem[])feedOutputs).Length > 0)
			{
				var oldRow = prepareOldRows(((RSBItem[])feedOutputs)[0]);

				foreach (var feed in feedOutputs)
				{
					SessionHandler.CollectState<System.Collections.ArrayList, object>((TypedList<TypedTable<string, string>>)results, prepareRow((RSBItem)feed, (TypedTable<string, string>)oldRow), 134, 227);
				}
			}

			return (TypedList<TypedTable<string, string>>) results;
		}

		private TypedTable<string, string> prepareOldRows(RSBItem item) 
		{
			object rsRow = new TypedTable<string, string>();
			var list = item.ListAttrs();
			
			for(int columnNumber=0;columnNumber<list.Length; ++columnNumber)
			{
				string key = (string)list[columnNumber];
				if (TextHelper2.Matches<string, string>(key, "db:", 656, 680) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(key, "@type", 732, 'ˁ'))
				{
					(rsRow as TypedTable<string, string>).Put(TextCodec.Substring(key, 0, EncodeStream.GetStringLength<string>(key, 732, 747) - 5), item.GetAttr(key));
				}
				else if (TextCodec.EqualsIgnoreCase(key, "db:affectedrows"))
				{
					this.WriteLog(new StringBuilder(item.GetAttr(key)).Append(" row(s) affected.").ToString());
				}
			}
	
			return rsRow as TypedTable<string, string>;
		}

		/// <summary>
		/// Reads each column from the item and stores the value under the column name, with its
		/// first three characters ("db:") dropped and escaped. The values are also logged as a
		/// tuple: values "a" and null build " 'a', NULL,", which becomes "('a', NULL)".
		/// </summary>
		private TypedTable<string, string> prepareRow(RSBItem result, TypedTable<string, string> oldRow)
		{
			object strSql = new TextBuilder("");
			var row = new TypedTable<string, string>();
		
			object columnEnum = FileUtils.CopyMap<string, string>(oldRow);
			
			// loop thru columns
			while ((columnEnum as ListCursor).HasNext())
			{
				string fieldName = (string) (columnEnum as ListCursor).Next();
				
				string fieldValue = result.GetAttr(fieldName);
	
				// Quote the value
				if (fieldValue != null) 
				{
					(strSql as TextBuilder).Append(" '").Append(fieldValue).Append("',");
				}
				else
				{
					((TextBuilder)strSql).Append(" NULL,");
				}
					
				// Append the new value to the hashtable
				row.Put(connection.EscapeValue(TextCodec.TailOfString(fieldName, 3)), fieldValue);
			}
			// delete the trailing ,
			if((strSql as TextBuilder).Length > 0)
			{
				(strSql as TextBuilder).SetLength((strSql as TextBuilder).Length - 1);
				(strSql as TextBuilder).SetCharAt(0, '(');
				((TextBuilder)strSql).Append(")");
				this.WriteLog(EdiHelpers.FormatAsString<object>((TextBuilder)strSql, 'ǒ', 404));
			}

			return row as TypedTable<string, string>;
		}
		
		/// <summary>
		/// logger is set to null only after a successful Close. An exception from Close is caught
		/// and dropped.
		/// </summary>
		private void closeLog()
		{
			object exc = null;
			if (logger != null)
			{
				try
				{
					logger.Close();
					logger = null;
				}
				catch (Exception e)
				{
					exc = e;
				}
			}
		}
		
		/// <summary>
		/// Removes the working log at state.K if it exists. A failure is rethrown naming the log.
		/// </summary>
		private void delLog()
		{
			object ex;
			try
			{
				if (FileUtils.FileExists(state.K))
				{
					FileUtils.DeleteDirectory(state.K);
				}
			}
			catch (Exception e)
			{
				ex = e;
				throw new BusException("Exception happens during delete log: " + state.Y);
			}
		}
		
		/// <summary>
		/// Copies the working log to every queued trail path, overwriting existing files.
		/// </summary>
		private void deleteTempFiles()
		{
			int i;
			object ex;
			try
			{
				if (FileUtils.FileExists(state.K))
				{
					for (i=0; i < trailLogFiles.CountItems(); i++)
					{
						FileUtils.CopyFile(state.K, trailLogFiles.PeekAt(i), true);
					}
				}
			}
			catch (Exception e)
			{
				ex = e;
				throw new BusException("Exception happens during delete log: " + state.Y);
			}
		}

		protected internal string GetConnectionString()
		{
			// Points at the port's database file using SQLite ADO.NET connection-string keys, with
			// the WAL journal mode.
			object connectionString = "Data Source=" + connection.GetPortDatabasePath() + ";Version=3;synchronous=normal;journal mode=WAL;";
			return connectionString as string;
		}

		/// <summary>
		/// Reports a transfer to the SetTransactionLogs feed and queues a trail log path in folder.
		/// Direction 1 maps status 2 to "Sent" and 3 to "Send Error". Other directions map 2 to
		/// "Received", 1 to "Receive Error" and 3 to "Receive Warning". Any other status maps to
		/// "Unknown".
		/// </summary>
		protected internal void LogTransfer(MimeMessage3 message, string folder, int direction, int status) 
		{
			try
			{
				try
				{
					object logItem = Context.CreateItem();
					(logItem as RSBItem).SetAttr("portid", portId);
					(logItem as RSBItem).SetAttr("messageId", message.GetMessageId());
					(logItem as RSBItem).SetAttr("direction", direction == 1 ? "Send" : "Receive");
					(logItem as RSBItem).SetAttr("filename", message.GetFileName());
					(logItem as RSBItem).SetAttr("filepath", message.GetSourcePath());
					((RSBItem)logItem).SetAttr("filesize", MelmeTro.BeldeVio.Profile.l<object, object>("", (object)message.GetDataLength(), 521, 516));
					((RSBItem)logItem).SetAttr("timestamp", PathAndCryptoSupport.JoinPaths<string, string>("", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"), 976, 1015));
					if (direction == 1)
					{
						if (status == 2)
						{
							((RSBItem)logItem).SetAttr("status", "Sent");
						}
						else if (status == 3)
						{
							(logItem as RSBItem).SetAttr("status", "Send Error");
						}
						else
						{
							((RSBItem)logItem).SetAttr("status", "Unknown");
						}
					}
					else
					{
						if (status == 2)
						{
							((RSBItem)logItem).SetAttr("status", "Received");
						}
						else if (status == 1)
						{
							((RSBItem)logItem).SetAttr("status", "Receive Error");
						}
						else if (status == 3)
						{
							((RSBItem)logItem).SetAttr("status", "Receive Warning");
						}
						else
						{
							((RSBItem)logItem).SetAttr("status", "Unknown");
						}
					}
					// A feed failure is only logged, so the trail path is still queued.
					Context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), (logItem as RSBItem));
				}
				catch (Exception feedError) 
				{
					((RSBLogService)Context.GetService("log.service")).LogError("Can't write log: " + FileUtils.ExceptionMessage(feedError as Exception));
				}

				object logName = state.Y;

				// A send error (1,3) or receive error (2,1) gets an ".err" trail name; for
				// example, the log name with direction 2 and status 1 becomes "<name>.err". Every
				// other case gets ".log".
				if (direction == 1 && status == 3 || direction == 2 && status == 1)
				{
					logName = PathAndCryptoSupport.JoinPaths<string, string>(logName as string, ".err", 199, 224);
				}
				else
				{
					logName = PathAndCryptoSupport.JoinPaths<string, string>(logName as string, ".log", 199, 224);
				}
				SessionHandler.CollectState<System.Collections.ArrayList, object>(trailLogFiles, FileUtils.CombineRelativePath(folder, logName as string), 704, 677);
			}
			catch (Exception trailError)
			{
				((RSBLogService)Context.GetService("log.service")).LogError("Unable to create a PI trail log for file transfer: " + FileUtils.ExceptionMessage(trailError as Exception));
			}
		}
	}
}
