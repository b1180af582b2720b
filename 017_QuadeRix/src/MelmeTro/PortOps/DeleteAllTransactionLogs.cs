/*
 * Deletes rows from app_transactions and related files for one port or every port, optionally
 * limited to a direction and to rows older than a timestamp. Exec picks the ports and then runs
 * either an unfiltered or a time-filtered branch. All SQL runs inside one database transaction
 * that commits only if the work finishes. CleanupFiles handles whole folders in the unfiltered
 * branch, while CleanupLogs and CleanFile handle each selected row's files in the time-filtered
 * one.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;

using MelmeTro;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public class DeleteAllTransactionLogs : TransactionTable, RSBOperation
	{
		public virtual string Info()
		{
			string Result = @"<rsb:info desc='Delete All Transaction Logs.'><input name='PortId' description='The id of the port.'/><input name='direction' description='The direction of the file transaction.' values='Send,Receive'/><input name='TimeStamp' description='The timestamp.'/><output name='result' description='The result of the operation.'/></rsb:info>";
			return (Result);
		}

		public virtual void Exec(RSBContext pContext)
		{
			TypedList<Port2> port = null;

			// With a PortId input the list holds just that port, added through
			// SessionHandler.CollectState; otherwise every port under the data path is processed.
			if (pContext.GetInputCount("PortId") > 0)
			{
				var list = new TypedList<Port2>(1);
				var dirpath = DbHelper.ReadDataPath(pContext);
				SessionHandler.CollectState<ArrayList, object>(list, Port2.GetPort(dirpath, pContext.GetInput("PortId")), 937, 972);
				port = list;
			}
			else
			{
				string dirpath = DbHelper.ReadDataPath(pContext);
				port = Port2.ListAllPorts(dirpath);
			}

			var direction = pContext.GetInput("direction");
			var today = FlexibleDateTime.Create();
			var timestamp = FileUtils.ParseFlexibleDateOrDefault(pContext.GetInput("TimeStamp"), today);
			// When CompareValue against today returns zero or more, the timestamp is dropped and
			// the unfiltered branch runs instead of a cutoff.
			if (timestamp.CompareValue(today) >= 0)
			{
				timestamp = null;
			}
			var ok = false;

			try
			{
				Initialize(pContext);
				// Initialize must run before the transaction starts; the finally block ends it
				// with ok, which is set only after either branch completes.
				Database.StartTransaction(null);
        
				object sql = null;
				// True only for a string direction equal to SendDirection ignoring case; it
				// selects the send-side folders below.
				var bsndrcv = direction is string && TextCodec.EqualsIgnoreCase((string)direction, SendDirection);
				if (timestamp == null)
				{
					if (!FileUtils.IsNullOrEmpty((string)direction))
					{
						sql = "DELETE FROM app_transactions WHERE portid=@portid AND direction=@direction";
					}
					else
					{
						sql = "DELETE FROM app_transactions WHERE portid=@portid";
					}
					foreach (Port2 p in port)
					{
            
						// The command is reset per port; direction is bound even when the SQL has
						// no @direction placeholder, so one binding sequence serves both
						// statements.
						Database.ResetCommand();
            
						Database.AddInputParameter("portid", p.GetPortId());
						Database.AddInputParameter("direction", (string)direction);
						Database.ExecuteNonQueryOnly((string)sql);

						// Send covers the sent subfolder, async MDN folder and sent folder;
						// another non-empty direction covers the received subfolder and receive
						// folder; no direction covers the log, sent and receive folders.
						if (bsndrcv)
						{
							CleanupFiles(p.GetSentSubfolder());
							CleanupFiles(p.GetAsyncMdnFolder());
							CleanupFiles(p.GetSentFolder());
						}
						else
						{
							if (!FileUtils.IsNullOrEmpty((string)direction))
							{
								CleanupFiles(p.GetReceivedSubfolder());
								CleanupFiles(p.GetReceiveFolder());
							}
							else
							{
								CleanupFiles(p.GetLogFolder());
								CleanupFiles(p.GetSentFolder());
								CleanupFiles(p.GetReceiveFolder());
							}
						}
					}
				}
				else
				{
					try
					{
						string sql_list = null;
						if (!FileUtils.IsNullOrEmpty((string)direction))
						{
							sql = "DELETE FROM app_transactions WHERE portid=@portid AND timestamp<@timestamp AND direction=@direction";
							sql_list = "SELECT messageid,filepath,status FROM app_transactions WHERE portid=@portid AND timestamp<@timestamp AND direction=@direction";
						}
						else
						{
							sql = "DELETE FROM app_transactions WHERE portid=@portid AND timestamp<@timestamp";
							sql_list = "SELECT messageid,filepath,status FROM app_transactions WHERE portid=@portid AND timestamp<@timestamp";
						}

						foreach (Port2 p in port)
						{
							Database.ResetCommand();
              
							Database.AddInputParameter("portid", p.GetPortId());
							Database.AddTypedParameter("timestamp", timestamp.GetDateTime(), 5);
							Database.AddInputParameter("direction", (string)direction);

							// Rows are listed before the DELETE so their files can be handled
							// while the rows still exist.
							var ds = Database.Query(sql_list);
							var count = 0;
							try
							{
								string msgid = null;
								string filepath = null;
								object status = null;
								// Each row's fields fill msgid, filepath and status before
								// CleanupLogs runs for it; these variables are declared before the
								// loop and carry over between rows.
								while (ds != null && ds.Read())
								{
									for (int i = 0; i < ds.GetFieldCount(); i++)
									{
										var c = ds.GetStringValue(i) as string;
										if (!FileUtils.IsNullOrEmpty(c) && TextCodec.EqualsIgnoreCase(c, "messageid"))
										{
											msgid = ds.GetFieldName(i) as string;
										}
										else if (!FileUtils.IsNullOrEmpty(c) && TextCodec.EqualsIgnoreCase(c, "filepath"))
										{
											filepath = ds.GetFieldName(i) as string;
										}
										else if (!FileUtils.IsNullOrEmpty(c) && TextCodec.EqualsIgnoreCase(c, "status"))
										{
											status = ds.GetFieldName(i);
										}
									}
									CleanupLogs(p, (string)direction, bsndrcv, msgid, filepath, status as string);
									count++;
								}
							}
							finally
							{
								if (ds != null)
								{
									ds.Close();
								}
							}

							// The DELETE runs only when the SELECT returned at least one row, with
							// the same three parameters rebound after the reset.
							if (count > 0)
							{
								Database.ResetCommand();
								Database.AddInputParameter("portid", p.GetPortId());
								Database.AddTypedParameter("timestamp", timestamp.GetDateTime(), 5);
								Database.AddInputParameter("direction", (string)direction);
								Database.ExecuteNonQueryOnly((string)sql);
							}
						}
					}
					catch (Exception ex)
					{
						new RSBException("DeleteAllTransactionLogs", FileUtils.ExceptionMessage(ex));
					}
				}

				ok = true;
			}
			finally
			{
				Database.EndTransaction(ok);
				Database.GetAutoCommit();
			}
			
			pContext.SetOutput("result", "Success");
			pContext.PushItem();
		}

		/// <summary>
		/// Acts only on a path FileUtils.FileExists reports, passing it to CreateFolderRecursive
		/// and then EnsureDirectory.
		/// </summary>
		private void CleanupFiles(string dir)
		{
			if (FileUtils.FileExists(dir))
			{
				FileUtils.CreateFolderRecursive(dir);
				FileUtils.EnsureDirectory(dir);
			}
		}

		/// <summary>
		/// Folder choice mirrors the unfiltered branch of Exec, using msgid as the file name. The
		/// row's own file is handled only when status is set, is none of the three error statuses,
		/// and the path exists: .eml is loaded with MimeMessage3 and Reset, anything else goes to
		/// DeleteDirectory.
		/// </summary>
		private void CleanupLogs(Port2 port, string direction, bool rcvsnd, string msgid, string filepath, string status)
		{
			if (rcvsnd)
			{
				CleanFile(port.GetSentSubfolder(), msgid);
				CleanFile(port.GetAsyncMdnFolder(), msgid);
			}
			else
			{
				if (!FileUtils.IsNullOrEmpty((string)direction))
				{
					CleanFile(port.GetReceivedSubfolder(), msgid);
				}
				else
				{
					CleanFile(port.GetSentSubfolder(), msgid);
					CleanFile(port.GetAsyncMdnFolder(), msgid);
					CleanFile(port.GetReceivedSubfolder(), msgid);
				}
			}
			if (!FileUtils.IsNullOrEmpty(status) && !TextCodec.EqualsIgnoreCase(status, "Send Error") && !TextCodec.EqualsIgnoreCase(status, "Receive Error") && !TextCodec.EqualsIgnoreCase(status, "MDN Error") && !FileUtils.IsNullOrEmpty(filepath) && FileUtils.FileExists(filepath))
			{
				var ext = FileUtils.ToStringOrEmpty(filepath);						
				if(TextCodec.EqualsIgnoreCase(ext, ".eml"))
				{
					var mimereader = MimeMessage3.LoadMessage(port.GetPortId(), filepath);
					mimereader.Reset();
				}
				else
				{
					FileUtils.DeleteDirectory(filepath);
				}				
			}
		}
	
		/// <summary>
		/// The second argument is the message id from CleanupLogs, combined with the folder path.
		/// </summary>
		private void CleanFile(string path, string filepath)
		{
			var file = FileUtils.CombineRelativePath(path, filepath);
			if(FileUtils.FileExists(file))
			{
				FileUtils.CreateFolderRecursive(file);
			}
		}
	} // class
} // namespace MelmeTro.PortOps
