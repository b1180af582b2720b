/*
 * Rebuilds a port's rows in the app_transactions table from the transaction details feed. Exec
 * hands AS2 ports to a port-type-specific operation and otherwise calls ReloadTransactions, which
 * inside one database transaction deletes the port's rows, groups feed items into conversations
 * keyed by direction and message id, turns each group into a row through the overridable
 * BuildTransactionRow and inserts it. The row builder reads the stored message's last process
 * result, falling back to the newest Log, Warning or Error record, to choose status and file
 * location. Subclasses can replace the row builder and the pending and warning labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.OpenpgpportOps;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public class RefreshTransactions : TransactionTable, RSBOperation
	{
		public RefreshTransactions()
		{
		}

		public virtual string Info()
		{
			return (string) ("<rsb:info desc='Refresh the transaction log.'>" + "<input name='portid' description='The id of the port.'" + " required='true'/>" + "<output name='result' description='The result of the build operation.'/>" + "</rsb:info>");
		}

		public virtual void  Exec(RSBContext ec)
		{
			var port = Port2.GetPort(DbHelper.ReadDataPath(ec), ec.GetInput("portid"));

            if (port is AS2Port){
                // The called operation's name is the port type in lower case followed by
                // "portRefreshTransactions"; AS2 ports never reach ReloadTransactions from here.
                ec.Call(Port2.GetPortTypeOf(DbHelper.ReadDataPath(ec), ec.GetInput("portid")).ToLower() + "portRefreshTransactions");
                return;
            }

			ReloadTransactions(ec, port);
		}

        /// <summary>
        /// One item of the details feed; Type names the kind of record, such as Name, Log, Error or
        /// Warning, and decides how the row builders treat it.
        /// </summary>
        public class TransactionRecord
        {
            public string FileName;
            public string MessageId;
            public string FilePath;
            public string Direction;
            public string TimeCreated;
			public string Type;
        }


		protected internal virtual void  ReloadTransactions(RSBContext ec, Port2 port)
		{
            // A null port is allowed and is then looked up from the "portid" input.
            if (port == null)
			    port = Port2.GetPort(DbHelper.ReadDataPath(ec), ec.GetInput("portid"));

            // successful turns true only after every row is inserted, so an exception in the
            // delete, the load or any row makes the finally block pass false to EndTransaction.
            bool successful = false;

            try
            {
                Initialize(ec);
                Database.StartTransaction(null);

                //delete prior transactions
                string sql = "DELETE FROM app_transactions WHERE portid=@portid";
                Database.ResetCommand();
                Database.AddInputParameter("portid", port.GetPortId());
                Database.ExecuteNonQueryOnly(sql);

				TypedTable<string, TypedList<TransactionRecord>> convos = LoadConvos(ec, port.GetPortId());
				ListCursor keys = (ListCursor) convos.KeyList();

				while (keys.HasNext())
				{
					string key = (string) keys.Next();
					TypedList<TransactionRecord> transactions = convos.Get(key) as TypedList<TransactionRecord>;
					
					// Empty groups are skipped, which also keeps BuildTransactionRow from reading
					// index 0 of an empty list.
					if (transactions != null && transactions.CountItems() > 0)
					{
						try
						{
							TypedTable<string, string> data = BuildTransactionRow(ec, port, transactions);

							// A null row, as returned when no message file is found, inserts
							// nothing for that conversation.
							if(data != null)
								InsertData(data.Get("MessageId"), data.Get("Direction"), port.GetPortId(), data.Get("Status"), data.Get("Filename"), data.Get("Filepath"), data.Get("FileSize"), data.Get("Timestamp"), data.Get("ETag"));
						}
						catch (Exception e0)
						{
							throw new RSBException("RefreshTransactions", FileUtils.ExceptionMessage(e0), e0);
						}
					}
				}
				successful = true;
            }
			finally
			{
				Database.EndTransaction(successful);
				Database.GetAutoCommit();
			}
        
			// The result is set only after the finally block, so a failure propagates without a
			// "Success" output.
			ec.SetOutput("result", "Success");
			ec.PushItem();
		}

		TypedTable<string, TypedList<TransactionRecord>> LoadConvos(RSBContext ec, string portid)
		{
			TypedTable<string, TypedList<TransactionRecord>> convos = new TypedTable<string, TypedList<TransactionRecord>>();
			RSBItem item = ec.CreateItem();
			item.SetAttr("portid", portid);
			RSBItem[] items = (RSBItem[]) ec.GetFeed("portGetTransactionDetails", item);

			for (int i = 0; i < items.Length; i++)
			{
				TransactionRecord xact = new TransactionRecord();
				xact.Direction = items[i].GetAttr("direction");
				xact.FileName = items[i].GetAttr("file");
				xact.TimeCreated = items[i].GetAttr("timecreated");
				xact.FilePath = items[i].GetAttr("path");
				xact.Type = items[i].GetAttr("type");
				xact.MessageId = items[i].GetAttr("messageid");

				// Records with direction D and message id M collect under "D@M"; the same message
				// id with another direction forms a separate conversation.
				string key = xact.Direction + "@" + xact.MessageId;

				if (!convos.ContainsKey(key))
					convos.Put(key, new TypedList<TransactionRecord>());

				((TypedList<TransactionRecord>) convos.Get(key)).Add(xact);
			}
			
			return convos;
		}

        void InsertData(string messageid, string direction, string portid, string status, string filename,
			string filepath, string filesize, string timestamp, string etag)
        {
            string sql = "INSERT INTO app_transactions(status, filename, filePath, fileSize, timestamp, etag, messageid, direction, portid) VALUES(@status, @filename, @filePath, @filesize, @timestamp, @etag, @messageid, @direction, @portid)";

            try
            {
                Database.ResetCommand();
                Database.AddInputParameter("status", status);
                Database.AddInputParameter("filename", filename);
                Database.AddInputParameter("filePath", filepath);
                Database.AddInputParameter("filesize", filesize);
                // The timestamp is parsed into a date value and bound with type code 5, while
                // every other value is bound as given.
                Database.AddTypedParameter("timestamp", FileUtils.ParseDateValue(timestamp), 5);
                Database.AddInputParameter("etag", etag);
				Database.AddInputParameter("messageid", messageid);
				Database.AddInputParameter("direction", direction);
				Database.AddInputParameter("portid", portid);
                Database.ExecuteNonQueryOnly(sql);
            }
            catch (Exception ex)
            {
                throw new RSBException("RefreshTransactions", FileUtils.ExceptionMessage(ex), ex);
            }
        }

		protected internal virtual TypedTable<string, string> BuildTransactionRow(RSBContext context, Port2 port, TypedList<TransactionRecord> xacts)
		{
			TransactionRecord tran = (TransactionRecord) xacts.PeekAt(0);
			string messagePath = GetMessageInfo.ResolveMessagePath(port, tran.MessageId, tran.Direction);

			// A null return tells ReloadTransactions to skip the conversation, letting subclasses
			// fall back to their own logic.
			if (FileUtils.IsNullOrEmpty(messagePath) || !FileUtils.FileExists(messagePath))
				return null;

			MimeMessage3 message = MimeMessage3.LoadMessage(port.GetPortId(), messagePath);
			// The last process result is split on ";": the second field is the outcome and the
			// third, when present, the timestamp, so "x;Pending" gives outcome "Pending" and a
			// timestamp taken from the message file.
			string[] result = FileUtils.SplitByString(message.GetLastProcessResult(), false, ";");
			bool send = FileUtils.EqualsIgnoreCase(tran.Direction, SendDirection);
			string status = send ? "Sent" : "Received";
			string outcome = "Success";

			if (result != null && result.Length > 1)
			{
				outcome = result[1];
			}
			else
			{
				// Without a recorded outcome the records are sorted oldest first and walked newest
				// to oldest: a Log ends the walk with no change, a Warning changes only the status
				// label and an Error marks the outcome Failed, whichever is met first.
				xacts.Sort(new TransactionComparer());

				int i = xacts.CountItems();
				while (i-- > 0)
				{
					tran = (TransactionRecord) xacts.PeekAt(i);

					if((tran.Type == "Log"))
						break;
				
					if (tran.Type == "Warning")
					{
						status = WarningStatus(port, send);
						break;
					}

					if ((tran.Type == "Error"))
					{
						outcome = "Failed";
						break;
					}
				}
			}

			string filepath = null;
			string emlName = message.GetMessageId() + ".eml";

			if (TextCodec.EqualsIgnoreCase(outcome, "Failed"))
			{
				// Failed sends point at the .eml copy in the send folder, failed receives at the
				// message file itself.
				filepath = send ? FileUtils.CombineRelativePath(port.GetSendFolder(), emlName) : messagePath;
				status = send ? "Send Error" : "Receive Error";
			}
			else if (TextCodec.EqualsIgnoreCase(outcome, "Pending"))
			{
				status = PendingStatus(port, send);
				filepath = FileUtils.CombineRelativePath(port.GetPendingFolder(), emlName);
			}
			else
			{
				// Successful receives on ports in message format point at the .eml copy; all other
				// cases use the message's own file name.
				filepath = FileUtils.CombineRelativePath(send ? port.GetSentFolder() : port.GetReceiveFolder(), !send && port.IsMessageFormat() ? emlName : message.GetFileName());
			}

			if (!FileUtils.FileExists(filepath))
				filepath = "";

			TypedTable<string, string> ht = new TypedTable<string, string>();
			ht.Put("Status", status);
			ht.Put("Filename", message.GetFileName());
			ht.Put("Filepath", filepath);
			ht.Put("FileSize", "" + message.GetDataLength());
			// tran may be the record where the walk stopped, but every record in the group shares
			// direction and message id.
			ht.Put("Direction", tran.Direction);
			ht.Put("MessageId", tran.MessageId);
			ht.Put("Timestamp", result != null && result.Length > 2 ? result[2] : As2Connector.WrapFileInfo(messagePath).FormatWith("s"));
			ht.Put("ETag", "");

			return ht;
		}

		/// <summary>
		/// Orders records by TimeCreated string comparison with null records first, breaking ties
		/// by the creation time of the files at FilePath.
		/// </summary>
		private sealed class TransactionComparer : IComparer
		{

			public int Compare(object x, object y)
			{

				if (x == null)
				{
					return ((y == null) ? 0 : -1);
				}
				else if (y == null)
				{
					return 1;
				}

				var xact1 = (TransactionRecord)x;
				var xact2 = (TransactionRecord)y;

                int comp = xact1.TimeCreated.CompareTo(xact2.TimeCreated); 

                if (comp != 0)
                    return comp;

                long ticks1 = File.GetCreationTime(xact1.FilePath).Ticks;
                long ticks2 = File.GetCreationTime(xact2.FilePath).Ticks;

                if (ticks1 == ticks2)
                    return 0;
                else if (ticks1 < ticks2)
                    return -1;
                else
                    return 1; 
			}
		}

		protected internal virtual string PendingStatus(Port2 port, bool @out)
		{
			// ConnectionSettingsBase ports get "Pending ACK" and all other ports "Pending"; the
			// direction flag is not used.
			return port is ConnectionSettingsBase ? "Pending ACK" : "Pending";
		}

		protected internal virtual string WarningStatus(Port2 port, bool @out)
		{
			return @out ? "Sent Warning" : "Receive Warning";
		}

    }
}
