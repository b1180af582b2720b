/*
 * Writes one transaction-log row to app_transactions, keyed by message id, direction and port id.
 * Exec reads the inputs and holds a static lock object, shared by every instance, for the whole
 * look-up and write. If checkPending accepts the incoming status, GetLastRecordStatus first reads
 * the newest row for the key, and the call ends without writing when that row already shows Sent
 * or Received. Otherwise an UPDATE runs, with an INSERT when no row changed. GetLastRecordStatus
 * uses the parameters Exec bound just before it and leaves its results in lastRecordId and
 * lastRecordStatus.
 */
using System;
using MelmeTro.includes;
using QuadeRix;

namespace MelmeTro.PortOps
{
    public class SetTransactionLogs : TransactionTable, RSBOperation
	{
		/// <summary>
		///  \brief
		///  "<rsb:info desc='Sets the transaction log.'><input name='portid' description='The id of the partner.' required='true'/><input name='messageid' description='The message Id.' required='true'/><input name='direction' description='The direction of the file transaction.' values='Send,Receive' required='true'/><input name='status' description='The transaction status.' required='true'/><input name='filename' description='The file name.' required='true'/><input name='filepath' description='The file path.' required='true' def=''/><input name='filesize' description='The file size.' required='true'/><input name='timestamp' description='The timestamp.' required='true'/><input name='etag' description='The ETag.' def=''/></rsb:info>"
		/// </summary>
		public string Info()
		{
			return "<rsb:info desc='Sets the transaction log.'><input name='portid' description='The id of the partner.' required='true'/><input name='messageid' description='The message Id.' required='true'/><input name='direction' description='The direction of the file transaction.' values='Send,Receive' required='true'/><input name='status' description='The transaction status.' required='true'/><input name='filename' description='The file name.' required='true'/><input name='filepath' description='The file path.' required='true' def=''/><input name='filesize' description='The file size.' required='true'/><input name='timestamp' description='The timestamp.' required='true'/><input name='etag' description='The ETag.' def=''/></rsb:info>";
		}

		/// <summary>
		///  \brief
		///  Exec
		/// 
		/// \param
		/// RSBContext* c The context.
		/// </summary>
		public void Exec(RSBContext c)
		{
			// The message id is part of the row key. When it is missing or empty, a new
			// FlexibleDateTime formatted with an empty pattern becomes the message id, so the key
			// never lacks it.
			object messageid = c.GetInput("messageid");
			if (FileUtils.IsNullOrEmpty((messageid as string))) {
				messageid = new FlexibleDateTime().FormatWith("");
			}
            try {
                // Initialize prepares the inherited state from the context. It must come before
                // every Database call below, including the one in the outer finally.
                Initialize(c);
                object status = c.GetInput("status");
                object direction = c.GetInput("direction");
                // This flag decides two things: which status checkPending treats as pending, and
                // whether Sent or Received counts as finished in the early-return test.
                var sending = TextHelper2.Matches((direction as string), SendDirection, 963, 1012);
                object localObject = syncRoot;
                // syncRoot is static, so every instance passes this same object here and to
                // ReleaseLock in the finally. The check-then-write sequence runs between the two
                // calls.
                mysqlPortSettingsForm_rst.SyncAcquire<object>(localObject, '˨', 705);
				try {
					// The key parameters are bound before GetLastRecordStatus because its SELECT
					// refers to @messageid, @direction and @portid and supplies none of its own.
					if (checkPending((status as string), sending)) {
						Database.ResetCommand();
						Database.AddInputParameter("messageid", (messageid as string));
						Database.AddInputParameter("direction", (direction as string));
						Database.AddInputParameter("portid", c.GetInput("portid"));
						// Example: a sending call whose newest row for the key already reads Sent
						// returns here, so the finished status is kept. The return still passes
						// through both finally blocks, so the lock is released and GetAutoCommit
						// runs.
						if ((!FileUtils.IsNullOrEmpty(GetLastRecordStatus()) && TextHelper2.Matches(lastRecordStatus, (sending ? "Sent" : "Received"), 317, 266))) {
							return;
						}
					}
					// After the reset all nine parameters are bound anew. The UPDATE and the
					// INSERT below name the same set, so one binding serves whichever runs.
					Database.ResetCommand();
					Database.AddInputParameter("status", (status as string));
					Database.AddInputParameter("filename", c.GetInput("filename"));
					Database.AddInputParameter("filepath", c.GetInput("filepath"));
					Database.AddInputParameter("filesize", c.GetInput("filesize"));
					// The timestamp input is parsed with FlexibleDateTime.TryParse and bound as a
					// typed date value rather than as text.
					Database.AddTypedParameter("timestamp", FlexibleDateTime.TryParse(c.GetInput("timestamp")).GetDateTime(), 5);
					Database.AddInputParameter("etag", c.GetInput("etag"));
					Database.AddInputParameter("messageid", (messageid as string));
					Database.AddInputParameter("direction", (direction as string));
					Database.AddInputParameter("portid", c.GetInput("portid"));
					// The UPDATE changes every row that matches all three keys. A zero result
					// means no row exists yet, so the same bound values are inserted. Example: the
					// first call for message M1, Send, port P1 inserts; a later call with those
					// keys updates that row.
					if (0 == Database.ExecuteNonQueryOnly("UPDATE app_transactions SET status=@status,filename=@filename,filepath=@filepath,filesize=@filesize,timestamp=@timestamp,etag=@etag WHERE messageid=@messageid AND direction=@direction AND portid=@portid")) {
						Database.ExecuteNonQueryOnly("INSERT INTO app_transactions(status, filename, filepath, filesize, timestamp, etag, messageid, direction, portid) VALUES(@status, @filename, @filepath, @filesize, @timestamp, @etag, @messageid, @direction, @portid)");
					}
                } finally {
                    // Sits in a finally so a database exception still releases the lock taken
                    // before the inner try.
                    ResponseWrapper.ReleaseLock<object>(localObject, 'ɰ', 631);
                }

            } finally {
                // Runs whether the body completed, threw or returned early.
                Database.GetAutoCommit();
            }
		}

		/// <summary>
		///  \brief
		///  GetLastRecordStatus
		/// </summary>
		private string GetLastRecordStatus() {
			// Reads at most one row, the one with the highest id for the key the caller has
			// already bound.
			DataResult rec = Database.Query("SELECT id, status FROM app_transactions WHERE messageid=@messageid AND direction=@direction AND portid=@portid ORDER BY id DESC LIMIT 0,1");
			if (rec != null) {
				try {
					if (rec.Read()) {
						// Fields are matched by the string GetStringValue returns, compared
						// case-insensitively with id and status, not by position. The value of the
						// matching field goes into the instance field of the same name.
						for (int i = 0; (i < rec.GetFieldCount()); i = (i + 1)) {
							object meta = rec.GetStringValue(i);
							try {
								if (TextCodec.EqualsIgnoreCase((meta as string), ("id"))) {
									lastRecordId = NumberParser.ParseIntValue<string>(EdiHelpers.FormatAsString<object>(rec.GetValue(i), 'ɵ', 563), 16, 65);
								} else {
									if (TextCodec.EqualsIgnoreCase((meta as string), ("status"))) {
										lastRecordStatus = EdiHelpers.FormatAsString<object>(rec.GetValue(i), 'Ʃ', 495);
									}
								}
							} catch (Exception) {
								// A failed conversion clears lastRecordStatus, and the loop goes
								// on to the next field. Example: if the id field fails at index 0,
								// status is cleared, then set again from the status field at index
								// 1.
								lastRecordStatus = null;
							}
						}
					}
				} catch (Exception e) {
					// Failures outside the per-field block, such as Read or GetFieldCount, are
					// rethrown as an RSBException tagged getLastRecordStatus. Close still runs in
					// the finally.
					throw new RSBException(("getLastRecordStatus"), FileUtils.ExceptionMessage(e));
				} finally {
					rec.Close();
				}
			} else {
				// With no result object, the status is cleared. Exec's empty-check then fails and
				// the write goes ahead.
				lastRecordStatus = null;
			}
			// The field is returned as well as kept, so Exec can test lastRecordStatus right after
			// this call.
			return lastRecordStatus;
		}

		/// <summary>
		///  \brief
		///  check
		/// </summary>
		private bool checkPending(string status, bool bSending) {
			// The direction picks the status that counts as pending: one literal for sending and
			// Processing for receiving.
			if (bSending) {
				return TextHelper2.Matches((status), ("Pending "), 271, 311);
			}
			return TextHelper2.Matches((status), ("Processing"), 283, 300);
		}

		/// <summary>
		/// Both fields are set by GetLastRecordStatus; the id stays -1 until a row supplies one.
		/// </summary>
		private int lastRecordId=-1;
		private string lastRecordStatus=null;
		/// <summary>
		/// Static, so all instances in the process share this one lock object.
		/// </summary>
		private static object syncRoot = new object();
		private static readonly string tblTransactionLogQuery = "INSERT INTO app_transactions(status, filename, filepath, filesize, timestamp, etag, messageid, direction, portid) VALUES(@status, @filename, @filepath, @filesize, @timestamp, @etag, @messageid, @direction, @portid)";
		private static readonly string tblTransactionLogHistoryQuery = "UPDATE app_transactions SET status=@status,filename=@filename,filepath=@filepath,filesize=@filesize,timestamp=@timestamp,etag=@etag WHERE messageid=@messageid AND direction=@direction AND portid=@portid";
		private static readonly string getLastStatusQuery = "SELECT id, status FROM app_transactions WHERE messageid=@messageid AND direction=@direction AND portid=@portid ORDER BY id DESC LIMIT 0,1";
	}
}
