/*
 * Builds the transaction-log row for AS2 ports by reusing the generic port refresh and changing
 * only how a conversation's records become a row. Exec runs the inherited reload with no port, so
 * the reload looks the port up from the "portid" input, and each grouped conversation then reaches
 * BuildTransactionRow. That method first tries the base, message-file-based row and, when it
 * yields nothing, derives status, file path, size and ETag by scanning the conversation's records
 * by Type. The pending and warning labels are overridden so that AS2 rows speak of MDNs.
 */
using System;

using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.As2portOps
{
	public class RefreshTransactions:MelmeTro.PortOps.RefreshTransactions, RSBOperation
	{
		public RefreshTransactions()
		{
		}

		#region interface
		public override string Info()
		{
			return base.Info();
		}

		public override void Exec(RSBContext ec)
		{
			// Passing null makes ReloadTransactions resolve the port from the "portid" input
			// itself.
			base.ReloadTransactions(ec, null);
		}
		#endregion

		#region operations
		protected internal override TypedTable<string, string> BuildTransactionRow(RSBContext context, Port2 port, TypedList<TransactionRecord> xacts)
		{
			// The base returns null when the stored message file cannot be found; any non-null row
			// from it is used as is and the record scan below is skipped.
			TypedTable<string, string> returnData = base.BuildTransactionRow(context, port, xacts);
			if (returnData != null)
				return returnData;

			TypedTable<string, string> ht = new TypedTable<string, string>();

			string dateFromEvent = "";
			string eventidFromMessageId = "";
			string direction = "";
			bool noErrors = true;
			bool warnings, mdn, str, hasPendingInfo, req, errors, isCEM;
			warnings = mdn = str = hasPendingInfo = req = errors = isCEM = false;
			int asyncEvents = 0, errorCount = 0;
			string filename = "";
			string MDN = "";
			string CEMName = "";
			long fileSize = -1;
			string sRes = "";
			
			for(int i=0;i<xacts.CountItems();i++)
			{
                TransactionRecord t = (TransactionRecord) xacts.PeekAt(i);

				// Timestamp, direction and message id come from the first record only; records in
				// one list share direction and message id because the loader groups on both.
				if (i == 0)
				{
					dateFromEvent = t.TimeCreated;
					direction = t.Direction;
					eventidFromMessageId = t.MessageId;
				}

				if(string.Equals("Name", t.Type))
				{
					filename = FileUtils.GetFileName3(context, t.FileName);
				}
				else if(string.Equals("Log", t.Type))
				{
					asyncEvents ++;
				}
				else if(string.Equals("MDN", t.Type))
				{
					mdn = true;
				}
				else if(string.Equals("Error", t.Type))
				{
					noErrors = false;
					errorCount ++;
				}
				else if(string.Equals("Warning", t.Type))
				{
					warnings = true;
				}
				else if(string.Equals("Etag", t.Type))
				{
					sRes = FileUtils.ReadAllText(t.FilePath);
				}
				else if(string.Equals("Data", t.Type))
				{
					fileSize = FileUtils.GetFileSizeSafe(t.FilePath);
				}
				else if(string.Equals("CEM", t.Type))
				{
					isCEM = true;
					CEMName = FileUtils.ReadAllText(t.FilePath);
				}

				if(string.Equals(t.Type, "Async"))
				{
					str = true;
					if(string.Equals("Async Name", t.Type))
					{
						MDN = FileUtils.GetFileName3(context, t.FileName);
					}
					else if(string.Equals("Async Error", t.Type))
					{
						errors = true;
					}
					else if(string.Equals("Async MDN", t.Type))
					{
						req = true;
					}
				}
			}

            // Errors are overlooked when Log records outnumber them: 1 Error with 2 Log records
            // sets noErrors back to true, while 2 Errors with 2 Logs keeps it false.
            if (errorCount < asyncEvents)
                noErrors = true;

            // The port is looked up again from the "portid" input rather than taken from the port
            // argument; a pending-info file named after the message id marks a synchronous send
            // still waiting for its MDN.
            Port2 inPort = Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));

            hasPendingInfo = FileUtils.FileExists(FileUtils.CombineRelativePath(inPort.GetPendingInfoFolder(), eventidFromMessageId));
			string folder = "";

			// A direction matching neither constant leaves Status unset and folder empty.
			if (TextCodec.EqualsIgnoreCase(direction, SendDirection))
			{
				folder = inPort.GetSendFolder();
				// Any remaining error gives "Send Error"; a synchronous send counts as "Sent" only
				// with an MDN record and no pending-info file, and only "Sent" rows switch to the
				// sent folder.
				if (noErrors)
				{
					if (str)
					{
						//asynchronous communications
						if (errors)
						{
							ht.Put("Status", "MDN Error");
						}
						else if (req)
						{
							ht.Put("Status", "Sent");
							folder = inPort.GetSentFolder();
						}
						else
						{
							ht.Put("Status", "MDN Error");
						}
					}
					else
					{
						//synchronous communications
						if (mdn && !hasPendingInfo)
						{
							ht.Put("Status", "Sent");
							folder = inPort.GetSentFolder();
						}
						else
						{
							ht.Put("Status", "Pending MDN");
						}
					}
				}
				else
				{
					ht.Put("Status", "Send Error");
				}
			}
			else if (TextCodec.EqualsIgnoreCase(direction, ReceiveDirection))
			{
				folder = inPort.GetReceiveFolder();
				// Receives report "Received" whenever noErrors holds, so warnings decide the label
				// only when errors remain.
				if (noErrors)
				{
					ht.Put("Status", "Received");
				}
				else if (warnings)
				{
					ht.Put("Status", "Receive Warning");
				}
				else
				{
					ht.Put("Status", "Receive Error");
				}
			}

			// A non-empty MDN name replaces the file name before the path is built.
			if (!FileUtils.IsNullOrEmpty(MDN))
				filename = MDN;

			string fileNameUri = FileUtils.CombineRelativePath(folder, filename);
			// Filepath is filled only when the name is non-empty and the file exists in the chosen
			// folder; otherwise it is an empty string.
			if (!FileUtils.IsNullOrEmpty(filename) && FileUtils.FileExists(fileNameUri))
				ht.Put("Filepath", fileNameUri);
			else
				ht.Put("Filepath", "");

			// The CEM prefix is applied after the path check, so it changes only the displayed
			// Filename.
			if (isCEM)
			{
				filename = "CEM " + CEMName;
			}
			
			ht.Put("Filename", filename);
			// FileSize stays "-1" when no Data record was seen.
			ht.Put("FileSize", "" + fileSize);
			ht.Put("Direction", direction);
			ht.Put("MessageId", eventidFromMessageId);
			ht.Put("Timestamp", dateFromEvent);
			ht.Put("ETag", sRes);

			return ht;
		}

		protected internal override string PendingStatus(Port2 port, bool @out)
		{
			return "Pending MDN";
		}

		protected internal override string WarningStatus(Port2 port, bool @out)
		{
			return @out ? "MDN Warning" : "Receive Warning";
		}
		#endregion

	}
}
